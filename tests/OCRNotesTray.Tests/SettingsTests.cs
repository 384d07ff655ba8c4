/*
 * Checks that SettingsService values persist across instances. It also checks that a turned-off
 * confirmation is answered Yes without a dialog until all confirmations are reset.
 */
using OCRNotesTray.Services;
using Xunit;

namespace OCRNotesTray.Tests;

public class SettingsTests
{

    [Fact]
    public void SavedSettingsAreLoadedByTheNextStart()
    {
        var settings = new SettingsService();
        settings.Settings.MaxHistoryItems = 77;
        settings.Settings.OCRHotkey = "Ctrl+Alt+K";
        settings.SaveSettings();

        var again = new SettingsService();
        Assert.Equal(77, again.Settings.MaxHistoryItems);
        Assert.Equal("Ctrl+Alt+K", again.Settings.OCRHotkey);
    }

    [Fact]
    public void ConfirmationTurnedOffIsAnsweredYesWithoutAskingUntilRestored()
    {
        var settings = new SettingsService();
        settings.SetShowConfirmation(ConfirmationType.ClearHistory, false);

        // A fresh SettingsService is passed so that the answer comes from the saved setting and
        // not from this instance's memory.
        var result = ConfirmationDialog.ShowConfirmation("t", "m", System.Windows.Forms.MessageBoxIcon.Question,
            ConfirmationType.ClearHistory, new SettingsService());
        Assert.Equal(System.Windows.Forms.DialogResult.Yes, result.Result);

        settings.ResetAllConfirmations();
        // Read through yet another instance to show that the reset was saved.
        Assert.True(new SettingsService().ShouldShowConfirmation(ConfirmationType.ClearHistory));
    }
}

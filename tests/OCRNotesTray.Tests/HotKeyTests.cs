/*
 * Tests HotKeyService.TryParseHotkey on valid and invalid text. It then presses the saved OCR
 * hotkey on a running ApplicationController and checks that ApplySettings moves the registration
 * to a new combination.
 */
using System.Windows.Forms;
using OCRNotesTray.Controllers;
using OCRNotesTray.Services;
using Xunit;

namespace OCRNotesTray.Tests;

public class HotKeyTests
{
    [Fact]
    public void HotkeyTextBecomesModifiersAndKeyAndBadTextIsRefused()
    {
        Assert.True(HotKeyService.TryParseHotkey("Ctrl+Shift+O", out var modifiers, out var key));
        // Ctrl contributes 2 and Shift 4, so Ctrl+Shift gives 6; as the Alt case shows with 1,
        // letter case and spaces around the plus signs do not matter.
        Assert.Equal(2u | 4u, modifiers);
        Assert.Equal(Keys.O, key);
        Assert.True(HotKeyService.TryParseHotkey("alt + f12", out modifiers, out key));
        Assert.Equal(1u, modifiers);
        Assert.Equal(Keys.F12, key);
        // Refused inputs: empty text, modifiers with no key, an unknown key name, two keys, and a
        // digit key.
        foreach (var bad in new[] { "", "Ctrl+Shift", "Ctrl+Banana", "Ctrl+A+B", "Ctrl+5" })
            Assert.False(HotKeyService.TryParseHotkey(bad, out _, out _), bad);
    }

    [Fact]
    public void PressedHotkeyRunsClipboardOCRAndFollowsTheSavedSetting()
    {
        Ui.InstallLanguage("eng");
        var settings = new SettingsService();
        settings.Settings.OCRLanguages = "eng";
        settings.Settings.OCRHotkey = "Ctrl+Shift+O";
        settings.SaveSettings();

        using var app = new ApplicationController();
        var statuses = new List<string>();
        app.OnOCRStatusChanged += statuses.Add;

        Ui.Press("ctrl+shift+o");
        Assert.True(Ui.PumpUntil(() => statuses.Contains("Processando OCR...")));

        app.Settings.Settings.OCRHotkey = "Ctrl+Alt+K";
        app.ApplySettings();
        statuses.Clear();
        Ui.Press("ctrl+shift+o");
        // After ApplySettings, the old combination must produce no status within one second.
        Assert.False(Ui.PumpUntil(() => statuses.Count > 0, 1000));
        Ui.Press("ctrl+alt+k");
        Assert.True(Ui.PumpUntil(() => statuses.Contains("Processando OCR...")));
    }
}

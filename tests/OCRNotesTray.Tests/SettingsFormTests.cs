/*
 * Drives SettingsForm on a running ApplicationController. Saving must write the changed values to
 * the settings file and apply them at once: the theme, the confirmations, a new OCR hotkey, and
 * the OCR language used next. Cancelling must leave the file exactly as it was. Controls are found
 * by their Name, which here is the localization key of their label.
 */
using System.Windows.Forms;
using OCRNotesTray.Controllers;
using OCRNotesTray.Forms;
using OCRNotesTray.Services;
using Xunit;

namespace OCRNotesTray.Tests;

public class SettingsFormTests
{
    /// <summary>
    /// Searches all nested controls by Name; Single throws if no control or more than one matches.
    /// </summary>
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>
    /// The settings file that these tests read directly to compare what was saved.
    /// </summary>
    private static readonly string SettingsPath = Path.Combine(TestEnvironment.ConfigHome, "OCRNotesTray", "settings.json");

    [Fact]
    public void SaveWritesTheChangedValuesAndAppliesThem()
    {
        Ui.InstallLanguage("eng");
        var settings = new SettingsService();
        settings.Settings.OCRLanguages = "eng";
        settings.Settings.OCRHotkey = "Ctrl+Shift+O";
        // All confirmations start shown, so unchecking clear history is the only confirmation
        // change, and exit must still ask.
        settings.ResetAllConfirmations();

        using var app = new ApplicationController();
        var statuses = new List<string>();
        app.OnOCRStatusChanged += statuses.Add;
        using var form = new SettingsForm(app.Settings, app.Localization, app);
        form.Show();
        Find<NumericUpDown>(form, "settings.max_history_items").Value = 42;
        Find<TextBox>(form, "settings.ocr_hotkey_label").Text = "Ctrl+Alt+J";
        Find<CheckBox>(form, "settings.confirm_clear_history").Checked = false;
        var theme = Find<ComboBox>(form, "settings.theme");
        // Selected by its displayed text; the save must store it as ThemeType.Dark and apply it to
        // both theme managers.
        theme.SelectedIndex = theme.Items.IndexOf("Dark Theme");
        Find<Button>(form, "btnSave").PerformClick();

        // A successful save closes the form with OK.
        Assert.Equal(DialogResult.OK, form.DialogResult);
        var saved = new SettingsService();
        Assert.Equal(42, saved.Settings.MaxHistoryItems);
        Assert.Equal(ThemeType.Dark, saved.Settings.CurrentTheme);
        Assert.False(saved.ShouldShowConfirmation(ConfirmationType.ClearHistory));
        Assert.True(saved.ShouldShowConfirmation(ConfirmationType.ExitApplication));
        Assert.Equal("dark", app.ThemeManager.CurrentTheme!.Id);
        Assert.True(app.MaterialThemeManager.IsDarkTheme);
        // ApplySettings registrou o novo atalho
        Ui.Press("ctrl+alt+j");
        Assert.True(Ui.PumpUntil(() => statuses.Contains("Processando OCR...")));
    }

    [Fact]
    public void SavedOCRLanguageIsTheOneTheNextOCRUses()
    {
        Ui.InstallLanguage("eng");
        Ui.InstallLanguage("por");
        var settings = new SettingsService();
        settings.Settings.OCRLanguages = "eng";
        settings.SaveSettings();
        var image = Ui.TextImage("Invoice ação 12", "acao.png");

        using var app = new ApplicationController();
        string? text = null;
        app.OnOCRTextExtracted += t => text = t;
        using var form = new SettingsForm(app.Settings, app.Localization, app);
        form.Show();
        Find<TextBox>(form, "settings.ocr_languages_label").Text = "por";
        Find<Button>(form, "btnSave").PerformClick();

        var ocr = app.ProcessFileOCRAsync(image);
        // OCR gets up to 20 seconds and must succeed before the text is checked.
        Assert.True(Ui.PumpUntil(() => ocr.IsCompleted, 20000) && ocr.Result);
        // Só o português lê o "ç" e o "ã"
        Assert.Contains("ação", text);
    }

    [Fact]
    public void CancelLeavesTheSettingsFileUnchanged()
    {
        using var app = new ApplicationController();
        var before = File.ReadAllText(SettingsPath);
        using var form = new SettingsForm(app.Settings, app.Localization, app);
        form.Show();
        Find<NumericUpDown>(form, "settings.max_history_items").Value = 7;
        Find<CheckBox>(form, "settings.confirm_exit_app").Checked = false;
        Find<Button>(form, "btnCancel").PerformClick();

        Assert.Equal(DialogResult.Cancel, form.DialogResult);
        // Compared as raw text, so even a rewrite with equal values would fail.
        Assert.Equal(before, File.ReadAllText(SettingsPath));
    }
}

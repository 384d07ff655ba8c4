/*
 * Checks LocalizationService in three ways. Every shipped language file must cover all English
 * keys and really translate. A language whose file is missing must fall back to English and save
 * that choice. With no saved choice, the language must follow the thread's UI culture.
 */
using System.Globalization;
using System.Reflection;
using OCRNotesTray.Services;
using Xunit;

namespace OCRNotesTray.Tests;

public class LocalizationTests
{
    [Fact]
    public void EachShippedLanguageHasEveryEnglishKeyAndTranslatesTheMenu()
    {
        var localization = new LocalizationService();
        // The private English table is fetched by reflection to get the full key list.
        var english = (Dictionary<string, string>)typeof(LocalizationService)
            .GetMethod("GetDefaultEnglishTranslations", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(localization, null)!;

        foreach (var code in new[] { "pt", "es", "fr", "zh", "ru" })
        {
            Assert.True(localization.SetLanguage(code), code);
            // Um arquivo carregado substitui a tabela inteira: a chave que faltar aparece como [chave]
            Assert.All(english.Keys, key => Assert.NotEqual($"[{key}]", localization.GetString(key)));
            // A value that differs from English proves the file was loaded and not the built-in
            // table.
            Assert.NotEqual(english["tray.select_area"], localization.GetString("tray.select_area"));
        }
    }

    [Fact]
    public void LanguageWhoseFileIsMissingIsRecordedAndSavedAsTheEnglishShown()
    {
        var french = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization", "fr.json");
        // The file is renamed out of the way and put back in finally, even when an assertion
        // fails.
        File.Move(french, french + ".off");
        try
        {
            var localization = new LocalizationService(new SettingsService());
            localization.SetLanguage("fr");
            Assert.Equal("en", localization.CurrentLanguage);
            // A new SettingsService reads the file, so this shows that en was saved.
            Assert.Equal("en", new SettingsService().Settings.InterfaceLanguage);
        }
        finally
        {
            File.Move(french + ".off", french);
        }
    }

    [Fact]
    public void FirstStartFollowsTheDisplayLanguageNotTheRegionalFormat()
    {
        var thread = Thread.CurrentThread;
        var (culture, uiCulture) = (thread.CurrentCulture, thread.CurrentUICulture);
        // The regional format is French and the display language Spanish; the expected es shows
        // which one is followed.
        thread.CurrentCulture = new CultureInfo("fr-FR");
        thread.CurrentUICulture = new CultureInfo("es-ES");
        try
        {
            Assert.Equal("es", new LocalizationService().CurrentLanguage);
        }
        finally
        {
            (thread.CurrentCulture, thread.CurrentUICulture) = (culture, uiCulture);
        }
    }
}

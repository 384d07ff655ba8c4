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
        var english = (Dictionary<string, string>)typeof(LocalizationService)
            .GetMethod("GetDefaultEnglishTranslations", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(localization, null)!;

        foreach (var code in new[] { "pt", "es", "fr", "zh", "ru" })
        {
            Assert.True(localization.SetLanguage(code), code);
            // Um arquivo carregado substitui a tabela inteira: a chave que faltar aparece como [chave]
            Assert.All(english.Keys, key => Assert.NotEqual($"[{key}]", localization.GetString(key)));
            Assert.NotEqual(english["tray.select_area"], localization.GetString("tray.select_area"));
        }
    }
}

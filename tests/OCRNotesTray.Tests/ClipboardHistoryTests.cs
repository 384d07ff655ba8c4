using OCRNotesTray.Controllers;
using OCRNotesTray.Services;
using Xunit;

namespace OCRNotesTray.Tests;

public class ClipboardHistoryTests
{
    [Fact]
    public void ReusedThenRemovedItemStaysRemovedAfterARestart()
    {
        using (var clipboard = new ClipboardController())
        {
            Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
            clipboard.AddToHistory("remover depois", "Windows");
            var item = clipboard.History.First(i => i.Content == "remover depois");
            Ui.PumpUntil(() => false, 500); // gravado no banco
            clipboard.CopyHistoryItemToClipboard(item); // reusado pelo menu: novo horário só na memória
            clipboard.RemoveHistoryItem(item.Timestamp, item.Content);
            Ui.PumpUntil(() => false, 500);
        }

        using var database = new DatabaseService();
        Assert.DoesNotContain(database.GetClipboardHistoryAsync(500).Result, e => e.Content == "remover depois");
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]
    public void OCRTextEntersTheHistoryOnceOnlyWhenSetTo(bool addToHistory, int expected)
    {
        Ui.InstallLanguage("eng");
        var settings = new SettingsService();
        settings.Settings.OCRLanguages = "eng";
        settings.Settings.OCRAddToHistory = addToHistory;
        settings.SaveSettings();
        var word = addToHistory ? "ALPHA" : "BRAVO";
        var image = Ui.TextImage(word, word + ".png");

        using var app = new ApplicationController();
        Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
        var ocr = app.ProcessFileOCRAsync(image);
        Assert.True(Ui.PumpUntil(() => ocr.IsCompleted, 20000) && ocr.Result);
        Ui.PumpUntil(() => false, 500);

        Assert.Equal(expected, app.ClipboardHistory.Count(i => i.Content.Contains(word)));
    }
}

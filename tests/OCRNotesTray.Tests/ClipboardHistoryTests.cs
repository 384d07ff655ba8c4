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

    [Fact]
    public void HistoryCanBeReadWhileAnotherThreadReordersIt()
    {
        using var clipboard = new ClipboardController();
        Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
        clipboard.AddToHistory("primeiro", "Windows");
        clipboard.AddToHistory("segundo", "Windows");
        var items = clipboard.History.Take(2).ToList();

        var reorder = Task.Run(() => { for (var i = 0; i < 2000; i++) clipboard.MoveItemToTop(items[i % 2]); });
        while (!reorder.IsCompleted)
            Assert.All(clipboard.History, item => Assert.NotNull(item.Content));
        reorder.Wait();
        Ui.PumpUntil(() => false, 500); // gravado no banco
    }

    [Fact]
    public void ADisposedOCRControllerNoLongerReadsCopiedImages()
    {
        var settings = new SettingsService();
        settings.Settings.EnableAutoOCR = true;
        using var clipboard = new ClipboardController();
        Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
        var seen = new List<string>();
        var ocr = new OCRController(settings, clipboard);
        ocr.OnOCRStatusChanged += seen.Add;
        ocr.OnOCRError += (message, ex) => seen.Add(message);
        ocr.Dispose();

        clipboard.StartMonitoring();
        System.Windows.Forms.Clipboard.SetImage(new System.Drawing.Bitmap(40, 20));
        Ui.PumpUntil(() => seen.Count > 0, 3000);
        Assert.Empty(seen);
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

/*
 * Exercises the clipboard history of ClipboardController and ApplicationController against the
 * real database. A reused entry that is then removed must stay gone for a new reader, concurrent
 * reordering must not break readers, a disposed OCRController must ignore copied images, and OCR
 * text must enter history once or not at all, as set. ClipboardHistoryFormTests drives the history
 * window on the UI thread to read the status shown after a note is sent to a connected phone. Most
 * tests wait a fixed time after creating a controller so loading and database writes finish before
 * the assertions.
 */
using System.Windows.Forms;
using OCRNotesTray.Controllers;
using OCRNotesTray.Forms;
using OCRNotesTray.Services;
using Xunit;

namespace OCRNotesTray.Tests;

public class ClipboardHistoryTests
{
    [Fact]
    public void ReusedThenRemovedItemStaysRemovedAfterARestart()
    {
        // The inner block disposes the controller before the database is read, so the check sees
        // what was stored rather than what was in memory.
        using (var clipboard = new ClipboardController())
        {
            Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
            clipboard.AddToHistory("remover depois", "Windows");
            var item = clipboard.History.First(i => i.Content == "remover depois");
            Ui.PumpUntil(() => false, 500); // gravado no banco
            clipboard.CopyHistoryItemToClipboard(item); // reusado pelo menu: novo horário só na memória
            // Removal is keyed by the item's current timestamp and content, and it must still find
            // the stored row after the reuse.
            clipboard.RemoveHistoryItem(item.Timestamp, item.Content);
            Ui.PumpUntil(() => false, 500);
        }

        using var database = new DatabaseService();
        // Reads up to 500 stored entries; the removed text must not be among them.
        Assert.DoesNotContain(database.GetClipboardHistoryAsync(500).Result, e => e.Content == "remover depois");
    }

    [Fact]
    public void HistoryCanBeReadWhileAnotherThreadReordersIt()
    {
        using var clipboard = new ClipboardController();
        Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
        clipboard.AddToHistory("primeiro", "Windows");
        clipboard.AddToHistory("segundo", "Windows");
        // ToList copies the two references, so the moves below cannot change which two items are
        // alternated.
        var items = clipboard.History.Take(2).ToList();

        // Even iterations move the first item and odd ones the second, 2000 moves in all, racing
        // the reads below.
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
        // Passed straight to the controller below and never saved.
        settings.Settings.EnableAutoOCR = true;
        using var clipboard = new ClipboardController();
        Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
        var seen = new List<string>();
        var ocr = new OCRController(settings, clipboard);
        ocr.OnOCRStatusChanged += seen.Add;
        ocr.OnOCRError += (message, ex) => seen.Add(message);
        // Disposed before monitoring starts, so any status or error seen afterwards would come
        // from a handler that outlived disposal.
        ocr.Dispose();

        clipboard.StartMonitoring();
        System.Windows.Forms.Clipboard.SetImage(new System.Drawing.Bitmap(40, 20));
        // Waits up to 3 seconds for any event, and none may arrive.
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
        // Each case uses its own word so an entry left in the database by the other case is not
        // counted; for true, exactly one ALPHA entry shows there is no duplicate, and for false
        // there must be no BRAVO entry.
        var word = addToHistory ? "ALPHA" : "BRAVO";
        var image = Ui.TextImage(word, word + ".png");

        using var app = new ApplicationController();
        Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
        var ocr = app.ProcessFileOCRAsync(image);
        // OCR gets up to 20 seconds and must report success.
        Assert.True(Ui.PumpUntil(() => ocr.IsCompleted, 20000) && ocr.Result);
        Ui.PumpUntil(() => false, 500);

        Assert.Equal(expected, app.ClipboardHistory.Count(i => i.Content.Contains(word)));
    }
}

public class ClipboardHistoryFormTests
{
    /// <summary>
    /// Reads a private instance field by name through reflection; with a wrong name GetField
    /// returns null and the GetValue call throws.
    /// </summary>
    private static T Field<T>(object form, string name) =>
        (T)form.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(form)!;

    [Fact]
    public void NoteSentToThePhoneLeavesTheSuccessStatus()
    {
        using var app = new ApplicationController();
        Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
        using var phone = PhoneClient.Connect(app);
        phone.Send("{\"Type\":\"ClipboardSync\",\"Content\":\"volta ao telefone\"}");
        Assert.True(Ui.PumpUntil(() => app.ClipboardHistory.Any(i => i.Content == "volta ao telefone")));

        // No thread da interface, onde o Mono põe a continuação do envio, como no programa
        var status = (string)TestEnvironment.UiControl.Invoke(new Func<string>(() =>
        {
            using var history = new ClipboardHistoryForm();
            history.SetApplicationController(app);
            history.Show();
            // Selecting the first row gives the send button an item to send.
            Field<ListView>(history, "listViewHistory").Items[0].Selected = true;
            // O usuário fecha o aviso de sucesso
            using var closer = new System.Windows.Forms.Timer { Interval = 200 };
            // Every 200 ms looks for an open form titled Sucesso and closes it, as the user would.
            closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Sucesso")?.Close();
            closer.Start();
            Field<Button>(history, "btnSendToAndroid").PerformClick();
            var label = Field<Label>(history, "lblStatus");
            // Waits up to 3 seconds for the label to switch to the success mark; the text is then
            // compared outside the Invoke.
            Ui.PumpUntil(() => label.Text.StartsWith("✅", StringComparison.Ordinal), 3000);
            return label.Text;
        }));
        Assert.Equal("✅ Enviado para Android com sucesso!", status);
        app.StopServer();
    }
}

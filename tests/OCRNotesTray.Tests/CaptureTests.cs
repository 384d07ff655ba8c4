using System.Drawing;
using System.Windows.Forms;
using OCRNotesTray.Forms;
using OCRNotesTray.Services;
using Xunit;

namespace OCRNotesTray.Tests;

public class CaptureTests
{
    [Fact]
    public void CaptureAreaReturnsThePixelsOnTheScreen()
    {
        using var window = new Form
        {
            FormBorderStyle = FormBorderStyle.None,
            StartPosition = FormStartPosition.Manual,
            Bounds = new Rectangle(100, 100, 200, 120),
            BackColor = Color.FromArgb(200, 30, 60)
        };
        window.Show();
        Ui.PumpUntil(() => false, 500);

        var capture = new ScreenCaptureService().CaptureArea(new Rectangle(150, 130, 60, 40));

        Assert.Equal(new Size(60, 40), capture.Image!.Size);
        var bitmap = (Bitmap)capture.Image;
        Assert.Equal(Color.FromArgb(200, 30, 60).ToArgb(), bitmap.GetPixel(30, 20).ToArgb());
    }
}

public class NotificationThreadTests
{
    [Fact]
    public void NoticeFromAWorkerThreadIsAFormOfTheUiThread()
    {
        Task.Run(() => NotificationService.ShowInfo("aviso do trabalho", 1000)).Wait();

        NotificationForm? notice = null;
        Assert.True(Ui.PumpUntil(() => (notice = Application.OpenForms.OfType<NotificationForm>()
            .FirstOrDefault(f => f.Controls[0].Text.Contains("aviso do trabalho"))) != null));
        // Um aviso de outro thread de interface faria o overlay de seleção nascer e morrer com ele
        Assert.Same(TestEnvironment.UiThread, notice!.Invoke(new Func<Thread>(() => Thread.CurrentThread)));
    }
}

public class CaptureHistoryAndEditorTests
{
    private static Bitmap WhiteImage(int width, int height)
    {
        var image = new Bitmap(width, height);
        using (var g = Graphics.FromImage(image))
            g.Clear(Color.White);
        return image;
    }

    [Fact]
    public async Task StoredCaptureIsLoadedBackByTheNextStart()
    {
        var image = WhiteImage(64, 32);
        image.SetPixel(10, 5, Color.FromArgb(255, 0, 128, 0));
        var capture = new OCRNotesTray.Models.ScreenCapture { Image = image, CaptureArea = new Rectangle(5, 6, 64, 32) };

        using (var history = new CaptureHistoryService())
            await history.AddCaptureAsync(capture);

        using var restarted = new CaptureHistoryService();
        var loaded = restarted.GetRecentCaptures(50).Single(c => c.Id == capture.Id);
        Assert.Equal(new Size(64, 32), loaded.Image!.Size);
        Assert.Equal(Color.FromArgb(255, 0, 128, 0).ToArgb(), ((Bitmap)loaded.Image).GetPixel(10, 5).ToArgb());
        Assert.Equal(new Rectangle(5, 6, 64, 32), loaded.CaptureArea);
    }

    [Fact]
    public async Task CapturesSavedTogetherAreAllStored()
    {
        var captures = Enumerable.Range(0, 30).Select(_ => new OCRNotesTray.Models.ScreenCapture { Image = WhiteImage(16, 16) }).ToList();
        using (var history = new CaptureHistoryService())
            await Task.WhenAll(captures.Select(history.AddCaptureAsync));

        using var restarted = new CaptureHistoryService();
        Assert.All(captures, c => Assert.NotNull(restarted.GetCaptureById(c.Id)));
    }

    [Fact]
    public async Task CaptureInUseStaysUsableWhileNewerOnesAreTrimmedAndAfterItIsRemoved()
    {
        using var history = new CaptureHistoryService();
        var inUse = new OCRNotesTray.Models.ScreenCapture { Image = WhiteImage(16, 16) };
        await history.AddCaptureAsync(inUse);
        history.AddActiveReference(inUse.Id); // aberta num editor
        for (var i = 0; i < 50; i++)
            await history.AddCaptureAsync(new OCRNotesTray.Models.ScreenCapture { Image = WhiteImage(16, 16) });

        Assert.Equal(50, history.GetRecentCaptures(100).Count);
        Assert.Contains(inUse, history.GetRecentCaptures(100));

        await history.RemoveCaptureAsync(inUse.Id);
        Assert.Equal(new Size(16, 16), inUse.Image!.Size);
    }

    private static object? Call(object target, string method, params object?[] args) =>
        target.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.Invoke(target, args);

    [Fact]
    public void ToolKeyChangesWhatTheDragDrawsAndUndoRemovesIt()
    {
        var capture = new OCRNotesTray.Models.ScreenCapture { Image = WhiteImage(200, 100) };
        using var editor = new OCRNotesTray.Forms.FloatingImageEditor(capture);
        Bitmap Edited() => (Bitmap)editor.GetType().GetField("_editableImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(editor)!;
        var white = Color.White.ToArgb();

        Call(editor, "OnMainKeyDown", null, new KeyEventArgs(Keys.R));
        Call(editor, "OnCanvasMouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
        Call(editor, "OnCanvasMouseMove", null, new MouseEventArgs(MouseButtons.Left, 0, 120, 80, 0));
        Call(editor, "OnCanvasMouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, 120, 80, 0));

        // Um retângulo de (20,20) a (120,80): a borda esquerda pintada, o meio (na diagonal) não
        Assert.NotEqual(white, Edited().GetPixel(20, 50).ToArgb());
        Assert.Equal(white, Edited().GetPixel(70, 50).ToArgb());

        Call(editor, "OnMainKeyDown", null, new KeyEventArgs(Keys.Control | Keys.Z));
        Assert.Equal(white, Edited().GetPixel(20, 50).ToArgb());
    }
}

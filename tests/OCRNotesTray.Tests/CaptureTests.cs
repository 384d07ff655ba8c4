/*
 * UI tests for screen capture, notifications, the capture history store, the image editor and its
 * floating toolbars, the selection overlay and the capture toolbar. Most build the real forms and
 * services, reach private handlers and fields by reflection, and feed them synthetic key and mouse
 * events. History tests open a second CaptureHistoryService that stands for a restart and must
 * read back what the first one stored. Several tests show windows and read real screen pixels, so
 * they need a live display.
 */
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

        // The image size follows the requested rectangle, not the window's.
        Assert.Equal(new Size(60, 40), capture.Image!.Size);
        var bitmap = (Bitmap)capture.Image;
        // Pixel (30,20) of the capture is screen point (180,150), which lies inside the window's
        // area of 100..300 by 100..220.
        Assert.Equal(Color.FromArgb(200, 30, 60).ToArgb(), bitmap.GetPixel(30, 20).ToArgb());
    }
}

public class NotificationThreadTests
{
    [Fact]
    public void NoticeFromAWorkerThreadIsAFormOfTheUiThread()
    {
        // ShowInfo is called on a thread-pool thread, and Wait only ensures that the call has
        // returned.
        Task.Run(() => NotificationService.ShowInfo("aviso do trabalho", 1000)).Wait();

        NotificationForm? notice = null;
        // A lista de formulários abertos é lida no thread da interface, que a altera
        Assert.True(Ui.PumpUntil(() => (notice = (NotificationForm?)TestEnvironment.UiControl.Invoke(new Func<NotificationForm?>(() => Application.OpenForms.OfType<NotificationForm>()
            .FirstOrDefault(f => f.Controls[0].Text.Contains("aviso do trabalho"))))) != null));
        // Um aviso de outro thread de interface faria o overlay de seleção nascer e morrer com ele
        Assert.Same(TestEnvironment.UiThread, notice!.Invoke(new Func<Thread>(() => Thread.CurrentThread)));
    }
}

public class CaptureHistoryAndEditorTests
{
    /// <summary>
    /// All-white bitmap, so any drawn pixel shows up as non-white.
    /// </summary>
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
        // One green pixel marks the image, so the reloaded bitmap can be checked pixel for pixel.
        image.SetPixel(10, 5, Color.FromArgb(255, 0, 128, 0));
        var capture = new OCRNotesTray.Models.ScreenCapture { Image = image, CaptureArea = new Rectangle(5, 6, 64, 32) };

        // The first instance is disposed before the second opens, so the data is read by a
        // separate instance, as at the next start.
        using (var history = new CaptureHistoryService())
            await history.AddCaptureAsync(capture);

        using var restarted = new CaptureHistoryService();
        // The capture must be among the 50 most recent, and Single also fails on a duplicate.
        var loaded = restarted.GetRecentCaptures(50).Single(c => c.Id == capture.Id);
        Assert.Equal(new Size(64, 32), loaded.Image!.Size);
        Assert.Equal(Color.FromArgb(255, 0, 128, 0).ToArgb(), ((Bitmap)loaded.Image).GetPixel(10, 5).ToArgb());
        // The capture area must be stored alongside the image.
        Assert.Equal(new Rectangle(5, 6, 64, 32), loaded.CaptureArea);
    }

    [Fact]
    public async Task OCROnACaptureLeavesNoFileInTheTempFolder()
    {
        Ui.InstallLanguage("eng");
        var capture = new OCRNotesTray.Models.ScreenCapture { Image = Image.FromFile(Ui.TextImage("TEMP", "temp.png")) };
        using var app = new OCRNotesTray.Controllers.ApplicationController();
        Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
        // Lists the empty tmp*.tmp files in the temp folder. The set taken before the OCR is
        // subtracted, so files left by other processes do not count.
        string[] Empty() => Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp").Where(f => new FileInfo(f).Length == 0).ToArray();
        var before = Empty();

        Assert.True(await app.PerformOCROnScreenCapture(capture));
        Assert.Empty(Empty().Except(before));
        Ui.PumpUntil(() => false, 500); // gravado no banco
    }

    [Fact]
    public async Task CapturesSavedTogetherAreAllStored()
    {
        // 30 captures are added concurrently through Task.WhenAll, and each must be found by id
        // after reopening, so no concurrent write may be lost.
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
        // 50 newer captures bring the total to 51. The assertions expect 50 kept with the
        // referenced one still among them, so one unreferenced capture is trimmed instead.
        for (var i = 0; i < 50; i++)
            await history.AddCaptureAsync(new OCRNotesTray.Models.ScreenCapture { Image = WhiteImage(16, 16) });

        Assert.Equal(50, history.GetRecentCaptures(100).Count);
        Assert.Contains(inUse, history.GetRecentCaptures(100));

        // After removal the object's image must still be readable, because an editor still holds
        // it.
        await history.RemoveCaptureAsync(inUse.Id);
        Assert.Equal(new Size(16, 16), inUse.Image!.Size);
    }

    /// <summary>
    /// Invokes a private instance method declared on the target's own type, looked up by name; it
    /// throws if no such method exists.
    /// </summary>
    private static object? Call(object target, string method, params object?[] args) =>
        target.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly)!.Invoke(target, args);

    [Fact]
    public void ToolKeyChangesWhatTheDragDrawsAndUndoRemovesIt()
    {
        var capture = new OCRNotesTray.Models.ScreenCapture { Image = WhiteImage(200, 100) };
        using var editor = new OCRNotesTray.Forms.FloatingImageEditor(capture);
        // Reads the private _editableImage on every call, so later edits are seen.
        Bitmap Edited() => (Bitmap)editor.GetType().GetField("_editableImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(editor)!;
        var white = Color.White.ToArgb();

        // R is the tool key under test. A left drag from (20,20) to (120,80) follows as mouse
        // down, move and up.
        Call(editor, "OnMainKeyDown", null, new KeyEventArgs(Keys.R));
        Call(editor, "OnCanvasMouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
        Call(editor, "OnCanvasMouseMove", null, new MouseEventArgs(MouseButtons.Left, 0, 120, 80, 0));
        Call(editor, "OnCanvasMouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, 120, 80, 0));

        // Um retângulo de (20,20) a (120,80): a borda esquerda pintada, o meio (na diagonal) não
        Assert.NotEqual(white, Edited().GetPixel(20, 50).ToArgb());
        Assert.Equal(white, Edited().GetPixel(70, 50).ToArgb());

        // Ctrl+Z must turn the edge pixel white again.
        Call(editor, "OnMainKeyDown", null, new KeyEventArgs(Keys.Control | Keys.Z));
        Assert.Equal(white, Edited().GetPixel(20, 50).ToArgb());
    }

    [Fact]
    public void CtrlShortcutPressedInTheToolbarReachesTheEditorAndKeepsTheTool()
    {
        var capture = new OCRNotesTray.Models.ScreenCapture { Image = WhiteImage(200, 100) };
        using var editor = new OCRNotesTray.Forms.FloatingImageEditor(capture);
        object Field(object target, string name) => target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(target)!;
        var toolbar = Field(editor, "_verticalToolbar");

        // A click without movement at (20,20) with the starting tool, which is expected below to
        // be Pen, leaves a mark that Ctrl+Z must remove.
        Call(editor, "OnCanvasMouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
        Call(editor, "OnCanvasMouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
        // Ctrl+Z goes through the vertical toolbar's key handler rather than the editor's and must
        // still undo the mark.
        Call(toolbar, "OnFormKeyDown", null, new KeyEventArgs(Keys.Control | Keys.Z));
        Assert.Equal(Color.White.ToArgb(), ((Bitmap)Field(editor, "_editableImage")).GetPixel(20, 20).ToArgb());

        // Ctrl+C copia; não troca a caneta pelo círculo
        Call(toolbar, "OnFormKeyDown", null, new KeyEventArgs(Keys.Control | Keys.C));
        Assert.Equal(OCRNotesTray.Models.DrawingTool.Pen, Field(editor, "_currentTool"));
    }

    [Fact]
    public void CtrlLetterInTheOtherToolToolbarsPicksNoToolAndIsPassedOnWhole()
    {
        // Ctrl+C in the top and editing toolbars must raise only OnKeyPressed, with the full key
        // including Control, and never OnToolSelected, so seen holds exactly two key values.
        using var top = new OCRNotesTray.Forms.FloatingToolbars.TopToolbarForm();
        using var editing = new OCRNotesTray.Forms.FloatingToolbars.CombinedEditingToolbar();
        var seen = new List<object>();
        top.OnToolSelected += tool => seen.Add(tool);
        top.OnKeyPressed += key => seen.Add(key);
        editing.OnToolSelected += tool => seen.Add(tool);
        editing.OnKeyPressed += key => seen.Add(key);

        Call(top, "OnFormKeyDown", null, new KeyEventArgs(Keys.Control | Keys.C));
        Call(editing, "OnFormKeyDown", null, new KeyEventArgs(Keys.Control | Keys.C));
        Assert.Equal(new object[] { Keys.Control | Keys.C, Keys.Control | Keys.C }, seen);
    }

    [Fact]
    public void ThicknessChangeIsAnnouncedOnce()
    {
        using var vertical = new OCRNotesTray.Forms.FloatingToolbars.VerticalDrawingToolbar();
        using var left = new OCRNotesTray.Forms.FloatingToolbars.LeftToolbarForm();
        var seen = new List<int>();
        vertical.OnThicknessChanged += seen.Add;
        left.OnThicknessChanged += seen.Add;

        // D5 on the vertical toolbar and SetThickness(7) on the left toolbar must each raise
        // OnThicknessChanged exactly once, giving [5, 7].
        Call(vertical, "OnFormKeyDown", null, new KeyEventArgs(Keys.D5));
        left.SetThickness(7);
        Assert.Equal(new[] { 5, 7 }, seen);
    }

    [Fact]
    public void EveryToolbarButtonLiesInsideItsToolbar()
    {
        using var editing = new OCRNotesTray.Forms.FloatingToolbars.CombinedEditingToolbar();
        using var processing = new OCRNotesTray.Forms.FloatingToolbars.CombinedProcessingToolbar();
        // Each control's Right edge must lie within 0..client width, so no button is clipped.
        foreach (var toolbar in new Form[] { editing, processing })
            Assert.All(toolbar.Controls.Cast<Control>(), button => Assert.InRange(button.Right, 0, toolbar.ClientSize.Width));
    }

    [Fact]
    public void SelectionBeingDraggedShowsTheWhiteLineInsideTheBlueBorder()
    {
        using var overlay = new AreaSelectionOverlay();
        // Drags from (100,100) to (300,200), then paints the overlay into a 400x300 bitmap.
        Call(overlay, "OnMouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));
        Call(overlay, "OnMouseMove", null, new MouseEventArgs(MouseButtons.Left, 0, 300, 200, 0));
        using var screen = new Bitmap(400, 300);
        using (var g = Graphics.FromImage(screen))
            Call(overlay, "OnPaint", null, new PaintEventArgs(g, new Rectangle(0, 0, 400, 300)));

        // A borda azul de 3 px cobre as colunas 99 a 101 e 299 a 301
        Assert.Equal(Color.White.ToArgb(), screen.GetPixel(102, 150).ToArgb());
        // Column 298 is just inside the right border, as 102 is just inside the left.
        Assert.Equal(Color.White.ToArgb(), screen.GetPixel(298, 150).ToArgb());
    }
}

public class CaptureToolbarTests
{
    [Fact]
    public void ToolbarShowsItsBorderAndTakesLetterKeysWhileAButtonHasFocus()
    {
        // The toolbar is built for a capture at (200,200) with size 100x60.
        var capture = new OCRNotesTray.Models.ScreenCapture { Image = new Bitmap(100, 60), CaptureArea = new Rectangle(200, 200, 100, 60) };
        var copied = false;
        using var toolbar = new CaptureToolbarForm(capture);
        toolbar.OnCopyRequested += c => copied = true;
        toolbar.Show();

        // Reads the one screen pixel 40 px below the toolbar's top-left corner, on its left edge,
        // where the border colour (80,80,80) is expected once the toolbar is shown.
        int Edge() => ((Bitmap)new ScreenCaptureService().CaptureArea(new Rectangle(toolbar.Left, toolbar.Top + 40, 1, 1)).Image!).GetPixel(0, 0).ToArgb();
        Assert.True(Ui.PumpUntil(() => Edge() == Color.FromArgb(80, 80, 80).ToArgb()));

        // Sem gerenciador de janelas o teclado do X vai para a janela sob o ponteiro
        System.Diagnostics.Process.Start("xdotool", $"mousemove {toolbar.Left + 20} {toolbar.Top + 45}")!.WaitForExit();
        Ui.Press("c"); // o botão Copiar tem o foco
        // OnCopyRequested setting copied shows that the letter key reached the toolbar while a
        // button had focus.
        Assert.True(Ui.PumpUntil(() => copied));
    }
}

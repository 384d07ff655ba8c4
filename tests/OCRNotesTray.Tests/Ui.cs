using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace OCRNotesTray.Tests;

/// <summary>
/// Ajudas para testes que passam pelo loop de mensagens e pelo X (Xvfb).
/// </summary>
public static class Ui
{
    /// <summary>
    /// Processa mensagens da interface até a condição valer ou o tempo acabar.
    /// </summary>
    public static bool PumpUntil(Func<bool> done, int timeoutMs = 5000)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < timeoutMs)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        return done();
    }

    /// <summary>
    /// Pressiona teclas no display X, como um usuário (xdotool).
    /// </summary>
    public static void Press(string keys) => Process.Start("xdotool", "key " + keys)!.WaitForExit();

    /// <summary>
    /// Grava uma imagem com o texto em preto sobre branco, para o OCR ler; devolve o caminho.
    /// </summary>
    public static string TextImage(string text, string fileName)
    {
        var path = Path.Combine(TestEnvironment.ConfigHome, fileName);
        using var bitmap = new Bitmap(500, 120);
        using var g = Graphics.FromImage(bitmap);
        using var font = new Font(FontFamily.GenericSansSerif, 36);
        g.Clear(Color.White);
        g.DrawString(text, font, Brushes.Black, 20, 20);
        bitmap.Save(path);
        return path;
    }

    /// <summary>
    /// Instala um idioma do Tesseract do Debian na pasta tessdata do programa.
    /// </summary>
    public static void InstallLanguage(string code)
    {
        var tessdata = Directory.CreateDirectory(Path.Combine(TestEnvironment.ConfigHome, "OCRNotesTray", "tessdata")).FullName;
        File.Copy($"/usr/share/tesseract-ocr/5/tessdata/{code}.traineddata", Path.Combine(tessdata, $"{code}.traineddata"), true);
    }
}

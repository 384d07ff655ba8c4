/*
 * Holds one screen capture in memory with its image, optional thumbnail and metadata. Width and
 * Height are derived from the image, and a thumbnail is produced on demand.
 */
using System;
using System.Drawing;
using OCRNotesTray.Services;

namespace OCRNotesTray.Models;

public class ScreenCapture
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public DateTime Timestamp { get; set; } = DateTime.Now;
    public Image? Image { get; set; }
    public Image? Thumbnail { get; set; }
    public Rectangle CaptureArea { get; set; }
    public int Width => Image?.Width ?? 0;
    public int Height => Image?.Height ?? 0;
    public long SizeInBytes { get; set; }
    public string? FilePath { get; set; }
    public string? ExtractedText { get; set; }
    public ScreenCaptureSource Source { get; set; }
    
    // Método para obter miniatura em tamanho específico
    public Image? GetThumbnail(int width = 48, int height = 48)
    {
        if (Thumbnail != null)
            return Thumbnail;
            
        // Se não temos miniatura salva, criar uma
        if (Image != null)
        {
            try
            {
                // Criar miniatura simples redimensionando a imagem original
                Thumbnail = new Bitmap(Image, new Size(width, height));
                return Thumbnail;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"⚠️ Erro ao criar miniatura: {ex.Message}");
            }
        }
        
        // Fallback: gerar miniatura genérica
        var bitmap = new Bitmap(width, height);
        using (var g = Graphics.FromImage(bitmap))
        using (var font = new Font("Segoe UI Emoji", 12))
        {
            g.Clear(Color.LightGray);
            // With the default 48×48 size, the inset is a 40×40 square at (4,4) and the emoji is
            // drawn at (12,12).
            g.FillRectangle(Brushes.DarkGray, 4, 4, width - 8, height - 8);
            g.DrawString("📸", font, Brushes.White, width/4, height/4);
        }
        return bitmap;
    }
    
    // Limpar recursos
    public void Dispose()
    {
        // Releases both images, including a thumbnail cached by GetThumbnail.
        Image?.Dispose();
        Thumbnail?.Dispose();
    }
}


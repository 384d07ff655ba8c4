/*
 * Converts between the in-memory ScreenCapture and a flat, storable record. FromScreenCapture
 * encodes the image and thumbnail as PNG byte arrays and splits the capture rectangle into four
 * integer columns. ToScreenCapture rebuilds Bitmaps and the Rectangle from those values. The two
 * directions share no state, so a round trip produces new image objects that the caller must
 * dispose.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing;
using System.IO;

namespace OCRNotesTray.Models;

public class CaptureEntity
{
    /// <summary>
    /// Primary key, copied from ScreenCapture.Id, which is a GUID string unless the caller replaced
    /// it.
    /// </summary>
    [Key]
    public string Id { get; set; } = string.Empty;
    public DateTime Timestamp { get; set; }
    public byte[]? ImageData { get; set; }
    public byte[]? ThumbnailData { get; set; }
    /// <summary>
    /// Width and Height are stored as read from the capture, which computes them from its Image, so
    /// they are 0 when no image was present. ToScreenCapture does not copy them back because
    /// ScreenCapture derives them again from the decoded image.
    /// </summary>
    public int Width { get; set; }
    public int Height { get; set; }
    public long SizeInBytes { get; set; }
    public string? FilePath { get; set; }
    public string? ExtractedText { get; set; }
    public ScreenCaptureSource Source { get; set; }
    
    // Salvar coordenadas da área de captura para poder gerar miniaturas
    public int CaptureAreaX { get; set; }
    public int CaptureAreaY { get; set; }  
    public int CaptureAreaWidth { get; set; }
    public int CaptureAreaHeight { get; set; }
    
    // Converter de ScreenCapture para CaptureEntity
    public static CaptureEntity FromScreenCapture(ScreenCapture capture)
    {
        var entity = new CaptureEntity
        {
            Id = capture.Id,
            Timestamp = capture.Timestamp,
            Width = capture.Width,
            Height = capture.Height,
            SizeInBytes = capture.SizeInBytes,
            FilePath = capture.FilePath,
            ExtractedText = capture.ExtractedText,
            Source = capture.Source,
            CaptureAreaX = capture.CaptureArea.X,
            CaptureAreaY = capture.CaptureArea.Y,
            CaptureAreaWidth = capture.CaptureArea.Width,
            CaptureAreaHeight = capture.CaptureArea.Height
        };

        // Converter imagem para bytes
        if (capture.Image != null)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    // The image is first redrawn into a new Bitmap and saved as PNG. If that
                    // throws, the catch below logs it and saves the original Image directly. An
                    // exception from that second attempt propagates to the caller.
                    using (var bitmap = new Bitmap(capture.Image))
                    {
                        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    entity.ImageData = ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao converter imagem para bytes: {ex.Message}");
                // Fallback: tentar salvar diretamente
                using (var ms = new MemoryStream())
                {
                    capture.Image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    entity.ImageData = ms.ToArray();
                }
            }
        }

        // Converter thumbnail para bytes
        if (capture.Thumbnail != null)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var thumbnailBitmap = new Bitmap(capture.Thumbnail))
                    {
                        thumbnailBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    entity.ThumbnailData = ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                // A failed thumbnail is only logged: ThumbnailData stays null and the entity is
                // still returned with its other fields filled.
                Console.WriteLine($"❌ Erro ao converter thumbnail para bytes: {ex.Message}");
            }
        }

        return entity;
    }
    
    // Converter de CaptureEntity para ScreenCapture
    public ScreenCapture ToScreenCapture()
    {
        var capture = new ScreenCapture
        {
            Id = Id,
            Timestamp = Timestamp,
            FilePath = FilePath,
            ExtractedText = ExtractedText,
            Source = Source,
            SizeInBytes = SizeInBytes,
            CaptureArea = new Rectangle(CaptureAreaX, CaptureAreaY, CaptureAreaWidth, CaptureAreaHeight)
        };

        // Converter dados de imagem de volta para Image
        if (ImageData != null)
        {
            using (var ms = new MemoryStream(ImageData))
            {
                // A Bitmap read from a stream needs that stream for its whole lifetime. It is
                // therefore copied into an independent Bitmap before the MemoryStream is disposed
                // at the end of the using block.
                var tempImage = new Bitmap(ms);
                capture.Image = new Bitmap(tempImage); // Criar uma cópia independente
                tempImage.Dispose(); // Limpar a imagem temporária
            }
        }

        // Converter dados do thumbnail de volta para Image
        if (ThumbnailData != null)
        {
            using (var ms = new MemoryStream(ThumbnailData))
            {
                var tempThumbnail = new Bitmap(ms);
                capture.Thumbnail = new Bitmap(tempThumbnail); // Criar uma cópia independente
                tempThumbnail.Dispose(); // Limpar o thumbnail temporário
            }
        }

        return capture;
    }
}

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using OCRNotesTray.Models;
using System.Windows.Forms;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Serviço responsável por capturar screenshots da tela
    /// </summary>
    public class ScreenCaptureService : IDisposable
    {
        private bool _disposed = false;
        /// <summary>
        /// Null when the service is built without history; it is stored but not used anywhere in
        /// this class.
        /// </summary>
        private readonly CaptureHistoryService? _historyService;

        // APIs do Windows para captura de tela
        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int width, int height);

        [DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("gdi32.dll")]
        private static extern bool BitBlt(IntPtr hDestDC, int x, int y, int width, int height, 
            IntPtr hSrcDC, int xSrc, int ySrc, uint dwRop);

        [DllImport("user32.dll")]
        private static extern bool ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// ROP code for a plain copy of source pixels into the destination.
        /// </summary>
        private const uint SRCCOPY = 0x00CC0020;

        // Eventos
        public event Action<ScreenCapture>? OnCaptureCompleted;
        public event Action<string>? OnCaptureError;

        /// <summary>
        /// Captura um monitor específico
        /// </summary>
        public ScreenCapture CaptureSpecificScreen(Screen? targetScreen = null)
        {
            // Throws if there is no primary screen, for example in a session with no display
            // attached.
            var screen = targetScreen ?? Screen.PrimaryScreen!;
            // Goes through CaptureArea, so OnCaptureCompleted fires for monitor captures too.
            return CaptureArea(screen.Bounds);
        }

        /// <summary>
        /// Captura o monitor onde está localizada uma janela específica
        /// </summary>
        public ScreenCapture CaptureScreenFromWindow(Form parentWindow)
        {
            var targetScreen = MultiMonitorHelper.GetScreenFromWindow(parentWindow);
            return CaptureSpecificScreen(targetScreen);
        }

        /// <summary>
        /// Obtém informações sobre todos os monitores disponíveis
        /// </summary>
        public (Screen screen, string displayName)[] GetAvailableScreens()
        {
            // Numbering follows the order of Screen.AllScreens, starting at 1, and may differ from
            // the numbers Windows shows in its display settings.
            return Screen.AllScreens.Select((screen, index) =>
            {
                var displayName = screen.Primary 
                    ? $"Monitor {index + 1} (Primário) - {screen.Bounds.Width}x{screen.Bounds.Height}"
                    : $"Monitor {index + 1} - {screen.Bounds.Width}x{screen.Bounds.Height}";
                
                return (screen, displayName);
            }).ToArray();
        }

        /// <summary>
        /// Construtor com injeção de dependência para integração com histórico
        /// </summary>
        public ScreenCaptureService(CaptureHistoryService? historyService = null)
        {
            _historyService = historyService;
            Console.WriteLine("📸 ScreenCaptureService: Serviço inicializado");
        }

        /// <summary>
        /// Captura a tela inteira (todos os monitores)
        /// </summary>
        public ScreenCapture CaptureFullScreen()
        {
            try
            {
                Console.WriteLine("📸 Capturando tela completa...");

                // Obtém os limites da tela virtual (todos os monitores)
                var virtualScreenBounds = GetVirtualScreenBounds();
                
                // Secondary monitors can have negative coordinates; BitBlt reads from them
                // directly through virtualScreenBounds.X and Y.
                var image = CaptureScreenArea(virtualScreenBounds);
                
                var capture = new ScreenCapture
                {
                    Image = image,
                    CaptureArea = virtualScreenBounds,
                    Source = ScreenCaptureSource.Manual,
                    SizeInBytes = GetImageSizeInBytes(image)
                };

                Console.WriteLine($"✅ Tela capturada: {virtualScreenBounds.Width}x{virtualScreenBounds.Height}");
                // The event gets the same object that is returned, so a handler that disposes the
                // image breaks the caller.
                OnCaptureCompleted?.Invoke(capture);
                return capture;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro na captura de tela: {ex.Message}");
                OnCaptureError?.Invoke(ex.Message);
                // Rethrown after notifying, so subscribers and the caller both see the failure.
                throw;
            }
        }

        /// <summary>
        /// Captura uma área específica da tela
        /// </summary>
        public ScreenCapture CaptureArea(Rectangle area)
        {
            try
            {
                Console.WriteLine($"📸 Capturando área: {area.Width}x{area.Height} em ({area.X}, {area.Y})");
                
                var image = CaptureScreenArea(area);
                
                var capture = new ScreenCapture
                {
                    Image = image,
                    CaptureArea = area,
                    Source = ScreenCaptureSource.Manual,
                    SizeInBytes = GetImageSizeInBytes(image)
                };

                Console.WriteLine($"✅ Área capturada com sucesso");
                OnCaptureCompleted?.Invoke(capture);
                return capture;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro na captura de área: {ex.Message}");
                OnCaptureError?.Invoke(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Captura uma área específica da tela usando GDI com melhor performance
        /// </summary>
        private Bitmap CaptureScreenArea(Rectangle area)
        {
            // Handles start at zero so the finally block frees only what was actually created.
            IntPtr desktopDC = IntPtr.Zero;
            IntPtr memoryDC = IntPtr.Zero;
            IntPtr bitmap = IntPtr.Zero;
            IntPtr oldBitmap = IntPtr.Zero;

            try
            {
                // Obtém o device context do desktop
                desktopDC = GetWindowDC(GetDesktopWindow());
                
                // Cria um device context compatível
                memoryDC = CreateCompatibleDC(desktopDC);
                
                // Cria um bitmap compatível
                bitmap = CreateCompatibleBitmap(desktopDC, area.Width, area.Height);
                
                // Seleciona o bitmap no device context
                oldBitmap = SelectObject(memoryDC, bitmap);
                
                // Copia a área da tela para o bitmap (BitBlt - método mais confiável)
                Console.WriteLine($"🎯 BitBlt: Capturando {area.Width}x{area.Height} de ({area.X}, {area.Y})");
                // The return value is ignored; on failure the bitmap keeps whatever contents it
                // was created with instead of raising an error.
                BitBlt(memoryDC, 0, 0, area.Width, area.Height, desktopDC, area.X, area.Y, SRCCOPY);
                
                // Converte o bitmap GDI para Image .NET (a imagem intermediária é liberada após a cópia)
                using var fromHbitmap = Image.FromHbitmap(bitmap);
                return new Bitmap(fromHbitmap);
            }
            finally
            {
                // Limpa os recursos GDI
                if (oldBitmap != IntPtr.Zero)
                    SelectObject(memoryDC, oldBitmap);
                    
                // The bitmap is deleted only after the original object is selected back, because
                // GDI cannot delete an object still selected into a DC.
                if (bitmap != IntPtr.Zero)
                    DeleteObject(bitmap);
                    
                if (memoryDC != IntPtr.Zero)
                    DeleteDC(memoryDC);
                    
                // Released with the same window handle used to obtain it, as GetWindowDC requires.
                if (desktopDC != IntPtr.Zero)
                    ReleaseDC(GetDesktopWindow(), desktopDC);
            }
        }

        /// <summary>
        /// Obtém os limites da tela virtual (todos os monitores)
        /// </summary>
        public static Rectangle GetVirtualScreenBounds()
        {
            // Starting from the extreme values makes the first screen set every bound; with no
            // screens the width and height would overflow.
            int minX = int.MaxValue;
            int minY = int.MaxValue;
            int maxX = int.MinValue;
            int maxY = int.MinValue;

            foreach (var screen in Screen.AllScreens)
            {
                minX = Math.Min(minX, screen.Bounds.Left);
                minY = Math.Min(minY, screen.Bounds.Top);
                maxX = Math.Max(maxX, screen.Bounds.Right);
                maxY = Math.Max(maxY, screen.Bounds.Bottom);
            }

            // Example: a 1920x1080 screen at (0,0) next to a 1280x1024 screen at (-1280,0) gives
            // (-1280,0,3200,1080).
            return new Rectangle(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Salva uma captura em arquivo
        /// </summary>
        public string SaveCapture(ScreenCapture capture, string? filePath = null)
        {
            try
            {
                // The name has one-second resolution, so two captures in the same second overwrite
                // each other.
                if (filePath == null)
                {
                    // Gera nome automático baseado na data/hora
                    var timestamp = capture.Timestamp.ToString("yyyy-MM-dd_HH-mm-ss");
                    var fileName = $"Screenshot_{timestamp}.png";
                    
                    // Salva na pasta de screenshots do usuário
                    var screenshotsFolder = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "OCRNotesTray",
                        "Screenshots"
                    );
                    
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(screenshotsFolder);
                    filePath = Path.Combine(screenshotsFolder, fileName);
                }

                capture.Image.Save(filePath, ImageFormat.Png);
                // Set only after a successful save, so FilePath never points to a file that failed
                // to write.
                capture.FilePath = filePath;
                
                Console.WriteLine($"💾 Captura salva: {Path.GetFileName(filePath)}");
                return filePath;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao salvar captura: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Copia uma captura para o clipboard
        /// </summary>
        public void CopyToClipboard(ScreenCapture capture)
        {
            try
            {
                // Requires an STA thread; other threads throw, and the exception is rethrown to
                // the caller.
                Clipboard.SetImage(capture.Image);
                Console.WriteLine($"📋 Captura copiada para clipboard");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao copiar para clipboard: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Cria uma miniatura da captura
        /// </summary>
        public Image CreateThumbnail(Image image, int width = 48, int height = 48)
        {
            try
            {
                // Scales to exactly width by height without keeping the aspect ratio, so a
                // 1920x1080 capture becomes a distorted 48x48.
                return new Bitmap(image, new Size(width, height));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao criar miniatura: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Obtém o tamanho da imagem em bytes (aproximado)
        /// </summary>
        private long GetImageSizeInBytes(Image image)
        {
            try
            {
                using var stream = new MemoryStream();
                image.Save(stream, ImageFormat.Png);
                // This is the encoded PNG size, not the in-memory size; for example a mostly plain
                // screen compresses far below width*height*4.
                return stream.Length;
            }
            catch
            {
                // Estimativa aproximada baseada nas dimensões
                return image.Width * image.Height * 4; // RGBA
            }
        }

        /// <summary>
        /// Verifica se um ponto está dentro do alcance da tela
        /// </summary>
        public static bool IsPointOnScreen(Point point)
        {
            // Rectangle.Contains excludes the right and bottom edges, so a point exactly on Right
            // or Bottom belongs to the next screen or none.
            return Screen.AllScreens.Any(screen => screen.Bounds.Contains(point));
        }

        /// <summary>
        /// Obtém a tela onde um ponto específico está localizado
        /// </summary>
        public static Screen? GetScreenFromPoint(Point point)
        {
            return Screen.AllScreens.FirstOrDefault(screen => screen.Bounds.Contains(point));
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // There is nothing to release; the GDI handles are freed inside each capture.
                _disposed = true;
                Console.WriteLine("🧹 ScreenCaptureService: Recursos liberados");
            }
        }
    }
} 

/*
 * Shows a borderless, topmost form over the whole virtual screen where the user drags a rectangle
 * with the left mouse button, and reports that rectangle in screen coordinates.
 * ShowSelectionOverlay waits 500 ms on a UI timer and captures the virtual screen through
 * CaptureScreenSafely, with up to three tries and a black bitmap if all fail. It then builds the
 * overlay, either on the first open form's thread or on the current one, gives it the screenshot
 * as its background and wires the callbacks. Mouse down, move and up keep the start point, end
 * point and normalized rectangle current, and OnPaint draws from them. A release at 10×10 pixels
 * or more closes the overlay and then raises OnAreaSelected. A smaller release or Escape raises
 * OnSelectionCancelled and closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OCRNotesTray.Forms
{
    /// <summary>
    /// Overlay para seleção de área da tela para OCR
    /// </summary>
    public class AreaSelectionOverlay : Form
    {
        /// <summary>
        /// True only between a left-button press and its release; it gates mouse-move updates and
        /// chooses between the selection and the instructions in OnPaint.
        /// </summary>
        private bool _isSelecting = false;
        /// <summary>
        /// Anchor of the drag; with _endPoint it is in the overlay's client coordinates, not screen
        /// coordinates.
        /// </summary>
        private Point _startPoint;
        private Point _endPoint;
        /// <summary>
        /// Kept normalized by UpdateSelectionRectangle, so width and height are never negative
        /// whichever way the drag goes.
        /// </summary>
        private Rectangle _selectionRectangle;
        /// <summary>
        /// Screenshot set by ShowSelectionOverlay before Show; while null, OnPaint draws no image
        /// and only the black back color shows. Disposed with the form.
        /// </summary>
        private Bitmap? _backgroundImage;

        /// <summary>
        /// Receives the rectangle already shifted into screen coordinates.
        /// </summary>
        public event Action<Rectangle>? OnAreaSelected;
        /// <summary>
        /// Raised on Escape and on a release below the 10-pixel minimum.
        /// </summary>
        public event Action? OnSelectionCancelled;

        public AreaSelectionOverlay()
        {
            // The form is sized and styled before any handler is attached.
            InitializeOverlay();
            SetupEventHandlers();
        }

        private void InitializeOverlay()
        {
            // Obter informações das telas
            var virtualScreen = SystemInformation.VirtualScreen;

            // Configurar form como overlay fullscreen
            FormBorderStyle = FormBorderStyle.None;
            // Manual placement makes Windows keep the Bounds set below instead of choosing its own
            // position.
            StartPosition = FormStartPosition.Manual;
            WindowState = FormWindowState.Normal;
            // The virtual screen can start at negative coordinates, e.g. (-1920, 0, 3840, 1080)
            // with a monitor left of the primary one.
            Bounds = virtualScreen; // Cobrir todas as telas
            TopMost = true;
            ShowInTaskbar = false;
            BackColor = Color.Black;
            
            // Configurar pintura própria com buffer duplo
            SetStyle(ControlStyles.UserPaint | 
                    ControlStyles.ResizeRedraw | 
                    ControlStyles.AllPaintingInWmPaint | 
                    ControlStyles.DoubleBuffer, true);
            
            // Definir cursor como crosshair
            Cursor = Cursors.Cross;

            Console.WriteLine($"🎯 AreaSelectionOverlay: Overlay inicializado na tela virtual: {virtualScreen}");
        }

        private void SetupEventHandlers()
        {
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            KeyDown += OnKeyDown;
            Paint += OnPaint;
        }

        /// <summary>
        /// Captura o background da tela
        /// </summary>
        private void CaptureBackground()
        {
            try
            {
                var bounds = Bounds;
                // Sized to the form's bounds, which equal the virtual screen set in
                // InitializeOverlay.
                _backgroundImage = new Bitmap(bounds.Width, bounds.Height);
                
                using (var graphics = Graphics.FromImage(_backgroundImage))
                {
                    graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size, CopyPixelOperation.SourceCopy);
                    Console.WriteLine("📸 Screenshot LIMPO capturado - sem transparências de janelas sobrepostas");
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged; nothing is raised to the caller.
                Console.WriteLine($"❌ Erro ao capturar background limpo: {ex.Message}");
            }
        }

        private void OnMouseDown(object? sender, MouseEventArgs e)
        {
            // Only the left button starts a drag; other buttons are ignored.
            if (e.Button == MouseButtons.Left)
            {
                _isSelecting = true;
                _startPoint = e.Location;
                _endPoint = e.Location;
                // A zero-size rectangle, so a repaint before the first move draws no border,
                // because OnPaint needs width and height above zero.
                _selectionRectangle = new Rectangle(_startPoint, Size.Empty);
                
                Console.WriteLine($"🎯 Início da seleção: {_startPoint}");
            }
        }

        private void OnMouseMove(object? sender, MouseEventArgs e)
        {
            // Moves without a drag in progress do nothing.
            if (_isSelecting)
            {
                _endPoint = e.Location;
                UpdateSelectionRectangle();
                // Invalidate only queues a repaint; OnPaint then reads the rectangle just updated.
                Invalidate(); // Redesenhar
            }
        }

        private void OnMouseUp(object? sender, MouseEventArgs e)
        {
            // A release of another button, or one with no preceding left press, is ignored.
            if (e.Button == MouseButtons.Left && _isSelecting)
            {
                _isSelecting = false;
                _endPoint = e.Location;
                UpdateSelectionRectangle();

                // Each side must reach 10 pixels, e.g. a 9×200 drag is treated as a cancel.
                if (_selectionRectangle.Width >= 10 && _selectionRectangle.Height >= 10)
                {
                    // Converter coordenadas do overlay para coordenadas globais da tela
                    // O overlay pode ter offset em relação à tela virtual
                    var globalRectangle = new Rectangle(
                        _selectionRectangle.X + this.Left,
                        _selectionRectangle.Y + this.Top,
                        _selectionRectangle.Width,
                        _selectionRectangle.Height
                    );

                    // Example: with the overlay at Left = -1920, Top = 0, a selection at (100, 50)
                    // becomes (-1820, 50) on the screen.
                    Console.WriteLine($"✅ Área selecionada (overlay): {_selectionRectangle}");
                    Console.WriteLine($"✅ Offset do overlay: Left={Left}, Top={Top}");
                    Console.WriteLine($"✅ Área global (tela): {globalRectangle}");
                    Console.WriteLine($"✅ Tela virtual: {SystemInformation.VirtualScreen}");
                    // The overlay closes, and the close reaches the screen, before the area is
                    // handed on, so the capture does not hold its border and size label.
                    Close();
                    Application.DoEvents();
                    OnAreaSelected?.Invoke(globalRectangle);
                }
                else
                {
                    Console.WriteLine("⚠\uFE0F Área muito pequena, cancelando seleção");
                    // Here the cancel event fires before Close, the reverse of the order used for
                    // a valid selection.
                    OnSelectionCancelled?.Invoke();
                    Close();
                }
            }
        }

        private void OnKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Console.WriteLine("❌ Seleção cancelada pelo usuário");
                OnSelectionCancelled?.Invoke();
                Close();
            }
        }

        private void UpdateSelectionRectangle()
        {
            // Example: start (300, 200) and end (100, 50) give x = 100, y = 50, width 200, height
            // 150.
            int x = Math.Min(_startPoint.X, _endPoint.X);
            int y = Math.Min(_startPoint.Y, _endPoint.Y);
            int width = Math.Abs(_endPoint.X - _startPoint.X);
            int height = Math.Abs(_endPoint.Y - _startPoint.Y);
            
            _selectionRectangle = new Rectangle(x, y, width, height);
        }

        private void OnPaint(object? sender, PaintEventArgs e)
        {
            // Drawing order matters: background, darkened copy, clear selection, borders, size
            // label, instructions; each later draw covers the earlier ones.
            var graphics = e.Graphics;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            
            // Desenhar background capturado com overlay escuro
            if (_backgroundImage != null)
            {
                // Desenhar a imagem de background
                graphics.DrawImage(_backgroundImage, 0, 0);
                
                // Criar overlay escuro semi-transparente
                var colorMatrix = new System.Drawing.Imaging.ColorMatrix
                {
                    Matrix33 = 1.0f, // Manter alpha
                    Matrix40 = -0.3f, // Escurecer R
                    Matrix41 = -0.3f, // Escurecer G  
                    Matrix42 = -0.3f  // Escurecer B
                };
                
                // A new ColorMatrix starts as identity, and row 4 is the translation row, so -0.3
                // is added to each of R, G and B, clamped at zero; a channel of 200 out of 255
                // drops to about 124.
                using var imageAttributes = new System.Drawing.Imaging.ImageAttributes();
                imageAttributes.SetColorMatrix(colorMatrix);
                
                // Redesenhar com overlay escuro
                graphics.DrawImage(_backgroundImage, 
                    new Rectangle(0, 0, _backgroundImage.Width, _backgroundImage.Height),
                    0, 0, _backgroundImage.Width, _backgroundImage.Height,
                    GraphicsUnit.Pixel, imageAttributes);
            }

            // Desenhar seleção se estiver selecionando
            if (_isSelecting && _selectionRectangle.Width > 0 && _selectionRectangle.Height > 0)
            {
                // Mostrar parte clara na área de seleção
                if (_backgroundImage != null)
                {
                    // The selection is cut to the bitmap's bounds; if it lies wholly outside, the
                    // intersection is empty and nothing is drawn.
                    var selectionClip = Rectangle.Intersect(_selectionRectangle, 
                        new Rectangle(0, 0, _backgroundImage.Width, _backgroundImage.Height));
                    
                    if (!selectionClip.IsEmpty)
                    {
                        // The same rectangle serves as source and destination, so the undarkened
                        // pixels land exactly where they were. This works because the form's
                        // client origin and the bitmap's origin are both the virtual screen's
                        // top-left corner.
                        graphics.DrawImage(_backgroundImage, selectionClip, selectionClip, GraphicsUnit.Pixel);
                    }
                }
                
                // Desenhar borda da seleção
                using var borderPen = new Pen(Color.FromArgb(0, 120, 215), 3);
                using var innerPen = new Pen(Color.White, 1);
                
                // Borda interna branca, 2 px para dentro: a azul de 3 px cobre 1 px de cada lado da sua linha
                graphics.DrawRectangle(innerPen, _selectionRectangle.X + 2, _selectionRectangle.Y + 2, 
                    _selectionRectangle.Width - 4, _selectionRectangle.Height - 4);
                
                // Borda externa azul
                graphics.DrawRectangle(borderPen, _selectionRectangle);
                
                // Mostrar informações da área
                var info = $"{_selectionRectangle.Width} x {_selectionRectangle.Height}";
                // Font and brushes are created on every paint and disposed at its end.
                var font = new Font("Segoe UI", 12, FontStyle.Bold);
                var textBrush = new SolidBrush(Color.White);
                var shadowBrush = new SolidBrush(Color.Black);
                
                var textSize = graphics.MeasureString(info, font);
                // The label sits 5 px right of the selection's left edge and its own height plus 5
                // px above its top; e.g. Y = 10 with a 22 px text height gives -17.
                var textPos = new PointF(_selectionRectangle.X + 5, _selectionRectangle.Y - textSize.Height - 5);
                
                // Se não couber acima, colocar dentro da seleção
                if (textPos.Y < 0)
                {
                    // In that case it moves inside the selection, 5 px below its top edge.
                    textPos.Y = _selectionRectangle.Y + 5;
                }
                
                // Sombra do texto
                graphics.DrawString(info, font, shadowBrush, textPos.X + 1, textPos.Y + 1);
                // Texto principal
                graphics.DrawString(info, font, textBrush, textPos);
                
                font.Dispose();
                textBrush.Dispose();
                shadowBrush.Dispose();
            }

            // Instruções na tela
            if (!_isSelecting)
            {
                // Shown whenever no drag is in progress, which is the state before the first
                // press.
                var instructions = "Clique e arraste para selecionar uma área\nPressione ESC para cancelar";
                var instructionsFont = new Font("Segoe UI", 14, FontStyle.Bold);
                var instructionsBrush = new SolidBrush(Color.White);
                var instructionsShadow = new SolidBrush(Color.Black);
                
                var instructionSize = graphics.MeasureString(instructions, instructionsFont);
                // Centered on the whole form, i.e. the middle of the virtual screen; with two
                // side-by-side monitors this falls on their shared edge.
                var instructionPos = new PointF(
                    (Width - instructionSize.Width) / 2,
                    (Height - instructionSize.Height) / 2
                );
                
                // The shadow is drawn first, offset 2 px, so the white text ends up on top.
                graphics.DrawString(instructions, instructionsFont, instructionsShadow, 
                    instructionPos.X + 2, instructionPos.Y + 2);
                graphics.DrawString(instructions, instructionsFont, instructionsBrush, instructionPos);
                
                instructionsFont.Dispose();
                instructionsBrush.Dispose();
                instructionsShadow.Dispose();
            }
        }

        /// <summary>
        /// Método estático para capturar área com overlay
        /// </summary>
        public static void ShowSelectionOverlay(Action<Rectangle> onAreaSelected, Action? onCancelled = null)
        {
            // Returns at once; the overlay and callbacks come later from the timer. This outer
            // catch only covers creating and starting the timer.
            try
            {
                Console.WriteLine("🎯 AreaSelectionOverlay: Iniciando seleção de área...");
                
                // PRIMEIRO: Tirar screenshot LIMPO da tela antes de criar o overlay
                // para evitar transparência das janelas ao fundo
                var timer = new System.Windows.Forms.Timer
                {
                    Interval = 500 // Esperar 500ms para o form principal se esconder
                };
                
                timer.Tick += (s, e) =>
                {
                    // Stopped and disposed first, so the handler runs only once.
                    timer.Stop();
                    timer.Dispose();
                    
                    try
                    {
                        // Capturar screenshot limpo AGORA com proteção contra travamento
                        var virtualScreen = SystemInformation.VirtualScreen;
                        Console.WriteLine($"📸 Capturando screenshot da área: {virtualScreen}");
                        
                        Bitmap? cleanScreenshot = null;
                        // At most three attempts, with a 100 ms Thread.Sleep after each failed one
                        // except the last; the sleep blocks the thread running the tick.
                        var maxRetries = 3;
                        var retryCount = 0;
                        
                        // Left either by the break after a successful capture or after the third
                        // failure.
                        while (cleanScreenshot == null && retryCount < maxRetries)
                        {
                            try
                            {
                                // Capturar com timeout e verificação de segurança
                                cleanScreenshot = CaptureScreenSafely(virtualScreen);
                                Console.WriteLine($"✅ Screenshot capturado com sucesso na tentativa {retryCount + 1}");
                                break;
                            }
                            catch (Exception ex)
                            {
                                retryCount++;
                                Console.WriteLine($"⚠\uFE0F Tentativa {retryCount} de captura falhou: {ex.Message}");
                                
                                if (retryCount < maxRetries)
                                {
                                    System.Threading.Thread.Sleep(100); // Pequena pausa antes de tentar novamente
                                }
                            }
                        }
                        
                        // A black bitmap of the same size lets the overlay still open, and the
                        // reported coordinates stay correct because they come from the form's
                        // position.
                        if (cleanScreenshot == null)
                        {
                            Console.WriteLine("❌ Falha em todas as tentativas de captura, usando fallback");
                            // Fallback: criar um background preto
                            cleanScreenshot = new Bitmap(virtualScreen.Width, virtualScreen.Height);
                            using (var graphics = Graphics.FromImage(cleanScreenshot))
                            {
                                graphics.Clear(Color.Black);
                            }
                        }
                        
                        // AGORA criar o overlay com background limpo
                        if (Application.OpenForms.Count > 0)
                        {
                            // Invoke runs the lambda on the thread that owns this form's handle
                            // and blocks until it returns.
                            var mainForm = Application.OpenForms[0];
                            mainForm.Invoke(new Action(() =>
                            {
                                try
                                {
                                    var overlay = new AreaSelectionOverlay();
                                    // The overlay takes over the screenshot and disposes it in its
                                    // Dispose.
                                    overlay._backgroundImage = cleanScreenshot;
                                    overlay.OnAreaSelected += onAreaSelected;
                                    if (onCancelled != null)
                                    {
                                        overlay.OnSelectionCancelled += onCancelled;
                                    }
                                    
                                    // Show is modeless and returns at once; the overlay stays up
                                    // until a mouse release or Escape closes it.
                                    overlay.Show();
                                    overlay.BringToFront();
                                    // Focus is needed so the Escape key reaches the overlay's
                                    // KeyDown handler.
                                    overlay.Focus();
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine($"❌ Erro ao criar overlay: {ex.Message}");
                                    // A failure to build the overlay goes straight to the caller's
                                    // callback, since no overlay exists to raise the event.
                                    onCancelled?.Invoke();
                                }
                            }));
                        }
                        else
                        {
                            // With no open form, the same steps run on the thread executing the
                            // tick.
                            try
                            {
                                var overlay = new AreaSelectionOverlay();
                                overlay._backgroundImage = cleanScreenshot;
                                overlay.OnAreaSelected += onAreaSelected;
                                if (onCancelled != null)
                                {
                                    overlay.OnSelectionCancelled += onCancelled;
                                }
                                
                                overlay.Show();
                                overlay.BringToFront();
                                overlay.Focus();
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine($"❌ Erro ao criar overlay (fallback): {ex.Message}");
                                onCancelled?.Invoke();
                            }
                        }
                    }
                    catch (Exception timerEx)
                    {
                        Console.WriteLine($"❌ Erro no timer de seleção: {timerEx.Message}");
                        // Catches failures outside the inner blocks, such as creating the black
                        // fallback bitmap.
                        onCancelled?.Invoke();
                    }
                };
                
                // The first tick comes about 500 ms later and needs a running message loop on this
                // thread.
                timer.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro geral em ShowSelectionOverlay: {ex.Message}");
                onCancelled?.Invoke();
            }
        }

        /// <summary>
        /// Captura screenshot com proteção contra travamento e timeout
        /// </summary>
        private static Bitmap CaptureScreenSafely(Rectangle bounds)
        {
            // The bitmap is allocated on the calling thread; only the screen copy runs on a
            // thread-pool task.
            var bitmap = new Bitmap(bounds.Width, bounds.Height);
            
            // Usar timeout para evitar travamento
            var task = System.Threading.Tasks.Task.Run(() =>
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size, CopyPixelOperation.SourceCopy);
                }
            });
            
            // Aguardar no máximo 5 segundos
            try
            {
                // Wait returns false on timeout; if the copy itself failed, Wait throws an
                // AggregateException instead, and the catch below takes it as well.
                if (!task.Wait(5000))
                {
                    throw new TimeoutException("Captura de tela excedeu timeout de 5 segundos");
                }
            }
            catch
            {
                // Sem captura o bitmap não sai daqui: descartá-lo quando a cópia terminar de escrever nele
                task.ContinueWith(t => bitmap.Dispose());
                // Rethrows the timeout or the copy failure, which the retry loop in
                // ShowSelectionOverlay counts as one failed attempt.
                throw;
            }
            
            // On success the caller owns the bitmap.
            return bitmap;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the screenshot handed over by ShowSelectionOverlay.
                _backgroundImage?.Dispose();
            }
            // The base Dispose runs for both the disposing and the finalizer paths.
            base.Dispose(disposing);
        }
    }
}

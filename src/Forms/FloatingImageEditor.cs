/*
 * Shows a topmost window with an editable copy of a screen capture, plus two toolbar forms placed
 * beside it, or inside it when the capture fills the screen. Pen, highlighter, eraser and text
 * draw into the working bitmap. Rectangles, circles and arrows are rubber-banded on a transparent
 * preview layer and committed on mouse up. Each change is preceded by a snapshot on an undo stack
 * capped at 20, and every repaint composes bitmap and preview into a fresh display image. Save,
 * copy, OCR and recapture act on the working bitmap, and a successful copy writes it back into the
 * capture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OCRNotesTray.Forms.FloatingToolbars;
using OCRNotesTray.Models;
using OCRNotesTray.Services;

namespace OCRNotesTray.Forms
{
    /// <summary>
    /// Editor de imagem FLUTUANTE que aparece em cima da captura com ferramentas fora da área
    /// </summary>
    public class FloatingImageEditor : Form
    {
        #region Fields

        // Toolbar flutuante para ferramentas
        private VerticalDrawingToolbar _verticalToolbar;
        private HorizontalActionToolbar _horizontalToolbar;
        
        // Imagem da captura para editar
        private readonly ScreenCapture _capture;
        /// <summary>
        /// Working copy owned by the editor; undo and redo replace this reference and dispose the
        /// old bitmap, so no other code should keep hold of it.
        /// </summary>
        private Bitmap _editableImage;
        private PictureBox _imageCanvas;
        /// <summary>
        /// Bound to the current _editableImage and rebuilt whenever undo or redo swaps that bitmap,
        /// because it would otherwise keep targeting the disposed one.
        /// </summary>
        private Graphics _imageGraphics;
        private Color _currentColor = Color.Red;
        /// <summary>
        /// Pen width in pixels; it also sets the dot diameter and scales the text font size.
        /// </summary>
        private int _currentThickness = 3;
        private DrawingTool _currentTool = DrawingTool.Pen;

        // Sistema de histórico
        private Stack<Bitmap> _undoStack = new Stack<Bitmap>();
        /// <summary>
        /// Both stacks own their bitmaps: a pop hands ownership to _editableImage, and any
        /// discarded entry is disposed.
        /// </summary>
        private Stack<Bitmap> _redoStack = new Stack<Bitmap>();

        // Camada de preview para formas geométricas
        private Bitmap _previewLayer;
        /// <summary>
        /// Same size as the working image; it is cleared to transparent before each preview frame
        /// so only the current shape shows.
        /// </summary>
        private Graphics _previewGraphics;
        
        // Controle de preview para formas geométricas
        private bool _showPreview = false;
        /// <summary>
        /// Drag anchor and current end of a geometric shape in canvas pixels, which equal image
        /// pixels because the PictureBox draws unscaled from the top-left.
        /// </summary>
        private Point _previewStart;
        private Point _previewEnd;

        // Histórico service para referência
        private readonly CaptureHistoryService _historyService;

        // Controle de desenho
        private bool _isDrawing = false;
        /// <summary>
        /// Previous mouse position of a freehand stroke; each move draws a segment from here to the
        /// new point.
        /// </summary>
        private Point _lastPoint;

        /// <summary>
        /// Raised just before the editor closes itself on a recapture request.
        /// </summary>
        public event Action? RecaptureRequested;
        #endregion

        #region Constructor

        /// <summary>
        /// Construction shows the editor immediately, so callers need not call Show, and it throws
        /// InvalidOperationException when the capture has no image. The steps run in a fixed order:
        /// the image copy must exist before the canvas and preview layer are sized from it.
        /// Toolbars and canvas must exist before events are wired and the windows are positioned.
        /// </summary>
        public FloatingImageEditor(ScreenCapture capture, CaptureHistoryService? historyService = null)
        {
            _capture = capture ?? throw new ArgumentNullException(nameof(capture));
            _historyService = historyService;
            
            // Registrar captura como ativa para proteção contra exclusão
            _historyService?.AddActiveReference(_capture.Id);

            // Configurar janela principal para ser a área de edição
            InitializeMainWindow();

            // Criar toolbars flutuantes
            CreateToolbars();

            // Configurar canvas de edição
            SetupImageCanvas();

            // Configurar eventos
            SetupEventHandlers();
            
            // Salvar estado inicial
            SaveState();

            // Posicionar janelas
            PositionAllWindows();

            // Mostrar tudo
            ShowAllWindows();

            Console.WriteLine($"🎨 FloatingImageEditor: Editor flutuante criado para {capture.Id}");
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Sizes the borderless window to exactly the image dimensions so the docked canvas shows
        /// every pixel unscaled. Any failure, including a null capture image, is logged and
        /// rethrown wrapped in InvalidOperationException.
        /// </summary>
        private void InitializeMainWindow()
        {
            // Configurar como overlay sobre a tela
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            ShowInTaskbar = false;
            BackColor = Color.White; // Fundo branco para a imagem

            // Verificar se a imagem existe antes de criar a cópia
            try
            {
                Console.WriteLine($"🖼️ Verificando imagem da captura {_capture.Id}...");
                
                if (_capture.Image == null)
                {
                    Console.WriteLine($"❌ _capture.Image é null!");
                    throw new InvalidOperationException("A imagem da captura é null");
                }

                Console.WriteLine($"🖼️ Imagem válida: {_capture.Image.Width}x{_capture.Image.Height}");
                
                // Criar cópia da imagem para edição
                _editableImage = new Bitmap(_capture.Image);
                
                // DEFINIR TAMANHO ANTES de qualquer outra operação
                Size = new Size(_editableImage.Width, _editableImage.Height);
                
                Console.WriteLine($"✅ Cópia da imagem criada com sucesso: {Size}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao criar cópia da imagem: {ex.Message}");
                Console.WriteLine($"❌ Stack trace: {ex.StackTrace}");
                throw new InvalidOperationException("Não foi possível criar uma cópia da imagem para edição", ex);
            }

            Console.WriteLine($"🎨 Janela principal: {Width}x{Height} para imagem {_editableImage.Width}x{_editableImage.Height}");
        }

        /// <summary>
        /// Only creates and subscribes the toolbars; they are positioned and shown later, once the
        /// main window has its size.
        /// </summary>
        private void CreateToolbars()
        {
            // Criar toolbars fora da área de edição
            _verticalToolbar = new VerticalDrawingToolbar();
            _horizontalToolbar = new HorizontalActionToolbar();

            // Configurar eventos das toolbars
            _verticalToolbar.OnToolSelected += OnToolSelected;
            _verticalToolbar.OnThicknessChanged += OnThicknessChanged;
            _verticalToolbar.OnColorSelected += OnColorSelected;
            _verticalToolbar.OnKeyPressed += OnToolbarKeyPressed;

            _horizontalToolbar.OnUndoRequested += OnUndo;
            _horizontalToolbar.OnRedoRequested += OnRedo;
            _horizontalToolbar.OnSaveRequested += OnSave;
            _horizontalToolbar.OnCopyRequested += OnCopy;
            _horizontalToolbar.OnOCRRequested += OnOCR;
            _horizontalToolbar.OnRecaptureRequested += OnRecapture;
            _horizontalToolbar.OnCloseRequested += OnClose;
            
            Console.WriteLine($"🎨 Toolbars vertical/horizontal criadas com sucesso");
        }

        /// <summary>
        /// The canvas is docked to fill a window already sized to the image, and SizeMode Normal
        /// draws the image unscaled at the origin. That is what lets mouse coordinates be used
        /// directly as bitmap coordinates.
        /// </summary>
        private void SetupImageCanvas()
        {
            // Criar camada de preview para formas geométricas
            _previewLayer = new Bitmap(_editableImage.Width, _editableImage.Height);
            _previewGraphics = Graphics.FromImage(_previewLayer);
            _previewGraphics.SmoothingMode = SmoothingMode.AntiAlias;

            // Canvas que mostra a imagem
            _imageCanvas = new PictureBox
            {
                SizeMode = PictureBoxSizeMode.Normal,
                Size = new Size(_editableImage.Width, _editableImage.Height),
                Location = new Point(0, 0),
                BackColor = Color.White,
                Dock = DockStyle.Fill
            };

            // Graphics para editar a imagem
            _imageGraphics = Graphics.FromImage(_editableImage);
            _imageGraphics.SmoothingMode = SmoothingMode.AntiAlias;

            // Atualizar display inicial
            UpdateCanvasDisplay();

            // Adicionar canvas à janela
            Controls.Add(_imageCanvas);
            
            Console.WriteLine($"🖼️ Canvas configurado: {_editableImage.Width}x{_editableImage.Height}");
        }

        /// <summary>
        /// KeyPreview lets the form see keys before the focused canvas does. Moving the window
        /// re-runs toolbar placement, so the toolbars follow it.
        /// </summary>
        private void SetupEventHandlers()
        {
            // Eventos de mouse no canvas
            _imageCanvas.MouseDown += OnCanvasMouseDown;
            _imageCanvas.MouseMove += OnCanvasMouseMove;
            _imageCanvas.MouseUp += OnCanvasMouseUp;

            // Eventos de teclado na janela principal
            KeyPreview = true;
            KeyDown += OnMainKeyDown;

            // Eventos de janela
            LocationChanged += OnMainWindowMoved;
            FormClosing += OnMainWindowClosing;
            
            Console.WriteLine($"🔧 Event handlers configurados");
        }

        #endregion

        #region Window Positioning

        /// <summary>
        /// Chooses one of four layouts from the window size and screen coverage. Full screen is
        /// tested first and very small before small, because every very small capture also passes
        /// the small test. For example, 180x400 is very small (width under 200), while 350x400 is
        /// small (width under 400).
        /// </summary>
        private void PositionAllWindows()
        {
            // Usar área de trabalho que funciona com múltiplos monitores
            var screenBounds = MultiMonitorHelper.GetWorkingAreaForWindow(this);
            // Screen rectangle of the image window, used as the anchor for every layout.
            var imageBounds = new Rectangle(Left, Top, Width, Height);
            
            // Detectar se é uma captura pequena (critério mais refinado)
            bool isVerySmallCapture = Width < 200 || Height < 150;
            bool isSmallCapture = Width < 400 || Height < 300;
            bool isFullScreen = IsFullScreenCapture(screenBounds);
            
            if (isFullScreen)
            {
                // TELA CHEIA: Toolbars dentro da imagem
                PositionForFullScreenCapture(screenBounds, imageBounds);
            }
            else if (isVerySmallCapture)
            {
                // Posicionamento vertical/horizontal para capturas muito pequenas
                PositionForVerySmallCapture(screenBounds, imageBounds);
            }
            else if (isSmallCapture)
            {
                // Posicionamento vertical/horizontal para capturas pequenas
                PositionForSmallCapture(screenBounds, imageBounds);
            }
            else
            {
                // Posicionamento vertical/horizontal padrão para capturas normais e grandes
                PositionForNormalCapture();
            }

            string captureType = isFullScreen ? "tela cheia" : (isVerySmallCapture ? "muito pequena" : (isSmallCapture ? "pequena" : "normal"));
            Console.WriteLine($"📐 Janelas posicionadas para captura {captureType}: {Width}x{Height}");
        }

        /// <summary>
        /// Places the vertical toolbar 30 px right of the image, but never past flush with the
        /// working area's right edge. The horizontal toolbar is centred 30 px below, clamped to the
        /// bottom edge. Centring uses integer division: a 150 px image at Left 100 with a 300 px
        /// toolbar gives 100 + (150 - 300) / 2 = 25, so a toolbar wider than the image overhangs it
        /// on both sides.
        /// </summary>
        private void PositionForVerySmallCapture(Rectangle screenBounds, Rectangle imageBounds)
        {
            // Posicionamento vertical/horizontal para capturas muito pequenas (<200x150)
            // Toolbar vertical à direita
            _verticalToolbar.Location = new Point(
                Math.Min(imageBounds.Right + 30, screenBounds.Right - _verticalToolbar.Width),
                imageBounds.Top
            );

            // Toolbar horizontal na parte inferior
            _horizontalToolbar.Location = new Point(
                imageBounds.Left + (imageBounds.Width - _horizontalToolbar.Width) / 2,
                Math.Min(imageBounds.Bottom + 30, screenBounds.Bottom - _horizontalToolbar.Height)
            );
            
            Console.WriteLine($"🔧 Posicionamento vertical/horizontal para capturas muito pequenas");
        }

        /// <summary>
        /// Uses the right side only if the working area leaves at least the toolbar width plus 25
        /// px there. Otherwise it mirrors the toolbar to the left of the image, never past x = 0.
        /// </summary>
        private void PositionForSmallCapture(Rectangle screenBounds, Rectangle imageBounds)
        {
            // Posicionamento vertical/horizontal para capturas pequenas (200x150 a 400x300)
            int rightSpace = screenBounds.Right - imageBounds.Right;
            int bottomSpace = screenBounds.Bottom - imageBounds.Bottom;
            
            // Toolbar vertical
            if (rightSpace >= _verticalToolbar.Width + 25)
            {
                _verticalToolbar.Location = new Point(imageBounds.Right + 25, imageBounds.Top);
            }
            else
            {
                _verticalToolbar.Location = new Point(
                    Math.Max(0, imageBounds.Left - _verticalToolbar.Width - 25), 
                    imageBounds.Top
                );
            }
            
            // Toolbar horizontal
            if (bottomSpace >= _horizontalToolbar.Height + 25)
            {
                _horizontalToolbar.Location = new Point(
                    imageBounds.Left + (imageBounds.Width - _horizontalToolbar.Width) / 2,
                    imageBounds.Bottom + 25
                );
            }
            else
            {
                // Without room below, the horizontal toolbar is pulled up to overlap the bottom of
                // the image, ending 10 px above its lower edge.
                _horizontalToolbar.Location = new Point(
                    imageBounds.Left + (imageBounds.Width - _horizontalToolbar.Width) / 2,
                    imageBounds.Bottom - _horizontalToolbar.Height - 10
                );
            }
            
            Console.WriteLine($"🔧 Posicionamento vertical/horizontal para capturas pequenas");
        }

        /// <summary>
        /// Uses the form's own bounds with a 20 px gap and no clamping to the working area.
        /// </summary>
        private void PositionForNormalCapture()
        {
            // Posicionamento vertical/horizontal padrão para capturas normais
            _verticalToolbar.Location = new Point(Right + 20, Top);
            _horizontalToolbar.Location = new Point(Left + (Width - _horizontalToolbar.Width) / 2, Bottom + 20);
            
            Console.WriteLine($"🔧 Posicionamento padrão vertical/horizontal com espaçamento generoso");
        }

        /// <summary>
        /// The main window is shown first, then the two toolbars, which are separate top-level
        /// forms.
        /// </summary>
        private void ShowAllWindows()
        {
            Show(); // Janela principal (imagem)
            _verticalToolbar.Show(); // Toolbar vertical flutuante
            _horizontalToolbar.Show(); // Toolbar horizontal flutuante
            Console.WriteLine($"👁️ Toolbars vertical/horizontal visíveis (captura: {Width}x{Height})");
        }
        

        /// <summary>
        /// Uses the same threshold as the very small branch of the layout choice.
        /// </summary>
        private bool IsVerySmallCapture()
        {
            // Critério unificado com PositionAllWindows: < 200x150
            return Width < 200 || Height < 150;
        }

        /// <summary>
        /// Treats the capture as full screen when it covers more than 90 percent of the working
        /// area, or exceeds 95 percent of both its width and height. For example, 1800x1000 on a
        /// 1920x1040 working area gives 1,800,000 / 1,996,800 ≈ 0.901, just over the area
        /// threshold.
        /// </summary>
        private bool IsFullScreenCapture(Rectangle screenBounds)
        {
            // Detectar se a captura é de tela cheia
            int screenArea = screenBounds.Width * screenBounds.Height;
            int captureArea = Width * Height;
            
            // Se a área da captura for maior que 90% da tela, ou se largura e altura passarem de 95% da tela
            bool covers90Percent = (double)captureArea / screenArea > 0.9;
            
            return covers90Percent || (Width > screenBounds.Width * 0.95 && Height > screenBounds.Height * 0.95);
        }
        

        /// <summary>
        /// With no room outside the image, both toolbars sit inside it with 30 px margins: the
        /// vertical one at the top right, the horizontal one centred along the bottom.
        /// </summary>
        private void PositionForFullScreenCapture(Rectangle screenBounds, Rectangle imageBounds)
        {
            // Para captura de TELA CHEIA - posicionar toolbars dentro da imagem
            
            // Toolbar vertical dentro da parte direita da imagem
            _verticalToolbar.Location = new Point(
                imageBounds.Right - _verticalToolbar.Width - 30,  // 30px de margem da direita da imagem
                imageBounds.Top + 30                             // 30px de margem do topo da imagem
            );
            
            // Toolbar horizontal dentro da parte inferior da imagem
            _horizontalToolbar.Location = new Point(
                imageBounds.Left + (imageBounds.Width - _horizontalToolbar.Width) / 2, // Centralizado na imagem
                imageBounds.Bottom - _horizontalToolbar.Height - 30                    // 30px de margem da parte inferior da imagem
            );
            
            Console.WriteLine($"🖥️ Toolbars vertical/horizontal posicionadas para tela cheia - dentro da imagem");
        }

        #endregion

        #region Display Management

        /// <summary>
        /// Builds a new bitmap on every call instead of showing _editableImage directly. The canvas
        /// therefore never holds a bitmap that undo or redo later disposes, and the preview can be
        /// overlaid without touching the working image.
        /// </summary>
        private void UpdateCanvasDisplay()
        {
            // Criar bitmap de display que combina imagem + preview
            var displayBitmap = new Bitmap(_editableImage.Width, _editableImage.Height);
            using (var displayGraphics = Graphics.FromImage(displayBitmap))
            {
                // Desenhar imagem base
                displayGraphics.DrawImage(_editableImage, 0, 0);
                
                // Desenhar preview (formas em tempo real) por cima
                if (_showPreview && _previewLayer != null)
                {
                    // The preview is composed only while a geometric drag is in progress; the
                    // layer itself persists between drags.
                    displayGraphics.DrawImage(_previewLayer, 0, 0);
                }
                
                // Atualizar canvas
                _imageCanvas.Image?.Dispose();
                // The previous display bitmap was released just above; the canvas owns the new one
                // until the next refresh.
                _imageCanvas.Image = displayBitmap;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Tool, thickness and colour are only stored here; they are read when the next stroke or
        /// shape is drawn.
        /// </summary>
        private void OnToolSelected(DrawingTool tool)
        {
            _currentTool = tool;
            Console.WriteLine($"🔧 Ferramenta selecionada: {tool}");
        }

        private void OnThicknessChanged(int thickness)
        {
            _currentThickness = thickness;
            Console.WriteLine($"📏 Espessura alterada: {thickness}px");
        }

        private void OnColorSelected(Color color)
        {
            _currentColor = color;
            Console.WriteLine($"🎨 Cor selecionada: {color.Name}");
        }

        /// <summary>
        /// KeyEventArgs takes its Control flag from the modifier bits inside key, so a shortcut
        /// arrives as Ctrl+Z only if the toolbar passes the combined value.
        /// </summary>
        private void OnToolbarKeyPressed(Keys key)
        {
            // Repassar teclas da toolbar para a janela principal
            OnMainKeyDown(this, new KeyEventArgs(key));
        }

        /// <summary>
        /// Pushes a copy of the current image onto the redo stack, disposes the current image, and
        /// makes the popped snapshot the working bitmap. Does nothing when the undo stack is empty.
        /// </summary>
        private void OnUndo()
        {
            if (_undoStack.Count > 0)
            {
                _redoStack.Push(new Bitmap(_editableImage));
                _editableImage.Dispose();
                _editableImage = _undoStack.Pop();
                
                // Recriar graphics
                _imageGraphics?.Dispose();
                // The old Graphics was tied to the bitmap just disposed, so drawing needs a new
                // one on the restored image, with anti-aliasing set again.
                _imageGraphics = Graphics.FromImage(_editableImage);
                _imageGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                
                UpdateCanvasDisplay();
                UpdateUndoRedoStates();
                
                Console.WriteLine("↶ Undo executado");
            }
        }

        /// <summary>
        /// Mirror of undo: the current image goes to the undo stack and the newest redo snapshot
        /// becomes the working bitmap. Because every new edit clears the redo stack, redo only
        /// works until the next change.
        /// </summary>
        private void OnRedo()
        {
            if (_redoStack.Count > 0)
            {
                _undoStack.Push(new Bitmap(_editableImage));
                _editableImage.Dispose();
                _editableImage = _redoStack.Pop();
                
                // Recriar graphics
                _imageGraphics?.Dispose();
                _imageGraphics = Graphics.FromImage(_editableImage);
                _imageGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                
                UpdateCanvasDisplay();
                UpdateUndoRedoStates();
                
                Console.WriteLine("↷ Redo executado");
            }
        }

        /// <summary>
        /// The default file name is built from the capture timestamp. Any failure, from the dialog
        /// or from writing the file, is shown as an error notification instead of propagating.
        /// </summary>
        private void OnSave()
        {
            try
            {
                using var saveDialog = new SaveFileDialog
                {
                    Filter = "PNG Image|*.png|JPEG Image|*.jpg|Bitmap Image|*.bmp",
                    DefaultExt = "png",
                    FileName = $"Screenshot_{_capture.Timestamp:yyyy-MM-dd_HH-mm-ss}"
                };

                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    // Gravar no formato da extensão (o diálogo a acrescenta conforme o tipo escolhido)
                    var format = Path.GetExtension(saveDialog.FileName).ToLowerInvariant() switch
                    {
                        ".jpg" or ".jpeg" => ImageFormat.Jpeg,
                        ".bmp" => ImageFormat.Bmp,
                        _ => ImageFormat.Png
                    };
                    // The format was chosen above from the extension, and anything other than
                    // .jpg, .jpeg or .bmp falls back to PNG. Only the working bitmap is written,
                    // never the composed display image.
                    _editableImage.Save(saveDialog.FileName, format);
                    NotificationService.ShowSuccess($"Imagem salva: {Path.GetFileName(saveDialog.FileName)}", 3000);
                }
            }
            catch (Exception ex)
            {
                NotificationService.ShowError($"Erro ao salvar: {ex.Message}", 5000);
            }
        }

        /// <summary>
        /// Copies the working bitmap to the clipboard and, only after that succeeds, writes the
        /// edit back into the capture.
        /// </summary>
        private void OnCopy()
        {
            try
            {
                // Indicar que estamos atualizando a clipboard (evitar duplicação no monitor)
                NotifyClipboardUpdate(true);
                
                // Tentar copiar com retry em caso de ExternalException
                const int maxRetries = 3;
                // Makes up to three attempts. The exception filter catches ExternalException only
                // on the first two, waiting 100 ms on the calling thread each time. A failure on
                // the third attempt reaches the outer catch and becomes an error notification.
                for (int i = 0; i < maxRetries; i++)
                {
                    try
                    {
                        // Usar SetDataObject com copy: true para manter os dados disponíveis
                        // mesmo após a aplicação fechar (resolve erro CLIPBRD_E_CANT_OPEN)
                        Clipboard.SetDataObject(_editableImage, copy: true);
                        NotificationService.ShowSuccess("Imagem copiada para clipboard!", 3000);
                        
                        // ATUALIZAR A CAPTURA NO HISTÓRICO COM A IMAGEM EDITADA
                        UpdateCaptureWithEditedImage();
                        break; // Sucesso, sair do loop de retry
                    }
                    catch (ExternalException) when (i < maxRetries - 1)
                    {
                        // Se falhou e não é a última tentativa, aguarda um pouco e tenta novamente
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                NotificationService.ShowError($"Erro ao copiar: {ex.Message}", 5000);
            }
            finally
            {
                // Sempre re-habilitar o monitoramento após algum tempo
                System.Threading.Tasks.Task.Delay(500).ContinueWith(_ => 
                {
                    // Runs on a thread-pool thread 500 ms later, whether the copy succeeded or
                    // not.
                    NotifyClipboardUpdate(false);
                });
            }
        }
        
        /// <summary>
        /// Notifica o estado de atualização da clipboard para evitar duplicação no monitor
        /// </summary>
        private void NotifyClipboardUpdate(bool isUpdating)
        {
            // Writes the flag to the console; nothing else is changed by this call.
            try
            {
                // Como o FloatingImageEditor não tem referência direta ao ClipboardMonitor,
                // apenas registra no log.
                Console.WriteLine($"📋 FloatingImageEditor: Notificando clipboard update = {isUpdating}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"⚠️ Erro ao notificar clipboard update: {ex.Message}");
            }
        }

        /// <summary>
        /// Declared async void, so every failure, including a failed save or OCR call, must be
        /// caught here; failures are logged and shown as an error notification.
        /// </summary>
        private async void OnOCR()
        {
            try
            {
                Console.WriteLine("🔍 Iniciando OCR da imagem editada...");
                
                // Criar arquivo temporário da imagem editada
                var tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                // The working bitmap goes to a uniquely named temporary file because the OCR
                // service is given a file path.
                _editableImage.Save(tempPath);
                
                // Executar OCR usando Tesseract
                var ocrService = new OCRService(new SettingsService());
                // A new OCRService with a fresh SettingsService is built for each request.
                var text = await ocrService.ExtractTextFromFileAsync(tempPath);
                
                // Limpar arquivo temporário
                if (File.Exists(tempPath))
                {
                    // The temporary file is removed once OCR has returned.
                    File.Delete(tempPath);
                }
                
                if (!string.IsNullOrWhiteSpace(text))
                {
                    Clipboard.SetText(text);
                    // For the notification, text longer than 50 characters is cut to its first 50
                    // plus "...", so an 80-character result shows as 53 characters.
                    var preview = text.Length > 50 ? text.Substring(0, 50) + "..." : text;
                    NotificationService.ShowSuccess($"OCR concluído e copiado: {preview}", 3000);
                }
                else
                {
                    NotificationService.ShowWarning("Nenhum texto foi detectado na imagem", 4000);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro no OCR: {ex.Message}");
                NotificationService.ShowError($"Erro no OCR: {ex.Message}", 5000);
            }
        }

        /// <summary>
        /// Subscribers run before the editor closes, so they still see it open; an exception here
        /// is only logged.
        /// </summary>
        private void OnRecapture()
        {
            try
            {
                Console.WriteLine("📸 Solicitada recaptura de área...");
                
                // Disparar evento para solicitar recaptura
                RecaptureRequested?.Invoke();
                
                // Fechar editor
                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao solicitar recaptura: {ex.Message}");
            }
        }

        /// <summary>
        /// Closing the main form also closes both toolbars through the FormClosing handler.
        /// </summary>
        private void OnClose()
        {
            Close();
        }

        /// <summary>
        /// Reacts to the left button only. For every tool except Text, a snapshot is pushed before
        /// anything is drawn, so one undo removes the whole stroke or shape. Freehand tools also
        /// paint a dot at once, so a click without movement still leaves a mark.
        /// </summary>
        private void OnCanvasMouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _isDrawing = true;
                _lastPoint = e.Location;
                
                if (_currentTool == DrawingTool.Text)
                {
                    ShowTextInput(e.Location);
                    // The modal text input takes the MouseUp, so the stroke ends here
                    _isDrawing = false;
                }
                else
                {
                    SaveState();
                    
                    // Para ferramentas geométricas, iniciar preview em tempo real
                    if (IsGeometricTool(_currentTool))
                    {
                        // Start and end coincide, so nothing is previewed until the first move.
                        _showPreview = true;
                        _previewStart = e.Location;
                        _previewEnd = e.Location;
                    }
                    else
                    {
                        DrawAtPoint(e.Location);
                    }
                }
            }
        }

        /// <summary>
        /// Freehand tools draw one segment per move, chaining from _lastPoint. Geometric tools
        /// redraw the whole preview and recompose the display.
        /// </summary>
        private void OnCanvasMouseMove(object? sender, MouseEventArgs e)
        {
            if (_isDrawing)
            {
                if (IsGeometricTool(_currentTool))
                {
                    // Para ferramentas geométricas, atualizar preview
                    _previewEnd = e.Location;
                    DrawPreviewShape();
                    UpdateCanvasDisplay();
                }
                else
                {
                    DrawLine(_lastPoint, e.Location);
                    _lastPoint = e.Location;
                }
            }
        }

        private void OnCanvasMouseUp(object? sender, MouseEventArgs e)
        {
            if (_isDrawing)
            {
                _isDrawing = false;
                
                // Para ferramentas geométricas, finalizar preview e desenhar na imagem
                if (IsGeometricTool(_currentTool))
                {
                    _showPreview = false;
                    // Leaves an empty transparent layer ready for the next drag.
                    _previewGraphics?.Clear(Color.Transparent);
                    // The committed shape uses the mouse-up position, not the last previewed
                    // point.
                    DrawFinalShape(_previewStart, e.Location);
                    UpdateCanvasDisplay();
                }
                
                // Runs after every stroke; apart from this, the toolbar buttons are refreshed only
                // by undo, redo and text insertion.
                UpdateUndoRedoStates();
            }
        }
        
        /// <summary>
        /// Rectangle, Circle and Arrow are the drag-to-size tools; every other tool draws freehand
        /// or, for Text, on a click.
        /// </summary>
        private bool IsGeometricTool(DrawingTool tool)
        {
            return tool == DrawingTool.Rectangle || 
                   tool == DrawingTool.Circle || 
                   tool == DrawingTool.Arrow;
        }

        /// <summary>
        /// Fills a circle whose diameter is the current thickness, centred on the point. With
        /// thickness 3 the offset is 3 / 2 = 1, giving a 3x3 ellipse at (x-1, y-1).
        /// </summary>
        private void DrawAtPoint(Point point)
        {
            if (_imageGraphics == null) return;

            using var brush = new SolidBrush(_currentColor);
            var size = _currentThickness;
            _imageGraphics.FillEllipse(brush, point.X - size/2, point.Y - size/2, size, size);
            
            UpdateCanvasDisplay();
        }

        /// <summary>
        /// Draws one segment into the working bitmap and refreshes the display after each segment.
        /// </summary>
        private void DrawLine(Point start, Point end)
        {
            if (_imageGraphics == null) return;

            using var pen = new Pen(_currentColor, _currentThickness);
            
            if (_currentTool == DrawingTool.Highlighter)
            {
                // Highlighter keeps the colour at alpha 128, so it blends with the pixels below
                // and overlapping passes get darker.
                pen.Color = Color.FromArgb(128, _currentColor);
            }
            else if (_currentTool == DrawingTool.Eraser)
            {
                // Eraser paints opaque white over the image rather than restoring the captured
                // pixels.
                pen.Color = Color.White;
            }

            _imageGraphics.DrawLine(pen, start, end);
            UpdateCanvasDisplay();
        }
        
        /// <summary>
        /// Redraws the whole shape from the anchor on the preview layer each frame; the working
        /// bitmap is untouched until mouse up.
        /// </summary>
        private void DrawPreviewShape()
        {
            if (_previewGraphics == null) return;
            
            _previewGraphics.Clear(Color.Transparent);
            
            using var pen = new Pen(_currentColor, _currentThickness);
            var rect = GetRectangleFromPoints(_previewStart, _previewEnd);
            
            switch (_currentTool)
            {
                case DrawingTool.Rectangle:
                    _previewGraphics.DrawRectangle(pen, rect);
                    break;
                    
                case DrawingTool.Circle:
                    _previewGraphics.DrawEllipse(pen, rect);
                    break;
                    
                case DrawingTool.Arrow:
                    DrawArrowPreview(pen, _previewStart, _previewEnd);
                    break;
            }
        }
        
        /// <summary>
        /// Uses the same geometry as the preview, drawn into the working bitmap. Tools other than
        /// the three shapes draw nothing here.
        /// </summary>
        private void DrawFinalShape(Point start, Point end)
        {
            if (_imageGraphics == null) return;

            using var pen = new Pen(_currentColor, _currentThickness);
            var rect = GetRectangleFromPoints(start, end);

            switch (_currentTool)
            {
                case DrawingTool.Rectangle:
                    _imageGraphics.DrawRectangle(pen, rect);
                    break;
                    
                case DrawingTool.Circle:
                    _imageGraphics.DrawEllipse(pen, rect);
                    break;
                    
                case DrawingTool.Arrow:
                    DrawArrow(pen, start, end);
                    break;
            }
        }

        /// <summary>
        /// Draws the shaft, then two 10 px barbs at ±30 degrees from the reversed direction at the
        /// end point. For a drag from (0,0) to (100,0) the angle is 0, and each barb ends about 8.7
        /// px back and 5 px to one side, near (91, 5) and (91, -5). The int casts truncate the
        /// coordinates.
        /// </summary>
        private void DrawArrow(Pen pen, Point start, Point end)
        {
            if (_imageGraphics == null) return;

            // Desenhar linha principal
            _imageGraphics.DrawLine(pen, start, end);

            // Calcular pontas da seta
            var angle = Math.Atan2(end.Y - start.Y, end.X - start.X);
            var arrowLength = 10;
            var arrowAngle = Math.PI / 6; // 30 graus

            var arrowPoint1 = new Point(
                (int)(end.X - arrowLength * Math.Cos(angle - arrowAngle)),
                (int)(end.Y - arrowLength * Math.Sin(angle - arrowAngle))
            );

            var arrowPoint2 = new Point(
                (int)(end.X - arrowLength * Math.Cos(angle + arrowAngle)),
                (int)(end.Y - arrowLength * Math.Sin(angle + arrowAngle))
            );

            _imageGraphics.DrawLine(pen, end, arrowPoint1);
            _imageGraphics.DrawLine(pen, end, arrowPoint2);
        }
        
        /// <summary>
        /// Uses the same head geometry as DrawArrow, drawn on the preview layer; the two must
        /// change together for the preview to match the committed arrow.
        /// </summary>
        private void DrawArrowPreview(Pen pen, Point start, Point end)
        {
            if (_previewGraphics == null) return;

            // Desenhar linha principal no preview
            _previewGraphics.DrawLine(pen, start, end);

            // Calcular pontas da seta
            var angle = Math.Atan2(end.Y - start.Y, end.X - start.X);
            var arrowLength = 10;
            var arrowAngle = Math.PI / 6; // 30 graus

            var arrowPoint1 = new Point(
                (int)(end.X - arrowLength * Math.Cos(angle - arrowAngle)),
                (int)(end.Y - arrowLength * Math.Sin(angle - arrowAngle))
            );

            var arrowPoint2 = new Point(
                (int)(end.X - arrowLength * Math.Cos(angle + arrowAngle)),
                (int)(end.Y - arrowLength * Math.Sin(angle + arrowAngle))
            );

            _previewGraphics.DrawLine(pen, end, arrowPoint1);
            _previewGraphics.DrawLine(pen, end, arrowPoint2);
        }

        /// <summary>
        /// Turns a drag in any direction into a rectangle with top-left origin and non-negative
        /// size: start (50,80) to end (10,20) yields x 10, y 20, width 40, height 60.
        /// </summary>
        private Rectangle GetRectangleFromPoints(Point start, Point end)
        {
            var x = Math.Min(start.X, end.X);
            var y = Math.Min(start.Y, end.Y);
            var width = Math.Abs(end.X - start.X);
            var height = Math.Abs(end.Y - start.Y);
            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Opens a modal input box; text is drawn only when the dialog returns OK with a non-empty
        /// string.
        /// </summary>
        private void ShowTextInput(Point location)
        {
            using var textForm = new Form
            {
                Text = "Adicionar Texto",
                Size = new Size(300, 120),
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                TopMost = true,
                ShowInTaskbar = false
            };

            var textBox = new TextBox
            {
                Location = new Point(10, 20),
                Size = new Size(260, 23),
                Font = new Font("Segoe UI", 9)
            };

            var okButton = new Button
            {
                Text = "OK",
                Location = new Point(130, 50),
                Size = new Size(75, 23),
                DialogResult = DialogResult.OK
            };

            var cancelButton = new Button
            {
                Text = "Cancelar",
                Location = new Point(210, 50),
                Size = new Size(75, 23),
                DialogResult = DialogResult.Cancel
            };

            textForm.Controls.AddRange(new Control[] { textBox, okButton, cancelButton });
            textForm.AcceptButton = okButton;
            textForm.CancelButton = cancelButton;

            textBox.Focus();

            if (textForm.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(textBox.Text))
            {
                // The snapshot is taken only after confirmation, so a cancelled dialog leaves the
                // undo history unchanged.
                SaveState();
                using var brush = new SolidBrush(_currentColor);
                // Font size in points is three times the stroke thickness, so thickness 3 gives 9
                // pt Arial. The click point becomes the top-left corner of the text.
                using var font = new Font("Arial", _currentThickness * 3);
                _imageGraphics?.DrawString(textBox.Text, font, brush, location);
                UpdateCanvasDisplay();
                UpdateUndoRedoStates();
            }
        }

        /// <summary>
        /// Pushes a copy of the working image and empties the redo stack, disposing its bitmaps, so
        /// any new edit discards redo history.
        /// </summary>
        private void SaveState()
        {
            _undoStack.Push(new Bitmap(_editableImage));
            foreach (var bitmap in _redoStack) bitmap.Dispose();
            _redoStack.Clear();
            
            // Limitar histórico
            if (_undoStack.Count > 20)
            {
                // ToArray lists the newest snapshot first. Pushing indices 19 down to 0 rebuilds
                // the stack with the 20 newest, newest on top, and the older ones are disposed.
                // With 21 entries, only the oldest, states[20], is dropped.
                var states = _undoStack.ToArray();
                _undoStack.Clear();
                for (int i = 19; i >= 0; i--) _undoStack.Push(states[i]);
                for (int i = 20; i < states.Length; i++) states[i].Dispose();
            }
        }

        /// <summary>
        /// Enables the toolbar's undo and redo buttons according to whether each stack has entries.
        /// </summary>
        private void UpdateUndoRedoStates()
        {
            _horizontalToolbar.UpdateButtonStates(_undoStack.Count > 0, _redoStack.Count > 0);
        }

        /// <summary>
        /// Ctrl shortcuts are handled first, and tool selection always follows. With Ctrl held the
        /// current tool is kept, so Ctrl+C copies while a plain C selects Circle. Any unmapped key,
        /// Escape included, reselects the current tool.
        /// </summary>
        private void OnMainKeyDown(object? sender, KeyEventArgs e)
        {
            // Ctrl+Z = Undo
            if (e.Control && e.KeyCode == Keys.Z)
            {
                OnUndo();
            }
            // Ctrl+Y = Redo
            else if (e.Control && e.KeyCode == Keys.Y)
            {
                OnRedo();
            }
            // Ctrl+S = Save
            else if (e.Control && e.KeyCode == Keys.S)
            {
                OnSave();
            }
            // Ctrl+C = Copy
            else if (e.Control && e.KeyCode == Keys.C)
            {
                OnCopy();
            }
            // ESC = Close
            else if (!e.Control && e.KeyCode == Keys.Escape)
            {
                OnClose();
            }

            // Processar atalhos das ferramentas no vertical (Ctrl+letra são os atalhos acima)
            var tool = e.Control ? _currentTool : e.KeyCode switch
            {
                Keys.P => DrawingTool.Pen,
                Keys.H => DrawingTool.Highlighter, 
                Keys.E => DrawingTool.Eraser,
                Keys.T => DrawingTool.Text,
                Keys.A => DrawingTool.Arrow,
                Keys.R => DrawingTool.Rectangle,
                Keys.C => DrawingTool.Circle,
                _ => _currentTool
            };

            // Both the toolbar highlight and the editor's own tool are set on every key press.
            _verticalToolbar.SelectTool(tool);
            OnToolSelected(tool);
        }

        /// <summary>
        /// Fires on every move of the main window; toolbar placement is recomputed from scratch
        /// each time.
        /// </summary>
        private void OnMainWindowMoved(object? sender, EventArgs e)
        {
            PositionAllWindows();
        }

        /// <summary>
        /// The toolbars are separate forms, so they are closed explicitly when the image window
        /// closes.
        /// </summary>
        private void OnMainWindowClosing(object? sender, FormClosingEventArgs e)
        {
            _verticalToolbar?.Close();
            _horizontalToolbar?.Close();
        }

        #endregion

        #region Disposal

        /// <summary>
        /// Releases the active reference taken in the constructor. It then disposes the working and
        /// preview bitmaps, their Graphics objects, the toolbars and every snapshot in both stacks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Desregistrar captura do sistema de proteção
                _historyService?.RemoveActiveReference(_capture.Id);
                
                _editableImage?.Dispose();
                _previewLayer?.Dispose();
                _imageGraphics?.Dispose();
                _previewGraphics?.Dispose();
                _verticalToolbar?.Dispose();
                _horizontalToolbar?.Dispose();
                
                // Limpar histórico
                foreach (var bitmap in _undoStack) bitmap.Dispose();
                foreach (var bitmap in _redoStack) bitmap.Dispose();
                
                Console.WriteLine($"🗑️ FloatingImageEditor: Editor de {_capture.Id} foi disposto");
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Atualiza a captura no histórico com a imagem editada
        /// </summary>
        private void UpdateCaptureWithEditedImage()
        {
            // Replaces the capture's image with an independent copy of the working bitmap and
            // regenerates its 48x48 thumbnail, disposing the old image and thumbnail first. The
            // editor's bitmap was itself copied at construction, so disposing the old capture
            // image does not affect editing. Failures are only logged.
            try
            {
                // Criar cópia da imagem editada
                var editedImageCopy = new Bitmap(_editableImage);
                
                // Liberar imagem original da captura
                _capture.Image?.Dispose();
                
                // Atribuir nova imagem editada
                _capture.Image = editedImageCopy;
                
                // Atualizar thumbnail
                if (_capture.Thumbnail != null)
                {
                    _capture.Thumbnail.Dispose();
                    _capture.Thumbnail = null;
                }
                _capture.Thumbnail = _capture.GetThumbnail(48, 48);
                
                Console.WriteLine($"✅ Captura {_capture.Id} atualizada com imagem editada");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"⚠️ Erro ao atualizar captura com imagem editada: {ex.Message}");
            }
        }

        /// <summary>
        /// Método estático para abrir o editor flutuante
        /// </summary>
        public static void ShowEditor(ScreenCapture capture, CaptureHistoryService? historyService = null, Action? onRecaptureRequest = null)
        {
            // Any exception from construction, such as a capture without an image, is logged and
            // shown as an error notification instead of reaching the caller.
            try
            {
                Console.WriteLine($"🎨 Tentando abrir editor para captura {capture.Id}...");
                
                // Constructing the editor already shows it; no reference to it is kept here.
                var editor = new FloatingImageEditor(capture, historyService);
                
                // Conectar evento de recapture se fornecido
                if (onRecaptureRequest != null)
                {
                    // The callback is attached after the windows are already visible.
                    editor.RecaptureRequested += onRecaptureRequest;
                }
                
                Console.WriteLine($"✅ Editor flutuante aberto com sucesso para captura {capture.Id}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao criar editor flutuante: {ex.Message}");
                Console.WriteLine($"❌ Stack trace: {ex.StackTrace}");
                NotificationService.ShowError($"Erro ao abrir editor: {ex.Message}", 5000);
            }
        }

        #endregion
    }
}

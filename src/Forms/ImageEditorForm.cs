/*
 * Opens a copy of a screen capture in a maximized window where the user can draw freehand,
 * highlighter and eraser strokes, arrows, rectangles, ellipses and text on it, then save it to
 * disk or copy it to the clipboard. The form builds its own toolbar, sidebar and canvas in code,
 * then wires their events. All drawing goes through one Graphics object bound to the editable
 * bitmap, and that Graphics is rebuilt whenever undo or redo swaps the bitmap. Each left-button
 * press stores a snapshot on the undo stack before anything is drawn, and undo and redo move whole
 * bitmap copies between two stacks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using OCRNotesTray.Models;

namespace OCRNotesTray.Forms
{
    /// <summary>
    /// Formulário de edição de imagem com ferramentas de anotação
    /// </summary>
    public class ImageEditorForm : Form
    {
        /// <summary>
        /// Holds the source capture. After the constructor copies its image, only its Id is read,
        /// for logging.
        /// </summary>
        private readonly ScreenCapture _capture;
        /// <summary>
        /// Live bitmap that every drawing call paints into and the PictureBox displays. Undo and
        /// redo replace this instance rather than changing its pixels.
        /// </summary>
        private Bitmap _editableImage;
        /// <summary>
        /// Graphics bound to _editableImage. It must be disposed and recreated each time the bitmap
        /// is replaced, or later strokes would go to a disposed image.
        /// </summary>
        private Graphics? _imageGraphics;
        
        // Controles da interface
        private Panel _canvasPanel;
        private PictureBox _imageCanvas = null!;
        private Panel _toolbarPanel;
        private Panel _sidebarPanel;
        
        // Botões de ferramentas
        private Button _btnPen = null!;
        private Button _btnHighlighter = null!;
        private Button _btnEraser = null!;
        private Button _btnText = null!;
        private Button _btnArrow = null!;
        private Button _btnRectangle = null!;
        private Button _btnCircle = null!;
        private Button _btnUndo = null!;
        private Button _btnRedo = null!;
        
        // Controles de cor e espessura
        private Panel _colorPanel = null!;
        private TrackBar _thicknessSlider = null!;
        private Label _thicknessLabel = null!;
        
        // Botões de ação
        private Button _btnSave = null!;
        private Button _btnCopy = null!;
        private Button _btnClose = null!;
        
        // Estado da ferramenta
        private DrawingTool _currentTool = DrawingTool.Pen;
        private Color _currentColor = Color.Red;
        private int _currentThickness = 3;
        private bool _isDrawing = false;
        /// <summary>
        /// Previous mouse position during a freehand drag. Each MouseMove draws one segment from
        /// here to the new point, then moves it forward.
        /// </summary>
        private Point _lastPoint;
        /// <summary>
        /// Position of the mouse press. Arrow, rectangle, ellipse and text use it at MouseUp as
        /// their anchor.
        /// </summary>
        private Point _startPoint;
        
        // Histórico para undo/redo
        private readonly List<Bitmap> _undoStack = new();
        private readonly List<Bitmap> _redoStack = new();

        public ImageEditorForm(ScreenCapture capture)
        {
            // A null capture fails here, before any control or bitmap is created.
            _capture = capture ?? throw new ArgumentNullException(nameof(capture));
            // Edits go into this copy, so the capture's own image keeps its pixels.
            _editableImage = new Bitmap(capture.Image);
            
            // Order matters: this builds the buttons and canvas that SetupEventHandlers subscribes
            // to, and creates the Graphics the drawing code needs.
            InitializeComponent();
            SetupEventHandlers();
            // Stores the untouched image as the first undo entry. Undo only acts while more than
            // one entry exists, so this baseline is never popped by undo. Once SaveState has
            // trimmed it away, the oldest remaining snapshot becomes the floor.
            SaveState();
            
            Console.WriteLine($"✏️ ImageEditorForm: Editor criado para captura {capture.Id}");
        }

        /// <summary>
        /// Inicializa componentes da interface
        /// </summary>
        private void InitializeComponent()
        {
            Text = "Editor de Imagem - Ralsaro Notes";
            Size = new Size(1200, 800);
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            
            CreatePanels();
            CreateToolbar();
            CreateSidebar();
            CreateCanvas();
            
            Console.WriteLine("🎨 ImageEditorForm: Interface inicializada");
        }

        /// <summary>
        /// Cria painéis principais
        /// </summary>
        private void CreatePanels()
        {
            // Painel da imagem
            _canvasPanel = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                BackColor = Color.FromArgb(45, 45, 48)
            };
            
            // Painel da toolbar
            _toolbarPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 60,
                BackColor = Color.FromArgb(37, 37, 38)
            };
            
            // Painel lateral
            _sidebarPanel = new Panel
            {
                Dock = DockStyle.Right,
                Width = 200,
                BackColor = Color.FromArgb(37, 37, 38)
            };
            
            // WinForms docks controls in reverse collection order. The toolbar therefore claims
            // the full top strip first, the sidebar takes the right edge below it, and the canvas
            // panel, added first, fills what is left.
            Controls.AddRange(new Control[] { _canvasPanel, _sidebarPanel, _toolbarPanel });
        }

        /// <summary>
        /// Cria toolbar com ferramentas
        /// </summary>
        private void CreateToolbar()
        {
            // Buttons sit in one row, and x advances 55 px per button. After the circle and after
            // redo it advances 65 px, which leaves a wider gap between groups. Traced: pen 10,
            // highlighter 65, eraser 120, text 175, arrow 230, rectangle 285, circle 340, undo
            // 405, redo 460, save 525 (60 wide), copy 590, close 645.
            var buttonSize = new Size(50, 40);
            var spacing = 5;
            int x = 10;
            int y = 10;
            
            // Ferramentas de desenho
            _btnPen = CreateToolButton("✏️", "Caneta", x, y, buttonSize);
            x += buttonSize.Width + spacing;
            
            _btnHighlighter = CreateToolButton("🖍️", "Marca-texto", x, y, buttonSize);
            x += buttonSize.Width + spacing;
            
            _btnEraser = CreateToolButton("🧹", "Borracha", x, y, buttonSize);
            x += buttonSize.Width + spacing;
            
            _btnText = CreateToolButton("T", "Texto", x, y, buttonSize);
            x += buttonSize.Width + spacing;
            
            _btnArrow = CreateToolButton("→", "Seta", x, y, buttonSize);
            x += buttonSize.Width + spacing;
            
            _btnRectangle = CreateToolButton("▭", "Retângulo", x, y, buttonSize);
            x += buttonSize.Width + spacing;
            
            _btnCircle = CreateToolButton("○", "Círculo", x, y, buttonSize);
            x += buttonSize.Width + spacing * 3;
            
            _btnUndo = CreateToolButton("↶", "Desfazer", x, y, buttonSize);
            x += buttonSize.Width + spacing;
            
            _btnRedo = CreateToolButton("↷", "Refazer", x, y, buttonSize);
            x += buttonSize.Width + spacing * 3;
            
            // Botões de ação
            _btnSave = CreateToolButton("💾", "Salvar", x, y, new Size(60, 40));
            x += 60 + spacing;
            
            _btnCopy = CreateToolButton("📋", "Copiar", x, y, buttonSize);
            x += buttonSize.Width + spacing;
            
            _btnClose = CreateToolButton("❌", "Fechar", x, y, buttonSize);
            
            // Selecionar caneta como padrão
            _btnPen.BackColor = Color.FromArgb(0, 122, 204);
        }

        /// <summary>
        /// Cria botão de ferramenta
        /// </summary>
        private Button CreateToolButton(string text, string tooltip, int x, int y, Size size)
        {
            // Builds a dark flat button, adds it to the toolbar panel and returns it so the caller
            // can keep a field for it.
            var button = new Button
            {
                Text = text,
                Location = new Point(x, y),
                Size = size,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(60, 60, 60),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 10F),
                Cursor = Cursors.Hand
            };
            
            button.FlatAppearance.BorderColor = Color.FromArgb(80, 80, 80);
            button.FlatAppearance.MouseOverBackColor = Color.FromArgb(80, 80, 80);
            
            // Each button gets its own ToolTip instance, created with no container.
            var toolTip = new ToolTip();
            toolTip.SetToolTip(button, tooltip);
            // Sem container, só o editor o libera: junto com ele
            Disposed += (_, _) => toolTip.Dispose();
            
            // Adding the button to _toolbarPanel is what lets SetTool find it later by walking
            // that panel's Controls.
            _toolbarPanel.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Cria painel lateral
        /// </summary>
        private void CreateSidebar()
        {
            // Controls stack downward from y: the color label at 10, the color grid at 35, the
            // thickness label at 145, the slider at 170 and the current-value label at 220.
            int y = 10;
            
            // Controles de cor
            var colorLabel = new Label
            {
                Text = "Cores:",
                Location = new Point(10, y),
                Size = new Size(180, 20),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 10F, FontStyle.Bold)
            };
            _sidebarPanel.Controls.Add(colorLabel);
            y += 25;
            
            _colorPanel = new Panel
            {
                Location = new Point(10, y),
                Size = new Size(180, 100),
                BackColor = Color.FromArgb(60, 60, 60)
            };
            
            CreateColorButtons();
            _sidebarPanel.Controls.Add(_colorPanel);
            y += 110;
            
            // Controle de espessura
            var thicknessLabel = new Label
            {
                Text = "Espessura:",
                Location = new Point(10, y),
                Size = new Size(180, 20),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 10F, FontStyle.Bold)
            };
            _sidebarPanel.Controls.Add(thicknessLabel);
            y += 25;
            
            // Starts at the default thickness of 3, so the slider and _currentThickness agree
            // before any ValueChanged fires. The 1 to 20 range bounds every stroke width derived
            // from it.
            _thicknessSlider = new TrackBar
            {
                Location = new Point(10, y),
                Size = new Size(180, 45),
                Minimum = 1,
                Maximum = 20,
                Value = _currentThickness,
                TickStyle = TickStyle.Both
            };
            _sidebarPanel.Controls.Add(_thicknessSlider);
            y += 50;
            
            _thicknessLabel = new Label
            {
                Text = $"Atual: {_currentThickness}px",
                Location = new Point(10, y),
                Size = new Size(180, 20),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9F)
            };
            _sidebarPanel.Controls.Add(_thicknessLabel);
        }

        /// <summary>
        /// Cria botões de cor
        /// </summary>
        private void CreateColorButtons()
        {
            // Twelve swatches are laid out four per row on a 40 px pitch. For example, index 6
            // gives column 2 and row 1, at (10 + 80, 5 + 40) = (90, 45).
            var colors = new[]
            {
                Color.Red, Color.Blue, Color.Green, Color.Yellow,
                Color.Orange, Color.Purple, Color.Pink, Color.Cyan,
                Color.Black, Color.White, Color.Gray, Color.Brown
            };
            
            var buttonSize = new Size(35, 35);
            var columns = 4;
            
            for (int i = 0; i < colors.Length; i++)
            {
                int col = i % columns;
                int row = i / columns;
                
                // The color is stored in both BackColor and Tag. OnColorButtonClick reads only
                // Tag, so the swatch's appearance can change without affecting the chosen color.
                var colorButton = new Button
                {
                    Location = new Point(10 + col * (40),  5 + row * (40)),
                    Size = buttonSize,
                    BackColor = colors[i],
                    FlatStyle = FlatStyle.Flat,
                    Tag = colors[i]
                };
                
                colorButton.FlatAppearance.BorderSize = 2;
                colorButton.FlatAppearance.BorderColor = Color.White;
                colorButton.Click += OnColorButtonClick;
                
                _colorPanel.Controls.Add(colorButton);
            }
        }

        /// <summary>
        /// Cria canvas de edição
        /// </summary>
        private void CreateCanvas()
        {
            // AutoSize makes the PictureBox exactly the size of the bitmap with no scaling. Mouse
            // coordinates on it therefore map one-to-one onto bitmap pixels, and the drawing
            // handlers rely on that.
            _imageCanvas = new PictureBox
            {
                Image = _editableImage,
                SizeMode = PictureBoxSizeMode.AutoSize,
                Location = new Point(10, 10),
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            
            _canvasPanel.Controls.Add(_imageCanvas);
            
            // Configurar graphics para desenho
            _imageGraphics = Graphics.FromImage(_editableImage);
            // Anti-aliasing applies to all later lines and shapes. Undo and redo set it again on
            // each new Graphics they create.
            _imageGraphics.SmoothingMode = SmoothingMode.AntiAlias;
            
            Console.WriteLine($"🖼️ Canvas criado: {_editableImage.Width}x{_editableImage.Height}");
        }

        /// <summary>
        /// Configura event handlers
        /// </summary>
        private void SetupEventHandlers()
        {
            // Ferramentas
            _btnPen.Click += (s, e) => SetTool(DrawingTool.Pen, _btnPen);
            _btnHighlighter.Click += (s, e) => SetTool(DrawingTool.Highlighter, _btnHighlighter);
            _btnEraser.Click += (s, e) => SetTool(DrawingTool.Eraser, _btnEraser);
            _btnText.Click += (s, e) => SetTool(DrawingTool.Text, _btnText);
            _btnArrow.Click += (s, e) => SetTool(DrawingTool.Arrow, _btnArrow);
            _btnRectangle.Click += (s, e) => SetTool(DrawingTool.Rectangle, _btnRectangle);
            _btnCircle.Click += (s, e) => SetTool(DrawingTool.Circle, _btnCircle);
            
            // Ações
            _btnUndo.Click += OnUndoClick;
            _btnRedo.Click += OnRedoClick;
            _btnSave.Click += OnSaveClick;
            _btnCopy.Click += OnCopyClick;
            _btnClose.Click += OnCloseClick;
            
            // Controles
            _thicknessSlider.ValueChanged += OnThicknessChanged;
            
            // Canvas events
            _imageCanvas.MouseDown += OnCanvasMouseDown;
            _imageCanvas.MouseMove += OnCanvasMouseMove;
            _imageCanvas.MouseUp += OnCanvasMouseUp;
            
            Console.WriteLine("🔧 Event handlers configurados");
        }

        /// <summary>
        /// Define ferramenta ativa
        /// </summary>
        private void SetTool(DrawingTool tool, Button button)
        {
            // The value takes effect on the next press. A drag already in progress is not
            // cancelled.
            _currentTool = tool;
            
            // Reset cor de todos os botões
            foreach (Control control in _toolbarPanel.Controls)
            {
                // Every toolbar button except save, copy and close is reset to the idle color,
                // which includes undo and redo. Only the clicked tool then gets the blue
                // highlight, so exactly one tool appears selected.
                if (control is Button btn && btn != _btnSave && btn != _btnCopy && btn != _btnClose)
                {
                    btn.BackColor = Color.FromArgb(60, 60, 60);
                }
            }
            
            // Destacar botão selecionado
            button.BackColor = Color.FromArgb(0, 122, 204);
            
            Console.WriteLine($"🔧 Ferramenta selecionada: {tool}");
        }

        /// <summary>
        /// Evento: Clique em botão de cor
        /// </summary>
        private void OnColorButtonClick(object? sender, EventArgs e)
        {
            // Ignores any sender that is not a button or whose Tag is not a Color.
            if (sender is Button btn && btn.Tag is Color color)
            {
                _currentColor = color;
                Console.WriteLine($"🎨 Cor selecionada: {color.Name}");
            }
        }

        /// <summary>
        /// Evento: Mudança na espessura
        /// </summary>
        private void OnThicknessChanged(object? sender, EventArgs e)
        {
            // The label is rewritten on every slider move so it always shows the width in use.
            _currentThickness = _thicknessSlider.Value;
            _thicknessLabel.Text = $"Atual: {_currentThickness}px";
        }

        /// <summary>
        /// Eventos do canvas para desenho
        /// </summary>
        private void OnCanvasMouseDown(object? sender, MouseEventArgs e)
        {
            // Only the left button starts an operation. Other buttons neither draw nor store a
            // snapshot.
            if (e.Button == MouseButtons.Left)
            {
                _isDrawing = true;
                _lastPoint = e.Location;
                _startPoint = e.Location;
                // The snapshot is taken before any pixel changes, so one undo removes the whole
                // stroke or shape. This also clears the redo stack. A press that ends in a
                // cancelled text prompt still leaves a snapshot identical to the current image.
                SaveState();
            }
        }

        private void OnCanvasMouseMove(object? sender, MouseEventArgs e)
        {
            // Only the freehand tools act while the mouse moves. Arrow, rectangle, ellipse and
            // text draw nothing until MouseUp, so no preview of the shape appears during the drag.
            if (_isDrawing && _imageGraphics != null)
            {
                var currentPoint = e.Location;
                
                switch (_currentTool)
                {
                    case DrawingTool.Pen:
                        DrawLine(_lastPoint, currentPoint, _currentColor, _currentThickness);
                        break;
                        
                    // Three times the chosen width at partial alpha. For example, a thickness of 5
                    // gives a 15 px translucent stroke.
                    case DrawingTool.Highlighter:
                        DrawHighlighter(_lastPoint, currentPoint, _currentColor, _currentThickness * 3);
                        break;
                        
                    // The eraser paints opaque white at twice the width; it does not restore the
                    // captured pixels underneath.
                    case DrawingTool.Eraser:
                        DrawLine(_lastPoint, currentPoint, Color.White, _currentThickness * 2);
                        break;
                }
                
                // Advancing the anchor chains the short segments into one continuous stroke.
                _lastPoint = currentPoint;
                // The PictureBox cannot tell that its bitmap's pixels changed, so it must be
                // invalidated to repaint.
                _imageCanvas.Invalidate();
            }
        }

        private void OnCanvasMouseUp(object? sender, MouseEventArgs e)
        {
            // Shapes span from the press point to the release point. Freehand tools only end the
            // drag here, because their segments were already drawn in MouseMove.
            if (_isDrawing && _imageGraphics != null)
            {
                _isDrawing = false;
                var endPoint = e.Location;
                
                switch (_currentTool)
                {
                    case DrawingTool.Arrow:
                        DrawArrow(_startPoint, endPoint, _currentColor, _currentThickness);
                        break;
                        
                    case DrawingTool.Rectangle:
                        DrawRectangle(_startPoint, endPoint, _currentColor, _currentThickness);
                        break;
                        
                    case DrawingTool.Circle:
                        DrawCircle(_startPoint, endPoint, _currentColor, _currentThickness);
                        break;
                        
                    case DrawingTool.Text:
                        ShowTextInput(_startPoint);
                        break;
                }
                
                _imageCanvas.Invalidate();
            }
        }

        /// <summary>
        /// Funções de desenho
        /// </summary>
        private void DrawLine(Point start, Point end, Color color, int thickness)
        {
            // Round caps fill the joints between successive short segments, so a fast drag does
            // not look broken at its corners.
            using (var pen = new Pen(color, thickness))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                _imageGraphics?.DrawLine(pen, start, end);
            }
        }

        private void DrawHighlighter(Point start, Point end, Color color, int thickness)
        {
            // Alpha 100 of 255 blends the color with the image. Each segment is blended
            // separately, so where round caps overlap the blend is applied twice and the joints
            // look darker.
            using (var pen = new Pen(Color.FromArgb(100, color), thickness))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                _imageGraphics?.DrawLine(pen, start, end);
            }
        }

        /// <summary>
        /// The shaft is drawn with the chosen width, but the two head strokes have a fixed length
        /// of 15 px whatever the thickness.
        /// </summary>
        private void DrawArrow(Point start, Point end, Color color, int thickness)
        {
            using var pen = new Pen(color, thickness);
            _imageGraphics?.DrawLine(pen, start, end);
            
            // Desenhar ponta da seta
            var angle = Math.Atan2(end.Y - start.Y, end.X - start.X);
            var arrowLength = 15;
            // Each barb is angled 30 degrees from the shaft. Traced for a drag from (0,0) to
            // (100,0): angle 0, arrow1 = (100 - (int)12.99, 0 - (int)(-7.5)) = (88, 7), and arrow2
            // = (88, -7). A click without drag gives Atan2(0,0) = 0, so the barbs point left.
            var arrowAngle = Math.PI / 6;
            
            var arrow1 = new Point(
                end.X - (int)(arrowLength * Math.Cos(angle - arrowAngle)),
                end.Y - (int)(arrowLength * Math.Sin(angle - arrowAngle))
            );
            var arrow2 = new Point(
                end.X - (int)(arrowLength * Math.Cos(angle + arrowAngle)),
                end.Y - (int)(arrowLength * Math.Sin(angle + arrowAngle))
            );
            
            _imageGraphics?.DrawLine(pen, end, arrow1);
            _imageGraphics?.DrawLine(pen, end, arrow2);
        }

        private void DrawRectangle(Point start, Point end, Color color, int thickness)
        {
            // Normalizes the drag so it works in any direction. A press at (50,80) released at
            // (10,20) gives the rectangle x 10, y 20, width 40, height 60.
            var rect = new Rectangle(
                Math.Min(start.X, end.X),
                Math.Min(start.Y, end.Y),
                Math.Abs(end.X - start.X),
                Math.Abs(end.Y - start.Y)
            );
            
            using (var pen = new Pen(color, thickness))
            {
                _imageGraphics?.DrawRectangle(pen, rect);
            }
        }

        private void DrawCircle(Point start, Point end, Color color, int thickness)
        {
            // The ellipse is inscribed in the same normalized bounding box the rectangle tool
            // uses, so a square drag gives a circle.
            var rect = new Rectangle(
                Math.Min(start.X, end.X),
                Math.Min(start.Y, end.Y),
                Math.Abs(end.X - start.X),
                Math.Abs(end.Y - start.Y)
            );
            
            using (var pen = new Pen(color, thickness))
            {
                _imageGraphics?.DrawEllipse(pen, rect);
            }
        }

        /// <summary>
        /// Mostra dialog para entrada de texto
        /// </summary>
        private void ShowTextInput(Point location)
        {
            // InputBox blocks until the prompt is closed and returns an empty string when it is
            // cancelled. In that case the check below skips drawing.
            var text = Microsoft.VisualBasic.Interaction.InputBox(
                "Digite o texto:", 
                "Adicionar Texto", 
                "");
                
            if (!string.IsNullOrEmpty(text))
            {
                // The font size is three times the thickness in points, so the default thickness
                // of 3 gives 9 pt text. The location is the top-left corner of the text.
                using (var brush = new SolidBrush(_currentColor))
                using (var font = new Font("Arial", _currentThickness * 3))
                {
                    _imageGraphics?.DrawString(text, font, brush, location);
                    _imageCanvas.Invalidate();
                }
            }
        }

        /// <summary>
        /// Salva estado para undo/redo
        /// </summary>
        private void SaveState()
        {
            // Only the single oldest snapshot is disposed and removed, and only when more than ten
            // are held. A stack of eleven therefore stays at eleven after the add.
            if (_undoStack.Count > 10)
            {
                _undoStack[0].Dispose();
                _undoStack.RemoveAt(0);
            }
            
            // A separate copy is stored, because the live bitmap keeps changing after this point.
            _undoStack.Add(new Bitmap(_editableImage));
            // Any new edit starts a fresh branch, so redo states from before it no longer apply
            // and are disposed.
            foreach (var bitmap in _redoStack) bitmap.Dispose();
            _redoStack.Clear();
        }

        /// <summary>
        /// Eventos dos botões de ação
        /// </summary>
        private void OnUndoClick(object? sender, EventArgs e)
        {
            // Requires at least two entries, which keeps the bottom snapshot in place. Traced:
            // after the constructor and one stroke the stack holds [initial, before-stroke]; undo
            // restores the before-stroke image and leaves [initial]; a second undo does nothing.
            if (_undoStack.Count > 1)
            {
                // The current image, including the stroke being undone, becomes the redo entry.
                _redoStack.Add(new Bitmap(_editableImage));
                _editableImage.Dispose();
                // The old Graphics is bound to the bitmap just disposed, so it is released and
                // rebuilt below for the new bitmap.
                _imageGraphics?.Dispose();
                
                // The live bitmap is a copy of the snapshot, so stack entries are never drawn on
                // directly; the snapshot itself is disposed as it is taken off.
                _editableImage = new Bitmap(_undoStack[_undoStack.Count - 1]);
                _undoStack[_undoStack.Count - 1].Dispose();
                _undoStack.RemoveAt(_undoStack.Count - 1);
                
                _imageGraphics = Graphics.FromImage(_editableImage);
                _imageGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                // Pointing the PictureBox at the new bitmap triggers a repaint, and it also
                // replaces its reference to the disposed one.
                _imageCanvas.Image = _editableImage;
                
                Console.WriteLine("↶ Undo executado");
            }
        }

        private void OnRedoClick(object? sender, EventArgs e)
        {
            if (_redoStack.Count > 0)
            {
                // This mirrors undo: the current image goes back onto the undo stack. The push
                // does not trim, so repeated redo can grow the stack past the limit SaveState
                // keeps.
                _undoStack.Add(new Bitmap(_editableImage));
                _editableImage.Dispose();
                _imageGraphics?.Dispose();
                
                // As with undo, a copy becomes the live bitmap and the redo entry itself is
                // disposed and dropped.
                _editableImage = new Bitmap(_redoStack[_redoStack.Count - 1]);
                _redoStack[_redoStack.Count - 1].Dispose();
                _redoStack.RemoveAt(_redoStack.Count - 1);
                
                _imageGraphics = Graphics.FromImage(_editableImage);
                _imageGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                _imageCanvas.Image = _editableImage;
                
                Console.WriteLine("↷ Redo executado");
            }
        }

        private void OnSaveClick(object? sender, EventArgs e)
        {
            // The suggested name carries a local timestamp down to seconds, such as
            // Edited_Screenshot_ followed by the date and time, and png is the default extension.
            using var saveDialog = new SaveFileDialog
            {
                Filter = "PNG Image|*.png|JPEG Image|*.jpg|Bitmap Image|*.bmp",
                DefaultExt = "png",
                FileName = $"Edited_Screenshot_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}"
            };
            
            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                // The file name comes from the dialog, and the extension follows the filter the
                // user picked; the file is written in the format of that extension.
                var format = Path.GetExtension(saveDialog.FileName).ToLowerInvariant() switch
                {
                    ".jpg" or ".jpeg" => ImageFormat.Jpeg,
                    ".bmp" => ImageFormat.Bmp,
                    _ => ImageFormat.Png
                };
                // Any extension other than .jpg, .jpeg or .bmp is written as PNG, including a name
                // with no extension. The live bitmap is saved as it stands, with all strokes drawn
                // so far.
                _editableImage.Save(saveDialog.FileName, format);
                MessageBox.Show($"Imagem salva:\n{saveDialog.FileName}", 
                               "Salvo", 
                               MessageBoxButtons.OK, 
                               MessageBoxIcon.Information);
            }
        }

        private void OnCopyClick(object? sender, EventArgs e)
        {
            // The clipboard receives the current state of the edited bitmap, not the original
            // capture.
            Clipboard.SetImage(_editableImage);
            MessageBox.Show("Imagem editada copiada para clipboard!", 
                           "Copiado", 
                           MessageBoxButtons.OK, 
                           MessageBoxIcon.Information);
        }

        private void OnCloseClick(object? sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Limpeza de recursos
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing releases the Graphics and every snapshot on both stacks. The tooltips are
            // released later, when the form is disposed.
            _imageGraphics?.Dispose();
            
            foreach (var bitmap in _undoStack)
            {
                bitmap?.Dispose();
            }
            
            foreach (var bitmap in _redoStack)
            {
                bitmap?.Dispose();
            }
            
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Mostra editor para uma captura
        /// </summary>
        public static void ShowEditor(ScreenCapture capture)
        {
            // The editor is shown modelessly, so this method returns at once and the caller keeps
            // no reference. The form stays alive until the user closes it.
            var editor = new ImageEditorForm(capture);
            editor.Show();
            
            Console.WriteLine("✏️ Editor de imagem aberto");
        }
    }
}

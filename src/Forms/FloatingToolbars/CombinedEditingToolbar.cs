/*
 * Shows a borderless, always-on-top strip with seven drawing-tool buttons and five
 * stroke-thickness buttons in one row. Each button carries its DrawingTool or pixel width in Tag.
 * Clicks and letter or digit keys first call SelectTool or SelectThickness, which only store the
 * value and move the blue highlight, and then raise OnToolSelected or OnThicknessChanged. Calling
 * the public Select methods directly raises no event, so a host can sync the display without
 * feedback. Every key pressed while the strip has focus is also forwarded with its modifiers
 * through OnKeyPressed. PositionRelativeTo places the strip above a given form.
 */
using System.Drawing;
using System.Windows.Forms;
using OCRNotesTray.Models;

namespace OCRNotesTray.Forms.FloatingToolbars
{
    /// <summary>
    /// Toolbar combinada com ferramentas de edição (caneta, marca-texto, borracha) 
    /// e espessura - toda em uma linha única no topo da screenshot
    /// </summary>
    public class CombinedEditingToolbar : Form
    {
        #region Private Fields

        /// <summary>
        /// All twelve button fields are assigned in CreateToolControls. SelectTool and
        /// SelectThickness dereference them, so those methods need construction to have finished.
        /// </summary>
        private Button _btnPen = null!;
        private Button _btnHighlighter = null!;
        private Button _btnEraser = null!;
        private Button _btnText = null!;
        private Button _btnArrow = null!;
        private Button _btnRectangle = null!;
        private Button _btnCircle = null!;
        private Button _btnThickness1 = null!;
        private Button _btnThickness3 = null!;
        private Button _btnThickness5 = null!;
        private Button _btnThickness8 = null!;
        private Button _btnThickness12 = null!;
        /// <summary>
        /// Holds the default enum value until the constructor's SelectTool(DrawingTool.Pen) call.
        /// </summary>
        private DrawingTool _currentTool;
        /// <summary>
        /// Kept in step with the highlight by SelectThickness, which also stores values that have
        /// no button.
        /// </summary>
        private int _currentThickness = 3;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised by the click and key handlers after SelectTool, but not by SelectTool itself.
        /// </summary>
        public event Action<DrawingTool>? OnToolSelected;
        public event Action<int>? OnThicknessChanged;
        /// <summary>
        /// Receives KeyData, which includes modifier flags, for every key press, including keys
        /// already handled here as tool or thickness shortcuts.
        /// </summary>
        public event Action<Keys>? OnKeyPressed;

        #endregion

        #region Constructor

        /// <summary>
        /// CreateToolControls must follow InitializeFloatingToolbar, since it ends by calling
        /// SelectTool and SelectThickness on the buttons it has just created.
        /// </summary>
        public CombinedEditingToolbar()
        {
            InitializeFloatingToolbar();
            CreateToolControls();
            SetupEventHandlers();
        }

        /// <summary>
        /// Inicializa as propriedades da toolbar flutuante combinada de edição
        /// </summary>
        private void InitializeFloatingToolbar()
        {
            // Remover bordas da janela para que pareça flutuante
            this.FormBorderStyle = FormBorderStyle.None;

            // IMPORTANTE: Manter sempre no topo
            this.TopMost = true;

            // Não mostrar na taskbar
            this.ShowInTaskbar = false;

            // Posição inicial - será ajustada depois
            this.StartPosition = FormStartPosition.Manual;

            // Tamanho fixo: o último botão de espessura termina em x = 427
            this.Size = new Size(432, 42);

            // Configurar cores
            this.BackColor = Color.FromArgb(60, 60, 60); // Cinza escuro
            
            // Adicionar borda sutil
            this.Paint += (s, e) =>
            {
                using (var pen = new Pen(Color.FromArgb(100, 100, 100), 1))
                {
                    // Width - 1 and Height - 1 keep the one-pixel border inside the window,
                    // because DrawRectangle spans one pixel more than the given size.
                    e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                }
            };
            
            Console.WriteLine("🔧 CombinedEditingToolbar: Toolbar combinada de edição criada");
        }

        #endregion

        #region UI Creation

        /// <summary>
        /// The x positions trace as follows: pen 5, highlighter 42, eraser 79, text 116, arrow 158
        /// after a double gap, rectangle 195, circle 232, then the thickness buttons at 279, 309,
        /// 339, 369 and 399. The last thickness button ends at 427, which is what the 432-pixel
        /// form width is built around. Changing any size or gap shifts everything to its right.
        /// </summary>
        private void CreateToolControls()
        {
            var buttonSize = new Size(32, 32);
            int buttonSpacing = 5;
            int startY = 5;
            int startX = 5;
            
            // Ferramentas de edição em linha
            _btnPen = CreateToolButton("✏️", "Caneta (P)", startX, startY, buttonSize, DrawingTool.Pen);
            startX += buttonSize.Width + buttonSpacing;
            
            _btnHighlighter = CreateToolButton("🖍️", "Marca-texto (H)", startX, startY, buttonSize, DrawingTool.Highlighter);
            startX += buttonSize.Width + buttonSpacing;
            
            _btnEraser = CreateToolButton("🧹", "Borracha (E)", startX, startY, buttonSize, DrawingTool.Eraser);
            startX += buttonSize.Width + buttonSpacing;
            
            _btnText = CreateToolButton("T", "Texto (T)", startX, startY, buttonSize, DrawingTool.Text);
            // The double gap separates the pen, highlighter, eraser and text buttons from the
            // shape buttons.
            startX += buttonSize.Width + buttonSpacing * 2;
            
            _btnArrow = CreateToolButton("→", "Seta (A)", startX, startY, buttonSize, DrawingTool.Arrow);
            startX += buttonSize.Width + buttonSpacing;
            
            _btnRectangle = CreateToolButton("▭", "Retângulo (R)", startX, startY, buttonSize, DrawingTool.Rectangle);
            startX += buttonSize.Width + buttonSpacing;
            
            _btnCircle = CreateToolButton("○", "Círculo (C)", startX, startY, buttonSize, DrawingTool.Circle);
            startX += buttonSize.Width + buttonSpacing * 3; // Espaço maior antes das espessuras
            
            // Espessuras compactas
            var thicknessButtonSize = new Size(28, 32);
            
            // Thickness buttons are 28 pixels wide and sit 2 pixels apart, so each one starts 30
            // pixels after the previous one.
            _btnThickness1 = CreateThicknessButton("1", "1px", startX, startY, thicknessButtonSize, 1);
            startX += thicknessButtonSize.Width + 2;
            
            _btnThickness3 = CreateThicknessButton("3", "3px", startX, startY, thicknessButtonSize, 3);
            startX += thicknessButtonSize.Width + 2;
            
            _btnThickness5 = CreateThicknessButton("5", "5px", startX, startY, thicknessButtonSize, 5);
            startX += thicknessButtonSize.Width + 2;
            
            _btnThickness8 = CreateThicknessButton("8", "8px", startX, startY, thicknessButtonSize, 8);
            startX += thicknessButtonSize.Width + 2;
            
            _btnThickness12 = CreateThicknessButton("12", "12px", startX, startY, thicknessButtonSize, 12);
            
            // Selecionar ferramentas por padrão
            SelectTool(DrawingTool.Pen);
            SelectThickness(3);
            
            Console.WriteLine("🔧 CombinedEditingToolbar: 7 ferramentas + 5 espessuras criadas");
        }

        /// <summary>
        /// The button is added straight to the form's Controls, with no panel. Its Tag holds the
        /// tool, and OnToolButtonClick reads it back.
        /// </summary>
        private Button CreateToolButton(string text, string tooltip, int x, int y, Size size, DrawingTool tool)
        {
            var button = new Button
            {
                Text = text,
                Location = new Point(x, y),
                Size = size,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(80, 80, 80),
                ForeColor = Color.White,
                Font = new Font("Segoe UI Emoji", 12, FontStyle.Bold),
                Tag = tool
            };
            
            button.FlatAppearance.BorderSize = 1;
            button.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);
            button.FlatAppearance.MouseOverBackColor = Color.FromArgb(100, 100, 100);
            
            // Tooltip compacto
            var tooltipControl = CreateCompactToolTip();
            tooltipControl.SetToolTip(button, tooltip);
            
            button.Click += OnToolButtonClick;
            Controls.Add(button);
            
            return button;
        }

        /// <summary>
        /// The Tag holds the thickness as an int. OnThicknessButtonClick reads it back through the
        /// is int pattern.
        /// </summary>
        private Button CreateThicknessButton(string text, string tooltip, int x, int y, Size size, int thickness)
        {
            var button = new Button
            {
                Text = text,
                Location = new Point(x, y),
                Size = size,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(80, 80, 80),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                Tag = thickness
            };
            
            button.FlatAppearance.BorderSize = 1;
            button.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);
            button.FlatAppearance.MouseOverBackColor = Color.FromArgb(100, 100, 100);
            
            // Tooltip compacto
            var tooltipControl = CreateCompactToolTip();
            tooltipControl.SetToolTip(button, tooltip);
            
            button.Click += OnThicknessButtonClick;
            Controls.Add(button);
            
            return button;
        }

        #endregion

        #region Event Handlers

        private void SetupEventHandlers()
        {
            // KeyPreview routes key presses to OnFormKeyDown even when a button has focus.
            KeyPreview = true;
            KeyDown += OnFormKeyDown;
        }

        private void OnToolButtonClick(object? sender, EventArgs e)
        {
            // The highlight is updated before subscribers are told, so handlers see the new state
            // already shown.
            if (sender is Button button && button.Tag is DrawingTool tool)
            {
                SelectTool(tool);
                OnToolSelected?.Invoke(tool);
            }
        }

        private void OnThicknessButtonClick(object? sender, EventArgs e)
        {
            if (sender is Button button && button.Tag is int thickness)
            {
                SelectThickness(thickness);
                OnThicknessChanged?.Invoke(thickness);
            }
        }

        /// <summary>
        /// First resets all seven tool buttons to grey, then colors the chosen one blue. An enum
        /// value with no button is still stored in _currentTool, but the pen button is highlighted.
        /// </summary>
        public void SelectTool(DrawingTool tool)
        {
            _currentTool = tool;

            // Reset de todos os botões de ferramenta
            var toolButtons = new[] { _btnPen, _btnHighlighter, _btnEraser, _btnText, _btnArrow, _btnRectangle, _btnCircle };
            foreach (var button in toolButtons)
            {
                button.BackColor = Color.FromArgb(80, 80, 80);
            }

            // Destacar ferramenta selecionada
            Button selectedButton = tool switch
            {
                DrawingTool.Pen => _btnPen,
                DrawingTool.Highlighter => _btnHighlighter,
                DrawingTool.Eraser => _btnEraser,
                DrawingTool.Text => _btnText,
                DrawingTool.Arrow => _btnArrow,
                DrawingTool.Rectangle => _btnRectangle,
                DrawingTool.Circle => _btnCircle,
                _ => _btnPen
            };

            selectedButton.BackColor = Color.FromArgb(0, 122, 204);
        }

        /// <summary>
        /// Works like SelectTool. A value without a button, such as 4, stores 4 but highlights the
        /// 3px button.
        /// </summary>
        public void SelectThickness(int thickness)
        {
            _currentThickness = thickness;

            // Reset de todos os botões de espessura
            var thicknessButtons = new[] { _btnThickness1, _btnThickness3, _btnThickness5, _btnThickness8, _btnThickness12 };
            foreach (var button in thicknessButtons)
            {
                button.BackColor = Color.FromArgb(80, 80, 80);
            }

            // Destacar espessura selecionada
            Button selectedButton = thickness switch
            {
                1 => _btnThickness1,
                3 => _btnThickness3,
                5 => _btnThickness5,
                8 => _btnThickness8,
                12 => _btnThickness12,
                _ => _btnThickness3
            };

            selectedButton.BackColor = Color.FromArgb(0, 122, 204);
        }

        /// <summary>
        /// With Ctrl held, no tool is chosen, so keys like Ctrl+C go through only as forwarded
        /// keys. The thickness switch below does not check Ctrl, so Ctrl+1 still sets 1px.
        /// </summary>
        private void OnFormKeyDown(object? sender, KeyEventArgs e)
        {
            // Atalhos de teclado para ferramentas (Ctrl+letra são atalhos do form principal)
            DrawingTool? toolToSelect = e.Control ? null : e.KeyCode switch
            {
                Keys.P => DrawingTool.Pen,
                Keys.H => DrawingTool.Highlighter,
                Keys.E => DrawingTool.Eraser,
                Keys.T => DrawingTool.Text,
                Keys.A => DrawingTool.Arrow,
                Keys.R => DrawingTool.Rectangle,
                Keys.C => DrawingTool.Circle,
                _ => null
            };

            if (toolToSelect.HasValue)
            {
                SelectTool(toolToSelect.Value);
                OnToolSelected?.Invoke(toolToSelect.Value);
            }

            // Atalhos para espessuras
            int? thicknessToSelect = e.KeyCode switch
            {
                Keys.D1 or Keys.NumPad1 => 1,
                Keys.D3 or Keys.NumPad3 => 3,
                Keys.D5 or Keys.NumPad5 => 5,
                Keys.D8 or Keys.NumPad8 => 8,
                _ => null
            };

            if (thicknessToSelect.HasValue)
            {
                SelectThickness(thicknessToSelect.Value);
                OnThicknessChanged?.Invoke(thicknessToSelect.Value);
            }

            // Repassar outras teclas, com os modificadores, para o form principal
            OnKeyPressed?.Invoke(e.KeyData);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The default negative offset places the strip above the parent. For example, a parent
        /// with Top 200 gives y = 145, and with a height of 42 the strip ends at 187, leaving a
        /// 13-pixel gap. x is centered the same way as in the bottom toolbar, using this form's
        /// 432-pixel width.
        /// </summary>
        public void PositionRelativeTo(Form parentForm, int offsetY = -55)
        {
            if (parentForm == null) return;

            // Posicionar centralizado horizontalmente, acima do form pai
            int x = parentForm.Left + (parentForm.Width - Width) / 2;
            int y = parentForm.Top + offsetY; // 55px padrão acima do form pai

            Location = new Point(x, y);

            Console.WriteLine($"🔧 CombinedEditingToolbar posicionada em: ({x}, {y})");
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Cria um tooltip compacto com configurações otimizadas
        /// </summary>
        private ToolTip CreateCompactToolTip()
        {
            // A new ToolTip is created on each call, one per button, so this form holds twelve
            // instances.
            var toolTip = new ToolTip
            {
                AutoPopDelay = 2500,
                InitialDelay = 600,
                ReshowDelay = 100,
                ShowAlways = true,
                IsBalloon = false,          // Estilo mais discreto
                BackColor = Color.FromArgb(32, 32, 32),
                ForeColor = Color.FromArgb(220, 220, 220),
                UseAnimation = false,       // Sem animação para resposta mais rápida
                UseFading = false           // Sem fade para parecer mais nativo
            };
            // Sem container, só a toolbar o libera: junto com ela
            Disposed += (_, _) => toolTip.Dispose();
            return toolTip;
        }

        #endregion
    }
}

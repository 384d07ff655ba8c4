/*
 * Shows a borderless, always-on-top window outside the taskbar with one row of eight preset color
 * buttons and a "..." button that opens a ColorDialog. Every way of choosing a color goes through
 * SelectColor: a button click, a color from the dialog, or a letter key. SelectColor stores the
 * color, moves the white highlight border and raises OnColorSelected. The constructor's call order
 * matters because the palette panel takes its size from the form's Width and Height, and those are
 * set in InitializeFloatingToolbar. PositionRelativeTo centers the window just below a given form.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OCRNotesTray.Forms.FloatingToolbars
{
    /// <summary>
    /// Toolbar flutuante do lado inferior que aparece quando qualquer ferramenta é selecionada
    /// Contém seletor de cores com ícones
    /// </summary>
    public class BottomToolbarForm : Form
    {
        #region Private Fields

        /// <summary>
        /// Created in CreateColorPalette. SelectColor walks its child controls to find the color
        /// buttons.
        /// </summary>
        private Panel _colorPalette = null!;
        /// <summary>
        /// Starts as red. CreateColorButtons reads it to pick the first highlighted button, and
        /// OnCustomColorClick uses it as the dialog's starting color.
        /// </summary>
        private Color _currentColor = Color.Red;
        /// <summary>
        /// Array order sets the left-to-right button order. The layout puts eight colors per row.
        /// </summary>
        private readonly Color[] _colors = {
            Color.Red, Color.Blue, Color.Green, Color.Yellow,
            Color.Orange, Color.Purple, Color.Black, Color.White
        };

        #endregion

        #region Public Properties

        /// <summary>
        /// Raised only by SelectColor. It fires even when the chosen color equals the current one.
        /// </summary>
        public event Action<Color>? OnColorSelected;
        public Color CurrentColor => _currentColor;

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeFloatingToolbar must run before CreateColorPalette, because the panel size
        /// comes from Width and Height.
        /// </summary>
        public BottomToolbarForm()
        {
            InitializeFloatingToolbar();
            CreateColorPalette();
            SetupEventHandlers();
        }

        /// <summary>
        /// Inicializa as propriedades da toolbar flutuante de cores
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

            // Tamanho fixo
            this.Size = new Size(250, 40);

            // Configurar cores
            this.BackColor = Color.FromArgb(60, 60, 60); // Cinza escuro
            
            // Adicionar borda sutil
            this.Paint += (s, e) =>
            {
                using (var pen = new Pen(Color.FromArgb(100, 100, 100), 1))
                {
                    // The rectangle is drawn at Width - 1 by Height - 1 because GDI+ DrawRectangle
                    // covers one pixel more than the given size. This keeps the right and bottom
                    // edges inside the window.
                    e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                }
            };
            
            Console.WriteLine("🎨 BottomToolbarForm: Toolbar de cores flutuante criada");
        }

        #endregion

        #region UI Creation

        private void CreateColorPalette()
        {
            // For the 250x40 form this gives a 240x30 panel inset by 5 pixels on each side.
            _colorPalette = new Panel
            {
                Location = new Point(5, 5),
                Size = new Size(Width - 10, Height - 10),
                BackColor = Color.FromArgb(60, 60, 60) // Mesmo fundo da toolbar
            };

            CreateColorButtons();
            Controls.Add(_colorPalette);
            Console.WriteLine("🎨 BottomToolbarForm: Paleta compacta com 8 cores principais criada");
        }

        private void CreateColorButtons()
        {
            // Each color step is 18 + 3 = 21 pixels, so the button at index i starts at x = 5 + 21
            // * i. For example, index 3 gives x = 68, and the last button (index 7) ends at x =
            // 170.
            var buttonSize = new Size(18, 18);
            var spacing = 3;
            
            // Criar botões de cores em uma linha
            for (int i = 0; i < _colors.Length; i++)
            {
                // With eight colors the row is always 0. A ninth color would wrap to row 1 at y =
                // 26 and overrun the 30-pixel panel.
                int row = i / 8;  // 1 linha apenas
                int col = i % 8;
                
                // Tag holds the color itself. OnColorButtonClick and SelectColor use it to tell
                // color buttons apart from the "..." button, which has no Tag.
                var colorButton = new Button
                {
                    Location = new Point(5 + col * (buttonSize.Width + spacing), 5 + row * (buttonSize.Height + spacing)),
                    Size = buttonSize,
                    BackColor = _colors[i],
                    FlatStyle = FlatStyle.Flat,
                    Tag = _colors[i]
                };

                colorButton.FlatAppearance.BorderSize = 2;
                colorButton.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);

                colorButton.Click += OnColorButtonClick;
                
                // Cor atual tem borda mais visível
                if (_colors[i] == _currentColor)
                {
                    colorButton.FlatAppearance.BorderColor = Color.White;
                    colorButton.FlatAppearance.BorderSize = 3;
                }

                // Adicionar tooltip
                var tooltip = CreateCompactToolTip();
                // The tooltip text comes from GetColorName, so the preset colors that have
                // shortcuts show their key letter.
                tooltip.SetToolTip(colorButton, GetColorName(_colors[i]));

                _colorPalette.Controls.Add(colorButton);
            }
            
            // Adicionar botão "Mais cores" compacto
            CreateCustomColorButton(buttonSize, spacing);
        }

        private void CreateCustomColorButton(Size buttonSize, int spacing)
        {
            var customButtonSize = new Size(40, 18);
            
            // x = 5 + 8 * 21 + 10 = 183, which leaves a 13-pixel gap after the last color button.
            // The fixed y of 11 does not come from the color-button row formula.
            var moreColorsButton = new Button
            {
                Location = new Point(5 + 8 * (buttonSize.Width + spacing) + 10, 11),
                Size = customButtonSize,
                Text = "...",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(80, 80, 80),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 7, FontStyle.Bold)
            };

            moreColorsButton.FlatAppearance.BorderSize = 1;
            moreColorsButton.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);

            moreColorsButton.Click += OnCustomColorClick;
            
            var tooltip = CreateCompactToolTip();
            tooltip.SetToolTip(moreColorsButton, "Cor personalizada");

            _colorPalette.Controls.Add(moreColorsButton);
        }

        #endregion

        #region Event Handlers

        private void SetupEventHandlers()
        {
            // Teclas de atalho para cores
            KeyPreview = true;
            // KeyPreview lets the form receive key presses before the focused button does, so the
            // shortcuts work whichever control has focus.
            KeyDown += OnFormKeyDown;
        }

        private void OnColorButtonClick(object? sender, EventArgs e)
        {
            // The "..." button has no color Tag, so a click on it never reaches this path.
            if (sender is Button button && button.Tag is Color color)
            {
                SelectColor(color);
            }
        }

        private void OnCustomColorClick(object? sender, EventArgs e)
        {
            // The dialog opens at the current color, and the using statement disposes it. Cancel
            // leaves the selection and the event untouched.
            using var colorDialog = new ColorDialog
            {
                Color = _currentColor,
                AllowFullOpen = true,
                AnyColor = true
            };

            if (colorDialog.ShowDialog() == DialogResult.OK)
            {
                SelectColor(colorDialog.Color);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Works in two passes. The first resets every color button to the plain grey border, and
        /// the second highlights the first button whose ARGB matches. A custom color that matches
        /// no preset leaves no button highlighted, but it is still stored and announced.
        /// </summary>
        public void SelectColor(Color color)
        {
            _currentColor = color;

            // Atualizar bordas dos botões de cores
            foreach (Control control in _colorPalette.Controls)
            {
                if (control is Button button && button.Tag is Color)
                {
                    button.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);
                    button.FlatAppearance.BorderSize = 2;
                }
            }

            // Destacar cor selecionada
            foreach (Control control in _colorPalette.Controls)
            {
                if (control is Button button && button.Tag is Color buttonColor)
                {
                    // ToArgb compares only the channel values. A dialog result of FromArgb(255, 0,
                    // 0) therefore still highlights the red button, whereas == would treat it as
                    // different from the named Color.Red.
                    if (buttonColor.ToArgb() == color.ToArgb())
                    {
                        button.FlatAppearance.BorderColor = Color.White;
                        button.FlatAppearance.BorderSize = 3;
                        break;
                    }
                }
            }

            // Disparar evento
            OnColorSelected?.Invoke(color);
            
            Console.WriteLine($"🎨 Cor selecionada: {GetColorName(color)}");
        }

        private void OnFormKeyDown(object? sender, KeyEventArgs e)
        {
            // Blue uses U because B already means black. Orange and purple have no key. Modifiers
            // are not checked, so Ctrl+R also selects red.
            Color? colorToSelect = e.KeyCode switch
            {
                Keys.B => Color.Black,
                Keys.W => Color.White,
                Keys.R => Color.Red,
                Keys.G => Color.Green,
                Keys.U => Color.Blue,
                Keys.Y => Color.Yellow,
                _ => null
            };

            if (colorToSelect.HasValue)
            {
                SelectColor(colorToSelect.Value);
            }
        }

        /// <summary>
        /// Matching uses ==, which also compares named-color state. An unnamed color with the same
        /// channels, such as FromArgb(255, 0, 0), falls through to "RGB(255, 0, 0)".
        /// </summary>
        private string GetColorName(Color color)
        {
            // Cores básicas com teclas de atalho
            if (color == Color.Red) return "Vermelho (R)";
            if (color == Color.Blue) return "Azul (U)"; 
            if (color == Color.Green) return "Verde (G)";
            if (color == Color.Yellow) return "Amarelo (Y)";
            if (color == Color.Black) return "Preto (B)";
            if (color == Color.White) return "Branco (W)";
            
            // Outras cores
            if (color == Color.Orange) return "Laranja";
            if (color == Color.Purple) return "Roxo";
            if (color == Color.Pink) return "Rosa";
            if (color == Color.Cyan) return "Ciano";
            if (color == Color.Gray) return "Cinza";
            if (color == Color.Brown) return "Marrom";
            if (color == Color.DarkRed) return "Vermelho Escuro";
            if (color == Color.DarkBlue) return "Azul Escuro";
            if (color == Color.DarkGreen) return "Verde Escuro";
            if (color == Color.Gold) return "Dourado";
            
            return $"RGB({color.R}, {color.G}, {color.B})";
        }

        /// <summary>
        /// Integer division centers the toolbar under the parent. For example, a parent with Left
        /// 100 and Width 800 gives x = 100 + (800 - 250) / 2 = 375. A parent narrower than 250
        /// pixels makes x smaller than the parent's Left.
        /// </summary>
        public void PositionRelativeTo(Form parentForm, int offsetY = 10)
        {
            if (parentForm == null) return;

            // Posicionar centralizado horizontalmente abaixo do form pai
            int x = parentForm.Left + (parentForm.Width - Width) / 2;
            int y = parentForm.Bottom + offsetY;

            Location = new Point(x, y);

            Console.WriteLine($"🎨 BottomToolbar posicionada em: ({x}, {y})");
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Cria um tooltip compacto com configurações otimizadas
        /// </summary>
        private ToolTip CreateCompactToolTip()
        {
            // A new ToolTip is created on each call, so each button gets its own instance: nine in
            // this form.
            var toolTip = new ToolTip
            {
                AutoPopDelay = 2500,
                InitialDelay = 600,
                ReshowDelay = 100,
                ShowAlways = true,
                IsBalloon = false,
                BackColor = Color.FromArgb(32, 32, 32),
                ForeColor = Color.FromArgb(220, 220, 220),
                UseAnimation = false,
                UseFading = false
            };
            // Sem container, só a toolbar o libera: junto com ela
            Disposed += (_, _) => toolTip.Dispose();
            return toolTip;
        }

        #endregion
    }
}

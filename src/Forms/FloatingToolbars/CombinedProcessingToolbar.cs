/*
 * Builds a borderless, always-on-top floating strip with seven action buttons and an eight-swatch
 * color palette, and turns clicks and key presses into events for whichever form subscribes. The
 * constructor lays every control out once at fixed pixel positions and then hooks the keyboard.
 * SelectColor can only run after all eight color buttons exist, because it casts each one's Tag.
 * Save, Copy and OCR raise their own event and then the close event, both from the buttons and
 * from the shortcuts. The palette keeps one highlighted swatch at a time. A click sets it and also
 * raises OnColorSelected, while a direct SelectColor call only moves the highlight.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OCRNotesTray.Forms.FloatingToolbars
{
    /// <summary>
    /// Toolbar combinada flutuante com ações + paleta de cores para processamento
    /// Composta por dois grupos: 1) Ações (Salvar, OCR, etc.) 2) Cores (Red, Blue, Yellow, etc.)
    /// Comunicação event-driven com ImageProcessingForm
    /// </summary>
    public class CombinedProcessingToolbar : Form
    {
        // Action buttons
        private Button _btnUndo;
        private Button _btnRedo;
        private Button _btnSave;
        private Button _btnCopy;
        private Button _btnOCR;
        private Button _btnRecapture;
        private Button _btnClose;

        // Color buttons
        private Button _btnRed;
        private Button _btnBlue;
        private Button _btnGreen;
        private Button _btnYellow;
        private Button _btnOrange;
        private Button _btnPurple;
        private Button _btnBlack;
        private Button _btnWhite;

        // Events for communication with main form
        public event Action? OnUndoRequested;
        public event Action? OnRedoRequested;
        public event Action? OnSaveRequested;
        public event Action? OnCopyRequested;
        public event Action? OnOCRRequested;
        public event Action? OnRecaptureRequested;
        public event Action? OnCloseRequested;
        /// <summary>
        /// Raised only from a swatch click, after the highlight has moved; calling SelectColor
        /// directly does not raise it.
        /// </summary>
        public event Action<Color>? OnColorSelected;

        // Current state
        private Color _currentColor = Color.Red;

        /// <summary>
        /// The order matters: CreateControls ends by calling SelectColor, which needs all color
        /// buttons and their Tags in place, and UpdateButtonStates also relies on the buttons
        /// having been created here.
        /// </summary>
        public CombinedProcessingToolbar()
        {
            InitializeFloatingToolbar();
            CreateControls();
            SetupEventHandlers();
        }

        #region Initialization

        /// <summary>
        /// With StartPosition set to Manual, the window appears wherever Location puts it, normally
        /// through PositionRelativeTo; it has no border and no taskbar entry.
        /// </summary>
        private void InitializeFloatingToolbar()
        {
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // 490 wide fits the layout below: 7 action buttons of 32 with gaps of 5, extra gaps
            // after Redo and Close, then 8 colour buttons of 24 with gaps of 2. The last colour
            // button ends at x = 485.
            Size = new Size(490, 42);

            // Visual styling
            BackColor = Color.FromArgb(60, 60, 60);

            // Border
            Paint += (s, e) =>
            {
                // The outline goes to Width - 1 and Height - 1 because a one-pixel rectangle of
                // width w covers w + 1 pixels; drawing to Width would push the right and bottom
                // edges outside the form. The pen is disposed after each paint.
                using var pen = new Pen(Color.FromArgb(100, 100, 100), 1.0f);
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            };

            Console.WriteLine("⚡ CombinedProcessingToolbar: Toolbar combinada de processamento criada");
        }

        /// <summary>
        /// Buttons are laid out left to right by advancing xPos after each one. Every button sits
        /// at y = 5 and is 32 high, which leaves 5 px below it in the 42 px form. Resizing or
        /// moving one button shifts every later position and can overrun the fixed form width.
        /// </summary>
        private void CreateControls()
        {
            // === GRUPO 1: AÇÕES ===
            var actionButtonSize = new Size(32, 32);
            var colorButtonSize = new Size(24, 32);
            var spacing = 5;
            var colorSpacing = 2;

            var xPos = spacing;
            var yPos = 5;

            // Action buttons
            _btnUndo = CreateActionButton("↶", "Desfazer (Ctrl+Z)", xPos, yPos, actionButtonSize);
            // The lambda reads the event when the click happens, so handlers added after
            // construction still run, and with no subscriber the click does nothing.
            _btnUndo.Click += (s, e) => OnUndoRequested?.Invoke();
            xPos += actionButtonSize.Width + spacing;

            _btnRedo = CreateActionButton("↷", "Refazer (Ctrl+Y)", xPos, yPos, actionButtonSize);
            _btnRedo.Click += (s, e) => OnRedoRequested?.Invoke();
            // The doubled gap separates the history pair: Save starts at 84 instead of 79.
            xPos += actionButtonSize.Width + spacing * 2;

            _btnSave = CreateActionButton("💾", "Salvar (Ctrl+S)", xPos, yPos, actionButtonSize);
            // Save raises its own event first and the close event second, so the save subscriber
            // runs before the close subscriber; Copy and OCR below follow the same order.
            _btnSave.Click += (s, e) => { OnSaveRequested?.Invoke(); OnCloseRequested?.Invoke(); };
            xPos += actionButtonSize.Width + spacing;

            _btnCopy = CreateActionButton("📋", "Copiar (Ctrl+C)", xPos, yPos, actionButtonSize);
            _btnCopy.Click += (s, e) => { OnCopyRequested?.Invoke(); OnCloseRequested?.Invoke(); };
            xPos += actionButtonSize.Width + spacing;

            _btnOCR = CreateActionButton("🔍", "OCR - Extrair Texto", xPos, yPos, actionButtonSize);
            _btnOCR.Click += (s, e) => { OnOCRRequested?.Invoke(); OnCloseRequested?.Invoke(); };
            xPos += actionButtonSize.Width + spacing;

            // Recapture button
            _btnRecapture = CreateActionButton("📸", "Recapturar Área (R)", xPos, yPos, actionButtonSize);
            // Unlike the three buttons above, Recapture does not raise the close event.
            _btnRecapture.Click += (s, e) => OnRecaptureRequested?.Invoke();
            xPos += actionButtonSize.Width + spacing;

            _btnClose = CreateActionButton("❌", "Fechar Editor (Esc)", xPos, yPos, actionButtonSize);
            _btnClose.Click += (s, e) => OnCloseRequested?.Invoke();
            // Close starts at 232, so with this 15 px gap the palette begins at 279.
            xPos += actionButtonSize.Width + (spacing * 3); // Separator space

            // === GRUPO 2: CORES ===
            _btnRed = CreateColorButton(Color.Red, "Vermelho", xPos, yPos, colorButtonSize);
            xPos += colorButtonSize.Width + colorSpacing;

            _btnBlue = CreateColorButton(Color.Blue, "Azul", xPos, yPos, colorButtonSize);
            xPos += colorButtonSize.Width + colorSpacing;

            _btnGreen = CreateColorButton(Color.Green, "Verde", xPos, yPos, colorButtonSize);
            xPos += colorButtonSize.Width + colorSpacing;

            _btnYellow = CreateColorButton(Color.Yellow, "Amarelo", xPos, yPos, colorButtonSize);
            xPos += colorButtonSize.Width + colorSpacing;

            _btnOrange = CreateColorButton(Color.Orange, "Laranja", xPos, yPos, colorButtonSize);
            xPos += colorButtonSize.Width + colorSpacing;

            _btnPurple = CreateColorButton(Color.Purple, "Roxo", xPos, yPos, colorButtonSize);
            xPos += colorButtonSize.Width + colorSpacing;

            _btnBlack = CreateColorButton(Color.Black, "Preto", xPos, yPos, colorButtonSize);
            xPos += colorButtonSize.Width + colorSpacing;

            _btnWhite = CreateColorButton(Color.White, "Branco", xPos, yPos, colorButtonSize);

            // Select red (default)
            SelectColor(Color.Red);

            Console.WriteLine("⚡ CombinedProcessingToolbar: 7 ações + 8 cores criadas");
        }

        /// <summary>
        /// Makes a flat dark button showing an emoji glyph, gives it its own tooltip and adds it to
        /// the form's Controls before returning it, so callers only attach Click handlers and
        /// advance xPos.
        /// </summary>
        private Button CreateActionButton(string text, string tooltip, int x, int y, Size size)
        {
            var button = new Button
            {
                Text = text,
                Location = new Point(x, y),
                Size = size,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(80, 80, 80),
                ForeColor = Color.White,
                Font = new Font("Segoe UI Emoji", 12f, FontStyle.Bold),
                FlatAppearance =
                {
                    BorderSize = 1,
                    BorderColor = Color.FromArgb(120, 120, 120),
                    MouseOverBackColor = Color.FromArgb(100, 100, 100)
                }
            };

            var tip = CreateCompactToolTip();
            tip.SetToolTip(button, tooltip);

            Controls.Add(button);
            return button;
        }

        /// <summary>
        /// The resting borders set here must match the reset loop in SelectColor: 2 px gray for
        /// White and Yellow, 1 px mid-gray for the others. SelectColor restores exactly these
        /// values before drawing the gold highlight.
        /// </summary>
        private Button CreateColorButton(Color color, string tooltip, int x, int y, Size size)
        {
            var button = new Button
            {
                Location = new Point(x, y),
                Size = size,
                FlatStyle = FlatStyle.Flat,
                BackColor = color,
                Tag = color // Store color for selection
            };

            // Special border for light colors
            if (color == Color.White || color == Color.Yellow)
            {
                button.FlatAppearance.BorderSize = 2;
                button.FlatAppearance.BorderColor = Color.Gray;
            }
            else
            {
                button.FlatAppearance.BorderSize = 1;
                button.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);
            }

            var tip = CreateCompactToolTip();
            tip.SetToolTip(button, tooltip);

            // All eight swatches share one handler, which tells them apart by the Tag set above.
            button.Click += OnColorButtonClick;
            Controls.Add(button);
            return button;
        }

        /// <summary>
        /// KeyPreview lets the form see a key press before the focused button does, so the
        /// shortcuts work whichever button has focus.
        /// </summary>
        private void SetupEventHandlers()
        {
            // Keyboard shortcuts for the toolbar
            KeyPreview = true;
            KeyDown += OnFormKeyDown;
        }

        #endregion

        #region Event Handlers

        private void OnColorButtonClick(object? sender, EventArgs e)
        {
            // A sender that is not a Button with a Color Tag is ignored. On a match, the highlight
            // moves first and subscribers are notified after that.
            if (sender is Button button && button.Tag is Color selectedColor)
            {
                SelectColor(selectedColor);
                OnColorSelected?.Invoke(selectedColor);
            }
        }

        /// <summary>
        /// Atualiza estados dos botões de undo/redo
        /// </summary>
        public void UpdateButtonStates(bool canUndo, bool canRedo)
        {
            // Only the buttons are affected: the Ctrl+Z and Ctrl+Y shortcuts in OnFormKeyDown
            // raise their events whatever these flags say. Enabled buttons keep the normal 80
            // gray, and disabled ones get a darker 50 gray.
            _btnUndo.Enabled = canUndo;
            _btnRedo.Enabled = canRedo;

            _btnUndo.BackColor = canUndo ? Color.FromArgb(80, 80, 80) : Color.FromArgb(50, 50, 50);
            _btnRedo.BackColor = canRedo ? Color.FromArgb(80, 80, 80) : Color.FromArgb(50, 50, 50);
        }

        /// <summary>
        /// Seleciona uma cor específica
        /// </summary>
        public void SelectColor(Color color)
        {
            // The color is stored even when it matches none of the eight swatches.
            _currentColor = color;

            // Clear all selections
            var buttons = new[] { _btnRed, _btnBlue, _btnGreen, _btnYellow, _btnOrange, _btnPurple, _btnBlack, _btnWhite };
            // Puts every swatch back to its resting border so that the previous highlight
            // disappears. The casts depend on each Tag holding a Color, as CreateColorButton sets
            // it.
            foreach (var btn in buttons)
            {
                btn.FlatAppearance.BorderSize = (Color)btn.Tag == Color.White || (Color)btn.Tag == Color.Yellow ? 2 : 1;
                btn.FlatAppearance.BorderColor = (Color)btn.Tag == Color.White || (Color)btn.Tag == Color.Yellow
                    ? Color.Gray : Color.FromArgb(120, 120, 120);
            }

            // Highlight selected button
            var selectedButton = color.ToArgb() switch
            {
                var c when c == Color.Red.ToArgb() => _btnRed,
                var c when c == Color.Blue.ToArgb() => _btnBlue,
                var c when c == Color.Green.ToArgb() => _btnGreen,
                var c when c == Color.Yellow.ToArgb() => _btnYellow,
                var c when c == Color.Orange.ToArgb() => _btnOrange,
                var c when c == Color.Purple.ToArgb() => _btnPurple,
                var c when c == Color.Black.ToArgb() => _btnBlack,
                var c when c == Color.White.ToArgb() => _btnWhite,
                _ => _btnRed
            };

            // The match goes by ToArgb, so a color built from the same values, such as
            // Color.FromArgb(255, 0, 0), finds the red swatch even though it is not the named
            // Color.Red. Any color outside the palette falls back to highlighting red. A 3 px gold
            // border then marks the chosen swatch.
            selectedButton.FlatAppearance.BorderSize = 3;
            selectedButton.FlatAppearance.BorderColor = Color.Gold;
        }

        /// <summary>
        /// Teclas de atalho dentro da própria toolbar
        /// </summary>
        private void OnFormKeyDown(object? sender, KeyEventArgs e)
        {
            // Only the Control flag picks the branch, so Shift or Alt does not change anything;
            // Shift+R still triggers recapture. Ctrl with any other key, and unlisted keys without
            // Ctrl, do nothing.
            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.Z:
                        OnUndoRequested?.Invoke();
                        break;
                    case Keys.Y:
                        OnRedoRequested?.Invoke();
                        break;
                    case Keys.S:
                        OnSaveRequested?.Invoke();
                        OnCloseRequested?.Invoke();
                        break;
                    case Keys.C:
                        OnCopyRequested?.Invoke();
                        OnCloseRequested?.Invoke();
                        break;
                }
            }
            else
            {
                switch (e.KeyCode)
                {
                    case Keys.Escape:
                        OnCloseRequested?.Invoke();
                        break;
                    // R without Ctrl triggers recapture, and Escape raises only the close event.
                    case Keys.R:
                        OnRecaptureRequested?.Invoke();
                        break;
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Posiciona a toolbar abaixo da toolbar principal do ImageProcessingForm
        /// </summary>
        public void PositionRelativeTo(Form parentForm, int offsetY = 20)
        {
            // A null parent leaves the current location unchanged.
            if (parentForm == null)
            {
                return;
            }

            // ✅ SEMPRE centralizar abaixo da toolbar principal
            int x = parentForm.Left + (parentForm.Width - Width) / 2;
            // Centers horizontally on the parent using integer division: a parent with Left 100
            // and Width 800 gives x = 100 + (800 - 490) / 2 = 255, and a parent narrower than 490
            // puts x left of parent.Left. The top edge sits offsetY pixels below the parent's
            // bottom, with no check against the screen.
            int y = parentForm.Bottom + offsetY;

            Location = new Point(x, y);
            Console.WriteLine($"⚡ CombinedProcessingToolbar posicionada em: ({x}, {y})");
        }

        #endregion

        /// <summary>
        /// Each call creates a new ToolTip, so each control gets its own, and each call adds one
        /// more handler to the form's Disposed event. A tip appears after 0.6 s and hides after 2.5
        /// s. ShowAlways shows tips even while the toolbar is not the active window.
        /// </summary>
        private ToolTip CreateCompactToolTip()
        {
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
    }
}

/*
 * Builds a borderless, always-on-top strip of seven action buttons in three groups and turns
 * clicks and shortcut keys into parameterless events for whichever form subscribes. The
 * constructor lays the buttons out once at fixed positions and then hooks the key handler. Save,
 * Copy and OCR raise their own event and then the close event, while Undo, Redo and Recapture
 * raise only their own. PositionRelativeTo places the strip inside the parent's bottom-right
 * corner and pulls it back onto the parent's screen. UpdateButtonStates lets the owner grey out
 * the history buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OCRNotesTray.Forms.FloatingToolbars
{
    /// <summary>
    /// Toolbar horizontal de ações flutuante para o ImageProcessingForm
    /// Layout: [Undo][Redo] | [💾][📋][🔍] | [📸][❌]
    /// Comunicação event-driven com o formulário principal
    /// </summary>
    public class HorizontalActionToolbar : Form
    {
        #region Private Fields

        private Button _btnUndo;
        private Button _btnRedo;
        private Button _btnSave;
        private Button _btnCopy;
        private Button _btnOCR;
        private Button _btnRecapture;
        private Button _btnClose;

        #endregion

        #region Events

        // Comunicação com form principal
        public event Action? OnUndoRequested;
        public event Action? OnRedoRequested;
        public event Action? OnSaveRequested;
        public event Action? OnCopyRequested;
        public event Action? OnOCRRequested;
        public event Action? OnRecaptureRequested;
        public event Action? OnCloseRequested;

        #endregion

        #region Constructor

        /// <summary>
        /// The buttons must exist before any call to UpdateButtonStates, which dereferences
        /// _btnUndo and _btnRedo, so CreateActionButtons runs inside the constructor.
        /// </summary>
        public HorizontalActionToolbar()
        {
            InitializeFloatingToolbar();
            CreateActionButtons();
            SetupEventHandlers();
        }

        #endregion

        #region Initialization

        private void InitializeFloatingToolbar()
        {
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // 280 x 42 holds the layout below. Close, the last button, starts at 237 and ends at
            // 269, which leaves 11 px on the right. Buttons sit at y = 5 and are 32 high, which
            // leaves 5 px below them.
            Size = new Size(280, 42);

            // Visual styling
            BackColor = Color.FromArgb(60, 60, 60);

            // Border
            Paint += (s, e) =>
            {
                // Drawing to Width - 1 and Height - 1 keeps the one-pixel outline inside the form,
                // since the rectangle covers one pixel more than its width and height.
                using var pen = new Pen(Color.FromArgb(100, 100, 100), 1.0f);
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            };

            Console.WriteLine("⚡ HorizontalActionToolbar: Toolbar horizontal de ações criada");
        }

        private void CreateActionButtons()
        {
            // xPos moves by 37 after each button and by 42 at each separator, giving Undo 5, Redo
            // 42, Save 84, Copy 121, OCR 158, Recapture 200 and Close 237.
            var buttonSize = new Size(32, 32);
            var spacing = 5;
            var xPos = spacing;
            var yPos = 5;

            // === GRUPO HISTÓRICO (Undo/Redo) ===
            _btnUndo = CreateActionButton("↶", "Desfazer (Ctrl+Z)", xPos, yPos, buttonSize);
            // The event is read at click time, so subscribers added later still run, and with no
            // subscriber the click does nothing.
            _btnUndo.Click += (s, e) => OnUndoRequested?.Invoke();
            xPos += buttonSize.Width + spacing;

            _btnRedo = CreateActionButton("↷", "Refazer (Ctrl+Y)", xPos, yPos, buttonSize);
            _btnRedo.Click += (s, e) => OnRedoRequested?.Invoke();
            xPos += buttonSize.Width + (spacing * 2); // Separador

            // === GRUPO AÇÕES (Save/Copy/OCR) ===
            _btnSave = CreateActionButton("💾", "Salvar (Ctrl+S)", xPos, yPos, buttonSize);
            // Save raises its event before the close event, so the save subscriber runs first;
            // Copy and OCR below do the same.
            _btnSave.Click += (s, e) => { OnSaveRequested?.Invoke(); OnCloseRequested?.Invoke(); };
            xPos += buttonSize.Width + spacing;

            _btnCopy = CreateActionButton("📋", "Copiar (Ctrl+C)", xPos, yPos, buttonSize);
            _btnCopy.Click += (s, e) => { OnCopyRequested?.Invoke(); OnCloseRequested?.Invoke(); };
            xPos += buttonSize.Width + spacing;

            _btnOCR = CreateActionButton("🔍", "OCR - Extrair Texto", xPos, yPos, buttonSize);
            _btnOCR.Click += (s, e) => { OnOCRRequested?.Invoke(); OnCloseRequested?.Invoke(); };
            xPos += buttonSize.Width + (spacing * 2); // Separador

            // === GRUPO UTILIDADES (Recapture) ===
            _btnRecapture = CreateActionButton("📸", "Recapturar Área (R)", xPos, yPos, buttonSize);
            // Recapture leaves the editor open and does not raise the close event.
            _btnRecapture.Click += (s, e) => OnRecaptureRequested?.Invoke();
            xPos += buttonSize.Width + spacing;

            // === FECHAR ===
            _btnClose = CreateActionButton("❌", "Fechar Editor (Esc)", xPos, yPos, buttonSize);
            _btnClose.Click += (s, e) => OnCloseRequested?.Invoke();

            Console.WriteLine("⚡ HorizontalActionToolbar: 7 botões de ação criados em layout horizontal");
        }

        /// <summary>
        /// Makes one flat dark emoji button, gives it its own tooltip and adds it to Controls, so
        /// the caller only wires Click and advances xPos.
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
                Font = new Font("Segoe UI Emoji", 12, FontStyle.Bold),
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
        /// KeyPreview sends key presses to the form before the focused button, so the shortcuts
        /// below work whichever button has focus.
        /// </summary>
        private void SetupEventHandlers()
        {
            // Keyboard shortcuts for the toolbar
            KeyPreview = true;
            KeyDown += OnFormKeyDown;
        }

        /// <summary>
        /// Teclas de atalho dentro da própria toolbar
        /// </summary>
        private void OnFormKeyDown(object? sender, KeyEventArgs e)
        {
            // Only the Control flag is checked, so Shift or Alt with a key follows the same branch
            // as the bare key. Unlisted keys do nothing in either branch.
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
                    case Keys.R:
                        // R without Ctrl triggers recapture, and Escape closes without saving
                        // anything.
                        OnRecaptureRequested?.Invoke();
                        break;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Posiciona a toolbar relativa ao formulário pai
        /// </summary>
        public void PositionRelativeTo(Form parentForm, int margin = 20)
        {
            // A null parent leaves the toolbar where it is.
            if (parentForm == null)
            {
                return;
            }

            // Obter monitor onde o form está
            var currentScreen = Services.MultiMonitorHelper.GetScreenFromWindow(parentForm);
            
            // Posicionar no canto inferior direito do form
            var x = parentForm.Right - Width - margin;
            // Places the toolbar inside the parent's bottom-right corner, margin pixels in from
            // each edge: a parent with Right 1900 and Bottom 1100 gives x = 1900 - 280 - 20 = 1600
            // and y = 1100 - 42 - 20 = 1038.
            var y = parentForm.Bottom - Height - margin;

            // Validar se está dentro do monitor atual
            var bounds = new Rectangle(x, y, Width, Height);
            // Only the right and bottom edges are corrected, each to 5 px inside the working area.
            // With a working-area bottom of 1040, the y of 1038 above ends at 1080, so y becomes
            // 1040 - 42 - 5 = 993; x stays 1600 because 1880 fits within a right edge of 1920. A
            // position past the left or top edge is kept.
            if (!currentScreen.WorkingArea.Contains(bounds))
            {
                // Se passar do limite, ajustar
                if (x + Width > currentScreen.WorkingArea.Right)
                {
                    x = currentScreen.WorkingArea.Right - Width - 5;
                }
                if (y + Height > currentScreen.WorkingArea.Bottom)
                {
                    y = currentScreen.WorkingArea.Bottom - Height - 5;
                }
            }

            Location = new Point(x, y);
            Console.WriteLine($"⚡ HorizontalActionToolbar posicionada no monitor {currentScreen.DeviceName}: ({x}, {y})");
        }

        /// <summary>
        /// Atualiza estados dos botões de undo/redo
        /// </summary>
        public void UpdateButtonStates(bool canUndo, bool canRedo)
        {
            // Disabled history buttons get the darker 50 gray. The Ctrl+Z and Ctrl+Y shortcuts
            // still raise their events whatever these flags say.
            _btnUndo.Enabled = canUndo;
            _btnRedo.Enabled = canRedo;

            // Visual feedback para botões desabilitados
            _btnUndo.BackColor = canUndo ? Color.FromArgb(80, 80, 80) : Color.FromArgb(50, 50, 50);
            _btnRedo.BackColor = canRedo ? Color.FromArgb(80, 80, 80) : Color.FromArgb(50, 50, 50);
        }

        #endregion

        /// <summary>
        /// Each call makes a separate ToolTip and hooks one more Disposed handler on the form. Tips
        /// appear after 0.6 s, hide after 2.5 s and show even when the toolbar is inactive.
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

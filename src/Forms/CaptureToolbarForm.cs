/*
 * Shows a small borderless, always-on-top toolbar beside a just-taken screen capture and turns the
 * user's choice into one of five events, each except cancel carrying that capture. The constructor
 * builds the controls, wires the click, key and timer handlers, then places the form near the
 * capture area, in that order because handlers and positioning use the controls and size set
 * first. Buttons, letter keys and Escape all run the same Click handlers through PerformClick, and
 * every handler except Edit closes the form. A ten-second timer cancels and closes unless the
 * pointer reaches the toolbar first, and ShowToolbar subscribes optional callbacks and shows the
 * form without blocking.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OCRNotesTray.Models;

namespace OCRNotesTray.Forms
{
    public class CaptureToolbarForm : Form
    {
        /// <summary>
        /// Set once in the constructor, rejecting null, and passed unchanged to every event that
        /// takes a capture.
        /// </summary>
        private readonly ScreenCapture _capture;
        private Panel _toolbarPanel;
        private Button _btnCopy;
        private Button _btnSave;
        private Button _btnOCR;
        private Button _btnEdit;
        private Button _btnCancel;
        private Label _lblInfo;
        
        /// <summary>
        /// Raised with no subscribers is harmless, since every raise uses the null-conditional
        /// invoke.
        /// </summary>
        public event Action<ScreenCapture> OnCopyRequested;
        public event Action<ScreenCapture> OnSaveRequested;
        public event Action<ScreenCapture> OnOCRRequested;
        public event Action<ScreenCapture> OnEditRequested;
        /// <summary>
        /// Raised by the Cancel button, Escape and the auto-close timer alike, so one subscriber
        /// sees all three ways of dismissing.
        /// </summary>
        public event Action OnCancelRequested;
        
        public CaptureToolbarForm(ScreenCapture capture)
        {
            _capture = capture ?? throw new ArgumentNullException(nameof(capture));
            // InitializeToolbar must run before SetupEventHandlers, which attaches handlers to the
            // buttons and panel it creates, and before PositionToolbar, which reads the Size set
            // there.
            InitializeToolbar();
            SetupEventHandlers();
            PositionToolbar();
        }
        
        private void InitializeToolbar()
        {
            // Configurar form
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.TopMost = true;
            this.ShowInTaskbar = false;
            // PositionToolbar uses this fixed size to centre and clamp the form.
            this.Size = new Size(360, 80);
            this.BackColor = Color.FromArgb(240, 240, 240);
            // Atalhos de letra chegam ao form mesmo com um botão em foco
            this.KeyPreview = true;
            // Margem de 1 px: a borda desenhada no form fica visível em volta do painel
            this.Padding = new Padding(1);
            
            // Panel principal
            _toolbarPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(8),
                BackColor = Color.FromArgb(50, 50, 50)
            };
            
            // Info label
            _lblInfo = new Label
            {
                Text = $"📸 {_capture.Width}x{_capture.Height} • {FormatFileSize(_capture.SizeInBytes)}",
                Location = new Point(8, 8),
                Size = new Size(340, 20),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9F),
                TextAlign = ContentAlignment.MiddleCenter
            };
            
            // Botões
            int buttonY = 30;
            // Five buttons at 60 px plus 8 px gaps, starting at 8, put their left edges at 8, 76,
            // 144, 212 and 280, so the last ends at 340 inside the 360 px form.
            int buttonWidth = 60;
            int buttonHeight = 32;
            int buttonSpacing = 8;
            
            _btnCopy = CreateToolbarButton("📋 Copiar", 8, buttonY, buttonWidth, buttonHeight);
            _btnSave = CreateToolbarButton("💾 Salvar", 8 + (buttonWidth + buttonSpacing), buttonY, buttonWidth, buttonHeight);
            _btnOCR = CreateToolbarButton("🔍 OCR", 8 + 2 * (buttonWidth + buttonSpacing), buttonY, buttonWidth, buttonHeight);
            _btnEdit = CreateToolbarButton("✏️ Editar", 8 + 3 * (buttonWidth + buttonSpacing), buttonY, buttonWidth, buttonHeight);
            _btnCancel = CreateToolbarButton("❌ Cancelar", 8 + 4 * (buttonWidth + buttonSpacing), buttonY, buttonWidth, buttonHeight);
            
            // Adicionar controles
            _toolbarPanel.Controls.AddRange(new Control[]
            {
                _lblInfo, _btnCopy, _btnSave, _btnOCR, _btnEdit, _btnCancel
            });
            
            // The panel fills the form except for the 1 px padding, so clicks and mouse moves land
            // on the panel or its children, not on the form.
            this.Controls.Add(_toolbarPanel);
            
            // Desenhar borda
            this.Paint += OnPaintBorder;
            
            Console.WriteLine("🛠️ CaptureToolbarForm: Toolbar criada");
        }
        
        /// <summary>
        /// Builds one flat dark button; its hover handlers only swap the back colour between two
        /// fixed shades.
        /// </summary>
        private Button CreateToolbarButton(string text, int x, int y, int width, int height)
        {
            var button = new Button
            {
                Text = text,
                Location = new Point(x, y),
                Size = new Size(width, height),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(70, 70, 70),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 8F),
                UseVisualStyleBackColor = false,
                Cursor = Cursors.Hand
            };
            
            // Hover effects
            button.FlatAppearance.BorderColor = Color.FromArgb(100, 100, 100);
            button.FlatAppearance.BorderSize = 1;
            // The leave colour must match the BackColor set above, or the button would not return
            // to its resting look.
            button.MouseEnter += (s, e) => button.BackColor = Color.FromArgb(90, 90, 90);
            button.MouseLeave += (s, e) => button.BackColor = Color.FromArgb(70, 70, 70);
            
            return button;
        }
        
        /// <summary>
        /// Wires the buttons, keys and auto-close timer; it relies on InitializeToolbar having
        /// filled _toolbarPanel.Controls.
        /// </summary>
        private void SetupEventHandlers()
        {
            _btnCopy.Click += (s, e) => 
            {
                Console.WriteLine("📋 Ação: Copiar captura");
                OnCopyRequested?.Invoke(_capture);
                // Closing right after raising the event means a subscriber runs while the form is
                // still open.
                this.Close();
            };
            
            _btnSave.Click += (s, e) => 
            {
                Console.WriteLine("💾 Ação: Salvar captura");
                OnSaveRequested?.Invoke(_capture);
                this.Close();
            };
            
            _btnOCR.Click += (s, e) => 
            {
                Console.WriteLine("🔍 Ação: OCR da captura");
                OnOCRRequested?.Invoke(_capture);
                this.Close();
            };
            
            _btnEdit.Click += (s, e) => 
            {
                Console.WriteLine("✏️ Ação: Editar captura");
                // Unlike the other actions, the form stays open here and the auto-close timer
                // keeps running unless it was already stopped by the pointer.
                OnEditRequested?.Invoke(_capture);
                // Não fechar imediatamente - editor pode estar aberto
            };
            
            _btnCancel.Click += (s, e) => 
            {
                Console.WriteLine("❌ Ação: Cancelar");
                OnCancelRequested?.Invoke();
                this.Close();
            };
            
            this.KeyDown += OnKeyDown;
            
            // Timer para auto-close
            var autoCloseTimer = new System.Windows.Forms.Timer { Interval = 10000 };
            // The timer lives only in this closure; stopping it inside Tick keeps cancel from
            // firing twice if closing is slow.
            autoCloseTimer.Tick += (s, e) => 
            {
                autoCloseTimer.Stop();
                Console.WriteLine("⏰ Toolbar fechada automaticamente");
                OnCancelRequested?.Invoke();
                this.Close();
            };
            autoCloseTimer.Start();
            // Stops the timer when the form closes by any path, so Tick cannot fire on a closed
            // form.
            this.FormClosed += (s, e) => autoCloseTimer.Stop();
            
            // Parar timer quando mouse passa sobre (o painel cobre o form)
            _toolbarPanel.MouseMove += (s, e) => autoCloseTimer.Stop();
            // Covers every child, the info label included; once stopped, nothing restarts the
            // timer, so a single hover keeps the toolbar open until an action or Escape.
            foreach (Control control in _toolbarPanel.Controls)
            {
                control.MouseEnter += (s, e) => autoCloseTimer.Stop();
            }
        }
        
        /// <summary>
        /// KeyPreview makes KeyDown reach the form whichever button holds focus; letters act
        /// with no modifier check, so Ctrl+C also copies.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // PerformClick runs the same Click handler as a mouse click, logging, raising the
                // event and closing.
                case Keys.C:
                    _btnCopy.PerformClick();
                    break;
                case Keys.S:
                    _btnSave.PerformClick();
                    break;
                case Keys.O:
                    _btnOCR.PerformClick();
                    break;
                case Keys.E:
                    _btnEdit.PerformClick();
                    break;
                // Escape is normally consumed earlier by ProcessCmdKey, which returns true, so
                // cancel runs once per press.
                case Keys.Escape:
                    _btnCancel.PerformClick();
                    break;
            }
        }
        
        /// <summary>
        /// Centres the toolbar 10 px below the capture, keeps it on the screen that holds that
        /// point, and flips it above the capture when there is no room below.
        /// </summary>
        private void PositionToolbar()
        {
            try
            {
                var captureRect = _capture.CaptureArea;
                
                // Posicionar abaixo da área de captura
                int x = captureRect.X + (captureRect.Width - this.Width) / 2;
                // Example: a capture at X=100, Width=200 gives x = 100 + (200 - 360) / 2 = 20, so
                // the toolbar hangs 80 px past each side of the capture.
                int y = captureRect.Bottom + 10;
                
                // Ajustar se sair da tela
                var screenBounds = Screen.GetBounds(new Point(x, y));
                
                // Checked before the left edge, so when both sides overflow the left clamp wins.
                if (x + this.Width > screenBounds.Right)
                {
                    x = screenBounds.Right - this.Width - 10;
                }
                
                if (x < screenBounds.Left)
                {
                    x = screenBounds.Left + 10;
                }
                
                // Only y moves here, and the new position above the capture is not checked against
                // the screen again.
                if (y + this.Height > screenBounds.Bottom)
                {
                    y = captureRect.Y - this.Height - 10; // Posicionar acima
                }
                
                this.Location = new Point(x, y);
                
                Console.WriteLine($"🎯 Toolbar posicionada em: ({x}, {y})");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"⚠️ Erro ao posicionar toolbar: {ex.Message}");
                // Takes effect because this runs in the constructor, before the form is shown.
                this.StartPosition = FormStartPosition.CenterScreen;
            }
        }
        
        private void OnPaintBorder(object sender, PaintEventArgs e)
        {
            using (var pen = new Pen(Color.FromArgb(80, 80, 80), 1))
            {
                // Width - 1 and Height - 1 keep the right and bottom lines inside the client area;
                // the 1 px form padding leaves them uncovered by the panel.
                var rect = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
                e.Graphics.DrawRectangle(pen, rect);
            }
        }
        
        /// <summary>
        /// Uses 1024-based units: 500 gives "500 B", 1536 gives "1.5 KB", and 2621440 gives "2.5
        /// MB", formatted in the current culture.
        /// </summary>
        private string FormatFileSize(long bytes)
        {
            if (bytes < 1024)
            {
                return $"{bytes} B";
            }
            
            if (bytes < 1024 * 1024)
            {
                return $"{bytes / 1024.0:F1} KB";
            }
            
            return $"{bytes / (1024.0 * 1024.0):F1} MB";
        }
        
        public static void ShowToolbar(ScreenCapture capture, 
            Action<ScreenCapture> onCopy = null,
            Action<ScreenCapture> onSave = null,
            Action<ScreenCapture> onOCR = null,
            Action<ScreenCapture> onEdit = null,
            Action onCancel = null)
        {
            // Callbacks are attached after construction; that is fine because the events are only
            // raised by later clicks, keys or the timer.
            var toolbar = new CaptureToolbarForm(capture);
            
            if (onCopy != null) toolbar.OnCopyRequested += onCopy;
            if (onSave != null) toolbar.OnSaveRequested += onSave;
            if (onOCR != null) toolbar.OnOCRRequested += onOCR;
            if (onEdit != null) toolbar.OnEditRequested += onEdit;
            if (onCancel != null) toolbar.OnCancelRequested += onCancel;
            
            // Show does not block, so this method returns while the toolbar is still open and the
            // callbacks fire later.
            toolbar.Show();
            toolbar.Focus();
        }
        
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
            // ESC para cancelar
            if (keyData == Keys.Escape)
            {
                _btnCancel.PerformClick();
                // Returning true marks the key as handled, so it is not passed on to KeyDown or
                // the focused button.
                return true;
            }
            
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}

/*
 * Shows a narrow floating panel of fixed size with a vertical slider for a stroke thickness from 1
 * to 20 pixels, a label with the current value and a small preview dot, and reports each change
 * through OnThicknessChanged. The slider's ValueChanged handler is the main path: it stores the
 * value, updates the label, raises the event and repaints. Keyboard shortcuts and outside callers
 * go through SetThickness, which clamps the value and raises the event once per call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OCRNotesTray.Forms.FloatingToolbars
{
    /// <summary>
    /// Toolbar esquerda flutuante para controle de espessura do ImageProcessingForm
    /// Comunicação event-driven com o formulário principal
    /// </summary>
    public class LeftToolbarForm : Form
    {
        #region Private Fields

        private Label _thicknessLabel;
        private TrackBar _thicknessSlider;
        /// <summary>
        /// Starts at 3 and seeds both the label text and the slider's Value in
        /// CreateThicknessControls, so the three begin in step. The slider range and SetThickness
        /// keep it between 1 and 20.
        /// </summary>
        private int _currentThickness = 3;

        #endregion

        #region Events

        // Comunicação com form principal
        public event Action<int>? OnThicknessChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// Controls are created before SetupEventHandlers so that the key handler and SetThickness
        /// always find the slider and label in place.
        /// </summary>
        public LeftToolbarForm()
        {
            InitializeFloatingToolbar();
            CreateThicknessControls();
            SetupEventHandlers();

            // Fix size for left toolbar
            this.Size = new Size(35, 100);
        }

        #endregion

        #region Initialization

        private void InitializeFloatingToolbar()
        {
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;

            // ✅ FORÇAR TAMANHO FIXO
            AutoSize = false;
            // Setting the minimum and maximum size to the same value pins the form at 35 x 100, so
            // it cannot be resized. The controls below are placed to fit inside this box.
            Size = new Size(35, 100);
            MinimumSize = new Size(35, 100);
            MaximumSize = new Size(35, 100);

            // Visual styling
            BackColor = Color.FromArgb(60, 60, 60);

            // Border
            Paint += (s, e) =>
            {
                // Drawing to Width - 1 and Height - 1 keeps the one-pixel outline inside the 35 x
                // 100 form.
                using var pen = new Pen(Color.FromArgb(100, 100, 100), 1.0f);
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            };

            Console.WriteLine("📏 LeftToolbarForm: Toolbar de espessura flutuante criada");
        }

        private void CreateThicknessControls()
        {
            // Label principal com valor atual (top)
            var yPos = 3;
            // The controls stack inside the 100 px height: the label runs from y = 3 to 15, the
            // slider from 17 to 77 and the preview from 79 to 87.
            _thicknessLabel = new Label
            {
                Text = $"{_currentThickness}px",
                Location = new Point(1, yPos),
                Size = new Size(33, 12),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 6, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter
            };

            var tip = CreateCompactToolTip();
            tip.SetToolTip(_thicknessLabel, "Espessura atual");
            // 14 moves past the 12 px label and adds a 2 px gap.
            yPos += 14;

            // Track Bar vertical no centro
            _thicknessSlider = new TrackBar
            {
                Orientation = Orientation.Vertical,
                Location = new Point(8, yPos),
                Size = new Size(20, 60),
                Minimum = 1,
                Maximum = 20,
                Value = _currentThickness,
                TickStyle = TickStyle.None,
                BackColor = Color.FromArgb(60, 60, 60)
            };
            // The handler is attached after Value is set in the initializer, so building the
            // slider does not raise OnThicknessChanged.
            _thicknessSlider.ValueChanged += OnThicknessSliderChanged;

            // Each control gets its own ToolTip instance, released when the form is disposed.
            CreateCompactToolTip().SetToolTip(_thicknessSlider, "Espessura (1-20px)");

            // Preview panel (bottom)
            var previewPanel = new Panel
            {
                Location = new Point(8, yPos + 62),
                Size = new Size(20, 8),
                BackColor = Color.FromArgb(60, 60, 60)
            };
            // The panel draws nothing by itself; the dot comes entirely from OnPreviewPaint, using
            // the current thickness.
            previewPanel.Paint += OnPreviewPaint;
            CreateCompactToolTip().SetToolTip(previewPanel, "Preview");

            // Adicionar controles
            Controls.AddRange(new Control[] { _thicknessLabel, _thicknessSlider, previewPanel });

            Console.WriteLine("📏 LeftToolbarForm: Controles compactos de espessura criados");
        }

        private void SetupEventHandlers()
        {
            // Keyboard shortcuts para espessura
            KeyPreview = true;
            KeyDown += OnFormKeyDown;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Also runs when SetThickness assigns Value. In that case OnThicknessChanged fires from
        /// here and not again from SetThickness.
        /// </summary>
        private void OnThicknessSliderChanged(object? sender, EventArgs e)
        {
            // Reads the slider rather than the event args, so it serves both dragging and
            // assignments from SetThickness. The Invalidate(true) at the end also invalidates
            // child controls, which is how the preview panel repaints with the new dot.
            _currentThickness = _thicknessSlider.Value;
            _thicknessLabel.Text = $"{_currentThickness}px";

            // Comunicar para form principal
            OnThicknessChanged?.Invoke(_currentThickness);

            // Forçar redesenho do preview
            Invalidate(true);
        }

        private void OnPreviewPaint(object? sender, PaintEventArgs e)
        {
            if (sender is Panel panel)
            {
                var graphics = e.Graphics;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                // Desenhar círculo representando espessura atual
                var circleSize = Math.Min(_currentThickness, 6);
                // The dot is capped at 6 px so it fits the 8 px high panel, and it is centered
                // using integer division. Thickness 3 gives a 3 px dot at (8, 2), and any
                // thickness from 6 to 20 gives a 6 px dot at (7, 1).
                var x = (panel.Width - circleSize) / 2;
                var y = (panel.Height - circleSize) / 2;

                using var brush = new SolidBrush(Color.White);
                graphics.FillEllipse(brush, x, y, circleSize, circleSize);
            }
        }

        private void OnFormKeyDown(object? sender, KeyEventArgs e)
        {
            // Atalhos para espessura
            var newThickness = _currentThickness;

            // Plus and minus, on the main row or the keypad, step by one within 1 to 20. Main-row
            // digits 1 to 5 set the value outright. Keypad digits and all other keys leave
            // newThickness unchanged.
            switch (e.KeyCode)
            {
                case Keys.Oemplus: // + key
                case Keys.Add:
                    newThickness = Math.Min(_currentThickness + 1, 20);
                    break;
                case Keys.OemMinus: // - key  
                case Keys.Subtract:
                    newThickness = Math.Max(_currentThickness - 1, 1);
                    break;
                case Keys.D1:
                    newThickness = 1;
                    break;
                case Keys.D2:
                    newThickness = 2;
                    break;
                case Keys.D3:
                    newThickness = 3;
                    break;
                case Keys.D4:
                    newThickness = 4;
                    break;
                case Keys.D5:
                    newThickness = 5;
                    break;
            }

            // SetThickness runs only on a real change, so pressing plus at 20 or an unmapped key
            // raises no event.
            if (newThickness != _currentThickness)
            {
                SetThickness(newThickness);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Define a espessura atual
        /// </summary>
        public void SetThickness(int thickness)
        {
            // Clamps to the slider's range: 25 becomes 20, and 0 or any negative value becomes 1.
            // Stored before Value is assigned, so the slider handler sees the same number.
            _currentThickness = Math.Max(1, Math.Min(20, thickness));
            // When the value actually changes, the slider's ValueChanged handler raises
            // OnThicknessChanged, so it is raised here only for an unchanged value.
            var unchanged = _thicknessSlider.Value == _currentThickness;
            _thicknessSlider.Value = _currentThickness;
            _thicknessLabel.Text = $"{_currentThickness}px";

            if (unchanged) OnThicknessChanged?.Invoke(_currentThickness);
            Invalidate(true);
        }

        /// <summary>
        /// Obtém a espessura atual
        /// </summary>
        public int CurrentThickness => _currentThickness;

        /// <summary>
        /// Posiciona a toolbar relativa ao formulário pai
        /// </summary>
        public void PositionRelativeTo(Form parentForm, int offsetX = -45)
        {
            // A null parent leaves the toolbar where it is.
            if (parentForm == null) return;

            // Posicionar à esquerda do form, centralizando verticalmente
            int x = parentForm.Left + offsetX;
            // With the default offsetX of -45 and a width of 35, the right edge sits 10 px left of
            // the parent. Vertical centering uses integer division, so a parent 600 high gives y =
            // Top + 250.
            int y = parentForm.Top + (parentForm.Height - Height) / 2;

            Location = new Point(x, y);
            Console.WriteLine($"📏 LeftToolbar posicionada em: ({x}, {y})");
        }

        #endregion

        /// <summary>
        /// Each call creates a new ToolTip and adds a Disposed handler on the form. Tips appear
        /// after 0.6 s, hide after 2.5 s and show even when the toolbar is inactive.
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

/*
 * Defines the four notification kinds and a small borderless, topmost form that shows one message
 * with an icon and a color chosen by kind, in the lower-right corner of the primary screen's
 * working area. The form closes itself when its timer ticks or when the label is clicked, and it
 * disposes the timer along with itself.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using OCRNotesTray.Services;
using OCRNotesTray.Controls;

namespace OCRNotesTray.Forms
{
    /// <summary>
    /// Tipo de notificação que determina a cor e ícone
    /// </summary>
    public enum NotificationType
    {
        Info,
        Success,
        Warning,
        Error
    }

    /// <summary>
    /// Aviso pequeno no canto da tela que se fecha sozinho após durationMs
    /// </summary>
    public class NotificationForm : Form
    {
        private readonly System.Windows.Forms.Timer _closeTimer;

        public NotificationForm(string message, NotificationType type, int durationMs)
        {
            // Info and any other value not listed fall to the default blue color with the info
            // icon.
            var (color, icon) = type switch
            {
                NotificationType.Success => (Color.FromArgb(46, 125, 50), "✅"),
                NotificationType.Warning => (Color.FromArgb(237, 108, 2), "⚠️"),
                NotificationType.Error => (Color.FromArgb(211, 47, 47), "❌"),
                _ => (Color.FromArgb(25, 118, 210), "ℹ️")
            };

            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(340, 70);
            BackColor = color;
            var area = Screen.PrimaryScreen.WorkingArea;
            // Size is set above, so Width and Height are known here. For example, a 1920x1040
            // working area at the origin gives (1920-340-12, 1040-70-12) = (1568, 958), a 12-pixel
            // margin from both edges.
            Location = new Point(area.Right - Width - 12, area.Bottom - Height - 12);

            var label = new Label
            {
                Text = $"{icon} {message}",
                Dock = DockStyle.Fill,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9F),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(10, 0, 10, 0)
            };
            // A click on the label closes the form at once, without waiting for the timer.
            label.Click += (s, e) => Close();
            Controls.Add(label);

            // Math.Max keeps the interval at 1 ms or more, because a timer interval below 1 is
            // rejected. A zero or negative duration therefore closes the form on the first tick.
            _closeTimer = new System.Windows.Forms.Timer { Interval = Math.Max(1, durationMs) };
            _closeTimer.Tick += (s, e) => Close();
            _closeTimer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is disposed only on an explicit dispose, not from finalization.
            if (disposing)
                _closeTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}

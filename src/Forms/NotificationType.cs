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
        /// <summary>
        /// Selects the color and icon of a notification.
        /// </summary>
        Info,
        Success,
        Warning,
        Error
    }
}

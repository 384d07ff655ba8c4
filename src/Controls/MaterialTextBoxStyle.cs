using System.Windows.Forms;
using OCRNotesTray.Services;
using System.Drawing.Drawing2D;

namespace OCRNotesTray.Controls
{
    /// <summary>
    /// Estilo visual do TextBox Material Design
    /// </summary>
    public enum MaterialTextBoxStyle
    {
        /// <summary>
        /// Filled background with a bottom line.
        /// </summary>
        Filled,   // TextBox com fundo preenchido e linha inferior
        /// <summary>
        /// Full border around the field.
        /// </summary>
        Outlined  // TextBox com borda completa e fundo transparente ou cor sutil
    }
}

using System.Windows.Forms;
using System.Drawing.Drawing2D;
using OCRNotesTray.Services;

namespace OCRNotesTray.Controls
{
    /// <summary>
    /// Estilo visual do botão Material Design
    /// </summary>
    public enum MaterialButtonStyle
    {
        /// <summary>
        /// Background filled with a solid color.
        /// </summary>
        Filled,   // Botão preenchido com cor de fundo
        /// <summary>
        /// Border only, transparent background.
        /// </summary>
        Outlined, // Botão com borda e fundo transparente
        /// <summary>
        /// No background or border, just text.
        /// </summary>
        Text      // Botão apenas com texto, sem fundo nem borda
    }
}

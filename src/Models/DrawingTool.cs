namespace OCRNotesTray.Models
{
    /// <summary>
    /// Tipos de ferramentas de desenho
    /// </summary>
    public enum DrawingTool
    {
        /// <summary>
        /// Tools available while drawing on a capture.
        /// </summary>
        Pen,
        Highlighter,
        Eraser,
        Text,
        Arrow,
        Rectangle,
        Circle
    }
}

namespace OCRNotesTray.Models
{
    /// <summary>
    /// Origem de uma captura de tela
    /// </summary>
    public enum ScreenCaptureSource
    {
        /// <summary>
        /// How a capture was started.
        /// </summary>
        Manual,
        Hotkey,
        Automatic,
        OCR
    }
}

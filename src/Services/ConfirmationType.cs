using System.Windows.Forms;
using OCRNotesTray.Themes;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Tipos de confirmação padrão
    /// </summary>
    public static class ConfirmationType
    {
        /// <summary>
        /// Key strings that identify each standard confirmation; callers compare against these
        /// exact values.
        /// </summary>
        public const string ClearHistory = "ClearHistory";
        public const string RemoveHistoryItems = "RemoveHistoryItems";
        public const string ForceResetState = "ForceResetState";
        public const string ExitApplication = "ExitApplication";
    }
}

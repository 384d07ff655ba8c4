using System.Windows.Forms;

namespace OCRNotesTray;

/// <summary>
/// Configuração inicial do Windows Forms (o SDK do .NET 6+ a gera; o net48 não a tem)
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}

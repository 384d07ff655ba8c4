using System.Windows.Forms;
using OCRNotesTray.Themes;

namespace OCRNotesTray.Controls;

/// <summary>
/// TextBox Material Design: recebe a configuração Material do MaterialThemeManager
/// </summary>
public class MaterialTextBox : TextBox
{
    public MaterialConfiguration? MaterialConfig { get; set; }
}

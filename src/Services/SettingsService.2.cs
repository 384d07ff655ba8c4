using System.Text.Json;
using OCRNotesTray.Themes;

namespace OCRNotesTray.Services;

/// <summary>
/// Temas disponíveis na aplicação
/// </summary>
public enum ThemeType
{
    /// <summary>
    /// Color theme the application is shown with.
    /// </summary>
    Light,
    Dark,
    System,
    Custom
}

/// <summary>
/// Densidade da interface
/// </summary>
public enum UIDensity
{
    /// <summary>
    /// Spacing of interface elements, from tightest to loosest.
    /// </summary>
    Compact,
    Normal,
    Comfortable
}

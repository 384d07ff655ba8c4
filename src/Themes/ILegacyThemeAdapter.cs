using OCRNotesTray.Services;

namespace OCRNotesTray.Themes;

/// <summary>
/// Interface para adaptar o novo sistema de temas com o sistema legado
/// </summary>
public interface ILegacyThemeAdapter
{
    /// <summary>
    /// Converte uma configuração de tema no formato legado para uso no novo sistema
    /// </summary>
    ThemePalette ToLegacyTheme(ThemeConfiguration configuration);

    /// <summary>
    /// Converte uma paleta de tema legada para o formato do novo sistema
    /// </summary>
    ThemeConfiguration FromLegacyTheme(ThemePalette palette);
}

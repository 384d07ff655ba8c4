using System.Drawing;
using OCRNotesTray.Themes;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Paleta de cores do sistema de temas legado: as cores principais são as de ThemeColors
    /// </summary>
    public abstract class ThemePalette : ThemeColors
    {
        // Cores personalizadas que substituem as da paleta base
        public Color CustomPrimary { get => Primary; set => Primary = value; }
        public Color CustomOnPrimary { get => OnPrimary; set => OnPrimary = value; }
        public Color CustomSecondary { get => Secondary; set => Secondary = value; }
        public Color CustomOnSecondary { get => OnSecondary; set => OnSecondary = value; }
        public Color CustomSurface { get => Surface; set => Surface = value; }
        public Color CustomOnSurface { get => OnSurface; set => OnSurface = value; }
        public Color CustomSurfaceVariant { get => SurfaceVariant; set => SurfaceVariant = value; }
        public Color CustomOnSurfaceVariant { get => OnSurfaceVariant; set => OnSurfaceVariant = value; }
        public Color CustomError { get => Error; set => Error = value; }
        public Color CustomOnError { get => OnError; set => OnError = value; }
        public Color CustomBackground { get => Background; set => Background = value; }
        public Color CustomOnBackground { get => OnBackground; set => OnBackground = value; }
    }

    /// <summary>
    /// Paleta clara: as cores padrão de ThemeColors
    /// </summary>
    public class LightThemePalette : ThemePalette
    {
    }

    /// <summary>
    /// Paleta escura: as cores do tema dark padrão do ThemeManager
    /// </summary>
    public class DarkThemePalette : ThemePalette
    {
        public DarkThemePalette()
        {
            Primary = Color.FromArgb(144, 202, 249);
            OnPrimary = Color.FromArgb(33, 33, 33);
            Secondary = Color.FromArgb(206, 147, 216);
            OnSecondary = Color.FromArgb(33, 33, 33);
            Surface = Color.FromArgb(32, 39, 48);
            OnSurface = Color.FromArgb(226, 230, 235);
            SurfaceVariant = Color.FromArgb(54, 62, 74);
            OnSurfaceVariant = Color.FromArgb(190, 198, 208);
            Background = Color.FromArgb(24, 31, 40);
            OnBackground = Color.FromArgb(226, 230, 235);
            Error = Color.FromArgb(239, 83, 80);
            OnError = Color.FromArgb(33, 33, 33);
        }
    }
}

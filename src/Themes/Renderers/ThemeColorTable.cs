/*
 * Maps the theme's menu colors onto the color table that professional tool strip rendering reads,
 * so menus paint with the theme palette instead of the system defaults.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OCRNotesTray.Themes.Renderers;

/// <summary>
/// Color table that uses the current theme colors
/// </summary>
public class ThemeColorTable : ProfessionalColorTable
{
    private readonly ThemeColors _colors;
    
    public ThemeColorTable(ThemeColors themeColors)
    {
        _colors = themeColors;
    }
    
    public override Color MenuBorder => _colors.MenuBorder;
    /// <summary>
    /// Borders match the hover fill, so a highlighted item shows no separate outline.
    /// </summary>
    public override Color MenuItemBorder => _colors.MenuHover;
    public override Color MenuItemSelected => _colors.MenuHover;
    public override Color MenuItemSelectedGradientBegin => _colors.MenuHover;
    public override Color MenuItemSelectedGradientEnd => _colors.MenuHover;
    public override Color ToolStripDropDownBackground => _colors.MenuBackground;
    public override Color MenuStripGradientBegin => _colors.MenuBackground;
    public override Color MenuStripGradientEnd => _colors.MenuBackground;
    /// <summary>
    /// All three image margin stops share the menu background, so the icon column blends into the
    /// menu.
    /// </summary>
    public override Color ImageMarginGradientBegin => _colors.MenuBackground;
    public override Color ImageMarginGradientMiddle => _colors.MenuBackground;
    public override Color ImageMarginGradientEnd => _colors.MenuBackground;
    /// <summary>
    /// Both separator shades use one color, giving a single-tone line.
    /// </summary>
    public override Color SeparatorDark => _colors.MenuSeparator;
    public override Color SeparatorLight => _colors.MenuSeparator;
}

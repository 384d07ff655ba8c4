using System.Drawing;
using System.Windows.Forms;

namespace OCRNotesTray.Themes.Renderers;

/// <summary>
/// Color table for Material Design style menus
/// </summary>
public class MaterialColorTable : ProfessionalColorTable
{
    /// <summary>
    /// Held as dynamic, so member lookups such as Surface and Outline are resolved at run time; a
    /// missing member throws only when that property is read.
    /// </summary>
    private readonly dynamic _colors;
    private readonly bool _isDarkTheme;
    
    public MaterialColorTable(dynamic colors)
    {
        _colors = colors;
        // Determine if this is dark or light theme based on surface color lightness
        _isDarkTheme = IsColorDark(_colors.Surface);
    }
    
    /// <summary>
    /// Weighted luminance scaled to 0..1; below 0.5 counts as dark. Example: RGB(32,32,32) gives
    /// 32/255 ≈ 0.13, so dark.
    /// </summary>
    private bool IsColorDark(Color color)
    {
        double luminance = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
        return luminance < 0.5;
    }
    
    /// <summary>
    /// Falls back to gray when the theme's Outline is null.
    /// </summary>
    public override Color MenuBorder => _colors.Outline ?? Color.Gray;
    public override Color MenuItemBorder => _colors.Outline ?? Color.Gray;
    
    // Material Design hover/selection colors - more subtle
    public override Color MenuItemSelected => 
        _isDarkTheme ? Color.FromArgb(30, 255, 255, 255) : Color.FromArgb(20, 0, 0, 0);
        
    /// <summary>
    /// Selected and pressed states reuse the same translucent overlay, so both gradients are flat
    /// and identical.
    /// </summary>
    public override Color MenuItemSelectedGradientBegin => MenuItemSelected;
    public override Color MenuItemSelectedGradientEnd => MenuItemSelected;
    
    public override Color MenuItemPressedGradientBegin => MenuItemSelected;
    public override Color MenuItemPressedGradientEnd => MenuItemSelected;
    
    // Use proper Surface color for menu background
    public override Color MenuStripGradientBegin => _colors.Surface;
    public override Color MenuStripGradientEnd => _colors.Surface;
    
    // Subtle separators
    public override Color SeparatorDark => 
        _isDarkTheme ? Color.FromArgb(80, 255, 255, 255) : Color.FromArgb(60, 0, 0, 0);
    /// <summary>
    /// SeparatorLight matches the surface so only the dark line of the separator shows.
    /// </summary>
    public override Color SeparatorLight => _colors.Surface;

    // Dropdown background
    public override Color ToolStripDropDownBackground => _colors.Surface;

    // Image margin (icon area)
    public override Color ImageMarginGradientBegin => _colors.Surface;
    /// <summary>
    /// Icon margin is painted in the surface colour so it does not stand out as a separate band.
    /// </summary>
    public override Color ImageMarginGradientEnd => _colors.Surface;
    public override Color ImageMarginGradientMiddle => _colors.Surface;
}

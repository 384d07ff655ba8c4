using System.Drawing;
using System.Windows.Forms;

namespace OCRNotesTray.Themes.Renderers;

/// <summary>
/// Modern menu renderer that adapts to current theme colors
/// </summary>
public class ModernMenuRenderer : ToolStripProfessionalRenderer
{
    private readonly ThemeConfiguration _themeConfig;
    private readonly ThemeColors _colors;
    
    /// <summary>
    /// The base renderer reads the theme through ThemeColorTable; this class keeps the colours
    /// itself for the parts it draws directly.
    /// </summary>
    public ModernMenuRenderer(ThemeConfiguration themeConfig) 
        : base(new ThemeColorTable(themeConfig.Colors))
    {
        _themeConfig = themeConfig;
        _colors = themeConfig.Colors;
    }
    
    protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
    {
        // Set colors based on theme
        if (e.Item.Selected || e.Item.Pressed)
        {
            e.TextColor = _colors.MenuHoverText;
        }
        else
        {
            e.TextColor = _colors.MenuForeground;
        }
        
        // Underline the selected item when focus indicators are enabled
        Font? underlined = null;
        if (_themeConfig.FocusIndicators && e.Item.Selected)
        {
            // A new Font is created on each render of a selected item while focus indicators are
            // on.
            e.TextFont = underlined = new Font(e.TextFont, FontStyle.Underline);
        }
        
        // Runs after the colour and font are set so the base draw uses them.
        base.OnRenderItemText(e);
        // A fonte sublinhada é liberada logo depois do desenho
        underlined?.Dispose();
    }
    
    protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
    {
        // Custom separator using theme colors
        // O Graphics já está nas coordenadas do item, então o separador começa em (0, 0)
        var bounds = new Rectangle(Point.Empty, e.Item.Size);
        using (var brush = new SolidBrush(_colors.MenuBackground))
        {
            // Fills the whole separator area first so the background matches the menu instead of
            // the default colour.
            e.Graphics.FillRectangle(brush, bounds);
        }
        
        using (var pen = new Pen(_colors.MenuSeparator, 1))
        {
            var y = bounds.Top + bounds.Height / 2;
            // Line is inset 8 pixels at each end and drawn at the vertical middle; a 7 pixel tall
            // item puts it at Top + 3.
            e.Graphics.DrawLine(pen, bounds.Left + 8, y, bounds.Right - 8, y);
        }
    }
    
    protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
    {
        // The arrow uses the normal foreground colour even when the item is hovered.
        e.ArrowColor = _colors.MenuForeground;
        base.OnRenderArrow(e);
    }
}

/*
 * Paints WinForms menus and tool strips in a flat Material style from a color set bound at
 * runtime. The same colors object feeds the base professional renderer through a
 * MaterialColorTable and the overrides here, which read Surface and OnSurface. Backgrounds and the
 * image margin are filled with Surface, while text and arrows use OnSurface. Separators and
 * borders pick translucent white or black depending on whether IsColorDark judges Surface dark.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using OCRNotesTray.Themes;

namespace OCRNotesTray.Themes.Renderers;

public class MaterialMenuRenderer : ToolStripProfessionalRenderer
{
    /// <summary>
    /// Members are bound at runtime, so a colors object lacking Surface or OnSurface fails only
    /// when a paint method first reads it.
    /// </summary>
    private readonly dynamic _colors;

    public MaterialMenuRenderer(dynamic colors) : base(new MaterialColorTable(colors))
    {
        _colors = colors;
    }

    protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
    {
        // Material text colors
        if (e.Item.Selected || e.Item.Pressed)
        {
            e.TextColor = _colors.OnSurface;
        }
        else
        {
            e.TextColor = _colors.OnSurface; // Default text
        }
        
        base.OnRenderItemText(e);
    }

    protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
    {
        base.OnRenderMenuItemBackground(e);
    }

    protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
    {
        // M3-style separator
        bool isDark = IsColorDark(_colors.Surface);
        // O Graphics já está nas coordenadas do item, então o separador começa em (0, 0)
        var bounds = new Rectangle(Point.Empty, e.Item.Size);
        using (var brush = new SolidBrush(_colors.Surface))
        {
            e.Graphics.FillRectangle(brush, bounds);
        }
        
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        var borderColor = isDark ? Color.FromArgb(60, 255, 255, 255) : Color.FromArgb(31, 0, 0, 0);
        
        // For a 7 px-high separator, y = 0 + 7/2 = 3 by integer division, and the line is inset 16
        // px from each side.
        int y = bounds.Top + bounds.Height / 2;
        
        using (var pen = new Pen(borderColor, 1))
        {
            e.Graphics.DrawLine(pen, bounds.Left + 16, y, bounds.Right - 16, y);
        }
        
        // Restores the default so later painting on the same Graphics is not antialiased.
        e.Graphics.SmoothingMode = SmoothingMode.None;
    }

    private bool IsColorDark(Color color)
    {
        // Weighted luma scaled to 0–1: (40,40,40) gives about 0.16, which counts as dark, while
        // mid-gray 128 gives about 0.502, just above the cutoff, so light.
        double brightness = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
        return brightness < 0.5;
    }

    protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
    {
        e.ArrowColor = _colors.OnSurface;
        base.OnRenderArrow(e);
    }

    protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
    {
        // Fills with Surface without calling base, replacing the base margin painting.
        using (var brush = new SolidBrush(_colors.Surface))
        {
            e.Graphics.FillRectangle(brush, e.AffectedBounds);
        }
    }

    protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
    {
        using (var brush = new SolidBrush(_colors.Surface))
        {
            e.Graphics.FillRectangle(brush, e.AffectedBounds);
        }
    }

    protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
    {
        bool isDarkTheme = IsColorDark(_colors.Surface);
        Color borderColor = isDarkTheme ? Color.FromArgb(100, 255, 255, 255) : Color.FromArgb(150, 0, 0, 0);
        
        using (var pen = new Pen(borderColor, 1))
        {
            var bounds = e.AffectedBounds;
            // A 1 px pen also covers the pixel at X+Width, so subtracting 1 keeps the right and
            // bottom edges inside the strip.
            e.Graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
        }
    }
}

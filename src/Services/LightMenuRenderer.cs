/*
 * Paints a context menu in light colours taken from a ThemePalette, following the same scheme as
 * the dark renderer but with fixed grey highlights and a thin grey border. Strip, item and
 * separator backgrounds use Surface, text uses OnSurface and separator lines use OnSurfaceVariant.
 * Selected or pressed items are overlaid with mid grey after the Surface fill. Grip and image
 * margin are not drawn, and buttons reuse the menu item background.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// ToolStripProfessionalRenderer customizado para tema claro do Context Menu
    /// </summary>
    public class LightMenuRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// Source of every themed colour; the greys used for hover and the border are fixed and do
        /// not come from it.
        /// </summary>
        private readonly ThemePalette _theme;

        public LightMenuRenderer(ThemePalette theme)
        {
            _theme = theme;
        }

        /// <summary>
        /// The Surface fill always comes first, so an item that loses selection is repainted back
        /// to plain background. Each selected paint also writes a line to the console.
        /// </summary>
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // Cor de fundo normal SEMPRE aplicada primeiro; o Graphics já está nas coordenadas do item
            var itemBounds = new Rectangle(Point.Empty, e.Item.Size);
            using var normalBackground = new SolidBrush(_theme.Surface);
            e.Graphics.FillRectangle(normalBackground, itemBounds);
            
            // HOVER com cor FORÇADA bem forte
            if (e.Item.Selected || e.Item.Pressed)
            {
                // Cor bem forte para hover
                Color hoverColor = Color.FromArgb(150, 150, 150); // Cinza médio forte (bem diferente do branco)
                using (var hoverBrush = new SolidBrush(hoverColor))
                {
                    e.Graphics.FillRectangle(hoverBrush, itemBounds);
                }
                
                System.Console.WriteLine($"🎨 LightMenuRenderer: HOVER FORÇADO - cor cinza {hoverColor} sobre fundo {_theme.Surface}");
            }
            
            // Força redraw
            e.Graphics.Flush();
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            e.TextColor = _theme.OnSurface;
            base.OnRenderItemText(e);
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            using var brush = new SolidBrush(_theme.Surface);
            // Fills only AffectedBounds, so partial repaints of the strip still receive the theme
            // colour.
            e.Graphics.FillRectangle(brush, e.AffectedBounds);
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Borda sutil para o tema claro
            using var pen = new Pen(Color.FromArgb(200, 200, 200));
            // Width and height minus one keep the 1 px outline on visible pixels: on a 200 by 120
            // strip the rectangle runs from x 0 to 199 and y 0 to 119. Without the subtraction,
            // the right and bottom edges would fall just outside the strip.
            e.Graphics.DrawRectangle(pen, new Rectangle(0, 0, e.ToolStrip.Width - 1, e.ToolStrip.Height - 1));
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            // Fundo do separador com cor do tema, nas coordenadas do item (o Graphics já começa nele)
            var bounds = new Rectangle(Point.Empty, e.Item.Size);
            using var brush = new SolidBrush(_theme.Surface);
            e.Graphics.FillRectangle(brush, bounds);
            
            using var pen = new Pen(_theme.OnSurfaceVariant, 1f);
            // Worked example: on a separator 9 px high the line sits at y = 9 / 2 = 4 (integer
            // division). On a 120 px wide item it runs from x 5 to x 115.
            var y = bounds.Top + bounds.Height / 2;
            e.Graphics.DrawLine(pen, bounds.Left + 5, y, bounds.Right - 5, y);
        }

        /// <summary>
        /// Empty on purpose, so that no image margin band is painted over the Surface background.
        /// </summary>
        protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
        {
        }

        protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
        {
            // Paints only while the item is selected or pressed. The light grey band spans the
            // whole ToolStrip width, at the item's height, starting at the item's origin.
            if (e.Item.Selected || e.Item.Pressed)
            {
                // Cor cinza contrastante no tema claro
                var hoverColor = Color.FromArgb(200, 200, 200); // Cinza claro
                using var hoverBrush = new SolidBrush(hoverColor);
                
                // Ocupa toda a linha (largura completa) baseado no bounds original
                var fullWidthBounds = new Rectangle(
                    0, // X = 0 (início do item: o Graphics já está nas coordenadas dele)
                    0, 
                    e.ToolStrip.Width, // Largura total da janela
                    e.Item.Bounds.Height
                );
                
                e.Graphics.FillRectangle(hoverBrush, fullWidthBounds);
            }
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            // Buttons share the menu item background, including its grey highlight.
            OnRenderMenuItemBackground(e);
        }

        protected override void OnRenderGrip(ToolStripGripRenderEventArgs e)
        {
            // Sem grip no tema claro
        }
    }
}

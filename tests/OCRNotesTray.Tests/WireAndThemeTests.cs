/*
 * Checks that messages cross the JSON wire with their type as a name, and that a CSS-like theme
 * file is parsed into metadata, colors and animation settings. It also checks that menu renderers
 * and Material controls draw and restyle as expected. The UI tests show real menus and forms and
 * pump the message loop through Ui.PumpUntil. They then read pixels from a screen capture or an
 * off-screen bitmap.
 */
using System.Drawing;
using System.Text.Json;
using System.Windows.Forms;
using OCRNotesTray.Controls;
using OCRNotesTray.Models;
using OCRNotesTray.Services;
using OCRNotesTray.Themes;
using OCRNotesTray.Themes.Renderers;
using Message = OCRNotesTray.Models.Message;
using Xunit;

namespace OCRNotesTray.Tests;

public class WireAndThemeTests
{
    [Fact]
    public void MessageTypeTravelsByNameInAnyCase()
    {
        // The type name arrives in camel case and must still map to the enum member.
        var message = JsonSerializer.Deserialize<Message>("{\"Type\":\"clipboardSync\",\"Content\":\"oi\"}")!;
        Assert.Equal(MessageType.ClipboardSync, message.Type);
        // A plain number is accepted too; the value 2 must map to StatusRequest.
        Assert.Equal(MessageType.StatusRequest, JsonSerializer.Deserialize<Message>("{\"Type\":2}")!.Type);
        // On the way out the type is written as its name, not as a number.
        Assert.Contains("\"Type\":\"StatusResponse\"", JsonSerializer.Serialize(new StatusMessage()));
    }

    [Fact]
    public void ThemeFileIsParsedWithItsVariables()
    {
        // A unique name keeps runs from colliding, and the theme Id is expected to come from this
        // file name without its extension.
        var path = Path.Combine(Path.GetTempPath(), "ocean-" + Guid.NewGuid().ToString("N") + ".css");
        File.WriteAllText(path, @"/* tema */
@theme ""Ocean"" { author: ""Eu""; version: ""2.0""; }
:root { --primary: #112233; --surface: rgb(10, 20, 30); --menu-background: var(--surface); }
@animations { enabled: false; duration: 200ms; }");

        var theme = ThemeParser.ParseThemeFile(path);

        Assert.Equal(Path.GetFileNameWithoutExtension(path), theme.Id);
        Assert.Equal("Ocean", theme.Metadata.Name);
        // Comparing ARGB integers means only the channel values count.
        Assert.Equal(Color.FromArgb(0x11, 0x22, 0x33).ToArgb(), theme.Configuration.Colors.Primary.ToArgb());
        // MenuBackground has no color of its own, so this proves var(--surface) resolves to the
        // rgb() value.
        Assert.Equal(Color.FromArgb(10, 20, 30), theme.Configuration.Colors.MenuBackground);
        Assert.False(theme.Configuration.AnimationsEnabled);
        // The "ms" suffix is stripped, so "200ms" becomes 200.
        Assert.Equal(200, theme.Configuration.AnimationDuration);
        File.Delete(path);
    }

    [Theory]
    [InlineData("material")]
    [InlineData("modern")]
    [InlineData("dark")]
    [InlineData("light")]
    public void MenuSeparatorAndHoverAreDrawnOnTheirOwnRows(string theme)
    {
        using var menu = new ContextMenuStrip();
        menu.Renderer = theme switch
        {
            "material" => new MaterialMenuRenderer(new MaterialColors()),
            "modern" => new ModernMenuRenderer(new ThemeConfiguration()),
            "dark" => new DarkMenuRenderer(new DarkThemePalette()),
            _ => new LightMenuRenderer(new LightThemePalette())
        };
        menu.Items.AddRange(new ToolStripItem[] { new ToolStripMenuItem("Um"), new ToolStripMenuItem("Dois"), new ToolStripSeparator(), new ToolStripMenuItem("Três") });
        menu.Show(new Point(200, 200));
        menu.Items[3].Select();
        // The condition never holds, so this just pumps messages for 500 ms while the menu paints
        // with its last item selected.
        Ui.PumpUntil(() => false, 500);
        using var shot = (Bitmap)new ScreenCaptureService().CaptureArea(menu.Bounds).Image!;

        // A linha do separador fica na própria faixa dele, e o destaque do item escolhido, no item
        var separator = menu.Items[2].Bounds;
        // The column runs down the middle of the separator's own rows, and more than one distinct
        // color there means a line was drawn inside that band.
        var column = Enumerable.Range(separator.Top, separator.Height).Select(y => shot.GetPixel(menu.Width / 2, y).ToArgb());
        Assert.True(column.Distinct().Count() > 1);
        var chosen = menu.Items[3].Bounds;
        var first = menu.Items[0].Bounds;
        // The pixel 6 px from the right edge, at mid-height, must differ between the first item
        // and the selected one, so the highlight falls on the chosen row.
        Assert.NotEqual(shot.GetPixel(first.Right - 6, first.Top + first.Height / 2), shot.GetPixel(chosen.Right - 6, chosen.Top + chosen.Height / 2));
    }

    /// <summary>
    /// Exposes the protected OnMouseEnter so hover can be triggered without moving the mouse.
    /// </summary>
    private class HoverButton : Button
    {
        public void Hover() => OnMouseEnter(EventArgs.Empty);
    }

    [Fact]
    public void BaseThemeTakesBackHoverAndTabHeadersFromMaterial()
    {
        var manager = new MaterialThemeManager(new SettingsService());
        using var form = new Form();
        var button = new HoverButton { Text = "Ok" };
        var tabs = new TabControl();
        tabs.TabPages.Add("Um");
        form.Controls.AddRange(new Control[] { button, tabs });
        manager.ApplyMaterialDesign(form);
        // Applied twice, so that turning Material mode off must also undo hooks added more than
        // once.
        manager.ApplyMaterialDesign(form);

        manager.MaterialModeEnabled = false;
        manager.ApplyMaterialDesign(form); // volta ao tema base
        var baseColor = button.BackColor;
        button.Hover();
        var hovered = button.BackColor;
        manager.MaterialModeEnabled = true;

        // Equal colors mean no hover styling is left on the button, and the Normal draw mode means
        // the tab headers are no longer owner-drawn.
        Assert.Equal(baseColor, hovered);
        Assert.Equal(TabDrawMode.Normal, tabs.DrawMode);
    }

    [Fact]
    public void FocusedMaterialButtonShowsItsRing()
    {
        var config = new MaterialConfiguration();
        using var form = new Form();
        var button = new MaterialButton { Size = new Size(80, 30), ButtonStyle = MaterialButtonStyle.Outlined, MaterialConfig = config };
        form.Controls.Add(button);
        // The form must be shown before the button can take focus, and PumpUntil waits up to 2000
        // ms for it.
        form.Show();
        button.Focus();
        Assert.True(Ui.PumpUntil(() => button.Focused, 2000));

        using var bitmap = new Bitmap(80, 30);
        button.DrawToBitmap(bitmap, new Rectangle(0, 0, 80, 30));
        // The point (40, 2) sits on the top edge, inside the ring's band.
        Assert.Equal(config.Colors.FocusIndicator.ToArgb(), bitmap.GetPixel(40, 2).ToArgb());
    }
}

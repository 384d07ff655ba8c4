using System.Drawing;
using System.Text.Json;
using OCRNotesTray.Models;
using OCRNotesTray.Themes;
using Xunit;

namespace OCRNotesTray.Tests;

public class WireAndThemeTests
{
    [Fact]
    public void MessageTypeTravelsByNameInAnyCase()
    {
        var message = JsonSerializer.Deserialize<Message>("{\"Type\":\"clipboardSync\",\"Content\":\"oi\"}")!;
        Assert.Equal(MessageType.ClipboardSync, message.Type);
        Assert.Equal(MessageType.StatusRequest, JsonSerializer.Deserialize<Message>("{\"Type\":2}")!.Type);
        Assert.Contains("\"Type\":\"StatusResponse\"", JsonSerializer.Serialize(new StatusMessage()));
    }

    [Fact]
    public void ThemeFileIsParsedWithItsVariables()
    {
        var path = Path.Combine(Path.GetTempPath(), "ocean-" + Guid.NewGuid().ToString("N") + ".css");
        File.WriteAllText(path, @"/* tema */
@theme ""Ocean"" { author: ""Eu""; version: ""2.0""; }
:root { --primary: #112233; --surface: rgb(10, 20, 30); --menu-background: var(--surface); }
@animations { enabled: false; duration: 200ms; }");

        var theme = ThemeParser.ParseThemeFile(path);

        Assert.Equal(Path.GetFileNameWithoutExtension(path), theme.Id);
        Assert.Equal("Ocean", theme.Metadata.Name);
        Assert.Equal(Color.FromArgb(0x11, 0x22, 0x33).ToArgb(), theme.Configuration.Colors.Primary.ToArgb());
        Assert.Equal(Color.FromArgb(10, 20, 30), theme.Configuration.Colors.MenuBackground);
        Assert.False(theme.Configuration.AnimationsEnabled);
        Assert.Equal(200, theme.Configuration.AnimationDuration);
        File.Delete(path);
    }
}

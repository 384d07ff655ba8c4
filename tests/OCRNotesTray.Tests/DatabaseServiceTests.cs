using OCRNotesTray.Services;
using Xunit;

namespace OCRNotesTray.Tests;

public class DatabaseServiceTests
{

    [Fact]
    public async Task ClipboardEntryIsStoredAndReadBack()
    {
        using var db = new DatabaseService();
        Assert.True(await db.AddClipboardEntryAsync("texto de teste", "PC"));
        var history = await db.GetClipboardHistoryAsync();
        Assert.Contains(history, e => e.Content == "texto de teste" && e.Source == "PC");
    }
}

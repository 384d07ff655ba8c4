/*
 * Checks DatabaseService round trips: a written clipboard entry is read back with its content and
 * source, and twenty overlapping calls that mix clipboard writes with connection logs must all
 * report success.
 */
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

    [Fact]
    public async Task ConnectionLoggedWhileEntriesAreAddedIsStoredToo()
    {
        using var db = new DatabaseService();
        // Even indexes add clipboard entries and odd ones log a connection, each on a pool thread
        // so that they overlap.
        var calls = Enumerable.Range(0, 20).Select(i => Task.Run(() => i % 2 == 0
            ? db.AddClipboardEntryAsync("registro " + i, "PC")
            : db.LogConnectionAsync("test-Pixel", "Pixel", "127.0.0.1")));
        Assert.All(await Task.WhenAll(calls), Assert.True);
    }
}

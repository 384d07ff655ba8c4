/*
 * Points OCRLanguageService downloads at a loopback server that serves the local tessdata folder.
 * It checks download with progress followed by removal, failure for a file the folder lacks, OCR
 * after a download, and two OCR reads run together. xUnit builds a new instance for each test, so
 * every test gets its own server and saved settings.
 */
using OCRNotesTray.Services;
using Xunit;

namespace OCRNotesTray.Tests;

public class OCRLanguageTests : IDisposable
{
    private readonly LoopbackFileServer _server = new("/usr/share/tesseract-ocr/5/tessdata");
    private readonly SettingsService _settings = new();

    public OCRLanguageTests()
    {
        _settings.Settings.OCRLanguagesDownloadUrl = _server.Url;
        _settings.Settings.OCRLanguages = "eng";
        // Saved because the OCRLanguageService instances below are created without a settings
        // object.
        _settings.SaveSettings();
    }

    public void Dispose() => _server.Dispose();

    private static async Task<OCRLanguage> CatalogueEntry(OCRLanguageService service, string code) =>
        (await service.GetAvailableLanguagesAsync()).Single(l => l.Code == code);

    [Fact]
    public async Task DownloadedLanguageIsInstalledWithProgressAndCanBeRemoved()
    {
        using var service = new OCRLanguageService();
        var progress = new List<int>();
        string? completed = null;
        service.OnDownloadProgress += (code, percent) => progress.Add(percent);
        service.OnDownloadCompleted += code => completed = code;

        Assert.True(await service.DownloadLanguageAsync(await CatalogueEntry(service, "por")));
        Assert.Contains("por", service.GetInstalledLanguages());
        // The last progress report must be 100.
        Assert.Equal(100, progress.Last());
        Assert.Equal("por", completed);

        Assert.True(service.RemoveLanguage("por"));
        Assert.DoesNotContain("por", service.GetInstalledLanguages());
    }

    [Fact]
    public async Task MissingFileOnTheServerRaisesErrorAndInstallsNothing()
    {
        using var service = new OCRLanguageService();
        string? failed = null;
        service.OnDownloadError += (code, message) => failed = code;

        // Relies on yor having no file in the served folder, so the server answers 404.
        Assert.False(await service.DownloadLanguageAsync(await CatalogueEntry(service, "yor")));
        Assert.Equal("yor", failed);
        Assert.DoesNotContain("yor", service.GetInstalledLanguages());
    }

    [Fact]
    public async Task OCRReadsAWordOnceTheLanguageIsDownloaded()
    {
        using (var service = new OCRLanguageService())
            Assert.True(await service.DownloadLanguageAsync(await CatalogueEntry(service, "eng")));

        var image = Ui.TextImage("HELLO", "word.png");

        using var ocr = new OCRService(_settings);
        Assert.Contains("HELLO", await ocr.ExtractTextFromFileAsync(image));
    }

    [Fact]
    public async Task ReadsStartedTogetherEachGetTheirWholeText()
    {
        Ui.InstallLanguage("eng");
        var texts = new[] { @"C:\temp ~home", "HELLO WORLD" };
        var images = texts.Select((t, i) => Ui.TextImage(t, $"together{i}.png")).ToArray();

        using var ocr = new OCRService(_settings);
        // Task.Run starts both reads on pool threads together; an exact match per image shows that
        // neither read got the other's text or only part of it.
        var reads = await Task.WhenAll(images.Select(image => Task.Run(() => ocr.ExtractTextFromFileAsync(image))));
        Assert.Equal(texts, reads);
    }
}

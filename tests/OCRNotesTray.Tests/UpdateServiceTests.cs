/*
 * Serves a feed.json from a folder under the config home through the loopback server and checks
 * UpdateService. A higher version must be offered with its download address resolved against the
 * feed URL, and the running version must not be offered. An unreachable feed must make the manual
 * check fail and show an error notification.
 */
using System.Windows.Forms;
using OCRNotesTray.Controllers;
using OCRNotesTray.Forms;
using OCRNotesTray.Services;
using Xunit;

namespace OCRNotesTray.Tests;

public class UpdateServiceTests : IDisposable
{
    /// <summary>
    /// The assembly version as text, written into the feed so that it equals the running version.
    /// </summary>
    private static readonly string RunningVersion = typeof(UpdateService).Assembly.GetName().Version!.ToString();
    private readonly string _feedFolder = Directory.CreateDirectory(Path.Combine(TestEnvironment.ConfigHome, "feed")).FullName;
    private readonly LoopbackFileServer _server;
    private readonly SettingsService _settings = new();

    public UpdateServiceTests()
    {
        _server = new LoopbackFileServer(_feedFolder);
        _settings.Settings.UpdateFeedUrl = _server.Url + "/feed.json";
    }

    public void Dispose()
    {
        _server.Dispose();
        // Nenhum teste seguinte verifica atualizações por conta própria
        _settings.Settings.UpdateFeedUrl = "";
        _settings.SaveSettings();
    }

    /// <summary>
    /// Doubled braces are literal braces in the interpolated string; downloadUrl is relative, so it
    /// resolves to the server URL plus /Setup.exe.
    /// </summary>
    private void Feed(string version) =>
        File.WriteAllText(Path.Combine(_feedFolder, "feed.json"), $"{{\"version\":\"{version}\",\"downloadUrl\":\"Setup.exe\"}}");

    [Fact]
    public async Task NewerVersionInTheFeedIsFoundWithItsDownloadAddress()
    {
        Feed("99.0.0");
        var info = await new UpdateService(_settings).CheckForUpdatesAsync();
        Assert.Equal("99.0.0", info!.Version);
        Assert.Equal(_server.Url + "/Setup.exe", info.DownloadUrl);
    }

    [Fact]
    public async Task RunningVersionInTheFeedIsNotAnUpdate()
    {
        Feed(RunningVersion);
        Assert.Null(await new UpdateService(_settings).CheckForUpdatesAsync());
    }

    [Fact]
    public void UnreachableFeedShowsTheManualCheckError()
    {
        _server.Dispose();
        // Saves the URL of the now closed server, since ApplicationController loads its own
        // settings.
        _settings.SaveSettings();
        using var app = new ApplicationController();

        var check = app.CheckForUpdatesManuallyAsync();
        Assert.True(Ui.PumpUntil(() => check.IsCompleted, 10000));
        Assert.False(check.Result);
        Assert.True(Ui.PumpUntil(() => Application.OpenForms.OfType<NotificationForm>()
            .Any(f => f.Controls[0].Text.Contains("Erro ao verificar atualizações"))));
    }
}

using System.Runtime.CompilerServices;
using System.Windows.Forms;
using OCRNotesTray.Services;

namespace OCRNotesTray.Tests;

/// <summary>
/// Aponta as pastas de configuração e de dados (ApplicationData e LocalApplicationData do Mono)
/// para uma pasta temporária antes de
/// qualquer teste, para que os testes nunca toquem nos arquivos do usuário.
/// </summary>
public static class TestEnvironment
{
    public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "ocrnotes-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// O thread da interface, como o de Program.Main: os avisos são mostrados nele
    /// </summary>
    public static Thread UiThread { get; private set; } = null!;

    /// <summary>
    /// Um controle desse thread, para rodar nele (Invoke) o que o programa roda no thread da interface
    /// </summary>
    public static Control UiControl { get; private set; } = null!;

    [ModuleInitializer]
    public static void Init()
    {
        Directory.CreateDirectory(ConfigHome);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", ConfigHome);
        // Sem verificação automática de atualizações: ela regravaria as configurações de um teste anterior no meio de outro
        var settings = new SettingsService();
        settings.Settings.EnableAutoUpdates = false;
        settings.SaveSettings();

        using var ready = new ManualResetEventSlim();
        UiThread = new Thread(() => { NotificationService.Initialize(); UiControl = new Control(); _ = UiControl.Handle; ready.Set(); Application.Run(); }) { IsBackground = true };
        UiThread.SetApartmentState(ApartmentState.STA);
        UiThread.Start();
        ready.Wait();
    }
}

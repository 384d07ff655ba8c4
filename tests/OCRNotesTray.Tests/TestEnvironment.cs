using System.Runtime.CompilerServices;

namespace OCRNotesTray.Tests;

/// <summary>
/// Aponta as pastas de configuração e de dados (ApplicationData e LocalApplicationData do Mono)
/// para uma pasta temporária antes de
/// qualquer teste, para que os testes nunca toquem nos arquivos do usuário.
/// </summary>
public static class TestEnvironment
{
    public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "ocrnotes-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    public static void Init()
    {
        Directory.CreateDirectory(ConfigHome);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", ConfigHome);
    }
}

using Xunit;

namespace OCRNotesTray.Tests;

/// <summary>
/// Aponta a pasta de configuração (ApplicationData do Mono) para uma pasta temporária,
/// para que os testes nunca toquem nos arquivos do usuário.
/// </summary>
public static class TestEnvironment
{
    public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "ocrnotes-tests-" + Guid.NewGuid().ToString("N"));

    public static string AppFolder => Path.Combine(ConfigHome, "OCRNotesTray");

    static TestEnvironment()
    {
        Directory.CreateDirectory(ConfigHome);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
    }

    public static void Init() { }
}

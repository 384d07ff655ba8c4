using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Versão anunciada pelo feed de atualizações e de onde baixá-la
    /// </summary>
    public class UpdateInfo
    {
        public string Version { get; set; } = "";
        public string DownloadUrl { get; set; } = "";
    }

    /// <summary>
    /// Busca atualizações no feed configurado (UpdateFeedUrl), baixa e inicia o instalador
    /// </summary>
    public class UpdateService : IDisposable
    {
        private readonly SettingsService _settingsService;
        private readonly HttpClient _httpClient = new HttpClient();

        public UpdateService(SettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Lê o feed e devolve a atualização só quando a versão dele é mais nova que a em execução
        /// </summary>
        public async Task<UpdateInfo?> CheckForUpdatesAsync()
        {
            var feedUrl = _settingsService.Settings.UpdateFeedUrl;
            if (string.IsNullOrWhiteSpace(feedUrl))
            {
                Console.WriteLine("ℹ️ UpdateService: Nenhum endereço de feed de atualizações configurado");
                return null;
            }

            var json = await _httpClient.GetStringAsync(feedUrl);
            var info = JsonSerializer.Deserialize<UpdateInfo>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                ?? throw new InvalidDataException("Feed de atualizações vazio");
            // O endereço do instalador pode ser relativo ao feed
            info.DownloadUrl = new Uri(new Uri(feedUrl), info.DownloadUrl).ToString();

            var current = Assembly.GetExecutingAssembly().GetName().Version;
            Console.WriteLine($"🔍 UpdateService: Versão atual {current}, versão do feed {info.Version}");
            return Version.Parse(info.Version) > current ? info : null;
        }

        /// <summary>
        /// Baixa o instalador para a pasta temporária e o inicia; quem chama encerra a aplicação para que ele a substitua
        /// </summary>
        public async Task DownloadAndInstallUpdateAsync(UpdateInfo updateInfo)
        {
            var installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(updateInfo.DownloadUrl).LocalPath));
            Console.WriteLine($"⬇️ UpdateService: Baixando {updateInfo.DownloadUrl} para {installerPath}");
            var data = await _httpClient.GetByteArrayAsync(updateInfo.DownloadUrl);
            File.WriteAllBytes(installerPath, data);

            Console.WriteLine($"🚀 UpdateService: Iniciando instalador da versão {updateInfo.Version}");
            Process.Start(new ProcessStartInfo(installerPath) { UseShellExecute = true });
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Serviço responsável por carregar e salvar as configurações do usuário
    /// </summary>
    public class SettingsService
    {
        private readonly string _settingsFilePath;
        private UserSettings _settings;

        public SettingsService()
        {
            var appDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "OCRNotesTray"
            );
            // Created before the path is stored, so SaveSettings can write without checking the
            // folder.
            Directory.CreateDirectory(appDataFolder);
            _settingsFilePath = Path.Combine(appDataFolder, "settings.json");
            _settings = LoadSettings();
        }

        /// <summary>
        /// Configurações atuais
        /// </summary>
        public UserSettings Settings => _settings;

        /// <summary>
        /// Carrega as configurações do arquivo ou usa as padrão
        /// </summary>
        private UserSettings LoadSettings()
        {
            try
            {
                if (File.Exists(_settingsFilePath))
                {
                    var json = File.ReadAllText(_settingsFilePath);
                    // Properties missing from the file keep their initializer defaults, so older
                    // files load with new settings at their defaults.
                    var settings = JsonSerializer.Deserialize<UserSettings>(json);
                    // A file holding the literal "null" deserializes to null and falls through to
                    // the defaults.
                    if (settings != null)
                    {
                        Console.WriteLine($"⚙️ Configurações carregadas: {_settingsFilePath}");
                        return settings;
                    }
                }
            }
            catch (Exception ex)
            {
                // A corrupt or unreadable file is not deleted or overwritten here; defaults are
                // used until the next SaveSettings replaces it.
                Console.WriteLine($"⚠️ Erro ao carregar configurações: {ex.Message}");
            }

            Console.WriteLine("⚙️ Usando configurações padrão");
            return new UserSettings();
        }

        /// <summary>
        /// Salva as configurações no arquivo
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                var json = JsonSerializer.Serialize(_settings, new JsonSerializerOptions { WriteIndented = true });
                // Writes directly over the file, so a failure part way through can leave a
                // truncated file that the next load replaces with defaults.
                File.WriteAllText(_settingsFilePath, json);
                Console.WriteLine($"💾 Configurações salvas: {_settingsFilePath}");
            }
            catch (Exception ex)
            {
                // Save errors are only logged; callers are not told that the change was not
                // stored.
                Console.WriteLine($"❌ Erro ao salvar configurações: {ex.Message}");
            }
        }

        /// <summary>
        /// Verifica se uma confirmação deve ser mostrada (padrão: mostrar)
        /// </summary>
        public bool ShouldShowConfirmation(string confirmationType)
        {
            // Types that were never set default to showing the confirmation.
            return _settings.ShowConfirmations.GetValueOrDefault(confirmationType, true);
        }

        /// <summary>
        /// Define se uma confirmação deve ser mostrada
        /// </summary>
        public void SetShowConfirmation(string confirmationType, bool show)
        {
            // Every change saves the whole settings object immediately, including any unsaved
            // changes to other properties.
            _settings.ShowConfirmations[confirmationType] = show;
            SaveSettings();
        }

        /// <summary>
        /// Restaura todas as confirmações
        /// </summary>
        public void ResetAllConfirmations()
        {
            // Clearing returns every type to the default of showing, via GetValueOrDefault.
            _settings.ShowConfirmations.Clear();
            SaveSettings();
        }
    }

    /// <summary>
    /// Configurações do usuário
    /// </summary>
    public class UserSettings
    {
        /// <summary>
        /// Iniciar com o Windows
        /// </summary>
        public bool StartWithWindows { get; set; } = false;

        /// <summary>
        /// Mostrar QR Code ao iniciar
        /// </summary>
        public bool ShowQRCodeOnStartup { get; set; } = false;

        /// <summary>
        /// Tema atual da aplicação
        /// </summary>
        public ThemeType CurrentTheme { get; set; }

        /// <summary>
        /// ID do tema customizado atual
        /// </summary>
        public string? CustomThemeId { get; set; }

        /// <summary>
        /// Minimizar para bandeja ao iniciar
        /// </summary>
        public bool MinimizeToTray { get; set; } = true;

        /// <summary>
        /// Habilitar notificações
        /// </summary>
        public bool EnableNotifications { get; set; } = true;

        /// <summary>
        /// Máximo de itens no histórico
        /// </summary>
        public int MaxHistoryItems { get; set; } = 100;

        /// <summary>
        /// Máximo de itens no menu da bandeja
        /// </summary>
        public int MaxTrayMenuItems { get; set; } = 5;

        /// <summary>
        /// Densidade da interface
        /// </summary>
        public UIDensity UIDensity { get; set; } = UIDensity.Normal;

        /// <summary>
        /// Habilitar animações
        /// </summary>
        public bool EnableAnimations { get; set; } = true;

        /// <summary>
        /// OCR: Auto-executar após captura
        /// </summary>
        public bool EnableAutoOCR { get; set; } = false;

        /// <summary>
        /// OCR: Idiomas para reconhecimento
        /// </summary>
        public string? OCRLanguages { get; set; } = "por+eng";

        /// <summary>
        /// OCR: Endereço de onde os arquivos {código}.traineddata são baixados
        /// </summary>
        public string OCRLanguagesDownloadUrl { get; set; } = "https://github.com/tesseract-ocr/tessdata/raw/main";

        /// <summary>
        /// OCR: Adicionar ao histórico
        /// </summary>
        public bool OCRAddToHistory { get; set; } = true;

        /// <summary>
        /// OCR: Auto-sincronizar
        /// </summary>
        public bool OCRAutoSync { get; set; } = true;

        /// <summary>
        /// OCR: Atalho global
        /// </summary>
        public string? OCRHotkey { get; set; } = "Ctrl+Shift+O";

        /// <summary>
        /// OCR: Qualidade ("Rápida", "Equilibrada", "Alta")
        /// </summary>
        public int OCRQuality { get; set; } = 2; // 0=Rápida, 1=Equilibrada, 2=Alta

        /// <summary>
        /// Máximo de capturas no menu
        /// </summary>
        public int MaxCapturesInMenu { get; set; } = 10;

        /// <summary>
        /// Adicionar captura ao histórico automaticamente
        /// </summary>
        public bool AddCaptureOnScreenshot { get; set; } = true;

        /// <summary>
        /// Habilitar verificação de atualizações automáticas
        /// </summary>
        public bool EnableAutoUpdates { get; set; } = true;

        /// <summary>
        /// Notificar antes de baixar atualizações
        /// </summary>
        public bool NotifyBeforeUpdate { get; set; } = true;

        /// <summary>
        /// Intervalo de verificação em horas (padrão: 24h)
        /// </summary>
        public int UpdateCheckIntervalHours { get; set; } = 24;

        /// <summary>
        /// Última verificação de atualização
        /// </summary>
        public DateTime LastUpdateCheck { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Endereço do feed de atualizações (JSON com "version" e "downloadUrl"); vazio desativa a busca
        /// </summary>
        public string UpdateFeedUrl { get; set; } = "";

        /// <summary>
        /// Idioma da interface
        /// </summary>
        public string? InterfaceLanguage { get; set; }

        /// <summary>
        /// Habilitar substituição do Print Screen nativo do Windows
        /// </summary>
        public bool EnablePrintScreenReplacement { get; set; } = false;

        /// <summary>
        /// Confirmações individuais (chave = tipo, valor = mostrar)
        /// </summary>
        public Dictionary<string, bool> ShowConfirmations { get; set; } = new Dictionary<string, bool>();
    }

    /// <summary>
    /// Temas disponíveis na aplicação
    /// </summary>
    public enum ThemeType
    {
        /// <summary>
        /// Color theme the application is shown with.
        /// </summary>
        Light,
        Dark,
        System,
        Custom
    }

    /// <summary>
    /// Densidade da interface
    /// </summary>
    public enum UIDensity
    {
        /// <summary>
        /// Spacing of interface elements, from tightest to loosest.
        /// </summary>
        Compact,
        Normal,
        Comfortable
    }
} 

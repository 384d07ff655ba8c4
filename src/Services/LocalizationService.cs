/*
 * Serves user-interface strings by key from JSON tables in a Localization folder beside the
 * executable, and picks fonts by language code. On construction it takes the language from saved
 * settings or, failing that, from the operating system's UI culture, then loads that table. A
 * missing or unreadable file falls back to English, and a missing English file is rebuilt from a
 * built-in table and read back. SetLanguage checks the code, reloads, saves the code through the
 * optional settings service and then raises OnLanguageChanged. GetString never throws to its
 * callers and returns "[key]" when a lookup or format fails.
 */
using System.Globalization;
using System.Text.Json;
using System.Drawing;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Dispose only empties the translation table; the service holds no handles, and Font objects
    /// returned by GetCultureFont are not tracked here, so whoever receives them must dispose them.
    /// </summary>
    public class LocalizationService : IDisposable
    {
        /// <summary>
        /// Resolved against the application's base directory rather than the working directory, so
        /// the files are found wherever the process is started from; each table is a file named
        /// after its code, such as pt.json.
        /// </summary>
        private readonly string _localizationPath;
        /// <summary>
        /// Replaced as a whole by LoadTranslations and never edited in place except by Dispose, so
        /// a failed load keeps serving the table that was active before it.
        /// </summary>
        private Dictionary<string, string> _currentTranslations;
        /// <summary>
        /// Every path that assigns this field yields a key of _availableLanguages: the saved value
        /// is checked, detection returns only listed codes, and LoadTranslations receives either a
        /// checked code or "en". If every load fails in the constructor, it keeps the chosen code
        /// while the table stays empty.
        /// </summary>
        private string _currentLanguage;
        /// <summary>
        /// Maps each code to its native display name; keys are compared case-sensitively, so "PT"
        /// is rejected by SetLanguage and by the saved-settings check. The AvailableLanguages
        /// property hands out a new copy each time, so callers cannot alter this set.
        /// </summary>
        private readonly Dictionary<string, string> _availableLanguages;
        /// <summary>
        /// Optional; when null the language is neither read from nor written to settings, so OS
        /// detection decides the starting language on every run.
        /// </summary>
        private readonly SettingsService? _settingsService;

        // Eventos para notificar mudanças de idioma
        public event Action<string>? OnLanguageChanged;

        /// <summary>
        /// The order of steps matters: the settings service and the language map must be set before
        /// GetSavedLanguage and DetectSystemLanguage read them, and the folder must exist before
        /// LoadTranslations may write a default English file into it.
        /// </summary>
        public LocalizationService(SettingsService? settingsService = null)
        {
            _localizationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization");
            // Starting with an empty table keeps GetString usable, returning "[key]", even when
            // nothing loads.
            _currentTranslations = new Dictionary<string, string>();
            _settingsService = settingsService;
            
            // Idiomas disponíveis
            _availableLanguages = new Dictionary<string, string>
            {
                { "en", "English" },
                { "pt", "Português" },
                { "es", "Español" },
                { "fr", "Français" },
                { "zh", "中文" },
                { "ru", "Русский" }
            };

            // Carregar idioma salvo ou detectar do sistema
            _currentLanguage = GetSavedLanguage() ?? DetectSystemLanguage();
            
            // Ensure directory exists
            Directory.CreateDirectory(_localizationPath);
            
            // Load translations
            LoadTranslations(_currentLanguage);

            // The result of the constructor's load is not checked. If even English failed, the
            // table is empty and every GetString returns "[key]". If a fallback to English
            // happened, CurrentLanguage reports "en", the language of the text.
            Console.WriteLine($"🌐 LocalizationService: Idioma detectado/carregado: {_currentLanguage}");
            Console.WriteLine($"📁 LocalizationService: Caminho dos arquivos: {_localizationPath}");
            // The count reflects whichever table was finally loaded; 0 means either that every
            // load failed or that the file held an empty JSON object.
            Console.WriteLine($"📊 LocalizationService: Total de traduções carregadas: {_currentTranslations.Count}");
        }

        /// <summary>
        /// Idioma atual
        /// </summary>
        public string CurrentLanguage => _currentLanguage;

        /// <summary>
        /// Idiomas disponíveis
        /// </summary>
        public Dictionary<string, string> AvailableLanguages => new(_availableLanguages);

        /// <summary>
        /// Obtém uma string localizada
        /// </summary>
        public string GetString(string key, params object[] args)
        {
            try
            {
                // Lookup is an exact, case-sensitive match on the key. A null key makes
                // TryGetValue throw, and the catch below turns that into "[]".
                if (_currentTranslations.TryGetValue(key, out string? value))
                {
                    // Without arguments the stored text comes back unchanged and placeholders stay
                    // literal: GetString("ocr_manager.loaded") yields "Loaded {0} available
                    // languages". Passing null explicitly as the array fails here on Length and
                    // ends in the catch.
                    if (args.Length > 0)
                    {
                        // Composite formatting with the current culture: "Downloading {0}..." with
                        // "Russian" gives "Downloading Russian...". A placeholder index beyond the
                        // arguments, such as {1} with a single argument, throws FormatException,
                        // which is caught below.
                        return string.Format(value, args);
                    }
                    return value;
                }

                // Se não encontrar a chave, retornar a própria chave
                Console.WriteLine($"⚠️ LocalizationService: Chave não encontrada: {key}");
                // The bracketed key makes a missing translation visible in the UI instead of
                // leaving blank text; after Dispose empties the table, this is the result for
                // every key.
                return $"[{key}]";
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao obter string localizada '{key}': {ex.Message}");
                // Lookup and formatting failures are logged and never propagate; the result has
                // the same shape as for a missing key, so a caller cannot tell the two apart from
                // the return value.
                return $"[{key}]";
            }
        }

        /// <summary>
        /// Carrega o idioma salvo nas configurações
        /// </summary>
        private string? GetSavedLanguage()
        {
            try
            {
                // With no settings service the null-conditional yields null, which takes the
                // "nothing saved" branch and leaves the choice to OS detection in the constructor.
                var savedLanguage = _settingsService?.Settings.InterfaceLanguage;
                // A saved code outside the supported set, for example "de", is treated as if
                // nothing were saved rather than being loaded and then falling back to English.
                if (!string.IsNullOrEmpty(savedLanguage) && _availableLanguages.ContainsKey(savedLanguage))
                {
                    Console.WriteLine($"💾 Idioma salvo encontrado: {savedLanguage}");
                    return savedLanguage;
                }
                
                Console.WriteLine($"💾 Nenhum idioma salvo ou inválido: {savedLanguage}");
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao carregar idioma salvo: {ex.Message}");
                // Any exception while reading settings also yields null, so a faulty settings
                // object only changes the starting language and does not stop construction.
                return null;
            }
        }

        /// <summary>
        /// Salva o idioma nas configurações
        /// </summary>
        /// <param name="languageCode">Código do idioma</param>
        private void SaveLanguage(string languageCode)
        {
            try
            {
                // Without a settings service this does nothing, and SetLanguage still reports
                // success; the language is then kept only for the running process.
                if (_settingsService != null)
                {
                    // The in-memory setting is updated before SaveSettings runs; if saving throws,
                    // the catch logs it and the new value stays in memory without being written
                    // out.
                    _settingsService.Settings.InterfaceLanguage = languageCode;
                    _settingsService.SaveSettings();
                    Console.WriteLine($"💾 Idioma salvo: {languageCode}");
                }
            }
            catch (Exception ex)
            {
                // Errors are swallowed here, so a failed save never turns a successful SetLanguage
                // into false.
                Console.WriteLine($"❌ Erro ao salvar idioma: {ex.Message}");
            }
        }

        /// <summary>
        /// Altera o idioma atual
        /// </summary>
        /// <param name="languageCode">Código do idioma (ex: "pt", "en")</param>
        /// <returns>True se o idioma foi alterado com sucesso</returns>
        public bool SetLanguage(string languageCode)
        {
            try
            {
                // Only listed codes pass, matched case-sensitively; a null code makes ContainsKey
                // throw, and the catch turns that into false.
                if (!_availableLanguages.ContainsKey(languageCode))
                {
                    Console.WriteLine($"⚠️ Idioma não suportado: {languageCode}");
                    return false;
                }

                // Choosing the active language again returns true without reading the file, saving
                // settings or raising OnLanguageChanged.
                if (_currentLanguage == languageCode)
                {
                    Console.WriteLine($"🔄 Idioma já está definido como: {languageCode}");
                    return true;
                }

                // When the current code is "en" because an earlier request fell back, asking for
                // that same code again passes the check above, falls back once more and returns
                // true, saving "en" and raising the event with "en" again.
                Console.WriteLine($"🌐 Alterando idioma de {_currentLanguage} para {languageCode}");

                // Carregar novas traduções
                if (LoadTranslations(languageCode))
                {
                    // LoadTranslations records the code of the table it loaded. The load can
                    // succeed by falling back to English, and then the code saved and announced
                    // is "en", not the one requested.
                    // The setting is saved before the event fires, so handlers that read settings
                    // already see the new code.
                    SaveLanguage(_currentLanguage);
                    
                    // Notificar mudança de idioma
                    OnLanguageChanged?.Invoke(_currentLanguage);
                    
                    Console.WriteLine($"✅ Idioma alterado para: {_currentLanguage}");
                    return true;
                }

                // False means nothing was loaded: the table, the current code and the saved
                // setting all keep their earlier values, and no event is raised.
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions thrown by OnLanguageChanged handlers also end up here, after the
                // table was swapped and the setting saved, so false can be returned although the
                // language did change.
                Console.WriteLine($"❌ Erro ao alterar idioma: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Detecta o idioma do sistema operacional
        /// </summary>
        private string DetectSystemLanguage()
        {
            try
            {
                // This uses CurrentUICulture, the display language, not the regional formatting
                // culture.
                var systemCulture = CultureInfo.CurrentUICulture;
                // Only the language part of the UI culture is used, so "pt-BR" and "pt-PT" both
                // give "pt", and "en-US" gives "en", which is in the map and returns at once.
                var languageCode = systemCulture.TwoLetterISOLanguageName.ToLower();
                
                // Verificar se o idioma do sistema está disponível
                if (_availableLanguages.ContainsKey(languageCode))
                {
                    Console.WriteLine($"🔍 Idioma do sistema detectado: {languageCode}");
                    return languageCode;
                }

                // Verificar códigos específicos
                var fullLanguageCode = systemCulture.Name.ToLower();
                // These name-prefix checks are a second pass for cultures whose two-letter name
                // did not match the map; each returns a listed code.
                if (fullLanguageCode.StartsWith("pt-") || fullLanguageCode == "pt")
                    return "pt";
                if (fullLanguageCode.StartsWith("es-") || fullLanguageCode == "es")
                    return "es";
                if (fullLanguageCode.StartsWith("fr-") || fullLanguageCode == "fr")
                    return "fr";
                if (fullLanguageCode.StartsWith("zh-") || fullLanguageCode == "zh")
                    return "zh";
                if (fullLanguageCode.StartsWith("ru-") || fullLanguageCode == "ru")
                    return "ru";

                // Fallback para inglês
                Console.WriteLine($"🔍 Idioma do sistema não suportado ({languageCode}), usando inglês");
                // Any culture not matched above, such as "de-DE", or the invariant culture whose
                // Name is empty, ends in English.
                return "en";
            }
            catch (Exception ex)
            {
                Console.WriteLine($"⚠️ Erro ao detectar idioma do sistema: {ex.Message}");
                // Detection never throws and always returns a listed code, so the constructor
                // always has a value to load.
                return "en";
            }
        }

        /// <summary>
        /// Carrega as traduções de um arquivo específico
        /// </summary>
        private bool LoadTranslations(string languageCode)
        {
            try
            {
                // The file name is the code itself; "fr" becomes fr.json inside the Localization
                // folder.
                var filePath = Path.Combine(_localizationPath, $"{languageCode}.json");
                
                Console.WriteLine($"🔍 LocalizationService: Tentando carregar {filePath}");
                
                if (!File.Exists(filePath))
                {
                    Console.WriteLine($"⚠️ Arquivo de tradução não encontrado: {filePath}");
                    
                    // Se não é inglês, tentar carregar inglês como fallback
                    if (languageCode != "en")
                    {
                        Console.WriteLine("🔄 Tentando carregar inglês como fallback...");
                        // A missing non-English file recurses once into English; the result and
                        // the recorded code are then those of English, so a request for "zh"
                        // without zh.json leaves CurrentLanguage at "en".
                        return LoadTranslations("en");
                    }
                    
                    // Se nem inglês existe, criar um arquivo padrão
                    CreateDefaultEnglishFile(filePath);
                    // After writing the built-in table the method calls itself once to read it
                    // back; the File.Exists check stops the recursion when the write failed,
                    // returning false instead of looping.
                    return File.Exists(filePath) && LoadTranslations(languageCode);
                }

                var jsonContent = File.ReadAllText(filePath);
                // The file must be a flat JSON object whose values are all strings; a nested
                // object or a number makes Deserialize throw JsonException, handled by the catch.
                // The literal null yields a null result and takes the else branch.
                var translations = JsonSerializer.Deserialize<Dictionary<string, string>>(jsonContent);
                
                if (translations != null)
                {
                    // The active table and its code are replaced only here, so a failed read leaves
                    // the previous translations in use.
                    _currentTranslations = translations;
                    _currentLanguage = languageCode;
                    Console.WriteLine($"✅ Traduções carregadas: {_currentTranslations.Count} chaves para {languageCode}");
                    return true;
                }
                else
                {
                    Console.WriteLine($"❌ Falha ao deserializar traduções de: {filePath}");
                    // Unlike a missing or malformed file, a null result does not try English; it
                    // returns false and leaves the previous table active.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Read errors such as a locked file or invalid JSON are logged before the fallback
                // decision below.
                Console.WriteLine($"❌ Erro ao carregar traduções de {languageCode}: {ex.Message}");
                
                // Se não é inglês, tentar carregar inglês como fallback
                if (languageCode != "en")
                {
                    Console.WriteLine("🔄 Tentando carregar inglês como fallback...");
                    // Recursion stays shallow: a non-English code leads to at most one English
                    // attempt, and English returns false from this catch without regenerating its
                    // file, since the built-in table is written only when en.json is missing.
                    return LoadTranslations("en");
                }
                
                return false;
            }
        }

        /// <summary>
        /// Cria um arquivo de tradução padrão em inglês
        /// </summary>
        private void CreateDefaultEnglishFile(string filePath)
        {
            // The table is built before the try, so an exception while building it escapes to
            // LoadTranslations, whose catch handles it.
            var defaultTranslations = GetDefaultEnglishTranslations();
            
            try
            {
                var jsonContent = JsonSerializer.Serialize(defaultTranslations, new JsonSerializerOptions
                {
                    WriteIndented = true,
                    Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                });
                
                // WriteAllText replaces any file already at the path; the caller reaches this only
                // after finding the file missing.
                File.WriteAllText(filePath, jsonContent);
                Console.WriteLine($"✅ Arquivo padrão criado: {filePath}");
            }
            catch (Exception ex)
            {
                // A failed write is only logged; LoadTranslations detects it by checking
                // File.Exists afterwards.
                Console.WriteLine($"❌ Erro ao criar arquivo padrão: {ex.Message}");
            }
        }

        /// <summary>
        /// Retorna traduções padrão em inglês
        /// </summary>
        private Dictionary<string, string> GetDefaultEnglishTranslations()
        {
                    // A new dictionary is built on each call. Values with {0} or {1} need that
                    // many GetString arguments, or the bracketed key comes back. Entries written
                    // with \\n in source hold a backslash followed by n, while those written with
                    // \n hold a real line break. The image filter value follows the
                    // description|pattern pairs of file dialog filters. The collection initializer
                    // calls Add, so a repeated key would throw ArgumentException when this runs.
                    return new Dictionary<string, string>
        {
            // Application
            { "app.title", "Ralsaro Notes Tray" },
            { "app.connected", "Connected" },
            { "app.disconnected", "Disconnected" },
            { "app.status", "Status" },
            { "app.exit", "Exit" },
            { "app.about", "About" },
            { "app.settings", "Settings" },

            // Tray Menu
            { "tray.recent_clipboards", "Recent Clipboards" },
            { "tray.recent_captures", "Recent Captures" },
            { "tray.no_clipboard_saved", "(No clipboard saved)" },
            { "tray.no_captures", "(No captures)" },
            { "tray.view_all_clipboards", "View all clipboards..." },
            { "tray.new_capture", "New Capture..." },
            { "tray.select_area", "Select Area" },
            { "tray.full_screen", "Full Screen" },

            // Connection
            { "connection.title", "Connection" },
            { "connection.connect_device", "Connect New Device" },
            { "connection.known_devices", "Known Devices" },
            { "connection.select_network", "Select Network" },
            { "connection.force_reset", "Force Reset State" },
            { "connection.device_connected", "Device Connected" },
            { "connection.device_disconnected", "Device Disconnected" },
            { "connection.connection_lost", "Connection lost with Android device" },

            // Clipboard
            { "clipboard.title", "Clipboard" },
            { "clipboard.sync_off", "Sync Clipboard: OFF" },
            { "clipboard.sync_on", "Sync Clipboard: ON" },
            { "clipboard.view_history", "View Complete History" },
            { "clipboard.clear_history", "Clear History" },
            { "clipboard.copy", "Copy" },
            { "clipboard.send_to_android", "Send to Android" },

            // OCR
            { "ocr.title", "OCR" },
            { "ocr.no_languages_installed", "⚠️ No OCR language installed - Click to download" },
            { "ocr.from_clipboard", "OCR from Clipboard" },
            { "ocr.from_file", "OCR from File..." },
            { "ocr.auto_ocr_off", "Auto-OCR: OFF" },
            { "ocr.auto_ocr_on", "Auto-OCR: ON" },
            { "ocr.manage_languages", "Manage OCR Languages" },
            { "ocr.settings", "OCR Settings" },
            { "ocr.processing", "Processing OCR from image..." },
            { "ocr.text_extracted", "Text extracted and copied to clipboard!" },
            { "ocr.no_text_detected", "No text was detected in the image." },
            { "ocr.error", "OCR Error" },
            { "ocr.not_available", "OCR is not available. Please check if language data has been installed." },
            { "ocr.no_image_clipboard", "There is no image in clipboard to process." },

            // OCR Language Manager
            { "ocr_manager.title", "OCR Language Manager" },
            { "ocr_manager.info", "💡 Download additional languages to improve OCR text recognition.\n   Languages are downloaded from the official Tesseract OCR repository." },
            { "ocr_manager.available_languages", "Available Languages" },
            { "ocr_manager.installed_languages", "Installed Languages" },
            { "ocr_manager.language", "Language" },
            { "ocr_manager.code", "Code" },
            { "ocr_manager.size", "Size" },
            { "ocr_manager.status", "Status" },
            { "ocr_manager.file", "File" },
            { "ocr_manager.installed", "✅ Installed" },
            { "ocr_manager.available", "⬇️ Available" },
            { "ocr_manager.download_selected", "Download Selected" },
            { "ocr_manager.remove_selected", "Remove Selected" },
            { "ocr_manager.refresh", "Refresh" },
            { "ocr_manager.close", "Close" },
            { "ocr_manager.ready", "Ready" },
            { "ocr_manager.loading", "Loading available languages..." },
            { "ocr_manager.loaded", "Loaded {0} available languages" },
            { "ocr_manager.error_loading", "Error loading languages: {0}" },
            { "ocr_manager.downloading", "Downloading {0}..." },
            { "ocr_manager.download_completed", "Download of {0} completed" },
            { "ocr_manager.download_error", "Error downloading {0}: {1}" },
            { "ocr_manager.already_installed", "Language {0} is already installed." },
            { "ocr_manager.confirm_download", "Do you want to download the {0} language?\n\nFile: {1}\nSize: {2}\n\nDownload will be made from the official Tesseract OCR repository." },
            { "ocr_manager.confirm_download_title", "Confirm Download" },
            { "ocr_manager.download_success", "Language {0} downloaded and installed successfully!" },
            { "ocr_manager.download_failed", "Failed to download language {0}." },
            { "ocr_manager.confirm_remove", "Do you want to remove the {0} language?\n\nThis action will remove the {1} file from your computer.\nThe language will no longer be available for OCR until downloaded again." },
            { "ocr_manager.confirm_remove_title", "Confirm Removal" },
            { "ocr_manager.remove_success", "Language {0} removed successfully!" },
            { "ocr_manager.remove_failed", "Failed to remove language {0}." },
            { "ocr_manager.warning_remove", "⚠️ Warning: Removing languages may affect OCR functionality if they are in use." },

            // Settings
            { "settings.title", "Settings" },
            { "settings.general", "🔧 General" },
            { "settings.appearance", "🎨 Appearance" },
            { "settings.languages", "🌐 Languages" },
            { "settings.confirmations", "✅ Confirmations" },
            { "settings.ocr", "🔍 OCR" },
            { "settings.capture", "📸 Capture" },
            { "settings.language", "Language" },
            { "settings.theme", "Theme" },
            { "settings.save", "💾 Save" },
            { "settings.cancel", "❌ Cancel" },
            { "settings.apply", "Apply" },
            
            // OCR Settings
            { "settings.ocr_config", "OCR Settings (Optical Character Recognition)" },
            { "settings.enable_auto_ocr", "Enable automatic OCR for clipboard images" },
            { "settings.ocr_languages_label", "OCR Languages (separated by +):" },
            { "settings.add_ocr_history", "Add OCR text to history" },
            { "settings.sync_ocr_android", "Automatically sync OCR text with Android" },
            { "settings.ocr_hotkey_label", "Hotkey for manual OCR:" },
            { "settings.ocr_quality_label", "OCR Quality:" },
            { "settings.ocr_quality_fast", "🏃 Fast" },
            { "settings.ocr_quality_normal", "⚖️ Normal" },
            { "settings.ocr_quality_accurate", "🎯 Accurate" },
            { "settings.ocr_manage_languages", "🌐 Manage Languages" },
            { "settings.ocr_info", "💡 To use OCR, make sure Tesseract language data is installed.\n   Automatic OCR processes images copied to clipboard automatically.\n   Use Language Manager to download additional languages." },
            { "settings.saved", "Settings saved successfully" },
            { "settings.general_config", "General Settings" },
            { "settings.start_with_windows", "Start with Windows" },
            { "settings.minimize_to_tray", "Minimize to system tray" },
            { "settings.enable_notifications", "Enable notifications" },
            { "settings.show_qr_on_startup", "Show QR code on startup" },
            { "settings.max_history_items", "Maximum history items:" },
            { "settings.max_tray_items", "Tray menu items:" },
            { "settings.check_updates", "🔄 Check for Updates" },
            
            // Confirmations
            { "settings.confirmations_config", "Confirmation Dialogs" },
            { "settings.confirmations_desc", "Select which confirmations should be displayed:" },
            { "settings.confirm_clear_history", "🗑️ Confirm history clearing" },
            { "settings.confirm_remove_items", "🗑️ Confirm selected item removal" },
            { "settings.confirm_force_reset", "🔄 Confirm application state reset" },
            { "settings.confirm_exit_app", "❌ Confirm application exit" },
            { "settings.reset_confirmations", "🔄 Restore All Confirmations" },
            { "settings.reset_confirmations_info", "This will reactivate all confirmations that were disabled\\nwith the \"do not show again\" option." },
            
            // Appearance
            { "settings.appearance_config", "Appearance Settings" },
            { "settings.themes", "🎨 Theme Management:" },
            { "settings.current_theme", "Current theme: {0}" },
            { "settings.open_theme_manager", "🎨 Open Theme Manager" },
            { "settings.density", "Density:" },
            { "settings.density_compact", "📐 Compact" },
            { "settings.density_normal", "📏 Normal" },
            { "settings.density_comfortable", "📊 Comfortable" },
            { "settings.enable_animations", "Enable animations and visual effects" },
            { "settings.preview", "🔍 Preview:" },
            { "settings.preview_info", "💡 Use Theme Manager to apply changes immediately." },
            
            // Languages
            { "settings.languages_config", "Language Settings" },
            { "settings.languages_desc", "Select the application interface language:" },
            { "settings.current_language", "Current language: {0}" },
            { "settings.select_language", "Select language:" },
            { "settings.apply_language", "✅ Apply Language" },
            { "settings.languages_info", "💡 Language changes are applied immediately throughout the interface." },
            { "settings.supported_languages", "Supported Languages:" },
            
            // Capture  
            { "settings.capture_config", "Capture Settings" },
            { "settings.max_captures_menu", "Maximum captures in menu:" },
            { "settings.add_capture_screenshot", "Add capture when taking screenshot" },
            { "settings.capture_format", "Default capture format:" },
            { "settings.capture_quality", "Compression quality:" },
            { "settings.capture_info", "If unchecked, images will be added to history only when\\ncopied to clipboard or saved to file. This prevents duplications\\nin history when you edit images before copying them." },

            // Dialog
            { "dialog.ok", "OK" },
            { "dialog.cancel", "Cancel" },
            { "dialog.yes", "Yes" },
            { "dialog.no", "No" },
            { "dialog.warning", "Warning" },
            { "dialog.error", "Error" },
            { "dialog.info", "Information" },
            { "dialog.success", "Success" },

            // Error
            { "error.generic", "An error occurred: {0}" },
            { "error.connection", "Connection error: {0}" },
            { "error.file_not_found", "File not found: {0}" },
            { "error.access_denied", "Access denied: {0}" },
            { "error.network", "Network error: {0}" },

            // QR
            { "qr.title", "Connect Device" },
            { "qr.instructions", "Scan this QR code with your Android device" },
            { "qr.waiting", "Waiting for connection..." },
            { "qr.server_info", "Server: {0}:{1}" },
            { "qr.close", "Close" },

            // History
            { "clipboard_history.title", "Clipboard History" },
            { "clipboard_history.source", "Source" },
            { "clipboard_history.content", "Content" },
            { "clipboard_history.timestamp", "Timestamp" },
            { "clipboard_history.clear_all", "Clear All" },
            { "clipboard_history.export", "Export" },
            { "clipboard_history.search", "Search..." },

            // Capture
            { "capture.title", "Screen Capture" },
            { "capture.save", "Save" },
            { "capture.copy", "Copy" },
            { "capture.edit", "Edit" },
            { "capture.ocr", "OCR" },
            { "capture.delete", "Delete" },
            { "capture.width", "Width" },
            { "capture.height", "Height" },

            // Image Editor
            { "image_editor.title", "Image Editor" },
            { "image_editor.tools", "Tools" },
            { "image_editor.brush", "Brush" },
            { "image_editor.eraser", "Eraser" },
            { "image_editor.text", "Text" },
            { "image_editor.arrow", "Arrow" },
            { "image_editor.rectangle", "Rectangle" },
            { "image_editor.circle", "Circle" },
            { "image_editor.color", "Color" },
            { "image_editor.size", "Size" },
            { "image_editor.undo", "Undo" },
            { "image_editor.redo", "Redo" },
            { "image_editor.clear", "Clear" },
            { "image_editor.done", "Done" },

            // File Dialog
            { "file_dialog.select_image", "Select Image for OCR" },
            { "file_dialog.image_filter", "Images|*.jpg;*.jpeg;*.png;*.bmp;*.tiff;*.gif|All Files|*.*" },

            // Known Devices
            { "known_devices.title", "Known Devices" },
            { "known_devices.connect", "🔗 Connect" },
            { "known_devices.scan", "🔍 Scan" },
            { "known_devices.remove", "🗑️ Remove" },
            { "known_devices.favorite", "⭐ Favorite" },
            { "known_devices.close", "✖️ Close" },
            { "known_devices.scanning", "⏳ Scanning..." },
            { "known_devices.scan_again", "🔍 Scan" },

            // Messages with Emojis
            { "messages.confirm_restore_confirmations", "🔄 Restore all confirmations?\\n\\nAll \"do not show again\" options will be reactivated." },
            { "messages.confirm_restore_title", "Confirm Restoration" },
            { "messages.confirmations_restored", "✅ All confirmations have been restored!" },
            { "messages.theme_manager_error", "Error opening theme manager: {0}" },
            { "messages.language_changed", "Language changed successfully!\\n\\nChanges are applied immediately." },
            { "messages.language_changed_title", "Language Changed" },
            { "messages.language_change_error", "Error changing language. Please try again." },
            { "messages.language_change_error_detail", "Error changing language: {0}" },
            { "messages.settings_save_error", "Error saving settings: {0}" },
            { "messages.language_manager_error", "Error opening language manager:\\n{0}" }
        };
        }

        /// <summary>
        /// Retorna a fonte apropriada para o idioma atual com suporte a caracteres especiais
        /// </summary>
        /// <param name="size">Tamanho da fonte</param>
        /// <param name="style">Estilo da fonte</param>
        /// <returns>Fonte apropriada para o idioma</returns>
        public Font GetCultureFont(float size = 9f, FontStyle style = FontStyle.Regular)
        {
            // Uses the code of the table actually loaded, so after a fallback to English the
            // default Segoe UI font is chosen.
            return GetCultureFont(_currentLanguage, size, style);
        }

        /// <summary>
        /// Retorna a fonte apropriada para um idioma específico
        /// </summary>
        /// <param name="languageCode">Código do idioma</param>
        /// <param name="size">Tamanho da fonte</param>
        /// <param name="style">Estilo da fonte</param>
        /// <returns>Fonte apropriada para o idioma</returns>
        public static Font GetCultureFont(string languageCode, float size = 9f, FontStyle style = FontStyle.Regular)
        {
            try
            {
                // Matching ignores case, unlike SetLanguage, so "ZH" picks Microsoft YaHei. Codes
                // such as "ja" and "ko" are accepted here although the supported map lacks them,
                // and any other code, like "de", gets Segoe UI. Each call creates a new Font that
                // the caller owns and must dispose.
                return languageCode.ToLower() switch
                {
                    "zh" => new Font("Microsoft YaHei", size, style), // Font para chinês
                    "ru" => new Font("Segoe UI", size, style), // Segoe UI tem suporte cirílico
                    "ar" => new Font("Segoe UI", size, style), // Para árabe, Segoe UI melhor
                    "ja" => new Font("Yu Gothic", size, style), // Font para japonês
                    "ko" => new Font("Malgun Gothic", size, style), // Font para coreano
                    _ => new Font("Segoe UI", size, style) // Font padrão para idiomas latinos
                };
            }
            catch (Exception ex)
            {
                // Reached when the code is null, since ToLower then throws inside the try, or when
                // Font construction throws; the fallback repeats the default Segoe UI choice.
                Console.WriteLine($"⚠️ Erro ao criar fonte para idioma {languageCode}: {ex.Message}");
                // Fallback para font básica se não conseguir carregar a específica
                return new Font("Segoe UI", size, style);
            }
        }

        /// <summary>
        /// Verifica se o idioma atual requer fonte especial
        /// </summary>
        /// <returns>True se o idioma requer font especial</returns>
        public bool RequiresSpecialFont()
        {
            // Checks the loaded language, so the result is false after a fallback to English even
            // if Chinese was requested.
            return RequiresSpecialFont(_currentLanguage);
        }

        /// <summary>
        /// Verifica se um idioma específico requer fonte especial
        /// </summary>
        /// <param name="languageCode">Código do idioma</param>
        /// <returns>True se o idioma requer fonte especial</returns>
        public static bool RequiresSpecialFont(string languageCode)
        {
            // Same case-insensitive matching as GetCultureFont: "zh", "ar", "ja" and "ko" give
            // true, while "ru" gives false, consistent with its mapping to the same Segoe UI as
            // the default. A null code throws NullReferenceException here, as nothing catches it.
            return languageCode.ToLower() switch
            {
                "zh" or "ar" or "ja" or "ko" => true,
                _ => false
            };
        }

        /// <summary>
        /// Libera recursos
        /// </summary>
        public void Dispose()
        {
            // Only the table is cleared: the object stays usable, GetString then returns "[key]"
            // for every key, and OnLanguageChanged subscribers stay attached. A second call clears
            // an already empty table and only logs again.
            _currentTranslations.Clear();
            Console.WriteLine("🧹 LocalizationService: Recursos liberados");
        }
    }
} 

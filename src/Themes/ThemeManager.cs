/*
 * Loads, selects, saves, installs and removes visual themes and paints the active one onto
 * WinForms forms and context menus. The constructor creates the per-user theme folder, fills an
 * id-keyed dictionary with two built-in themes plus any parsed CSS files, then maps the saved
 * ThemeType to an id and activates it through ChangeTheme. ChangeTheme is the only place that sets
 * the current theme; it also writes the choice back to settings unless the mode is System, and
 * raises OnThemeChanged. The ApplyTheme overloads read that current theme and walk control or
 * menu-item trees, picking colors by control type, button caption or label prefix.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using OCRNotesTray.Services;

namespace OCRNotesTray.Themes
{
    /// <summary>
    /// Gerenciador central de temas para o OCR Notes Tray
    /// </summary>
    public class ThemeManager
    {
        /// <summary>
        /// Holds the selected theme: SetCurrentTheme reads CurrentTheme and CustomThemeId from its
        /// Settings, and ChangeTheme writes them back and calls SaveSettings.
        /// </summary>
        private readonly SettingsService _settingsService;
        /// <summary>
        /// Created once and reused by GetLegacyTheme to turn the current configuration into a
        /// ThemePalette.
        /// </summary>
        private readonly LegacyThemeAdapter _legacyAdapter;
        /// <summary>
        /// Null until ChangeTheme succeeds for the first time; while it is null, both ApplyTheme
        /// overloads return without doing anything and GetLegacyTheme returns a new
        /// LightThemePalette.
        /// </summary>
        private ThemeDefinition? _currentTheme;
        /// <summary>
        /// The constructor assigns it the same path as _userThemesDirectory, so both directory
        /// passes in LoadAllThemes scan one folder.
        /// </summary>
        private readonly string _themesDirectory;
        private readonly string _userThemesDirectory;
        /// <summary>
        /// Keyed by theme id with the default case-sensitive string comparer, so "Ocean" and
        /// "ocean" are separate entries, and assigning to an existing id replaces the earlier
        /// theme.
        /// </summary>
        private readonly Dictionary<string, ThemeDefinition> _themes = new();

        /// <summary>
        /// Win32 DWM call that ApplyTheme(Form) uses to switch the title bar between dark and
        /// light; its HRESULT return value is ignored.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        /// <summary>
        /// Evento disparado quando o tema é alterado
        /// </summary>
        public event Action? OnThemeChanged;

        /// <summary>
        /// Tema atual ativo
        /// </summary>
        public ThemeDefinition? CurrentTheme => _currentTheme;

        /// <summary>
        /// Lista de temas disponíveis
        /// </summary>
        public IReadOnlyDictionary<string, ThemeDefinition> AvailableThemes => _themes;

        /// <summary>
        /// The three calls at the end must stay in this order. The folder has to exist before it is
        /// scanned, and the dictionary has to be filled before SetCurrentTheme runs, because
        /// ChangeTheme rejects any id it cannot find. No handler can be attached before
        /// construction ends, so the OnThemeChanged raised during startup reaches no subscribers.
        /// </summary>
        public ThemeManager(SettingsService settingsService)
        {
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _legacyAdapter = new LegacyThemeAdapter();
            
            // Per-user folder under ApplicationData with OCRNotesTray\Themes appended;
            // InstallThemeFromFileAsync copies installed themes into it.
            _userThemesDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "OCRNotesTray",
                "Themes");
                
            _themesDirectory = _userThemesDirectory;
            
            EnsureThemeDirectoriesExist();
            LoadAllThemes();
            SetCurrentTheme();
        }

        /// <summary>
        /// Garante que os diretórios de temas existem
        /// </summary>
        private void EnsureThemeDirectoriesExist()
        {
            try
            {
                // CreateDirectory also creates a missing OCRNotesTray parent folder. A failure is
                // only logged, and LoadThemesFromDirectory then skips the folder because it does
                // not exist.
                if (!Directory.Exists(_userThemesDirectory))
                {
                    Directory.CreateDirectory(_userThemesDirectory);
                }
                
                System.Console.WriteLine($"📁 ThemeManager: Diretório de temas: {_userThemesDirectory}");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"⚠️ ThemeManager: Erro ao criar diretório de temas: {ex.Message}");
            }
        }

        /// <summary>
        /// Carrega todos os temas disponíveis
        /// </summary>
        public void LoadAllThemes()
        {
            // Clearing first means a reload drops themes whose files were deleted; _currentTheme
            // is not touched here and keeps the object it held before the reload.
            _themes.Clear();
            
            try
            {
                // Built-ins are added first, so a CSS file whose id is "light" or "dark"
                // overwrites the built-in entry, and that entry then has IsBuiltIn false.
                LoadBuiltInThemes();
                LoadThemesFromDirectory(_themesDirectory, false);
                // Both fields hold the same path, so this pass rereads the same files and replaces
                // each entry with a fresh parse marked IsCustom true. The single try covers all
                // three steps: an exception from a directory listing stops the remaining steps,
                // while themes already added stay in the dictionary.
                LoadThemesFromDirectory(_userThemesDirectory, true);
                
                System.Console.WriteLine($"🎨 ThemeManager: {_themes.Count} temas carregados");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"❌ ThemeManager: Erro ao carregar temas: {ex.Message}");
            }
        }

        /// <summary>
        /// Carrega temas built-in (Light e Dark)
        /// </summary>
        private void LoadBuiltInThemes()
        {
            // Built-ins have no FilePath, so there is never a file to delete for them; RemoveTheme
            // refuses them anyway because IsBuiltIn is true.
            var lightTheme = new ThemeDefinition
            {
                Id = "light",
                Metadata = new ThemeMetadata
                {
                    Name = "Light Theme",
                    Author = "Sample Studio Crew",
                    Version = "1.0",
                    Description = "Clean light theme with modern Material Design colors"
                },
                Configuration = CreateDefaultLightConfiguration(),
                IsBuiltIn = true
            };

            var darkTheme = new ThemeDefinition
            {
                Id = "dark",
                Metadata = new ThemeMetadata
                {
                    Name = "Dark Theme",
                    Author = "Sample Studio Crew",
                    Version = "1.0",
                    Description = "Sleek dark theme with comfortable low-light colors"
                },
                Configuration = CreateDefaultDarkConfiguration(),
                IsBuiltIn = true
            };

            _themes["light"] = lightTheme;
            _themes["dark"] = darkTheme;
            
            System.Console.WriteLine("✅ ThemeManager: Temas built-in carregados (light, dark)");
        }

        /// <summary>
        /// Carrega temas de um diretório específico
        /// </summary>
        private void LoadThemesFromDirectory(string directory, bool isUserTheme)
        {
            if (!Directory.Exists(directory))
                return;

            // Only *.css files directly in the folder are read; subfolders and other extensions
            // are ignored.
            var themeFiles = Directory.GetFiles(directory, "*.css");
            int loadedCount = 0;
            
            foreach (var file in themeFiles)
            {
                // Each file gets its own try, so one file that fails to parse is logged and
                // skipped while the rest still load.
                try
                {
                    var theme = ThemeParser.ParseThemeFile(file);
                    theme.FilePath = file;
                    theme.IsCustom = isUserTheme;
                    theme.IsBuiltIn = false;
                    
                    // A theme with no id is keyed by its file name without the extension; for
                    // example, "ocean.css" becomes "ocean".
                    if (string.IsNullOrEmpty(theme.Id))
                    {
                        theme.Id = Path.GetFileNameWithoutExtension(file);
                    }

                    // Two files that resolve to the same id collide here: the one GetFiles returns
                    // later wins, yet both are counted in loadedCount.
                    _themes[theme.Id] = theme;
                    loadedCount++;
                    
                    System.Console.WriteLine($"📄 ThemeManager: Tema carregado: {theme.Metadata.Name} ({theme.Id})");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"❌ ThemeManager: Erro ao carregar tema {file}: {ex.Message}");
                }
            }
            
            System.Console.WriteLine($"✅ ThemeManager: {loadedCount} temas CSS carregados de {directory}");
        }

        /// <summary>
        /// Define o tema atual baseado nas configurações
        /// </summary>
        private void SetCurrentTheme()
        {
            var themeType = _settingsService.Settings.CurrentTheme;
            string themeId;

            // Maps the stored enum to a dictionary key. Custom with a null CustomThemeId, and any
            // enum value not listed, fall back to "light".
            switch (themeType)
            {
                case ThemeType.Light:
                    themeId = "light";
                    break;
                case ThemeType.Dark:
                    themeId = "dark";
                    break;
                case ThemeType.System:
                    themeId = GetSystemThemeId();
                    break;
                case ThemeType.Custom:
                    themeId = _settingsService.Settings.CustomThemeId ?? "light";
                    break;
                default:
                    themeId = "light";
                    break;
            }

            // If the id is not loaded, for example a custom theme whose file was deleted,
            // ChangeTheme returns false and _currentTheme stays null, so nothing is themed until a
            // later ChangeTheme succeeds.
            ChangeTheme(themeId);
        }

        /// <summary>
        /// Obtém o tema do sistema
        /// </summary>
        private string GetSystemThemeId()
        {
            try
            {
                // Reads the per-user Windows setting that tells apps whether to use a light theme.
                // A missing key gives null here, and any read or cast error lands in the catch;
                // both cases yield "light".
                using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    "Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize");
                
                var value = key?.GetValue("AppsUseLightTheme");
                // Only a stored value other than 1 selects dark: 0 gives "dark", while 1 or a
                // missing value gives "light". A value that is not an int makes the cast throw,
                // which the catch turns into "light".
                return value == null || (int)value == 1 ? "light" : "dark";
            }
            catch
            {
                return "light";
            }
        }

        /// <summary>
        /// Altera o tema atual
        /// </summary>
        public bool ChangeTheme(string themeId)
        {
            // An unknown id leaves the current theme, the settings and the subscribers untouched.
            if (!_themes.ContainsKey(themeId))
            {
                System.Console.WriteLine($"⚠️ ThemeManager: Tema não encontrado: {themeId}");
                return false;
            }

            var theme = _themes[themeId];
            _currentTheme = theme;

            // Atualizar configurações
            if (_settingsService.Settings.CurrentTheme != ThemeType.System)
            {
                // This block runs only when the mode is not System, so a System preference keeps
                // following Windows. A built-in theme maps to Dark only for the id "dark" and to
                // Light for any other id; any other theme becomes Custom, with its id stored.
                if (theme.IsBuiltIn)
                {
                    _settingsService.Settings.CurrentTheme = themeId == "dark" ? ThemeType.Dark : ThemeType.Light;
                }
                else
                {
                    _settingsService.Settings.CurrentTheme = ThemeType.Custom;
                    _settingsService.Settings.CustomThemeId = themeId;
                }
                
                // Saves on every successful change, including the startup call from
                // SetCurrentTheme, which writes back the same choice it has just read.
                _settingsService.SaveSettings();
            }

            System.Console.WriteLine($"🎨 ThemeManager: Tema alterado para: {theme.Metadata.Name}");
            // Raised after every successful change, even when themeId is already the current
            // theme. This class does not repaint forms or top-level menus by itself; ApplyTheme
            // has to be called again for them to show the new colors.
            OnThemeChanged?.Invoke();
            
            return true;
        }

        /// <summary>
        /// Instala um novo tema a partir de um arquivo
        /// </summary>
        public async Task<string?> InstallThemeFromFileAsync(string filePath)
        {
            try
            {
                // This exception is caught below, so a missing file returns null like any other
                // failure.
                if (!File.Exists(filePath))
                    throw new FileNotFoundException("Theme file not found");

                var theme = ThemeParser.ParseThemeFile(filePath);
                
                // Gerar ID único se necessário
                var themeId = theme.Id;
                if (string.IsNullOrEmpty(themeId))
                {
                    themeId = Path.GetFileNameWithoutExtension(filePath);
                }
                
                // Garantir ID único
                int counter = 1;
                var originalId = themeId;
                // Appends a growing suffix until the id is free: with "ocean" and "ocean_1"
                // already loaded, the loop tries "ocean_1" and then settles on "ocean_2". Only
                // loaded ids are checked, not files already on disk.
                while (_themes.ContainsKey(themeId))
                {
                    themeId = $"{originalId}_{counter}";
                    counter++;
                }

                // Copiar arquivo para diretório de temas do usuário
                var fileName = $"{themeId}.css";
                // The copy is named after the unique id, but if the CSS declares its own id, the
                // next LoadAllThemes keys the file by that declared id instead of the suffixed
                // one.
                var destinationPath = Path.Combine(_userThemesDirectory, fileName);
                
                // Only the copy runs on the thread pool; the parsing above runs synchronously.
                // Overwrite is true, so a file with the same name in the user folder is replaced.
                await Task.Run(() => File.Copy(filePath, destinationPath, true));

                // Atualizar informações do tema
                theme.Id = themeId;
                // The dictionary entry is added only after the copy succeeds, so a failed copy
                // leaves _themes unchanged. The new theme is not activated and OnThemeChanged is
                // not raised; activating it takes a separate ChangeTheme call with the returned
                // id.
                theme.FilePath = destinationPath;
                theme.IsCustom = true;
                theme.IsBuiltIn = false;

                _themes[themeId] = theme;
                
                System.Console.WriteLine($"📦 ThemeManager: Tema instalado: {theme.Metadata.Name} ({themeId})");
                return themeId;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"❌ ThemeManager: Erro ao instalar tema: {ex.Message}");
                // Every failure, parse errors included, turns into null, and the reason goes only
                // to the console.
                return null;
            }
        }

        /// <summary>
        /// Remove um tema instalado
        /// </summary>
        public bool RemoveTheme(string themeId)
        {
            if (!_themes.ContainsKey(themeId))
                return false;

            var theme = _themes[themeId];
            
            // Não permitir remoção de temas built-in
            if (theme.IsBuiltIn)
                return false;

            // The file is deleted before the entry is removed, so if Delete throws, the theme
            // stays listed and the method returns false.
            try
            {
                // Remover arquivo se existir
                if (!string.IsNullOrEmpty(theme.FilePath) && File.Exists(theme.FilePath))
                {
                    File.Delete(theme.FilePath);
                }

                _themes.Remove(themeId);
                
                // Se era o tema atual, mudar para o light
                if (_currentTheme?.Id == themeId)
                {
                    // Switching to light also saves Light to settings unless the mode is System,
                    // and raises OnThemeChanged.
                    ChangeTheme("light");
                }

                System.Console.WriteLine($"🗑️ ThemeManager: Tema removido: {theme.Metadata.Name}");
                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"❌ ThemeManager: Erro ao remover tema: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Aplica o tema atual a um formulário
        /// </summary>
        public void ApplyTheme(Form form)
        {
            if (_currentTheme == null || form == null) return;

            var config = _currentTheme.Configuration;
            
            try
            {
                // Aplicar cores do formulário
                form.BackColor = config.Colors.Background;
                // The form itself uses Background and OnBackground, while the controls below get
                // their own colors per type.
                form.ForeColor = config.Colors.OnBackground;

                // Aplicar tema escuro à barra de título no Windows 10 ou superior (e desfazê-lo num tema claro)
                if (Environment.OSVersion.Version.Major >= 10)
                {
                    try
                    {
                        // Reading Handle creates the native window if it does not exist yet, so
                        // this also works on a form that has not been shown.
                        var handle = form.Handle;
                        var attribute = 20; // DWMWA_USE_IMMERSIVE_DARK_MODE
                        // The dark or light choice comes from IsDarkTheme, which looks at Surface
                        // rather than at the Background painted on the form.
                        var value = IsDarkTheme(config) ? 1 : 0;
                        DwmSetWindowAttribute(handle, attribute, ref value, sizeof(int));
                    }
                    catch (Exception dwmEx)
                    {
                        System.Console.WriteLine($"⚠️ ThemeManager: Erro ao aplicar tema da barra de título: {dwmEx.Message}");
                    }
                }

                // Aplicar tema aos controles recursivamente
                ApplyThemeToControls(form.Controls, config);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"❌ ThemeManager: Erro ao aplicar tema ao formulário: {ex.Message}");
            }
        }

        /// <summary>
        /// Aplica o tema atual a um menu context
        /// </summary>
        public void ApplyTheme(ContextMenuStrip contextMenu)
        {
            if (_currentTheme == null || contextMenu == null) return;

            var config = _currentTheme.Configuration;
            
            try
            {
                // Aplicar cores do menu
                contextMenu.BackColor = config.Colors.MenuBackground;
                contextMenu.ForeColor = config.Colors.MenuForeground;

                // Configurar renderer customizado
                contextMenu.Renderer = new Renderers.ModernMenuRenderer(config);

                // Aplicar tema aos itens do menu recursivamente
                foreach (ToolStripItem item in contextMenu.Items)
                {
                    // Only items present at this moment are themed; items added later get no
                    // colors until ApplyTheme runs again.
                    ApplyThemeToMenuItem(item, config);
                }
                
                System.Console.WriteLine($"🎨 ThemeManager: Tema aplicado ao ContextMenuStrip: {_currentTheme.Metadata.Name}");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"❌ ThemeManager: Erro ao aplicar tema ao menu: {ex.Message}");
            }
        }

        /// <summary>
        /// Aplica tema a um item específico do menu recursivamente
        /// </summary>
        private void ApplyThemeToMenuItem(ToolStripItem item, ThemeConfiguration config)
        {
            // Aplicar tema ao item atual
            item.ForeColor = config.Colors.MenuForeground;
            
            // Para menus dropdown, garantir que os subitens também sejam temáticos
            if (item is ToolStripDropDownItem dropDownItem && dropDownItem.HasDropDownItems)
            {
                // Garantir que o dropdown também receba o renderer temático
                dropDownItem.DropDownOpening -= OnDropDownOpening; // Evitar múltiplos eventos
                // Removing a handler that is not attached does nothing, so each item ends up with
                // exactly one handler however often ApplyTheme runs. Only items that already have
                // sub-items at this moment receive the handler.
                dropDownItem.DropDownOpening += OnDropDownOpening;
                
                // Aplicar tema aos subitens
                foreach (ToolStripItem subItem in dropDownItem.DropDownItems)
                {
                    ApplyThemeToMenuItem(subItem, config);
                }
            }
        }

        /// <summary>
        /// Evento chamado quando um dropdown do menu é aberto
        /// Garante que o renderer temático seja aplicado aos submenus
        /// </summary>
        private void OnDropDownOpening(object? sender, EventArgs e)
        {
            // Reads _currentTheme when the submenu opens, so a submenu opened after a theme change
            // gets the new colors without another ApplyTheme call; a new renderer is built on
            // every opening.
            if (sender is ToolStripDropDownItem dropDownItem && 
                dropDownItem.DropDown != null && 
                _currentTheme != null)
            {
                var config = _currentTheme.Configuration;
                dropDownItem.DropDown.Renderer = new Renderers.ModernMenuRenderer(config);
                
                // Também aplicar cores básicas
                dropDownItem.DropDown.BackColor = config.Colors.MenuBackground;
                dropDownItem.DropDown.ForeColor = config.Colors.MenuForeground;
            }
        }

        /// <summary>
        /// Walks the tree depth-first and themes each control before its children. Every control
        /// with children is entered, composite controls included, and children that match no case
        /// get the default Surface and OnSurface colors.
        /// </summary>
        private void ApplyThemeToControls(Control.ControlCollection controls, ThemeConfiguration config)
        {
            foreach (Control control in controls)
            {
                ApplyThemeToControl(control, config);
                
                if (control.HasChildren)
                {
                    ApplyThemeToControls(control.Controls, config);
                }
            }
        }

        private void ApplyThemeToControl(Control control, ThemeConfiguration config)
        {
            // The first matching case wins, so a derived type follows its base type's case. A
            // TabPage, which derives from Panel, only gets Surface as BackColor; a LinkLabel goes
            // through the Label rules; a RichTextBox, which is not a TextBox, falls to the
            // default.
            switch (control)
            {
                case Button button:
                    ApplyButtonTheme(button, config);
                    break;
                case TextBox textBox:
                    ApplyTextBoxTheme(textBox, config);
                    break;
                case ListView listView:
                    ApplyListViewTheme(listView, config);
                    break;
                case TabControl tabControl:
                    ApplyTabControlTheme(tabControl, config);
                    break;
                case Label label:
                    ApplyLabelTheme(label, config);
                    break;
                case CheckBox checkBox:
                    ApplyCheckBoxTheme(checkBox, config);
                    break;
                case Panel panel:
                    // Only BackColor changes here; the panel's ForeColor is left as it was.
                    panel.BackColor = config.Colors.Surface;
                    break;
                case NumericUpDown numericUpDown:
                    ApplyNumericUpDownTheme(numericUpDown, config);
                    break;
                case ComboBox comboBox:
                    ApplyComboBoxTheme(comboBox, config);
                    break;
                case GroupBox groupBox:
                    ApplyGroupBoxTheme(groupBox, config);
                    break;
                default:
                    control.BackColor = config.Colors.Surface;
                    control.ForeColor = config.Colors.OnSurface;
                    break;
            }
        }

        private void ApplyButtonTheme(Button button, ThemeConfiguration config)
        {
            var colors = config.Colors;
            
            // The caption checks run in this order using ordinal, case-sensitive Contains. So "💾
            // Salvar e Remover" gets the save colors, and a lowercase "salvar" gets the default
            // button colors.
            if (button.Text.Contains("💾") || button.Text.Contains("Salvar"))
            {
                button.BackColor = colors.ButtonSaveBackground;
                button.ForeColor = colors.ButtonSaveForeground;
            }
            else if (button.Text.Contains("❌") || button.Text.Contains("Cancelar") || button.Text.Contains("Remover"))
            {
                button.BackColor = colors.ButtonCancelBackground;
                button.ForeColor = colors.ButtonCancelForeground;
            }
            else if (button.Text.Contains("📱") || button.Text.Contains("Android"))
            {
                button.BackColor = colors.ButtonAndroidBackground;
                button.ForeColor = colors.ButtonAndroidForeground;
            }
            else
            {
                button.BackColor = colors.ButtonBackground;
                button.ForeColor = colors.ButtonForeground;
            }
            
            // Flat style with no border lets BackColor fill the whole button instead of the system
            // 3D face.
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;
        }

        private void ApplyTextBoxTheme(TextBox textBox, ThemeConfiguration config)
        {
            var colors = config.Colors;
            
            textBox.BackColor = colors.TextBoxBackground;
            textBox.ForeColor = colors.TextBoxForeground;
            textBox.BorderStyle = BorderStyle.FixedSingle;
        }

        private void ApplyListViewTheme(ListView listView, ThemeConfiguration config)
        {
            var colors = config.Colors;
            
            listView.BackColor = colors.ListViewBackground;
            listView.ForeColor = colors.ListViewForeground;
            listView.BorderStyle = BorderStyle.FixedSingle;
        }

        private void ApplyTabControlTheme(TabControl tabControl, ThemeConfiguration config)
        {
            var colors = config.Colors;
            
            tabControl.BackColor = colors.TabBackground;
            tabControl.ForeColor = colors.TabForeground;
            // Cabeçalhos do sistema outra vez, se o Material os desenhava
            tabControl.DrawMode = TabDrawMode.Normal;
        }

        private void ApplyLabelTheme(Label label, ThemeConfiguration config)
        {
            var colors = config.Colors;
            
            // Only a leading marker counts: "❌ Falha" gets StatusError, while "Falha ❌" keeps
            // OnSurface.
            if (label.Text.StartsWith("❌"))
            {
                label.ForeColor = colors.StatusError;
            }
            else if (label.Text.StartsWith("✅"))
            {
                label.ForeColor = colors.StatusSuccess;
            }
            else
            {
                label.ForeColor = colors.OnSurface;
            }
            
            // A transparent back lets the parent's already-set Surface or Background show through.
            label.BackColor = Color.Transparent;
        }

        private void ApplyCheckBoxTheme(CheckBox checkBox, ThemeConfiguration config)
        {
            var colors = config.Colors;
            
            checkBox.BackColor = Color.Transparent;
            checkBox.ForeColor = colors.OnSurface;
        }

        private void ApplyNumericUpDownTheme(NumericUpDown numericUpDown, ThemeConfiguration config)
        {
            var colors = config.Colors;
            
            numericUpDown.BackColor = colors.TextBoxBackground;
            numericUpDown.ForeColor = colors.TextBoxForeground;
        }

        private void ApplyComboBoxTheme(ComboBox comboBox, ThemeConfiguration config)
        {
            var colors = config.Colors;
            
            comboBox.BackColor = colors.TextBoxBackground;
            comboBox.ForeColor = colors.TextBoxForeground;
            comboBox.FlatStyle = FlatStyle.Flat;
        }

        private void ApplyGroupBoxTheme(GroupBox groupBox, ThemeConfiguration config)
        {
            var colors = config.Colors;
            
            groupBox.BackColor = colors.Surface;
            groupBox.ForeColor = colors.OnSurface;
        }

        /// <summary>
        /// Obtém o tema atual como ThemePalette (para compatibilidade)
        /// </summary>
        public ThemePalette GetLegacyTheme()
        {
            // Before any theme is active, legacy callers get a new light palette rather than null.
            if (_currentTheme == null)
                return new LightThemePalette();
                
            return _legacyAdapter.ToLegacyTheme(_currentTheme.Configuration);
        }

        private bool IsDarkTheme(ThemeConfiguration config)
        {
            // Determinar se é tema dark baseado na cor de fundo
            var bgColor = config.Colors.Surface;
            // Weights the channels 0.299/0.587/0.114 and scales the result to 0..1. For the
            // built-in dark Surface (32,39,48): 9.568 + 22.893 + 5.472 = 37.933, and 37.933 / 255
            // ≈ 0.149, which is below 0.5, so the theme counts as dark. Pure white gives 1.0,
            // which counts as light.
            var luminance = (0.299 * bgColor.R + 0.587 * bgColor.G + 0.114 * bgColor.B) / 255;
            return luminance < 0.5;
        }


        private ThemeConfiguration CreateDefaultLightConfiguration()
        {
            // Each call builds a new ThemeConfiguration and a new ThemeColors, so
            // CreateDefaultDarkConfiguration can change its copy without touching the light
            // theme's colors.
            return new ThemeConfiguration
            {
                Colors = new ThemeColors(), // Usa cores padrão do tema light
                AnimationsEnabled = true,
                AnimationDuration = 150,
                AnimationEasing = "ease-out",
                MenuItemHoverEffect = "smooth",
                ButtonHoverEffect = "subtle",
                ListItemHoverEffect = "highlight",
                HighContrast = false,
                ReducedMotion = false,
                FocusIndicators = true
            };
        }

        private ThemeConfiguration CreateDefaultDarkConfiguration()
        {
            var config = CreateDefaultLightConfiguration();
            
            // Ajustar cores para tema dark
            var colors = config.Colors;
            // The base colors are set first because the groups below copy from them. Color is a
            // struct, so each copy takes the value at that moment; a later change to Surface or
            // Primary would not carry over to MenuBackground, ListViewSelected or the other
            // copies.
            colors.Primary = Color.FromArgb(144, 202, 249);
            colors.OnPrimary = Color.FromArgb(33, 33, 33);
            colors.Secondary = Color.FromArgb(206, 147, 216);
            colors.OnSecondary = Color.FromArgb(33, 33, 33);
            colors.Surface = Color.FromArgb(32, 39, 48);
            colors.OnSurface = Color.FromArgb(226, 230, 235);
            colors.SurfaceVariant = Color.FromArgb(54, 62, 74);
            colors.OnSurfaceVariant = Color.FromArgb(190, 198, 208);
            colors.Background = Color.FromArgb(24, 31, 40);
            colors.OnBackground = Color.FromArgb(226, 230, 235);
            colors.Error = Color.FromArgb(239, 83, 80);
            colors.OnError = Color.FromArgb(33, 33, 33);
            
            // Menu tab colors
            colors.MenuBackground = colors.Surface;
            colors.MenuForeground = colors.OnSurface;
            colors.MenuHover = Color.FromArgb(79, 195, 247);
            colors.MenuHoverText = Color.Black;
            colors.MenuSelected = Color.FromArgb(41, 182, 246);
            colors.MenuSelectedText = Color.Black;
            colors.MenuBorder = Color.FromArgb(66, 66, 66);
            colors.MenuSeparator = colors.OnSurfaceVariant;
            
            // ListView colors
            colors.ListViewBackground = colors.Surface;
            colors.ListViewForeground = colors.OnSurface;
            colors.ListViewAlternate = colors.SurfaceVariant;
            colors.ListViewSelected = colors.Primary;
            colors.ListViewSelectedText = colors.OnPrimary;
            colors.ListViewBorder = Color.FromArgb(66, 66, 66);
            
            // Button colors
            colors.ButtonBackground = colors.SurfaceVariant;
            colors.ButtonForeground = colors.OnSurfaceVariant;
            colors.ButtonHover = Color.FromArgb(79, 79, 79);
            colors.ButtonPressed = Color.FromArgb(96, 96, 96);
            
            // TextBox colors
            colors.TextBoxBackground = colors.SurfaceVariant;
            colors.TextBoxForeground = colors.OnSurfaceVariant;
            colors.TextBoxBorder = Color.FromArgb(96, 96, 96);
            colors.TextBoxFocusBorder = colors.Primary;
            
            // TabControl colors
            colors.TabBackground = colors.Background;
            colors.TabForeground = colors.OnBackground;
            colors.TabSelectedBackground = colors.Primary;
            colors.TabSelectedForeground = colors.OnPrimary;
            colors.TabInactiveBackground = colors.SurfaceVariant;
            colors.TabInactiveForeground = colors.OnSurfaceVariant;
            
            // Clipboard colors for dark theme
            colors.ClipboardAndroidBackground = Color.FromArgb(40, 80, 40);
            colors.ClipboardAndroidDark = Color.FromArgb(129, 199, 132);
            colors.ClipboardWindowsBackground = Color.FromArgb(40, 53, 147);
            colors.ClipboardWindowsDark = Color.FromArgb(144, 202, 249);
            colors.ClipboardOtherBackground = Color.FromArgb(102, 102, 0);
            colors.ClipboardOtherDark = Color.FromArgb(255, 235, 59);
            
            // Adjust hover effect for dark theme
            config.MenuItemHoverEffect = "vibrant";
            
            // Only the colors and MenuItemHoverEffect differ from the light configuration; the
            // animation and accessibility settings stay as the light configuration sets them.
            return config;
        }
    }
}

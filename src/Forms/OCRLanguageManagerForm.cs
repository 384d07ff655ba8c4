/*
 * Manages Tesseract language data for OCR in a window with two tabs: one for languages that can be
 * downloaded and one for languages installed on disk. It loads the catalogue from
 * OCRLanguageService, draws both lists, and hands downloads and removals back to that service.
 * After each change it redraws both lists. Progress, completion and error events from the service
 * may arrive on another thread, so they are marshalled to the UI thread before they touch the
 * progress bar or status label. It subscribes to those events in the constructor and unsubscribes
 * when the form closes.
 */
using OCRNotesTray.Services;
using OCRNotesTray.Themes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace OCRNotesTray.Forms
{
    public class OCRLanguageManagerForm : Form
    {
        private readonly OCRLanguageService _languageService;
        private readonly ThemeManager _themeManager;
        private readonly LocalizationService _localizationService;
        
        // Controles do formulário
        private ListView listViewLanguages;
        private Button btnDownload;
        private Button btnRemove;
        private Button btnRefresh;
        private Button btnClose;
        private ProgressBar progressBar;
        private Label lblStatus;
        private Label lblInfo;
        private TabControl tabControl;
        private TabPage tabAvailable;
        private TabPage tabInstalled;
        private ListView listViewInstalled;
        
        private List<OCRLanguage> _availableLanguages = new List<OCRLanguage>();
        private bool _isLoading = false;
        
        /// <summary>
        /// The order matters: controls must exist before handlers are attached and before loading
        /// fills them. LoadLanguagesAsync is async void, so the constructor does not wait for it;
        /// it runs until its first await, and the theme is applied after that.
        /// </summary>
        public OCRLanguageManagerForm(OCRLanguageService languageService, ThemeManager themeManager, LocalizationService localizationService)
        {
            _languageService = languageService ?? throw new ArgumentNullException(nameof(languageService));
            _themeManager = themeManager ?? throw new ArgumentNullException(nameof(themeManager));
            _localizationService = localizationService ?? throw new ArgumentNullException(nameof(localizationService));
            
            InitializeComponent();
            SetupEventHandlers();
            LoadLanguagesAsync();
            
            // Aplicar tema
            _themeManager.ApplyTheme(this);
        }
        
        private void InitializeComponent()
        {
            this.SuspendLayout();
            
            // Configurações do formulário
            this.Text = _localizationService.GetString("ocr_manager.title");
            this.Size = new Size(800, 600);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimizeBox = true;
            this.MaximizeBox = true;
            this.ShowInTaskbar = false;
            
            // Label de informação
            lblInfo = new Label
            {
                Text = _localizationService.GetString("ocr_manager.info"),
                Location = new Point(15, 15),
                Size = new Size(750, 40),
                Font = new Font("Segoe UI", 9F),
                ForeColor = Color.DarkBlue
            };
            
            // TabControl
            tabControl = new TabControl
            {
                Location = new Point(15, 65),
                Size = new Size(750, 420),
                SelectedIndex = 0
            };
            
            // Tab - Idiomas Disponíveis
            tabAvailable = new TabPage(_localizationService.GetString("ocr_manager.available_languages"));
            CreateAvailableLanguagesTab();
            
            // Tab - Idiomas Instalados
            tabInstalled = new TabPage(_localizationService.GetString("ocr_manager.installed_languages"));
            CreateInstalledLanguagesTab();
            
            tabControl.TabPages.Add(tabAvailable);
            tabControl.TabPages.Add(tabInstalled);
            
            // Barra de progresso
            progressBar = new ProgressBar
            {
                Location = new Point(15, 495),
                Size = new Size(600, 23),
                Visible = false
            };
            
            // Label de status
            lblStatus = new Label
            {
                Text = _localizationService.GetString("ocr_manager.ready"),
                Location = new Point(15, 525),
                Size = new Size(600, 20),
                Font = new Font("Segoe UI", 9F)
            };
            
            // Botões
            btnRefresh = new Button
            {
                Text = _localizationService.GetString("ocr_manager.refresh"),
                Location = new Point(625, 495),
                Size = new Size(90, 30),
                UseVisualStyleBackColor = true
            };
            
            btnClose = new Button
            {
                Text = _localizationService.GetString("ocr_manager.close"),
                Location = new Point(625, 530),
                Size = new Size(90, 30),
                DialogResult = DialogResult.OK,
                UseVisualStyleBackColor = true
            };
            
            this.AcceptButton = btnClose;
            
            // Adicionar controles ao formulário
            this.Controls.AddRange(new Control[] 
            { 
                lblInfo,
                tabControl,
                progressBar,
                lblStatus,
                btnRefresh,
                btnClose
            });
            
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        
        /// <summary>
        /// Column order must match the sub-items added in RefreshAvailableLanguages: name, code,
        /// size, status and file.
        /// </summary>
        private void CreateAvailableLanguagesTab()
        {
            // ListView para idiomas disponíveis
            listViewLanguages = new ListView
            {
                Location = new Point(10, 10),
                Size = new Size(720, 320),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false
            };
            
            // Colunas
            listViewLanguages.Columns.Add(_localizationService.GetString("ocr_manager.language"), 250);
            listViewLanguages.Columns.Add(_localizationService.GetString("ocr_manager.code"), 80);
            listViewLanguages.Columns.Add(_localizationService.GetString("ocr_manager.size"), 100);
            listViewLanguages.Columns.Add(_localizationService.GetString("ocr_manager.status"), 120);
            listViewLanguages.Columns.Add(_localizationService.GetString("ocr_manager.file"), 160);
            
            // Botões
            btnDownload = new Button
            {
                Text = _localizationService.GetString("ocr_manager.download_selected"),
                Location = new Point(10, 340),
                Size = new Size(150, 30),
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            
            tabAvailable.Controls.AddRange(new Control[] { listViewLanguages, btnDownload });
        }
        
        /// <summary>
        /// Column order must match RefreshInstalledLanguages, where file comes before size.
        /// </summary>
        private void CreateInstalledLanguagesTab()
        {
            // ListView para idiomas instalados
            listViewInstalled = new ListView
            {
                Location = new Point(10, 10),
                Size = new Size(720, 320),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false
            };
            
            // Colunas
            listViewInstalled.Columns.Add(_localizationService.GetString("ocr_manager.language"), 300);
            listViewInstalled.Columns.Add(_localizationService.GetString("ocr_manager.code"), 100);
            listViewInstalled.Columns.Add(_localizationService.GetString("ocr_manager.file"), 200);
            listViewInstalled.Columns.Add(_localizationService.GetString("ocr_manager.size"), 110);
            
            // Botão remover
            btnRemove = new Button
            {
                Text = _localizationService.GetString("ocr_manager.remove_selected"),
                Location = new Point(10, 340),
                Size = new Size(150, 30),
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            
            // Aviso
            var lblWarning = new Label
            {
                Text = _localizationService.GetString("ocr_manager.warning_remove"),
                Location = new Point(170, 345),
                Size = new Size(500, 20),
                Font = new Font("Segoe UI", 8F),
                ForeColor = Color.DarkGoldenrod
            };
            
            tabInstalled.Controls.AddRange(new Control[] { listViewInstalled, btnRemove, lblWarning });
        }
        
        private void SetupEventHandlers()
        {
            // Botões
            btnDownload.Click += BtnDownload_Click;
            btnRemove.Click += BtnRemove_Click;
            btnRefresh.Click += BtnRefresh_Click;
            
            // Seleção de itens
            listViewLanguages.SelectedIndexChanged += ListViewLanguages_SelectedIndexChanged;
            listViewInstalled.SelectedIndexChanged += ListViewInstalled_SelectedIndexChanged;
            
            // Eventos do serviço
            _languageService.OnDownloadProgress += OnDownloadProgress;
            // These subscriptions are removed in OnFormClosed so the service no longer calls into
            // a closed form.
            _languageService.OnDownloadCompleted += OnDownloadCompleted;
            _languageService.OnDownloadError += OnDownloadError;
            
            // Tab control
            tabControl.SelectedIndexChanged += TabControl_SelectedIndexChanged;
        }
        
        /// <summary>
        /// The _isLoading flag stops overlapping loads when Refresh is clicked during a load. It
        /// also keeps the Download and Remove buttons disabled while a load runs, because the
        /// selection handlers check it. Exceptions are caught here because an async void method has
        /// no caller that could observe them.
        /// </summary>
        private async void LoadLanguagesAsync()
        {
            if (_isLoading) return;
            
            try
            {
                _isLoading = true;
                SetStatus(_localizationService.GetString("ocr_manager.loading"));
                SetControlsEnabled(false);
                
                _availableLanguages = await _languageService.GetAvailableLanguagesAsync();
                // The service has already set IsInstalled from the same tessdata scan, so the
                // available rows are drawn with the right status; RefreshInstalledLanguages then
                // recomputes the same flags.
                RefreshAvailableLanguages();
                // Redraws the installed tab and updates the IsInstalled flags on the available
                // list.
                RefreshInstalledLanguages();
                
                SetStatus(_localizationService.GetString("ocr_manager.loaded", _availableLanguages.Count));
            }
            catch (Exception ex)
            {
                SetStatus(_localizationService.GetString("ocr_manager.error_loading", ex.Message));
                MessageBox.Show($"Erro ao carregar idiomas:\n{ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on success and on failure alike, so the controls are always enabled again.
                _isLoading = false;
                SetControlsEnabled(true);
            }
        }
        
        /// <summary>
        /// Each row's Tag holds its OCRLanguage object, which BtnDownload_Click casts back to read
        /// the selected language.
        /// </summary>
        private void RefreshAvailableLanguages()
        {
            listViewLanguages.Items.Clear();
            
            foreach (var language in _availableLanguages)
            {
                var item = new ListViewItem(language.Name);
                item.SubItems.Add(language.Code);
                // A size of 0 or less means the size is unknown, so it shows as N/A instead of "0
                // B".
                item.SubItems.Add(language.Size > 0 ? FormatBytes(language.Size) : "N/A");
                item.SubItems.Add(language.IsInstalled ? _localizationService.GetString("ocr_manager.installed") : _localizationService.GetString("ocr_manager.available"));
                item.SubItems.Add(language.FileName);
                item.Tag = language;
                
                // Cores visuais
                if (language.IsInstalled)
                {
                    item.ForeColor = Color.Green;
                    item.Font = new Font(item.Font, FontStyle.Bold);
                }
                
                listViewLanguages.Items.Add(item);
            }
        }
        
        /// <summary>
        /// The file size comes straight from the tessdata folder under the user's AppData; a
        /// missing file counts as 0 and shows as "0 B". The Tag here is the plain code string,
        /// which BtnRemove_Click casts back. The IsInstalled flags updated at the end do not redraw
        /// the available tab, so callers that need it redrawn call RefreshAvailableLanguages
        /// afterwards.
        /// </summary>
        private void RefreshInstalledLanguages()
        {
            listViewInstalled.Items.Clear();
            
            var installedCodes = _languageService.GetInstalledLanguages();
            
            foreach (var languageCode in installedCodes)
            {
                var language = _availableLanguages.FirstOrDefault(l => l.Code == languageCode);
                // Codes not found in the downloaded catalogue fall back to the local name table.
                var languageName = language?.Name ?? GetLanguageName(languageCode);
                
                // Informações do arquivo
                var filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OCRNotesTray", "tessdata", $"{languageCode}.traineddata");
                var fileSize = System.IO.File.Exists(filePath) ? new System.IO.FileInfo(filePath).Length : 0;
                
                var item = new ListViewItem(languageName);
                item.SubItems.Add(languageCode);
                item.SubItems.Add($"{languageCode}.traineddata");
                item.SubItems.Add(FormatBytes(fileSize));
                item.Tag = languageCode;
                
                listViewInstalled.Items.Add(item);
            }
            
            // Atualizar status na lista dos disponíveis
            foreach (var language in _availableLanguages)
            {
                language.IsInstalled = installedCodes.Contains(language.Code);
            }
        }
        
        /// <summary>
        /// Guards against downloading a language that is already marked installed, asks for
        /// confirmation, then disables the controls while the service downloads. The boolean result
        /// decides between the success and failure messages.
        /// </summary>
        private async void BtnDownload_Click(object sender, EventArgs e)
        {
            if (listViewLanguages.SelectedItems.Count == 0) return;
            
            var selectedItem = listViewLanguages.SelectedItems[0];
            var selectedLanguage = (OCRLanguage)selectedItem.Tag;
            
            if (selectedLanguage.IsInstalled)
            {
                MessageBox.Show($"O idioma {selectedLanguage.Name} já está instalado.", "Informação", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            var result = MessageBox.Show(
                $"Deseja baixar o idioma {selectedLanguage.Name}?\n\n" +
                $"Arquivo: {selectedLanguage.FileName}\n" +
                $"Tamanho: {(selectedLanguage.Size > 0 ? FormatBytes(selectedLanguage.Size) : "Desconhecido")}\n\n" +
                $"O download será feito do repositório oficial do Tesseract OCR.",
                "Confirmar Download",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);
            
            if (result == DialogResult.Yes)
            {
                try
                {
                    SetControlsEnabled(false);
                    progressBar.Visible = true;
                    // Resets the bar so a new download starts at zero; the service's progress
                    // events move it from there.
                    progressBar.Value = 0;
                    SetStatus($"Baixando {selectedLanguage.Name}...");
                    
                    var success = await _languageService.DownloadLanguageAsync(selectedLanguage);
                    
                    if (success)
                    {
                        MessageBox.Show($"Idioma {selectedLanguage.Name} baixado e instalado com sucesso!", "Sucesso", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // Installed is refreshed first so the IsInstalled flags are current before
                        // the available tab is redrawn from them.
                        RefreshInstalledLanguages();
                        RefreshAvailableLanguages();
                    }
                    else
                    {
                        MessageBox.Show($"Falha ao baixar o idioma {selectedLanguage.Name}.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erro durante o download:\n{ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    SetControlsEnabled(true);
                    progressBar.Visible = false;
                    SetStatus(_localizationService.GetString("ocr_manager.ready"));
                }
            }
        }
        
        private void BtnRemove_Click(object sender, EventArgs e)
        {
            if (listViewInstalled.SelectedItems.Count == 0) return;
            
            var selectedItem = listViewInstalled.SelectedItems[0];
            var languageCode = (string)selectedItem.Tag;
            // The display text may be a fallback name from GetLanguageName when the code was not
            // in the catalogue.
            var languageName = selectedItem.Text;
            
            var result = MessageBox.Show(
                $"Deseja remover o idioma {languageName}?\n\n" +
                $"Esta ação removerá o arquivo {languageCode}.traineddata do seu computador.\n" +
                $"O idioma não estará mais disponível para OCR até ser baixado novamente.",
                "Confirmar Remoção",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);
            
            if (result == DialogResult.Yes)
            {
                // Runs synchronously on the UI thread; the service reports success as true.
                if (_languageService.RemoveLanguage(languageCode))
                {
                    MessageBox.Show($"Idioma {languageName} removido com sucesso!", "Sucesso", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    RefreshInstalledLanguages();
                    RefreshAvailableLanguages();
                }
                else
                {
                    MessageBox.Show($"Falha ao remover o idioma {languageName}.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        
        private void BtnRefresh_Click(object sender, EventArgs e)
        {
            LoadLanguagesAsync();
        }
        
        private void ListViewLanguages_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnDownload.Enabled = listViewLanguages.SelectedItems.Count > 0 && !_isLoading;
        }
        
        private void ListViewInstalled_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnRemove.Enabled = listViewInstalled.SelectedItems.Count > 0 && !_isLoading;
        }
        
        private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Atualizar seleção dependendo da aba ativa
            if (tabControl.SelectedTab == tabInstalled)
            {
                // Re-reads the installed list each time the tab is opened, so files changed on
                // disk appear, though the available tab is not redrawn here.
                RefreshInstalledLanguages();
            }
        }
        
        /// <summary>
        /// Progress may be raised on a worker thread, and WinForms controls may only be touched on
        /// their own thread; Invoke re-enters this method on the UI thread.
        /// </summary>
        private void OnDownloadProgress(string languageCode, int percentage)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string, int>(OnDownloadProgress), languageCode, percentage);
                return;
            }
            
            // ProgressBar.Value throws for values outside its default 0 to 100 range, so the value
            // is clamped; for example 120 becomes 100 and -5 becomes 0, while the status still
            // shows the raw number.
            progressBar.Value = Math.Min(100, Math.Max(0, percentage));
            SetStatus($"Baixando {languageCode}: {percentage}%");
        }
        
        private void OnDownloadCompleted(string languageCode)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(OnDownloadCompleted), languageCode);
                return;
            }
            
            SetStatus($"Download de {languageCode} concluído");
        }
        
        private void OnDownloadError(string languageCode, string error)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string, string>(OnDownloadError), languageCode, error);
                return;
            }
            
            SetStatus($"Erro no download de {languageCode}: {error}");
        }
        
        private void SetStatus(string message)
        {
            lblStatus.Text = message;
            // Also echoes the message to the console.
            Console.WriteLine($"OCRLanguageManagerForm: {message}");
        }
        
        private void SetControlsEnabled(bool enabled)
        {
            // Even when enabling, the action buttons stay off unless their list has a selection.
            btnDownload.Enabled = enabled && listViewLanguages.SelectedItems.Count > 0;
            btnRemove.Enabled = enabled && listViewInstalled.SelectedItems.Count > 0;
            btnRefresh.Enabled = enabled;
            listViewLanguages.Enabled = enabled;
            listViewInstalled.Enabled = enabled;
        }
        
        private string FormatBytes(long bytes)
        {
            // Uses binary units with one decimal, for example 1536 gives 1.5 KB and 5,242,880
            // gives 5.0 MB; the decimal separator follows the current culture.
            if (bytes < 1024)
                return $"{bytes} B";
            else if (bytes < 1024 * 1024)
                return $"{bytes / 1024.0:F1} KB";
            else if (bytes < 1024 * 1024 * 1024)
                return $"{bytes / (1024.0 * 1024.0):F1} MB";
            else
                return $"{bytes / (1024.0 * 1024.0 * 1024.0):F1} GB";
        }
        
        /// <summary>
        /// Only five codes have names; any other code, such as "ita", is shown upper-cased with a
        /// globe prefix.
        /// </summary>
        private string GetLanguageName(string languageCode)
        {
            var names = new Dictionary<string, string>
            {
                { "por", "🇧🇷 Português" },
                { "eng", "🇺🇸 English" },
                { "spa", "🇪🇸 Español" },
                { "fra", "🇫🇷 Français" },
                { "deu", "🇩🇪 Deutsch" }
            };
            
            return names.GetValueOrDefault(languageCode, $"🌐 {languageCode.ToUpper()}");
        }
        
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _languageService.OnDownloadProgress -= OnDownloadProgress;
            _languageService.OnDownloadCompleted -= OnDownloadCompleted;
            _languageService.OnDownloadError -= OnDownloadError;
            
            base.OnFormClosed(e);
        }
    }
}

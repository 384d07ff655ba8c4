/*
 * Builds a tabbed settings dialog that is filled from the current SettingsService values and
 * writes them back only when Save is clicked. The constructor takes localization and theme from
 * the optional ApplicationController when one is given and otherwise creates its own.
 * InitializeComponent then builds every tab through small helpers, each of which adds one control
 * and returns it so it can be kept in a field. The theme and language combos keep their id arrays
 * in Tag, so on save the selected index maps back to an id. Save copies the values, stores the
 * confirmation flags and persists everything, then passes theme and language to their own managers
 * and asks the controller to apply the result.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OCRNotesTray.Controllers;
using OCRNotesTray.Services;
using OCRNotesTray.Themes;

namespace OCRNotesTray.Forms
{
    /// <summary>
    /// Janela de configurações: mostra as configurações do usuário em abas e só as grava ao salvar
    /// </summary>
    public class SettingsForm : Form
    {
        private readonly SettingsService _settingsService;
        private readonly LocalizationService _localization;
        /// <summary>
        /// Null when the form runs without a controller. Every use goes through ?., so update
        /// checks, OCR reinitialization and ApplySettings are then skipped.
        /// </summary>
        private readonly ApplicationController? _applicationController;
        private readonly ThemeManager _themeManager;

        // Cada confirmação de ConfirmationType e o texto da sua caixa
        private static readonly (string Type, string TextKey)[] Confirmations =
        {
            (ConfirmationType.ClearHistory, "settings.confirm_clear_history"),
            (ConfirmationType.RemoveHistoryItems, "settings.confirm_remove_items"),
            (ConfirmationType.ForceResetState, "settings.confirm_force_reset"),
            (ConfirmationType.ExitApplication, "settings.confirm_exit_app")
        };

        /// <summary>
        /// The constructor always calls InitializeComponent, which assigns all of these, hence the
        /// null! initializers.
        /// </summary>
        private CheckBox chkStartWithWindows = null!, chkMinimizeToTray = null!, chkEnableNotifications = null!, chkShowQRCodeOnStartup = null!;
        private NumericUpDown numMaxHistoryItems = null!, numMaxTrayMenuItems = null!, numMaxCapturesInMenu = null!;
        private ComboBox cmbTheme = null!, cmbUIDensity = null!, cmbLanguage = null!, cmbOCRQuality = null!;
        private CheckBox chkEnableAnimations = null!, chkEnableAutoOCR = null!, chkOCRAddToHistory = null!, chkOCRAutoSync = null!, chkAddCaptureOnScreenshot = null!;
        private TextBox txtOCRLanguages = null!, txtOCRHotkey = null!;
        /// <summary>
        /// Runs parallel to Confirmations: index i holds the box for Confirmations[i], and
        /// BtnSave_Click relies on that pairing.
        /// </summary>
        private CheckBox[] chkConfirmations = null!;

        /// <summary>
        /// Only settingsService is required. Localization comes from the argument, else from the
        /// controller's instance, else a new one; the theme manager comes from the controller, else
        /// a new one. The theme is applied after InitializeComponent so it reaches every control
        /// already added.
        /// </summary>
        public SettingsForm(SettingsService settingsService, LocalizationService? localizationService = null, ApplicationController? applicationController = null)
        {
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _applicationController = applicationController;
            _localization = localizationService ?? applicationController?.Localization ?? new LocalizationService(settingsService);
            _themeManager = applicationController?.ThemeManager ?? new ThemeManager(settingsService);

            InitializeComponent();
            _themeManager.ApplyTheme(this);
        }

        /// <summary>
        /// Shorthand for a localized string looked up by key.
        /// </summary>
        private string T(string key) => _localization.GetString(key);

        /// <summary>
        /// Builds the six tabs in display order and reads initial values from the settings object
        /// once. If the current theme or language is not found, FindIndex or IndexOf gives -1 and
        /// AddCombo selects nothing, so Save later skips that change. The density combo's index is
        /// the UIDensity value cast to int. The reset button only ticks the confirmation boxes, and
        /// nothing is stored until Save. The update check's task is discarded, so the click handler
        /// returns at once.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            var s = _settingsService.Settings;

            // Configurações do formulário
            this.Text = T("settings.title");
            this.Size = new Size(640, 520);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            var tabs = new TabControl { Dock = DockStyle.Fill };

            // Geral
            var general = AddTab(tabs, "settings.general", "settings.general_config");
            chkStartWithWindows = AddCheck(general, "settings.start_with_windows", s.StartWithWindows);
            chkMinimizeToTray = AddCheck(general, "settings.minimize_to_tray", s.MinimizeToTray);
            chkEnableNotifications = AddCheck(general, "settings.enable_notifications", s.EnableNotifications);
            chkShowQRCodeOnStartup = AddCheck(general, "settings.show_qr_on_startup", s.ShowQRCodeOnStartup);
            numMaxHistoryItems = AddNumber(general, "settings.max_history_items", s.MaxHistoryItems);
            numMaxTrayMenuItems = AddNumber(general, "settings.max_tray_items", s.MaxTrayMenuItems);
            var btnCheckUpdates = AddButton(general, "settings.check_updates");
            btnCheckUpdates.Click += (sender, e) => _ = _applicationController?.CheckForUpdatesManuallyAsync();

            // Aparência
            var appearance = AddTab(tabs, "settings.appearance", "settings.appearance_config");
            var themes = _themeManager.AvailableThemes.Values.ToList();
            cmbTheme = AddCombo(appearance, "settings.theme", themes.Select(t => t.Metadata.Name).ToArray(),
                themes.FindIndex(t => t.Id == _themeManager.CurrentTheme?.Id));
            cmbTheme.Tag = themes.Select(t => t.Id).ToArray();
            cmbUIDensity = AddCombo(appearance, "settings.density",
                new[] { T("settings.density_compact"), T("settings.density_normal"), T("settings.density_comfortable") }, (int)s.UIDensity);
            chkEnableAnimations = AddCheck(appearance, "settings.enable_animations", s.EnableAnimations);

            // Idiomas da interface
            var languages = AddTab(tabs, "settings.languages", "settings.languages_config");
            var languageCodes = _localization.AvailableLanguages.Keys.ToArray();
            AddLabel(languages, _localization.GetString("settings.current_language", _localization.AvailableLanguages.GetValueOrDefault(_localization.CurrentLanguage, _localization.CurrentLanguage)));
            cmbLanguage = AddCombo(languages, "settings.select_language",
                languageCodes.Select(c => _localization.AvailableLanguages[c]).ToArray(), Array.IndexOf(languageCodes, _localization.CurrentLanguage));
            cmbLanguage.Tag = languageCodes;
            AddLabel(languages, T("settings.languages_info"));

            // Confirmações
            var confirmations = AddTab(tabs, "settings.confirmations", "settings.confirmations_config");
            AddLabel(confirmations, T("settings.confirmations_desc"));
            chkConfirmations = Confirmations
                .Select(c => AddCheck(confirmations, c.TextKey, _settingsService.ShouldShowConfirmation(c.Type)))
                .ToArray();
            var btnResetConfirmations = AddButton(confirmations, "settings.reset_confirmations");
            btnResetConfirmations.Click += (sender, e) => Array.ForEach(chkConfirmations, c => c.Checked = true);

            // OCR
            var ocr = AddTab(tabs, "settings.ocr", "settings.ocr_config");
            chkEnableAutoOCR = AddCheck(ocr, "settings.enable_auto_ocr", s.EnableAutoOCR);
            txtOCRLanguages = AddText(ocr, "settings.ocr_languages_label", s.OCRLanguages);
            chkOCRAddToHistory = AddCheck(ocr, "settings.add_ocr_history", s.OCRAddToHistory);
            chkOCRAutoSync = AddCheck(ocr, "settings.sync_ocr_android", s.OCRAutoSync);
            txtOCRHotkey = AddText(ocr, "settings.ocr_hotkey_label", s.OCRHotkey);
            cmbOCRQuality = AddCombo(ocr, "settings.ocr_quality_label",
                new[] { T("settings.ocr_quality_fast"), T("settings.ocr_quality_normal"), T("settings.ocr_quality_accurate") }, s.OCRQuality);
            var btnManageLanguages = AddButton(ocr, "settings.ocr_manage_languages");
            btnManageLanguages.Click += BtnManageLanguages_Click;
            AddLabel(ocr, T("settings.ocr_info"));

            // Captura
            var capture = AddTab(tabs, "settings.capture", "settings.capture_config");
            numMaxCapturesInMenu = AddNumber(capture, "settings.max_captures_menu", s.MaxCapturesInMenu);
            chkAddCaptureOnScreenshot = AddCheck(capture, "settings.add_capture_screenshot", s.AddCaptureOnScreenshot);
            AddLabel(capture, T("settings.capture_info").Replace("\\n", "\n"));

            // Botões
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 45, Padding = new Padding(5) };
            var btnCancel = new Button { Name = "btnCancel", Text = T("settings.cancel"), Size = new Size(110, 32), DialogResult = DialogResult.Cancel };
            var btnSave = new Button { Name = "btnSave", Text = T("settings.save"), Size = new Size(110, 32) };
            btnSave.Click += BtnSave_Click;
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnSave);

            this.Controls.Add(tabs);
            this.Controls.Add(buttons);
            this.AcceptButton = btnSave;
            this.CancelButton = btnCancel;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Creates a tab whose content is a top-down, non-wrapping, scrolling panel headed by a
        /// bold localized title. It returns that panel for the other helpers to fill.
        /// </summary>
        private FlowLayoutPanel AddTab(TabControl tabs, string titleKey, string headerKey)
        {
            var page = new TabPage(T(titleKey));
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(10) };
            panel.Controls.Add(new Label { Text = T(headerKey), AutoSize = true, Font = new Font("Segoe UI", 10F, FontStyle.Bold), Margin = new Padding(0, 0, 0, 8) });
            page.Controls.Add(panel);
            tabs.TabPages.Add(page);
            return panel;
        }

        /// <summary>
        /// A MaximumSize width of 570 with height 0 lets long texts wrap inside the tab instead of
        /// widening it.
        /// </summary>
        private static void AddLabel(FlowLayoutPanel panel, string text) =>
            panel.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(570, 0), Margin = new Padding(0, 6, 0, 6) });

        /// <summary>
        /// The text key doubles as the control's Name.
        /// </summary>
        private CheckBox AddCheck(FlowLayoutPanel panel, string textKey, bool value)
        {
            var check = new CheckBox { Name = textKey, Text = T(textKey), Checked = value, Width = 560 };
            panel.Controls.Add(check);
            return check;
        }

        /// <summary>
        /// Puts a label with a 200 px minimum width next to the control in a row panel, so inputs
        /// line up across rows. The label key becomes the control's Name, and the control is
        /// returned with its own type.
        /// </summary>
        private TControl AddRow<TControl>(FlowLayoutPanel panel, string labelKey, TControl control) where TControl : Control
        {
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            row.Controls.Add(new Label { Text = T(labelKey), AutoSize = true, MinimumSize = new Size(200, 0), Margin = new Padding(0, 6, 6, 0) });
            control.Name = labelKey;
            row.Controls.Add(control);
            panel.Controls.Add(row);
            return control;
        }

        /// <summary>
        /// Clamps the stored value into 1..10000 before assigning it, because NumericUpDown throws
        /// when Value is outside Minimum..Maximum. For example, 0 shows as 1 and 20000 as 10000.
        /// </summary>
        private NumericUpDown AddNumber(FlowLayoutPanel panel, string labelKey, int value) =>
            AddRow(panel, labelKey, new NumericUpDown { Minimum = 1, Maximum = 10000, Value = Math.Min(10000, Math.Max(1, value)), Width = 80 });

        /// <summary>
        /// A null setting shows as an empty box.
        /// </summary>
        private TextBox AddText(FlowLayoutPanel panel, string labelKey, string? value) =>
            AddRow(panel, labelKey, new TextBox { Text = value ?? "", Width = 200 });

        private ComboBox AddCombo(FlowLayoutPanel panel, string labelKey, string[] items, int selectedIndex)
        {
            var combo = AddRow(panel, labelKey, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 });
            combo.Items.AddRange(items);
            // Any out-of-range index, such as -1 from a failed lookup, becomes -1, so nothing is
            // selected instead of the setter throwing.
            combo.SelectedIndex = selectedIndex >= 0 && selectedIndex < items.Length ? selectedIndex : -1;
            return combo;
        }

        private Button AddButton(FlowLayoutPanel panel, string textKey)
        {
            var button = new Button { Name = textKey, Text = T(textKey), AutoSize = true, Margin = new Padding(0, 10, 0, 6) };
            panel.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Opens the language manager modally with a service that is disposed once the dialog
        /// closes. It then reinitializes OCR so installed or removed languages take effect; without
        /// a controller nothing is reinitialized.
        /// </summary>
        private void BtnManageLanguages_Click(object? sender, EventArgs e)
        {
            using var languageService = new OCRLanguageService();
            using var languageManager = new OCRLanguageManagerForm(languageService, _themeManager, _localization);
            languageManager.ShowDialog(this);
            _applicationController?.OCRController.ReinitializeOCR();
        }

        private void BtnSave_Click(object? sender, EventArgs e)
        {
            // Writes into the same settings object the form was built from, so values are changed
            // in place before SaveSettings persists them.
            var s = _settingsService.Settings;
            s.StartWithWindows = chkStartWithWindows.Checked;
            s.MinimizeToTray = chkMinimizeToTray.Checked;
            s.EnableNotifications = chkEnableNotifications.Checked;
            s.ShowQRCodeOnStartup = chkShowQRCodeOnStartup.Checked;
            s.MaxHistoryItems = (int)numMaxHistoryItems.Value;
            s.MaxTrayMenuItems = (int)numMaxTrayMenuItems.Value;
            // An index of -1 (no selection) is clamped to 0, the first density; OCR quality below
            // is treated the same way.
            s.UIDensity = (UIDensity)Math.Max(0, cmbUIDensity.SelectedIndex);
            s.EnableAnimations = chkEnableAnimations.Checked;
            s.EnableAutoOCR = chkEnableAutoOCR.Checked;
            s.OCRLanguages = txtOCRLanguages.Text.Trim();
            s.OCRAddToHistory = chkOCRAddToHistory.Checked;
            s.OCRAutoSync = chkOCRAutoSync.Checked;
            s.OCRHotkey = txtOCRHotkey.Text.Trim();
            s.OCRQuality = Math.Max(0, cmbOCRQuality.SelectedIndex);
            s.MaxCapturesInMenu = (int)numMaxCapturesInMenu.Value;
            s.AddCaptureOnScreenshot = chkAddCaptureOnScreenshot.Checked;

            // As confirmações desmarcadas são as únicas guardadas
            _settingsService.ResetAllConfirmations();
            // Box i and type i belong together because both arrays come from the same
            // Confirmations order.
            for (int i = 0; i < Confirmations.Length; i++)
            {
                if (!chkConfirmations[i].Checked)
                    _settingsService.SetShowConfirmation(Confirmations[i].Type, false);
            }
            // Persists the copied values and the confirmation flags in one write.
            _settingsService.SaveSettings();

            // Tema e idioma gravam as próprias configurações e avisam quem os segue
            if (cmbTheme.SelectedIndex >= 0)
                _themeManager.ChangeTheme(((string[])cmbTheme.Tag)[cmbTheme.SelectedIndex]);
            if (cmbLanguage.SelectedIndex >= 0)
                _localization.SetLanguage(((string[])cmbLanguage.Tag)[cmbLanguage.SelectedIndex]);

            // Runs after all values are stored; it is skipped when there is no controller.
            _applicationController?.ApplySettings();
            Console.WriteLine("💾 SettingsForm: Configurações salvas");
            // Setting DialogResult closes the modal dialog with OK. Cancel closes it through the
            // button's own DialogResult.
            this.DialogResult = DialogResult.OK;
        }
    }
}

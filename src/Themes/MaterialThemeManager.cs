/*
 * Adds Material Design light and dark color schemes on top of the base ThemeManager and applies
 * them to WinForms control trees. The constructor builds both configurations into a dictionary
 * keyed by "material-light" and "material-dark", then reads the saved mode flag and theme key from
 * application settings to pick the current configuration. ApplyMaterialDesign walks a form
 * depth-first, handing the configuration to Material controls and setting colors and fonts on
 * standard ones. When the mode is off or no configuration is current, it uses the base ApplyTheme
 * instead. Theme switches, including ones driven by the base manager's OnThemeChanged, update the
 * current key and configuration, usually save them, and raise OnMaterialThemeChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OCRNotesTray.Services;
using OCRNotesTray.Controls;
using Color = System.Drawing.Color;
using Console = System.Console;

namespace OCRNotesTray.Themes
{
    /// <summary>
    /// Material Design theme manager
    /// Extends the base theme system with Material Design light and dark themes
    /// </summary>
    public class MaterialThemeManager : ThemeManager
    {
        /// <summary>
        /// Holds the built-in configurations. Lookups elsewhere use only the two fixed keys added
        /// in LoadMaterialThemes.
        /// </summary>
        private readonly Dictionary<string, MaterialConfiguration> _materialThemes = new();
        /// <summary>
        /// The configuration every apply, hover and tab-draw step reads. It is reassigned on each
        /// switch, so handlers attached earlier pick up the newest scheme.
        /// </summary>
        private MaterialConfiguration _currentMaterialTheme;
        /// <summary>
        /// Kept in step with _currentMaterialTheme by every switch method. The initial value is
        /// overwritten by LoadMaterialSettings during construction.
        /// </summary>
        private string _currentThemeKey = "material-light";
        /// <summary>
        /// When false, ApplyMaterialDesign defers to the base theme and the hover handlers stop
        /// recoloring buttons.
        /// </summary>
        private bool _materialModeEnabled = true;

        /// <summary>
        /// Raised after any switch of scheme or mode, including base-theme syncs, so listeners can
        /// re-apply styling.
        /// </summary>
        public event Action OnMaterialThemeChanged;
        
        public MaterialConfiguration CurrentMaterialTheme => _currentMaterialTheme;
        public IReadOnlyDictionary<string, MaterialConfiguration> AvailableMaterialThemes => _materialThemes;
        public string CurrentThemeKey => _currentThemeKey;
        /// <summary>
        /// Substring test on the key, so "material-dark" gives true and "material-light" gives
        /// false.
        /// </summary>
        public bool IsDarkTheme => _currentThemeKey.Contains("dark");
        public bool MaterialModeEnabled 
        { 
            get => _materialModeEnabled; 
            set
            {
                // Only an actual change saves settings and raises the event. Assigning the same
                // value does nothing.
                if (_materialModeEnabled != value)
                {
                    _materialModeEnabled = value;
                    SaveMaterialSettings();
                    OnMaterialThemeChanged?.Invoke();
                    Console.WriteLine($"🎨 MaterialThemeManager: Material Mode set to {value}");
                }
            }
        }

        /// <summary>
        /// Runs the base constructor first, then fills the dictionary, then loads settings.
        /// </summary>
        public MaterialThemeManager(SettingsService settingsService) : base(settingsService)
        {
            // Must precede LoadMaterialSettings, which indexes the dictionary directly and would
            // fail on an empty one.
            LoadMaterialThemes();
            LoadMaterialSettings();
            
            // Subscribe to base theme manager's theme changed event
            OnThemeChanged += HandleBaseThemeChanged;
        }

        #region Material Theme Loading

        /// <summary>
        /// Clears before adding because Dictionary.Add throws on a duplicate key, and LoadSettings
        /// calls this again on a filled dictionary.
        /// </summary>
        private void LoadMaterialThemes()
        {
            _materialThemes.Clear();

            // If a factory throws, the error is only logged. The dictionary then holds whatever
            // themes were added before the failure.
            try
            {
                // Create built-in Material Design themes
                _materialThemes.Add("material-light", CreateMaterialLightTheme());

                _materialThemes.Add("material-dark", CreateMaterialDarkTheme());

                Console.WriteLine($"🎨 MaterialThemeManager: {_materialThemes.Count} Material themes loaded");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ MaterialThemeManager: Error loading Material themes: {ex.Message}");
            }
        }

        private MaterialConfiguration CreateMaterialLightTheme()
        {
            var colors = new MaterialColors
            {
                // Primary colors (Blue)
                Primary = Color.FromArgb(25, 118, 210),
                OnPrimary = Color.White,
                PrimaryVariant = Color.FromArgb(21, 101, 192),
                
                // Secondary colors (Purple)
                Secondary = Color.FromArgb(156, 39, 176),
                OnSecondary = Color.White,
                SecondaryVariant = Color.FromArgb(123, 31, 162),
                
                // Tertiary colors (Pink)
                Tertiary = Color.FromArgb(194, 24, 91),
                OnTertiary = Color.White,
                TertiaryVariant = Color.FromArgb(173, 20, 87),
                
                // Surface colors
                Surface = Color.White,
                OnSurface = Color.FromArgb(28, 27, 31),
                SurfaceVariant = Color.FromArgb(245, 245, 245),
                OnSurfaceVariant = Color.FromArgb(73, 69, 79),
                
                // Background colors
                Background = Color.FromArgb(255, 251, 254),
                OnBackground = Color.FromArgb(28, 27, 31),
                
                // Error colors
                Error = Color.FromArgb(179, 38, 30),
                OnError = Color.White,
                
                // Container colors (Material 3)
                PrimaryContainer = Color.FromArgb(211, 227, 253),
                OnPrimaryContainer = Color.FromArgb(0, 29, 53),
                SecondaryContainer = Color.FromArgb(243, 229, 245),
                OnSecondaryContainer = Color.FromArgb(74, 20, 140),
                TertiaryContainer = Color.FromArgb(255, 216, 228),
                OnTertiaryContainer = Color.FromArgb(55, 11, 30),
                
                // Surface tone variants (Material 3)
                SurfaceContainerLowest = Color.White,
                SurfaceContainerLow = Color.FromArgb(247, 243, 249),
                SurfaceContainer = Color.FromArgb(243, 237, 246),
                SurfaceContainerHigh = Color.FromArgb(236, 230, 240),
                SurfaceContainerHighest = Color.FromArgb(230, 224, 233),
                
                // State layer colors
                StateLayerHover = Color.FromArgb(8, 0, 0, 0),
                StateLayerPressed = Color.FromArgb(12, 0, 0, 0),
                StateLayerFocus = Color.FromArgb(12, 0, 0, 0),
                StateLayerDragged = Color.FromArgb(16, 0, 0, 0),
                StateLayerDisabled = Color.FromArgb(12, 0, 0, 0),
                
                // Outline colors
                Outline = Color.FromArgb(121, 116, 126),
                OutlineVariant = Color.FromArgb(196, 199, 197),
                
                // Scrim
                Scrim = Color.FromArgb(0, 0, 0),
                
                // Inverse colors
                InverseSurface = Color.FromArgb(48, 47, 51),
                InverseOnSurface = Color.FromArgb(244, 239, 244),
                InversePrimary = Color.FromArgb(160, 210, 255),
                
                // Custom additions
                SurfaceTint = Color.FromArgb(25, 118, 210),
                RippleColor = Color.FromArgb(32, 25, 118, 210),
                FocusIndicator = Color.FromArgb(25, 118, 210),
                SelectionHandle = Color.FromArgb(25, 118, 210)
            };

            // Apart from Colors, every setting here is identical to the dark theme's
            // configuration, so switching schemes changes only the palette.
            return new MaterialConfiguration
            {
                Colors = colors,
                Typography = new MaterialTypography(),
                Motion = new MaterialMotion(),
                UseMaterial3 = true,
                EnableRippleEffect = true,
                EnableElevation = true,
                EnableStateLayer = true,
                EnableDynamicColor = false,
                CornerRadiusSmall = 4,
                CornerRadiusMedium = 8,
                CornerRadiusLarge = 16,
                CornerRadiusExtraLarge = 28,
                AnimationsEnabled = true,
                AnimationDuration = 200,
                AnimationEasing = "emphasized"
            };
        }

        /// <summary>
        /// Mirrors the light palette with light-on-dark values. Its state layers use white overlays
        /// where the light theme uses black ones.
        /// </summary>
        private MaterialConfiguration CreateMaterialDarkTheme()
        {
            var colors = new MaterialColors
            {
                // Primary colors (Blue)
                Primary = Color.FromArgb(160, 210, 255),
                OnPrimary = Color.FromArgb(0, 29, 53),
                PrimaryVariant = Color.FromArgb(100, 181, 246),
                
                // Secondary colors (Purple)
                Secondary = Color.FromArgb(204, 196, 206),
                OnSecondary = Color.FromArgb(74, 20, 140),
                SecondaryVariant = Color.FromArgb(176, 190, 197),
                
                // Tertiary colors (Pink)
                Tertiary = Color.FromArgb(239, 184, 200),
                OnTertiary = Color.FromArgb(55, 11, 30),
                TertiaryVariant = Color.FromArgb(207, 156, 177),
                
                // Surface colors
                Surface = Color.FromArgb(32, 39, 48),
                OnSurface = Color.FromArgb(226, 230, 235),
                SurfaceVariant = Color.FromArgb(54, 62, 74),
                OnSurfaceVariant = Color.FromArgb(190, 198, 208),
                
                // Background colors
                Background = Color.FromArgb(24, 31, 40),
                OnBackground = Color.FromArgb(226, 230, 235),
                
                // Error colors
                Error = Color.FromArgb(242, 184, 181),
                OnError = Color.FromArgb(105, 0, 5),
                
                // Container colors (Material 3)
                PrimaryContainer = Color.FromArgb(0, 90, 154),
                OnPrimaryContainer = Color.FromArgb(211, 227, 253),
                SecondaryContainer = Color.FromArgb(102, 90, 112),
                OnSecondaryContainer = Color.FromArgb(243, 229, 245),
                TertiaryContainer = Color.FromArgb(125, 82, 96),
                OnTertiaryContainer = Color.FromArgb(255, 216, 228),
                
                // Surface tone variants (Material 3)
                SurfaceContainerLowest = Color.FromArgb(16, 21, 28),
                SurfaceContainerLow = Color.FromArgb(20, 26, 34),
                SurfaceContainer = Color.FromArgb(28, 35, 44),
                SurfaceContainerHigh = Color.FromArgb(36, 43, 52),
                SurfaceContainerHighest = Color.FromArgb(44, 51, 60),
                
                // State layer colors
                StateLayerHover = Color.FromArgb(8, 255, 255, 255),
                StateLayerPressed = Color.FromArgb(12, 255, 255, 255),
                StateLayerFocus = Color.FromArgb(12, 255, 255, 255),
                StateLayerDragged = Color.FromArgb(16, 255, 255, 255),
                StateLayerDisabled = Color.FromArgb(12, 255, 255, 255),
                
                // Outline colors
                Outline = Color.FromArgb(132, 142, 156),
                OutlineVariant = Color.FromArgb(66, 76, 88),
                
                // Scrim
                Scrim = Color.FromArgb(0, 0, 0),
                
                // Inverse colors
                InverseSurface = Color.FromArgb(226, 230, 235),
                InverseOnSurface = Color.FromArgb(32, 39, 48),
                InversePrimary = Color.FromArgb(25, 118, 210),
                
                // Custom additions
                SurfaceTint = Color.FromArgb(160, 210, 255),
                RippleColor = Color.FromArgb(32, 160, 210, 255),
                FocusIndicator = Color.FromArgb(160, 210, 255),
                SelectionHandle = Color.FromArgb(160, 210, 255)
            };

            // Same non-color settings as the light configuration.
            return new MaterialConfiguration
            {
                Colors = colors,
                Typography = new MaterialTypography(),
                Motion = new MaterialMotion(),
                UseMaterial3 = true,
                EnableRippleEffect = true,
                EnableElevation = true,
                EnableStateLayer = true,
                EnableDynamicColor = false,
                CornerRadiusSmall = 4,
                CornerRadiusMedium = 8,
                CornerRadiusLarge = 16,
                CornerRadiusExtraLarge = 28,
                AnimationsEnabled = true,
                AnimationDuration = 200,
                AnimationEasing = "emphasized"
            };
        }

        /// <summary>
        /// Picks the light configuration regardless of saved settings. It neither saves nor raises
        /// OnMaterialThemeChanged.
        /// </summary>
        private void SetCurrentMaterialTheme()
        {
            try
            {
                // Always select the light theme
                var themeKey = "material-light";
                
                if (_materialThemes.ContainsKey(themeKey))
                {
                    _currentMaterialTheme = _materialThemes[themeKey];
                    _currentThemeKey = themeKey;
                    Console.WriteLine($"🎨 MaterialThemeManager: Set current Material theme to {themeKey}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ MaterialThemeManager: Error setting current Material theme: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Follows the base manager's theme. Any base theme id containing "dark" maps to
        /// material-dark, and any other id maps to material-light.
        /// </summary>
        private void HandleBaseThemeChanged()
        {
            // A null current base theme leaves the Material state untouched.
            var themeDef = CurrentTheme;
            if (themeDef != null)
            {
                var materialKey = themeDef.Id.Contains("dark") ? "material-dark" : "material-light";
                if (_materialThemes.ContainsKey(materialKey))
                {
                    _currentMaterialTheme = _materialThemes[materialKey];
                    _currentThemeKey = materialKey;
                    // Gravado para que LoadSettings e o próximo início sigam o tema escolhido
                    SaveMaterialSettings();
                    OnMaterialThemeChanged?.Invoke();
                    Console.WriteLine($"🎨 MaterialThemeManager: Synced to {materialKey}");
                }
            }
        }
        
        /// <summary>
        /// Switches to light, persists the choice and notifies listeners. SetDarkTheme does the
        /// same for dark.
        /// </summary>
        public void SetLightTheme()
        {
            if (_materialThemes.ContainsKey("material-light"))
            {
                _currentMaterialTheme = _materialThemes["material-light"];
                _currentThemeKey = "material-light";
                SaveMaterialSettings();
                OnMaterialThemeChanged?.Invoke();
                Console.WriteLine("🎨 MaterialThemeManager: Switched to Light theme");
            }
        }
        
        public void SetDarkTheme()
        {
            if (_materialThemes.ContainsKey("material-dark"))
            {
                _currentMaterialTheme = _materialThemes["material-dark"];
                _currentThemeKey = "material-dark";
                SaveMaterialSettings();
                OnMaterialThemeChanged?.Invoke();
                Console.WriteLine("🎨 MaterialThemeManager: Switched to Dark theme");
            }
        }
        
        /// <summary>
        /// Rebuilds both configurations and re-reads the saved mode and key, discarding any unsaved
        /// switch made with EnableDarkMode or EnableLightMode.
        /// </summary>
        public void LoadSettings()
        {
            LoadMaterialThemes();
            LoadMaterialSettings();
        }

        #endregion

        #region Material Design Application

        /// <summary>
        /// Apply Material Design to a form and all its child controls
        /// </summary>
        public void ApplyMaterialDesign(Form form)
        {
            // A disabled mode or a missing configuration sends the whole form through the base
            // theme, with no Material styling.
            if (!_materialModeEnabled || _currentMaterialTheme == null)
            {
                // Fall back to traditional theme application
                ApplyTheme(form);
                return;
            }

            // The form itself is styled first, then its descendants. If anything throws midway,
            // the base theme is applied over the partly styled form.
            try
            {
                Console.WriteLine($"🎨 MaterialThemeManager: Applying Material Design to {form.GetType().Name}");
                
                // Apply Material Design to form
                ApplyMaterialToControl(form, _currentMaterialTheme);

                // Apply to all child controls
                ApplyMaterialToControls(form.Controls, _currentMaterialTheme);
                
                Console.WriteLine($"✅ MaterialThemeManager: Material Design applied successfully");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ MaterialThemeManager: Error applying Material Design: {ex.Message}");
                
                // Fall back to traditional theme if Material Design fails
                ApplyTheme(form);
            }
        }

        /// <summary>
        /// Depth-first walk: each control is styled before its children. Tab pages are reached
        /// twice, once from ApplyMaterialTabControlStyling and once through this recursion.
        /// Removing each handler before adding it keeps repeat visits from stacking handlers.
        /// </summary>
        private void ApplyMaterialToControls(Control.ControlCollection controls, MaterialConfiguration config)
        {
            foreach (Control control in controls)
            {
                ApplyMaterialToControl(control, config);

                // Recursively apply to child controls
                if (control.Controls.Count > 0)
                {
                    ApplyMaterialToControls(control.Controls, config);
                }
            }
        }

        /// <summary>
        /// Branches are tested in order and the first match wins. The Material control types get
        /// the whole configuration object rather than individual colors.
        /// </summary>
        private void ApplyMaterialToControl(Control control, MaterialConfiguration config)
        {
            // Apply Material Design based on control type
            if (control is MaterialButton materialButton)
            {
                materialButton.MaterialConfig = config;
            }
            else if (control is MaterialCard materialCard)
            {
                materialCard.MaterialConfig = config;
            }
            else if (control is MaterialTextBox materialTextBox)
            {
                materialTextBox.MaterialConfig = config;
            }
            else if (control is Form form)
            {
                // Forms use the background pair, while generic controls and panels below use the
                // surface pair.
                form.BackColor = config.Colors.Background;
                form.ForeColor = config.Colors.OnBackground;
                // Fonts come from Typography only when it is set. A null Typography leaves the
                // existing font in place.
                if (config.Typography != null)
                    form.Font = config.Typography.BodyMedium;
                    
                Console.WriteLine($"🎨 MaterialThemeManager: Applied form colors - Background: {config.Colors.Background}, Foreground: {config.Colors.OnBackground}");
            }
            else if (control is Button button && !(control is MaterialButton))
            {
                // Apply Material Design button styling
                ApplyMaterialButtonStyling(button, config);
            }
            else if (control is TextBox textBox && !(control is MaterialTextBox))
            {
                // Apply Material Design text box styling
                ApplyMaterialTextBoxStyling(textBox, config);
            }
            else if (control is Panel panel && !(control is MaterialCard))
            {
                // Apply Material Design panel styling
                ApplyMaterialPanelStyling(panel, config);
            }
            else if (control is TabControl tabControl)
            {
                // Apply Material Design tab control styling
                ApplyMaterialTabControlStyling(tabControl, config);
            }
            else
            {
                // Apply to all other controls
                try
                {
                    // For Material Design, always use surface colors
                    if (control.BackColor != Color.Transparent)
                    {
                        // Transparent controls keep showing their parent. Every other control is
                        // repainted with the surface color.
                        control.BackColor = config.Colors.Surface;
                    }
                    // Some controls throw when a color or font is assigned. The surrounding catch
                    // leaves any such control unchanged and moves on.
                    control.ForeColor = config.Colors.OnSurface;
                    if (config.Typography != null)
                        control.Font = config.Typography.BodyMedium;
                }
                catch
                {
                    // Skip controls that can't have colors/font set
                }
            }
        }

        #endregion

        #region Material Control Styling Methods

        /// <summary>
        /// Flat style with no border lets BackColor fill the whole button, so the hover recolor
        /// below is visible.
        /// </summary>
        private void ApplyMaterialButtonStyling(Button button, MaterialConfiguration config)
        {
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;
            button.BackColor = config.Colors.Primary;
            button.ForeColor = config.Colors.OnPrimary;
            button.Font = config.Typography.LabelLarge;
            button.Cursor = Cursors.Hand;
            
            // Add hover effect (removido antes, para não se acumular a cada aplicação)
            button.MouseEnter -= OnMaterialButtonMouseEnter;
            // The handlers read _currentMaterialTheme rather than this config argument, so later
            // theme switches change the hover colors without re-applying.
            button.MouseEnter += OnMaterialButtonMouseEnter;
            button.MouseLeave -= OnMaterialButtonMouseLeave;
            button.MouseLeave += OnMaterialButtonMouseLeave;
        }

        /// <summary>
        /// O hover usa o esquema atual e fica parado fora do modo Material, quando o botão já voltou
        /// ao tema base
        /// </summary>
        private void OnMaterialButtonMouseEnter(object? sender, EventArgs e)
        {
            // Example: light Primary (25,118,210) blended with StateLayerHover (alpha 8, black)
            // gives alpha 8/255 ≈ 0.031, which BlendColors truncates to (24,114,203), a slightly
            // darker blue.
            if (_materialModeEnabled && _currentMaterialTheme != null && sender is Button button)
                button.BackColor = BlendColors(_currentMaterialTheme.Colors.Primary, _currentMaterialTheme.Colors.StateLayerHover);
        }

        private void OnMaterialButtonMouseLeave(object? sender, EventArgs e)
        {
            // Restores the plain Primary color of whichever scheme is current when the pointer
            // leaves, not the color set at styling time.
            if (_materialModeEnabled && _currentMaterialTheme != null && sender is Button button)
                button.BackColor = _currentMaterialTheme.Colors.Primary;
        }

        /// <summary>
        /// Text boxes sit on SurfaceVariant so they stand apart from the Surface color of the
        /// panels that hold them.
        /// </summary>
        private void ApplyMaterialTextBoxStyling(TextBox textBox, MaterialConfiguration config)
        {
            textBox.BackColor = config.Colors.SurfaceVariant;
            textBox.ForeColor = config.Colors.OnSurface;
            textBox.Font = config.Typography.BodyLarge;
            textBox.BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>
        /// TabPage derives from Panel, so tab pages reached through the recursion also land here
        /// and get the same surface colors.
        /// </summary>
        private void ApplyMaterialPanelStyling(Panel panel, MaterialConfiguration config)
        {
            panel.BackColor = config.Colors.Surface;
            panel.ForeColor = config.Colors.OnSurface;
        }

        private void ApplyMaterialTabControlStyling(TabControl tabControl, MaterialConfiguration config)
        {
            // Style the TabControl itself
            tabControl.BackColor = config.Colors.SurfaceVariant;
            tabControl.ForeColor = config.Colors.OnSurface;
            // OwnerDrawFixed is what makes the DrawItem event fire. Under Normal mode the handler
            // attached below is never called.
            tabControl.DrawMode = TabDrawMode.OwnerDrawFixed;
            
            // Apply Material Design tab header styling (removido antes, para não se acumular a cada aplicação)
            tabControl.DrawItem -= OnMaterialTabDrawItem;
            tabControl.DrawItem += OnMaterialTabDrawItem;
            
            // Apply Material Design to tab pages
            foreach (TabPage tabPage in tabControl.TabPages)
            {
                // Set surface colors for tab pages and their content
                tabPage.BackColor = config.Colors.Surface;
                // These colors match what the Panel branch gives tab pages, so the second visit
                // from the recursion leaves them unchanged.
                tabPage.ForeColor = config.Colors.OnSurface;
                // Border style is set only here, because the Panel branch does not touch it.
                tabPage.BorderStyle = BorderStyle.FixedSingle;
                
                // Apply Material Design to tab content
                ApplyMaterialToControls(tabPage.Controls, config);
                
                Console.WriteLine($"🎨 MaterialThemeManager: Applied tab page '{tabPage.Text}' colors - Surface: {config.Colors.Surface}");
            }
        }

        /// <summary>
        /// Desenha os cabeçalhos com o esquema atual; o tema base volta o TabControl a
        /// TabDrawMode.Normal, e então este handler não é mais chamado
        /// </summary>
        private void OnMaterialTabDrawItem(object? sender, DrawItemEventArgs e)
        {
            // Reads the current configuration at paint time, so a scheme switch takes effect on
            // the next repaint without re-attaching.
            var tabControl = (TabControl)sender!;
            var config = _currentMaterialTheme;
            // e.Index selects both the page whose title is drawn and the rectangle it is drawn in.
            var tabPage = tabControl.TabPages[e.Index];
            // The selected tab is filled with Primary and lettered in OnPrimary. Every other tab
            // uses SurfaceVariant with OnSurfaceVariant, and all tabs get a 1-pixel Outline
            // border.
            var tabRect = tabControl.GetTabRect(e.Index);
            
            // Create Material Design tab appearance
            using (var brush = new SolidBrush(e.Index == tabControl.SelectedIndex 
                ? config.Colors.Primary 
                : config.Colors.SurfaceVariant))
            using (var textBrush = new SolidBrush(e.Index == tabControl.SelectedIndex
                ? config.Colors.OnPrimary
                : config.Colors.OnSurfaceVariant))
            using (var borderPen = new Pen(config.Colors.Outline, 1))
            {
                // Fill background
                e.Graphics.FillRectangle(brush, tabRect);
                
                // Draw border
                e.Graphics.DrawRectangle(borderPen, tabRect);
                
                // Draw text
                var textRect = new Rectangle(tabRect.X + 4, tabRect.Y + 4, 
                    tabRect.Width - 8, tabRect.Height - 8);
                // The text box is inset 4 pixels on each side, so a tab at (0,0) sized 100x24 gets
                // a text area of (4,4) sized 92x16, with the title centered in it.
                TextRenderer.DrawText(e.Graphics, tabPage.Text, tabControl.Font, 
                    textRect, textBrush.Color, 
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }

        #endregion

        #region Theme Quick Access Methods

        /// <summary>
        /// Quick access to enable dark mode
        /// </summary>
        public void EnableDarkMode()
        {
            // Unlike SetDarkTheme, this does not save settings. The choice lasts for the session
            // unless something else saves, and LoadSettings reverts it.
            if (_materialThemes.ContainsKey("material-dark"))
            {
                _currentMaterialTheme = _materialThemes["material-dark"];
                _currentThemeKey = "material-dark";
                OnMaterialThemeChanged?.Invoke();
                Console.WriteLine("🎨 MaterialThemeManager: Enabled Dark mode");
            }
        }

        /// <summary>
        /// Quick access to enable light mode
        /// </summary>
        public void EnableLightMode()
        {
            // The same as SetLightTheme except that nothing is saved.
            if (_materialThemes.ContainsKey("material-light"))
            {
                _currentMaterialTheme = _materialThemes["material-light"];
                _currentThemeKey = "material-light";
                OnMaterialThemeChanged?.Invoke();
                Console.WriteLine("🎨 MaterialThemeManager: Enabled Light mode");
            }
        }

        #endregion

        #region Settings Persistence

        /// <summary>
        /// Load Material Design settings from application settings
        /// </summary>
        private void LoadMaterialSettings()
        {
            // Any failure, including a missing settings entry, falls to the catch, which resets to
            // mode on and the light theme.
            try
            {
                // Load Material Design settings from application settings
                _materialModeEnabled = Properties.Settings.Default.MaterialDesignEnabled;
                // A null saved key falls back to "material-light".
                _currentThemeKey = Properties.Settings.Default.MaterialThemeKey ?? "material-light";
                
                // Set current theme
                if (_materialThemes.ContainsKey(_currentThemeKey))
                {
                    _currentMaterialTheme = _materialThemes[_currentThemeKey];
                }
                else
                {
                    // A saved key that names no loaded theme also falls back to light, so
                    // _currentThemeKey and _currentMaterialTheme always agree after loading.
                    _currentThemeKey = "material-light";
                    _currentMaterialTheme = _materialThemes["material-light"];
                }

                Console.WriteLine($"🎨 MaterialThemeManager: Loaded settings - Mode: {_materialModeEnabled}, Theme: {_currentThemeKey}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ MaterialThemeManager: Error loading settings: {ex.Message}");
                // Use default settings
                _materialModeEnabled = true;
                _currentThemeKey = "material-light";
                // Even this fallback indexes the dictionary, so it relies on LoadMaterialThemes
                // having added the light theme.
                _currentMaterialTheme = _materialThemes["material-light"];
            }
        }

        /// <summary>
        /// Save Material Design settings
        /// </summary>
        private void SaveMaterialSettings()
        {
            // Writes the mode and key together, so the next load sees the pair as it was when
            // saved.
            try
            {
                Properties.Settings.Default.MaterialDesignEnabled = _materialModeEnabled;
                Properties.Settings.Default.MaterialThemeKey = _currentThemeKey;
                Properties.Settings.Default.Save();
                
                Console.WriteLine($"💾 MaterialThemeManager: Settings saved - Mode: {_materialModeEnabled}, Theme: {_currentThemeKey}");
            }
            catch (Exception ex)
            {
                // A failed save is only logged. The in-memory mode and theme stay switched for the
                // current session.
                Console.WriteLine($"❌ MaterialThemeManager: Error saving settings: {ex.Message}");
            }
        }

        /// <summary>
        /// Toggle Material Design mode
        /// </summary>
        public void ToggleMaterialMode()
        {
            // Goes through the property rather than the field, so the toggle saves settings and
            // raises the event like any other change.
            MaterialModeEnabled = !MaterialModeEnabled;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Simple color blending for state layer effects
        /// </summary>
        private Color BlendColors(Color baseColor, Color overlayColor)
        {
            // Simple alpha blending
            float alpha = overlayColor.A / 255f;
            // Overlay alpha becomes a 0–1 weight: alpha 8 gives about 0.031 for the overlay and
            // 0.969 for the base.
            float invAlpha = 1 - alpha;
            
            // Each channel is a weighted average truncated toward zero. Example: dark Primary red
            // 160 with a white overlay at alpha 8 gives 160·0.969 + 255·0.031 ≈ 162.98, which
            // becomes 162.
            int r = (int)(baseColor.R * invAlpha + overlayColor.R * alpha);
            int g = (int)(baseColor.G * invAlpha + overlayColor.G * alpha);
            int b = (int)(baseColor.B * invAlpha + overlayColor.B * alpha);
            
            // The three-argument FromArgb makes the result fully opaque, whatever the alpha of
            // either input.
            return Color.FromArgb(Math.Min(255, r), Math.Min(255, g), Math.Min(255, b));
        }

        #endregion
    }
}

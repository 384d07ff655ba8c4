/*
 * Reads a CSS-like theme text and turns it into a ThemeDefinition that holds metadata and a
 * ThemeConfiguration of colors and UI behavior settings. The static entry points create a fresh
 * parser instance for each call, so the section dictionaries start empty and are never shared
 * between themes. Parse strips block comments first. It then reads one @theme block, one :root
 * block of custom properties, and the @animations, @hover-effects and @accessibility blocks into
 * their dictionaries, in that order. Only after every section is read does
 * CreateThemeConfiguration map variables to colors and section keys to typed settings, using fixed
 * defaults for anything absent or of the wrong type.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace OCRNotesTray.Themes
{
    /// <summary>
    /// Every section regex uses [^}]+ for the block body, so a block ends at its first closing
    /// brace and cannot contain nested braces. Because Regex.Match is used, only the first block of
    /// each kind is read.
    /// </summary>
    public class ThemeParser
    {
        /// <summary>
        /// The theme id is the file name without its extension, so themes/dark.css gets the id
        /// dark. A missing file raises FileNotFoundException directly, and read errors also escape
        /// unwrapped, because only Parse turns failures into ThemeParseException.
        /// </summary>
        public static ThemeDefinition ParseThemeFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Theme file not found: {filePath}");
            }

            string cssContent = File.ReadAllText(filePath);
            string themeId = Path.GetFileNameWithoutExtension(filePath);

            return ParseThemeContent(cssContent, themeId);
        }

        /// <summary>
        /// A new parser is built on each call; reusing one instance would carry variables and
        /// settings from a previous theme into the next.
        /// </summary>
        public static ThemeDefinition ParseThemeContent(string cssContent, string themeId)
        {
            var parser = new ThemeParser();
            return parser.Parse(cssContent, themeId);
        }

        /// <summary>
        /// Custom properties from :root, keyed by name without the leading dashes: --primary:
        /// #336699 is stored under primary. ParseColor looks colors up here by those bare names.
        /// </summary>
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();
        private readonly Dictionary<string, object> _metadata = new Dictionary<string, object>();
        /// <summary>
        /// Values here are typed by ParseValue as bool, int or string, and the Get helpers accept
        /// only the type they expect.
        /// </summary>
        private readonly Dictionary<string, object> _animations = new Dictionary<string, object>();
        /// <summary>
        /// Holds trimmed strings only, exactly as written after the colon.
        /// </summary>
        private readonly Dictionary<string, object> _hoverEffects = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _accessibility = new Dictionary<string, object>();

        /// <summary>
        /// ParseThemeMetadata fills this in place, and it is then handed to the returned
        /// ThemeDefinition.
        /// </summary>
        public ThemeMetadata Metadata { get; private set; } = new ThemeMetadata();
        public ThemeConfiguration Configuration { get; private set; } = new ThemeConfiguration();

        /// <summary>
        /// The step order matters. Comments are removed first so that commented-out blocks or
        /// properties are not matched. CreateThemeConfiguration runs last because it reads every
        /// dictionary filled by the steps above.
        /// </summary>
        private ThemeDefinition Parse(string cssContent, string themeId)
        {
            try
            {
                // Remove comments
                cssContent = RemoveComments(cssContent);

                // Parse metadata
                ParseThemeMetadata(cssContent);

                // Parse CSS variables
                ParseCSSVariables(cssContent);

                // Parse animation settings
                ParseAnimationSettings(cssContent);

                // Parse hover effects
                ParseHoverEffects(cssContent);

                // Parse accessibility settings
                ParseAccessibilitySettings(cssContent);

                // Create theme configuration
                Configuration = CreateThemeConfiguration();

                // FilePath is left empty on the result, including when ParseThemeFile is the
                // caller, so the path is not recorded here.
                return new ThemeDefinition
                {
                    Id = themeId,
                    Metadata = Metadata,
                    Configuration = Configuration,
                    FilePath = ""
                };
            }
            catch (Exception ex)
            {
                // Every exception from the steps above is wrapped, with the original kept as
                // InnerException, so callers can catch a single type.
                throw new ThemeParseException($"Failed to parse theme: {ex.Message}", ex);
            }
        }

        private string RemoveComments(string css)
        {
            // Remove /* comment */ style comments
            return Regex.Replace(css, @"/\*.*?\*/", "", RegexOptions.Singleline);
        }

        private void ParseThemeMetadata(string css)
        {
            // Parse @theme "Theme Name" { ... }
            var themeMatch = Regex.Match(css, @"@theme\s+""([^""]+)""\s*\{([^}]+)\}");
            if (themeMatch.Success)
            {
                var name = themeMatch.Groups[1].Value;
                var properties = themeMatch.Groups[2].Value;
                
                Metadata.Name = name;
                
                // Parse properties within theme block
                ParseProperties(properties, (key, value) =>
                {
                    switch (key.ToLower())
                    {
                        case "author":
                            Metadata.Author = value.Trim('"');
                            break;
                        case "version":
                            Metadata.Version = value.Trim('"');
                            break;
                        case "description":
                            Metadata.Description = value.Trim('"');
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Variables are resolved as they are read, so a reference resolves only to a variable
        /// declared earlier in the block. With --a: red; --b: var(--a); b becomes red, but with the
        /// two lines swapped b keeps the literal text var(--a). A repeated name overwrites its
        /// earlier value.
        /// </summary>
        private void ParseCSSVariables(string css)
        {
            // Parse :root { --variable: value; ... }
            var rootMatch = Regex.Match(css, @":root\s*\{([^}]+)\}");
            if (rootMatch.Success)
            {
                var variablesText = rootMatch.Groups[1].Value;
                var variableMatches = Regex.Matches(variablesText, @"--([^:]+):\s*([^;]+);");
                
                foreach (Match match in variableMatches)
                {
                    var name = match.Groups[1].Value.Trim();
                    var value = match.Groups[2].Value.Trim();
                    
                    // Resolve variable references (var(--name))
                    value = ResolveVariableReferences(value);
                    
                    _variables[name] = value;
                }
            }
        }

        /// <summary>
        /// Each var(--name) is replaced with the stored value of name, or left as the original text
        /// when the name is not known yet. A fallback argument is not split off: var(--x, red)
        /// looks up the whole text x, red as one name.
        /// </summary>
        private string ResolveVariableReferences(string value)
        {
            return Regex.Replace(value, @"var\(--([^)]+)\)", match =>
            {
                var variableName = match.Groups[1].Value;
                return _variables.ContainsKey(variableName) ? _variables[variableName] : match.Value;
            });
        }

        /// <summary>
        /// Each value goes through ParseValue, so duration: 150ms is stored as the int 150 and
        /// enabled: false as the bool false.
        /// </summary>
        private void ParseAnimationSettings(string css)
        {
            // Parse @animations { ... }
            var animationsMatch = Regex.Match(css, @"@animations\s*\{([^}]+)\}");
            if (animationsMatch.Success)
            {
                var properties = animationsMatch.Groups[1].Value;
                ParseProperties(properties, (key, value) =>
                {
                    _animations[key] = ParseValue(value);
                });
            }
        }

        /// <summary>
        /// Values are only trimmed and not passed through ParseValue. Every entry is therefore a
        /// string, which is what GetString expects, and any surrounding quotes stay in the stored
        /// text.
        /// </summary>
        private void ParseHoverEffects(string css)
        {
            // Parse @hover-effects { ... }
            var hoverMatch = Regex.Match(css, @"@hover-effects\s*\{([^}]+)\}");
            if (hoverMatch.Success)
            {
                var properties = hoverMatch.Groups[1].Value;
                ParseProperties(properties, (key, value) =>
                {
                    _hoverEffects[key] = value.Trim();
                });
            }
        }

        /// <summary>
        /// Values are typed by ParseValue, and GetBool then honours only entries that came out as
        /// bool, so high-contrast: yes leaves the default in place.
        /// </summary>
        private void ParseAccessibilitySettings(string css)
        {
            // Parse @accessibility { ... }
            var accessibilityMatch = Regex.Match(css, @"@accessibility\s*\{([^}]+)\}");
            if (accessibilityMatch.Success)
            {
                var properties = accessibilityMatch.Groups[1].Value;
                ParseProperties(properties, (key, value) =>
                {
                    _accessibility[key] = ParseValue(value);
                });
            }
        }

        /// <summary>
        /// Matches key: value; pairs, and the text before the colon, including any newlines,
        /// becomes the key after trimming. A last property without a trailing semicolon does not
        /// match and is silently dropped.
        /// </summary>
        private void ParseProperties(string propertiesText, Action<string, string> onProperty)
        {
            var propertyMatches = Regex.Matches(propertiesText, @"([^:]+):\s*([^;]+);");
            
            foreach (Match match in propertyMatches)
            {
                var key = match.Groups[1].Value.Trim();
                var value = match.Groups[2].Value.Trim();
                
                onProperty(key, value);
            }
        }

        /// <summary>
        /// Types are tried in a fixed order: bool first (case-insensitive, so True also works),
        /// then a plain int, then an int followed by ms, so 150ms becomes 150. Anything else,
        /// including 1.5s, is returned as a string with surrounding double quotes removed.
        /// </summary>
        private object ParseValue(string value)
        {
            value = value.Trim();
            
            // Parse boolean
            if (bool.TryParse(value, out bool boolValue))
                return boolValue;
            
            // Parse integer
            if (int.TryParse(value, out int intValue))
                return intValue;
            
            // Parse time (e.g., "150ms")
            if (value.EndsWith("ms"))
            {
                // The two-character ms suffix is cut off; if what remains is not an int, as with
                // 1.5ms, the value falls through to the string case.
                if (int.TryParse(value.Substring(0, value.Length - 2), out int timeValue))
                    return timeValue;
            }
            
            // Default to string
            return value.Trim('"');
        }

        /// <summary>
        /// Each color property reads the :root variable with the matching bare name through
        /// ParseColor, so a theme that omits a variable gets Color.Black for it. The behavior
        /// settings use dotted section.key paths resolved by the Get helpers. The second argument
        /// is the default, used when the key is missing or holds a value of the wrong type.
        /// </summary>
        private ThemeConfiguration CreateThemeConfiguration()
        {
            return new ThemeConfiguration
            {
                Colors = new ThemeColors
                {
                    Primary = ParseColor("primary"),
                    OnPrimary = ParseColor("on-primary"),
                    PrimaryVariant = ParseColor("primary-variant"),
                    Secondary = ParseColor("secondary"),
                    OnSecondary = ParseColor("on-secondary"),
                    SecondaryVariant = ParseColor("secondary-variant"),
                    Surface = ParseColor("surface"),
                    OnSurface = ParseColor("on-surface"),
                    SurfaceVariant = ParseColor("surface-variant"),
                    OnSurfaceVariant = ParseColor("on-surface-variant"),
                    Background = ParseColor("background"),
                    OnBackground = ParseColor("on-background"),
                    Error = ParseColor("error"),
                    OnError = ParseColor("on-error"),
                    
                    MenuBackground = ParseColor("menu-background"),
                    MenuForeground = ParseColor("menu-foreground"),
                    MenuHover = ParseColor("menu-hover"),
                    MenuHoverText = ParseColor("menu-hover-text"),
                    MenuSelected = ParseColor("menu-selected"),
                    MenuSelectedText = ParseColor("menu-selected-text"),
                    MenuBorder = ParseColor("menu-border"),
                    MenuSeparator = ParseColor("menu-separator"),
                    
                    ButtonBackground = ParseColor("button-background"),
                    ButtonForeground = ParseColor("button-foreground"),
                    ButtonHover = ParseColor("button-hover"),
                    ButtonPressed = ParseColor("button-pressed"),
                    ButtonSaveBackground = ParseColor("button-save-background"),
                    ButtonSaveForeground = ParseColor("button-save-foreground"),
                    ButtonSaveHover = ParseColor("button-save-hover"),
                    ButtonCancelBackground = ParseColor("button-cancel-background"),
                    ButtonCancelForeground = ParseColor("button-cancel-foreground"),
                    ButtonCancelHover = ParseColor("button-cancel-hover"),
                    ButtonAndroidBackground = ParseColor("button-android-background"),
                    ButtonAndroidForeground = ParseColor("button-android-foreground"),
                    ButtonAndroidHover = ParseColor("button-android-hover"),
                    
                    TextBoxBackground = ParseColor("textbox-background"),
                    TextBoxForeground = ParseColor("textbox-foreground"),
                    TextBoxBorder = ParseColor("textbox-border"),
                    TextBoxFocusBorder = ParseColor("textbox-focus-border"),
                    
                    ListViewBackground = ParseColor("listview-background"),
                    ListViewForeground = ParseColor("listview-foreground"),
                    ListViewAlternate = ParseColor("listview-alternate"),
                    ListViewSelected = ParseColor("listview-selected"),
                    ListViewSelectedText = ParseColor("listview-selected-text"),
                    ListViewBorder = ParseColor("listview-border"),
                    
                    ClipboardAndroidBackground = ParseColor("clipboard-android-background"),
                    ClipboardAndroidDark = ParseColor("clipboard-android-dark"),
                    ClipboardWindowsBackground = ParseColor("clipboard-windows-background"),
                    ClipboardWindowsDark = ParseColor("clipboard-windows-dark"),
                    ClipboardOtherBackground = ParseColor("clipboard-other-background"),
                    ClipboardOtherDark = ParseColor("clipboard-other-dark"),
                    
                    TabBackground = ParseColor("tab-background"),
                    TabForeground = ParseColor("tab-foreground"),
                    TabSelectedBackground = ParseColor("tab-selected-background"),
                    TabSelectedForeground = ParseColor("tab-selected-foreground"),
                    TabInactiveBackground = ParseColor("tab-inactive-background"),
                    TabInactiveForeground = ParseColor("tab-inactive-foreground"),
                    
                    StatusSuccess = ParseColor("status-success"),
                    StatusWarning = ParseColor("status-warning"),
                    StatusError = ParseColor("status-error"),
                    StatusInfo = ParseColor("status-info")
                },
                
                AnimationsEnabled = GetBool("animations.enabled", true),
                AnimationDuration = GetInt("animations.duration", 150),
                AnimationEasing = GetString("animations.easing", "ease-out"),
                
                MenuItemHoverEffect = GetString("hover-effects.menu-items", "smooth"),
                ButtonHoverEffect = GetString("hover-effects.buttons", "subtle"),
                ListItemHoverEffect = GetString("hover-effects.list-items", "highlight"),
                
                HighContrast = GetBool("accessibility.high-contrast", false),
                ReducedMotion = GetBool("accessibility.reduced-motion", false),
                FocusIndicators = GetBool("accessibility.focus-indicators", true)
            };
        }

        /// <summary>
        /// Values starting with # go to ColorTranslator.FromHtml. For rgb(r, g, b), the rgb( prefix
        /// and the last character are cut off and the rest is split on commas, so rgb(10, 20, 30)
        /// gives 10, 20 and 30. Anything else, including rgb( with other than three parts, is tried
        /// as a named color.
        /// </summary>
        private Color ParseColor(string colorName)
        {
            // A missing variable yields black rather than an error.
            if (!_variables.ContainsKey(colorName))
                return Color.Black; // Default
            
            string colorValue = _variables[colorName];
            
            try
            {
                if (colorValue.StartsWith("#"))
                {
                    return ColorTranslator.FromHtml(colorValue);
                }
                else if (colorValue.StartsWith("rgb("))
                {
                    // Parse rgb(r, g, b) format
                    var rgbValues = colorValue.Substring(4, colorValue.Length - 5)
                        .Split(',');
                    if (rgbValues.Length == 3)
                    {
                        // A component outside 0 to 255 makes Color.FromArgb throw, and a
                        // non-numeric part makes int.Parse throw; both end in the catch below.
                        return Color.FromArgb(
                            int.Parse(rgbValues[0].Trim()),
                            int.Parse(rgbValues[1].Trim()),
                            int.Parse(rgbValues[2].Trim()));
                    }
                }

                // Try to parse as named color
                return Color.FromName(colorValue);
            }
            catch
            {
                // Any conversion failure, such as an invalid hex string, gives black, so a bad
                // color value does not abort parsing of the whole theme.
                return Color.Black; // Default fallback
            }
        }

        /// <summary>
        /// A path must be exactly section.key, and only the animations and accessibility sections
        /// are searched. An entry counts only if ParseValue produced a bool: enabled: false yields
        /// false, but enabled: 0 is parsed as an int and yields the default. Keys are stored as
        /// written, so Enabled does not match enabled.
        /// </summary>
        private bool GetBool(string path, bool defaultValue)
        {
            var parts = path.Split('.');
            if (parts.Length == 2)
            {
                var section = parts[0] == "animations" ? _animations :
                             parts[0] == "accessibility" ? _accessibility : null;
                
                if (section != null && section.ContainsKey(parts[1]))
                {
                    if (section[parts[1]] is bool boolValue)
                        return boolValue;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Only the animations section is searched. A duration written as 150ms or 150 yields 150,
        /// while 0.2s stays a string and the default is returned.
        /// </summary>
        private int GetInt(string path, int defaultValue)
        {
            var parts = path.Split('.');
            if (parts.Length == 2)
            {
                var section = parts[0] == "animations" ? _animations : null;
                
                if (section != null && section.ContainsKey(parts[1]))
                {
                    if (section[parts[1]] is int intValue)
                        return intValue;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Searches the animations and hover-effects sections. An animations value that ParseValue
        /// turned into a bool or int, such as easing: 1, is not a string, so the default is
        /// returned.
        /// </summary>
        private string GetString(string path, string defaultValue)
        {
            var parts = path.Split('.');
            if (parts.Length == 2)
            {
                var section = parts[0] == "animations" ? _animations :
                             parts[0] == "hover-effects" ? _hoverEffects : null;
                
                if (section != null && section.ContainsKey(parts[1]))
                {
                    if (section[parts[1]] is string stringValue)
                        return stringValue;
                }
            }
            return defaultValue;
        }
    }

    /// <summary>
    /// Thrown by Parse to wrap any failure that occurs while parsing theme content.
    /// </summary>
    public class ThemeParseException : Exception
    {
        public ThemeParseException(string message) : base(message) { }
        public ThemeParseException(string message, Exception innerException) : base(message, innerException) { }
    }
}

/*
 * Defines plain data holders for a theme's colors, fonts, motion timings and identity, plus an
 * adapter that converts between a ThemeConfiguration and the older ThemePalette classes.
 * ThemeColors carries a light-looking default palette, and MaterialColors inherits all of it and
 * adds further tokens. ToLegacyTheme chooses a light or dark palette object from the brightness of
 * the configuration's Surface color, then copies the twelve core colors onto it. FromLegacyTheme
 * goes the other way, copying those twelve colors and deriving the eight menu colors, so every
 * other ThemeColors property keeps its default value.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Text.Json;
using OCRNotesTray.Themes;
using OCRNotesTray.Services;

namespace OCRNotesTray.Themes
{
    /// <summary>
    /// Base theme colors used across the application
    /// </summary>
    public class ThemeColors
    {
        // Core palette
        public Color Primary { get; set; } = Color.FromArgb(25, 118, 210);
        public Color OnPrimary { get; set; } = Color.White;
        /// <summary>
        /// The adapter copies the twelve core colors from Primary through OnError but skips
        /// PrimaryVariant and SecondaryVariant, so both keep these defaults after FromLegacyTheme
        /// and are never passed to a palette by ToLegacyTheme.
        /// </summary>
        public Color PrimaryVariant { get; set; } = Color.FromArgb(21, 101, 192);
        public Color Secondary { get; set; } = Color.FromArgb(156, 39, 176);
        public Color OnSecondary { get; set; } = Color.White;
        public Color SecondaryVariant { get; set; } = Color.FromArgb(123, 31, 162);
        /// <summary>
        /// ToLegacyTheme measures this color to choose between the light and dark palette classes;
        /// the default white has luminance 1.0, so it selects the light one.
        /// </summary>
        public Color Surface { get; set; } = Color.White;
        public Color OnSurface { get; set; } = Color.FromArgb(33, 33, 33);
        public Color SurfaceVariant { get; set; } = Color.FromArgb(245, 245, 245);
        public Color OnSurfaceVariant { get; set; } = Color.FromArgb(117, 117, 117);
        public Color Background { get; set; } = Color.FromArgb(250, 250, 250);
        public Color OnBackground { get; set; } = Color.FromArgb(33, 33, 33);
        public Color Error { get; set; } = Color.FromArgb(211, 47, 47);
        public Color OnError { get; set; } = Color.White;

        // Menu colors
        public Color MenuBackground { get; set; } = Color.White;
        /// <summary>
        /// These eight are the only colors outside the core set that FromLegacyTheme fills in,
        /// taking them from the palette's surface colors plus fixed hover and selection colors.
        /// </summary>
        public Color MenuForeground { get; set; } = Color.FromArgb(33, 33, 33);
        public Color MenuHover { get; set; } = Color.FromArgb(224, 224, 224);
        public Color MenuHoverText { get; set; } = Color.Black;
        public Color MenuSelected { get; set; } = Color.FromArgb(187, 222, 251);
        public Color MenuSelectedText { get; set; } = Color.Black;
        public Color MenuBorder { get; set; } = Color.FromArgb(224, 224, 224);
        public Color MenuSeparator { get; set; } = Color.FromArgb(117, 117, 117);

        // Button colors
        public Color ButtonBackground { get; set; } = Color.FromArgb(245, 245, 245);
        /// <summary>
        /// Neither adapter method reads or writes the button, text box, list view, clipboard, tab
        /// or status groups, so a configuration built from a dark palette still carries these light
        /// defaults.
        /// </summary>
        public Color ButtonForeground { get; set; } = Color.FromArgb(117, 117, 117);
        public Color ButtonHover { get; set; } = Color.FromArgb(238, 238, 238);
        public Color ButtonPressed { get; set; } = Color.FromArgb(224, 224, 224);
        /// <summary>
        /// The Save, Cancel and Android defaults repeat the default Primary, Error and Secondary
        /// values, but each is its own property, so changing Primary later does not change them.
        /// </summary>
        public Color ButtonSaveBackground { get; set; } = Color.FromArgb(25, 118, 210);
        public Color ButtonSaveForeground { get; set; } = Color.White;
        public Color ButtonSaveHover { get; set; } = Color.FromArgb(21, 101, 192);
        public Color ButtonCancelBackground { get; set; } = Color.FromArgb(211, 47, 47);
        public Color ButtonCancelForeground { get; set; } = Color.White;
        public Color ButtonCancelHover { get; set; } = Color.FromArgb(183, 28, 28);
        public Color ButtonAndroidBackground { get; set; } = Color.FromArgb(156, 39, 176);
        public Color ButtonAndroidForeground { get; set; } = Color.White;
        public Color ButtonAndroidHover { get; set; } = Color.FromArgb(123, 31, 162);

        // Text box colors
        public Color TextBoxBackground { get; set; } = Color.FromArgb(245, 245, 245);
        public Color TextBoxForeground { get; set; } = Color.FromArgb(117, 117, 117);
        public Color TextBoxBorder { get; set; } = Color.FromArgb(189, 189, 189);
        /// <summary>
        /// The focus border starts as the default Primary blue, but it is a separate value and does
        /// not follow changes to Primary.
        /// </summary>
        public Color TextBoxFocusBorder { get; set; } = Color.FromArgb(25, 118, 210);

        // List view colors
        public Color ListViewBackground { get; set; } = Color.White;
        public Color ListViewForeground { get; set; } = Color.FromArgb(33, 33, 33);
        public Color ListViewAlternate { get; set; } = Color.FromArgb(245, 245, 245);
        /// <summary>
        /// The selected row uses the default Primary blue with white text, just as the selected tab
        /// does below; each is set on its own.
        /// </summary>
        public Color ListViewSelected { get; set; } = Color.FromArgb(25, 118, 210);
        public Color ListViewSelectedText { get; set; } = Color.White;
        public Color ListViewBorder { get; set; } = Color.FromArgb(224, 224, 224);

        // Clipboard source colors
        public Color ClipboardAndroidBackground { get; set; } = Color.FromArgb(232, 245, 232);
        /// <summary>
        /// Each clipboard source pairs a pale background with a stronger color. The Android and
        /// other-source strong colors match StatusSuccess and StatusWarning, but each is stored
        /// separately.
        /// </summary>
        public Color ClipboardAndroidDark { get; set; } = Color.FromArgb(76, 175, 80);
        public Color ClipboardWindowsBackground { get; set; } = Color.FromArgb(227, 242, 253);
        public Color ClipboardWindowsDark { get; set; } = Color.FromArgb(33, 150, 243);
        public Color ClipboardOtherBackground { get; set; } = Color.FromArgb(255, 249, 196);
        public Color ClipboardOtherDark { get; set; } = Color.FromArgb(255, 152, 0);

        // Tab colors
        public Color TabBackground { get; set; } = Color.FromArgb(250, 250, 250);
        public Color TabForeground { get; set; } = Color.FromArgb(33, 33, 33);
        public Color TabSelectedBackground { get; set; } = Color.FromArgb(25, 118, 210);
        public Color TabSelectedForeground { get; set; } = Color.White;
        public Color TabInactiveBackground { get; set; } = Color.FromArgb(245, 245, 245);
        public Color TabInactiveForeground { get; set; } = Color.FromArgb(117, 117, 117);

        // Status colors
        public Color StatusSuccess { get; set; } = Color.FromArgb(76, 175, 80);
        public Color StatusWarning { get; set; } = Color.FromArgb(255, 152, 0);
        public Color StatusError { get; set; } = Color.FromArgb(211, 47, 47);
        public Color StatusInfo { get; set; } = Color.FromArgb(25, 118, 210);
    }

    /// <summary>
    /// Extended theme colors including Material Design 3 specific tokens
    /// </summary>
    public class MaterialColors : ThemeColors
    {
        // Material Design 3 surface tints and containers
        public Color PrimaryContainer { get; set; } = Color.FromArgb(211, 227, 253);
        /// <summary>
        /// None of these extra tokens is produced by FromLegacyTheme, which builds a plain
        /// ThemeColors; a MaterialColors instance only gets them from these defaults or from
        /// explicit assignment.
        /// </summary>
        public Color OnPrimaryContainer { get; set; } = Color.FromArgb(0, 29, 53);
        public Color SecondaryContainer { get; set; } = Color.FromArgb(243, 229, 245);
        public Color OnSecondaryContainer { get; set; } = Color.FromArgb(74, 20, 140);
        public Color TertiaryContainer { get; set; } = Color.FromArgb(255, 216, 228);
        public Color OnTertiaryContainer { get; set; } = Color.FromArgb(55, 11, 30);
        
        // Additional Material colors
        public Color Tertiary { get; set; } = Color.FromArgb(194, 24, 91);
        public Color OnTertiary { get; set; } = Color.White;
        public Color TertiaryVariant { get; set; } = Color.FromArgb(173, 20, 87);
        
        // Surface variations
        public Color SurfaceContainerLowest { get; set; } = Color.White;
        public Color SurfaceContainerLow { get; set; } = Color.FromArgb(247, 247, 247);
        public Color SurfaceContainer { get; set; } = Color.FromArgb(243, 243, 243);
        public Color SurfaceContainerHigh { get; set; } = Color.FromArgb(236, 236, 236);
        public Color SurfaceContainerHighest { get; set; } = Color.FromArgb(230, 230, 230);
        
        // State colors
        public Color StateLayerHover { get; set; } = Color.FromArgb(8, 0, 0, 0);
        /// <summary>
        /// State layers are black with a small alpha out of 255: 8 gives about 3% opacity and 12
        /// about 4.7%, which is used for pressed, focus and disabled alike. Dragged uses 16, about
        /// 6.3%.
        /// </summary>
        public Color StateLayerPressed { get; set; } = Color.FromArgb(12, 0, 0, 0);
        public Color StateLayerFocus { get; set; } = Color.FromArgb(12, 0, 0, 0);
        public Color StateLayerDragged { get; set; } = Color.FromArgb(16, 0, 0, 0);
        public Color StateLayerDisabled { get; set; } = Color.FromArgb(12, 0, 0, 0);
        
        // Outline colors
        public Color Outline { get; set; } = Color.FromArgb(121, 116, 126);
        public Color OutlineVariant { get; set; } = Color.FromArgb(196, 199, 197);
        
        // Scrim and shadows
        public Color Scrim { get; set; } = Color.FromArgb(0, 0, 0);
        public Color InverseSurface { get; set; } = Color.FromArgb(48, 47, 51);
        public Color InverseOnSurface { get; set; } = Color.FromArgb(244, 239, 244);
        /// <summary>
        /// InversePrimary holds the same value as PrimaryFixedDim below; the two are independent
        /// properties.
        /// </summary>
        public Color InversePrimary { get; set; } = Color.FromArgb(160, 210, 255);
        
        // Surface tints for elevation
        public Color SurfaceTint { get; set; } = Color.FromArgb(25, 118, 210);
        
        // Fixed colors for states
        public Color PrimaryFixed { get; set; } = Color.FromArgb(211, 227, 253);
        /// <summary>
        /// The fixed primary colors start equal to PrimaryContainer and OnPrimaryContainer, and
        /// InversePrimary supplies the dim value. The secondary and tertiary groups below do the
        /// same with their own containers.
        /// </summary>
        public Color PrimaryFixedDim { get; set; } = Color.FromArgb(160, 210, 255);
        public Color OnPrimaryFixed { get; set; } = Color.FromArgb(0, 29, 53);
        public Color OnPrimaryFixedVariant { get; set; } = Color.FromArgb(0, 90, 154);
        
        public Color SecondaryFixed { get; set; } = Color.FromArgb(243, 229, 245);
        public Color SecondaryFixedDim { get; set; } = Color.FromArgb(204, 196, 206);
        public Color OnSecondaryFixed { get; set; } = Color.FromArgb(74, 20, 140);
        public Color OnSecondaryFixedVariant { get; set; } = Color.FromArgb(102, 90, 112);
        
        public Color TertiaryFixed { get; set; } = Color.FromArgb(255, 216, 228);
        public Color TertiaryFixedDim { get; set; } = Color.FromArgb(239, 184, 200);
        public Color OnTertiaryFixed { get; set; } = Color.FromArgb(55, 11, 30);
        public Color OnTertiaryFixedVariant { get; set; } = Color.FromArgb(125, 82, 96);
        
        // Ripple and interaction colors
        public Color RippleColor { get; set; } = Color.FromArgb(32, 25, 118, 210);
        /// <summary>
        /// FocusIndicator and SelectionHandle use the default Primary RGB at full opacity, while
        /// RippleColor above uses the same RGB at alpha 32, about 12.5%.
        /// </summary>
        public Color FocusIndicator { get; set; } = Color.FromArgb(25, 118, 210);
        public Color SelectionHandle { get; set; } = Color.FromArgb(25, 118, 210);
    }

    /// <summary>
    /// Material Design 3 typography scale
    /// </summary>
    public class MaterialTypography
    {
        /// <summary>
        /// Sizes are in points, the default unit of this Font constructor. Each MaterialTypography
        /// instance creates its own fifteen Font objects; Font is IDisposable, so code that
        /// replaces or discards them is responsible for disposing them.
        /// </summary>
        public Font DisplayLarge { get; set; } = new Font("Segoe UI", 28, FontStyle.Regular);
        public Font DisplayMedium { get; set; } = new Font("Segoe UI", 22, FontStyle.Regular);
        public Font DisplaySmall { get; set; } = new Font("Segoe UI", 18, FontStyle.Regular);
        
        public Font HeadlineLarge { get; set; } = new Font("Segoe UI", 16, FontStyle.Regular);
        public Font HeadlineMedium { get; set; } = new Font("Segoe UI", 14, FontStyle.Regular);
        public Font HeadlineSmall { get; set; } = new Font("Segoe UI", 12, FontStyle.Regular);
        
        public Font TitleLarge { get; set; } = new Font("Segoe UI", 11, FontStyle.Regular);
        public Font TitleMedium { get; set; } = new Font("Segoe UI", 10, FontStyle.Bold);
        public Font TitleSmall { get; set; } = new Font("Segoe UI", 9, FontStyle.Bold);
        
        public Font BodyLarge { get; set; } = new Font("Segoe UI", 10, FontStyle.Regular);
        public Font BodyMedium { get; set; } = new Font("Segoe UI", 9, FontStyle.Regular);
        public Font BodySmall { get; set; } = new Font("Segoe UI", 8, FontStyle.Regular);
        
        public Font LabelLarge { get; set; } = new Font("Segoe UI", 9, FontStyle.Bold);
        public Font LabelMedium { get; set; } = new Font("Segoe UI", 8.5f, FontStyle.Bold);
        public Font LabelSmall { get; set; } = new Font("Segoe UI", 8, FontStyle.Bold);
    }

    /// <summary>
    /// Material Design 3 motion and animation specifications
    /// </summary>
    public class MaterialMotion
    {
        // Duration scales
        public int DurationShort1 { get; set; } = 50;
        /// <summary>
        /// The durations climb in steps of 50 from 50 to 600 across the short, medium and long
        /// groups, and then in steps of 100 from 700 to 1000.
        /// </summary>
        public int DurationShort2 { get; set; } = 100;
        public int DurationShort3 { get; set; } = 150;
        public int DurationShort4 { get; set; } = 200;
        
        public int DurationMedium1 { get; set; } = 250;
        public int DurationMedium2 { get; set; } = 300;
        public int DurationMedium3 { get; set; } = 350;
        public int DurationMedium4 { get; set; } = 400;
        
        public int DurationLong1 { get; set; } = 450;
        public int DurationLong2 { get; set; } = 500;
        public int DurationLong3 { get; set; } = 550;
        public int DurationLong4 { get; set; } = 600;
        
        public int DurationExtraLong1 { get; set; } = 700;
        public int DurationExtraLong2 { get; set; } = 800;
        public int DurationExtraLong3 { get; set; } = 900;
        public int DurationExtraLong4 { get; set; } = 1000;
        
        // Easing functions (as cubic-bezier values)
        public float[] StandardEasing { get; set; } = { 0.2f, 0f, 0f, 1f };
        /// <summary>
        /// Each easing array holds the two cubic-bezier control points as x1, y1, x2, y2. The curve
        /// runs from (0,0) to (1,1), and every instance gets its own array, so editing an element
        /// changes only that instance.
        /// </summary>
        public float[] DecelerateEasing { get; set; } = { 0f, 0f, 0f, 1f };
        public float[] AccelerateEasing { get; set; } = { 0.4f, 0f, 1f, 1f };
        public float[] EmphasizedEasing { get; set; } = { 0.3f, 0f, 0f, 1f };
        public float[] EmphasizedDecelerateEasing { get; set; } = { 0.05f, 0.7f, 0.1f, 1f };
        public float[] EmphasizedAccelerateEasing { get; set; } = { 0.3f, 0f, 0.8f, 0.15f };
        /// <summary>
        /// Both control points lie on the diagonal, so this curve reduces to a straight line and
        /// gives constant speed.
        /// </summary>
        public float[] LinearEasing { get; set; } = { 0f, 0f, 1f, 1f };
        
        // Enable/disable motion effects
        public bool RippleEnabled { get; set; } = true;
        /// <summary>
        /// These four flags default to on and are stored only here; nothing in this class reads
        /// them.
        /// </summary>
        public bool HoverEnabled { get; set; } = true;
        public bool FocusEnabled { get; set; } = true;
        public bool LayoutAnimationsEnabled { get; set; } = true;
    }

    /// <summary>
    /// Extended theme definition
    /// </summary>
    public class ThemeDefinition
    {
        /// <summary>
        /// Id starts as an empty string rather than null, and Metadata and Configuration start as
        /// new objects, so a fresh definition has no null members.
        /// </summary>
        public string Id { get; set; } = "";
        public ThemeMetadata Metadata { get; set; } = new();
        public ThemeConfiguration Configuration { get; set; } = new();
        /// <summary>
        /// IsBuiltIn and IsCustom are independent flags; both start false, and nothing here keeps
        /// them mutually exclusive.
        /// </summary>
        public bool IsBuiltIn { get; set; } = false;
        public bool IsCustom { get; set; } = false;
        /// <summary>
        /// FilePath starts empty, which here is indistinguishable from a definition that has no
        /// backing file.
        /// </summary>
        public string FilePath { get; set; } = "";
    }

    /// <summary>
    /// Legacy compatibility adapter
    /// </summary>
    public class LegacyThemeAdapter : ILegacyThemeAdapter
    {
        /// <summary>
        /// Builds a palette object whose class depends on the Surface color's brightness, then
        /// writes the twelve core colors into its Custom* properties. A null configuration or a
        /// null Colors throws NullReferenceException at the first dereference.
        /// </summary>
        public ThemePalette ToLegacyTheme(ThemeConfiguration configuration)
        {
            // Starts with the light palette, which is kept unless IsColorDark reports the surface
            // as dark.
            ThemePalette palette = new LightThemePalette();
            
            // Map new configuration to legacy format
            if (IsColorDark(configuration.Colors.Surface))
            {
                // A dark surface swaps in the dark palette before any colors are copied, so the
                // custom colors end up on whichever object is returned.
                palette = new DarkThemePalette();
            }
            
            // Override with custom colors
            palette.CustomPrimary = configuration.Colors.Primary;
            // Only the core colors are copied; the variant, menu, button and other groups do not
            // reach the legacy palette.
            palette.CustomOnPrimary = configuration.Colors.OnPrimary;
            palette.CustomSecondary = configuration.Colors.Secondary;
            palette.CustomOnSecondary = configuration.Colors.OnSecondary;
            palette.CustomSurface = configuration.Colors.Surface;
            palette.CustomOnSurface = configuration.Colors.OnSurface;
            palette.CustomSurfaceVariant = configuration.Colors.SurfaceVariant;
            palette.CustomOnSurfaceVariant = configuration.Colors.OnSurfaceVariant;
            palette.CustomError = configuration.Colors.Error;
            palette.CustomOnError = configuration.Colors.OnError;
            palette.CustomBackground = configuration.Colors.Background;
            palette.CustomOnBackground = configuration.Colors.OnBackground;
            
            // A new palette object is returned on every call; no state persists between calls.
            return palette;
        }

        /// <summary>
        /// Builds a configuration whose Colors comes from the palette's core colors, with menu
        /// colors derived from its surface colors. For DarkThemePalette the hover and selection
        /// colors switch to light blues, while the hover and selected text is black for either
        /// palette.
        /// </summary>
        public ThemeConfiguration FromLegacyTheme(ThemePalette palette)
        {
            // The configuration's own Colors is replaced wholesale below, so nothing set by its
            // constructor in Colors survives.
            var config = new ThemeConfiguration();
            
            // Map legacy palette to new configuration
            config.Colors = new ThemeColors
            {
                Primary = palette.Primary,
                OnPrimary = palette.OnPrimary,
                Secondary = palette.Secondary,
                OnSecondary = palette.OnSecondary,
                Surface = palette.Surface,
                OnSurface = palette.OnSurface,
                SurfaceVariant = palette.SurfaceVariant,
                OnSurfaceVariant = palette.OnSurfaceVariant,
                Error = palette.Error,
                OnError = palette.OnError,
                Background = palette.Background,
                OnBackground = palette.OnBackground,
                
                // Derive menu colors from the palette
                MenuBackground = palette.Surface,
                MenuForeground = palette.OnSurface,
                MenuHover = palette is DarkThemePalette ? Color.FromArgb(79, 195, 247) : Color.FromArgb(224, 224, 224),
                MenuHoverText = palette is DarkThemePalette ? Color.Black : Color.Black,
                MenuSelected = palette is DarkThemePalette ? Color.FromArgb(41, 182, 246) : Color.FromArgb(187, 222, 251),
                MenuSelectedText = palette is DarkThemePalette ? Color.Black : Color.Black,
                MenuBorder = palette.SurfaceVariant,
                MenuSeparator = palette.OnSurfaceVariant
            };
            
            // Every ThemeColors property not named in the initializer above keeps its class
            // default.
            return config;
        }
        
        /// <summary>
        /// Decides light versus dark by weighted luminance, and ignores the alpha channel.
        /// </summary>
        private bool IsColorDark(Color color)
        {
            // Weights 0.299, 0.587 and 0.114 are the Rec. 601 luma coefficients; dividing by 255
            // maps the result into 0 to 1. For example, (48, 47, 51) gives 14.352 + 27.589 + 5.814
            // = 47.755, and 47.755 / 255 ≈ 0.187.
            double luminance = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
            // The comparison is strict: mid gray (128,128,128) scores about 0.502 and counts as
            // light, while (127,127,127) scores about 0.498 and counts as dark.
            return luminance < 0.5;
        }
    }
}

namespace OCRNotesTray.Themes
{
    /// <summary>
    /// Configuração específica para temas Material Design 3.0
    /// Extends ThemeConfiguration with Material-specific properties
    /// </summary>
    public class MaterialConfiguration : ThemeConfiguration
    {
        /// <summary>
        /// Material Design color system with dynamic color support
        /// </summary>
        public MaterialColors Colors { get; set; } = new MaterialColors();
        
        /// <summary>
        /// Typography system following Material Design 3.0 guidelines
        /// </summary>
        public MaterialTypography Typography { get; set; } = new MaterialTypography();
        
        /// <summary>
        /// Motion system with Material Design easing curves and durations
        /// </summary>
        public MaterialMotion Motion { get; set; } = new MaterialMotion();
        
        // Material Design 3.0 specific properties
        
        /// <summary>
        /// Enable Material Design 3.0 features
        /// </summary>
        public bool UseMaterial3 { get; set; } = true;
        
        /// <summary>
        /// Enable dynamic color theming based on wallpaper or system accent
        /// </summary>
        public bool EnableDynamicColor { get; set; } = false;
        
        /// <summary>
        /// Enable high contrast accessibility mode
        /// </summary>
        public bool HighContrastModeEnabled { get; set; } = false;
        
        /// <summary>
        /// Enable ripple effects for touch and click interactions
        /// </summary>
        public bool EnableRippleEffect { get; set; } = true;
        
        /// <summary>
        /// Enable elevation shadows for depth perception
        /// </summary>
        public bool EnableElevation { get; set; } = true;
        
        /// <summary>
        /// Enable state layers for hover/focus/pressed states
        /// </summary>
        public bool EnableStateLayer { get; set; } = true;
        
        // Shape configuration (Material 3.0 shape system)
        
        /// <summary>
        /// Small corner radius for components (4pt grid)
        /// </summary>
        public int CornerRadiusSmall { get; set; } = 4;
        
        /// <summary>
        /// Medium corner radius for components (8pt grid) 
        /// </summary>
        public int CornerRadiusMedium { get; set; } = 8;
        
        /// <summary>
        /// Large corner radius for components (16pt grid)
        /// </summary>
        public int CornerRadiusLarge { get; set; } = 16;
        
        /// <summary>
        /// Extra large corner radius for prominent components (28pt grid)
        /// </summary>
        public int CornerRadiusExtraLarge { get; set; } = 28;
        
        // Advanced animation properties
        
        /// <summary>
        /// Ripple effect animation duration in milliseconds
        /// </summary>
        public int RippleAnimationDuration { get; set; } = 350;
        
        /// <summary>
        /// Maximum ripple radius for click animations
        /// </summary>
        public float RippleMaxRadius { get; set; } = 150f;
        
        /// <summary>
        /// Hover state layer animation duration
        /// </summary>
        public int HoverAnimationDuration { get; set; } = 100;
        
        /// <summary>
        /// Focus state layer animation duration
        /// </summary>
        public int FocusAnimationDuration { get; set; } = 100;
        
        // Accessibility and interaction properties
        
        /// <summary>
        /// Layout grid baseline size (8pt Material Design standard)
        /// </summary>
        public int GridBaselineSize { get; set; } = 8;
        
        /// <summary>
        /// Minimum touch target size (48dp Material Design minimum)
        /// </summary>
        public int TouchTargetSize { get; set; } = 48;
        
        /// <summary>
        /// Minimum contrast ratio for accessibility compliance (WCAG 2.1 AA)
        /// </summary>
        public float MinimumContrastRatio { get; set; } = 4.5f;
        
        /// <summary>
        /// Show focus ring for keyboard navigation
        /// </summary>
        public bool ShowFocusRing { get; set; } = true;
        
        /// <summary>
        /// Width of focus ring indicator in pixels
        /// </summary>
        public int FocusRingWidth { get; set; } = 2;
    }
}

namespace OCRNotesTray.Themes
{
    /// <summary>
    /// Configuration for theme animations and behavior
    /// </summary>
    public class ThemeConfiguration
    {
        /// <summary>
        /// Theme color scheme
        /// </summary>
        public ThemeColors Colors { get; set; } = new ThemeColors();
        
        // Animation settings
        /// <summary>
        /// Whether animations are enabled
        /// </summary>
        public bool AnimationsEnabled { get; set; } = true;
        
        /// <summary>
        /// Animation duration in milliseconds
        /// </summary>
        public int AnimationDuration { get; set; } = 150;
        
        /// <summary>
        /// Animation easing function
        /// </summary>
        public string AnimationEasing { get; set; } = "ease-out";
        
        /// <summary>
        /// Menu item hover effect type
        /// </summary>
        public string MenuItemHoverEffect { get; set; } = "smooth";
        
        /// <summary>
        /// Button hover effect type
        /// </summary>
        public string ButtonHoverEffect { get; set; } = "subtle";
        
        /// <summary>
        /// List item hover effect type
        /// </summary>
        public string ListItemHoverEffect { get; set; } = "highlight";
        
        /// <summary>
        /// Whether high contrast mode is enabled
        /// </summary>
        public bool HighContrast { get; set; } = false;
        
        /// <summary>
        /// Whether reduced motion is preferred
        /// </summary>
        public bool ReducedMotion { get; set; } = false;
        
        /// <summary>
        /// Whether focus indicators are shown
        /// </summary>
        public bool FocusIndicators { get; set; } = true;
    }
}

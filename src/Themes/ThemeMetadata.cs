using System;

namespace OCRNotesTray.Themes
{
    /// <summary>
    /// Metadata information for a theme
    /// </summary>
    public class ThemeMetadata
    {
        /// <summary>
        /// Display name of the theme
        /// </summary>
        public string Name { get; set; } = "";
        
        /// <summary>
        /// Author of the theme
        /// </summary>
        public string Author { get; set; } = "";
        
        /// <summary>
        /// Version of the theme
        /// </summary>
        public string Version { get; set; } = "1.0";
        
        /// <summary>
        /// Description of what the theme looks like
        /// </summary>
        public string Description { get; set; } = "";
        
        /// <summary>
        /// Date when theme was created
        /// </summary>
        public DateTime CreatedDate { get; set; } = DateTime.Now;
        
        /// <summary>
        /// Date when theme was last modified
        /// </summary>
        public DateTime ModifiedDate { get; set; } = DateTime.Now;
    }
}

/*
 * Holds one clipboard history item with its required content, time and source, plus a content type
 * that defaults to Text, a favorite flag and an optional hash of up to 64 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace OCRNotesTray.Database;

public class ClipboardHistoryEntry
{
    [Key]
    public int Id { get; set; }

    [Required]
    public string Content { get; set; } = "";

    [Required]
    public DateTime Timestamp { get; set; } = DateTime.Now;

    [Required]
    [MaxLength(50)]
    public string Source { get; set; } = "";

    [MaxLength(50)]
    public string ContentType { get; set; } = "Text";

    public int ContentLength { get; set; }

    public bool IsFavorite { get; set; }

    [MaxLength(64)]
    public string? ContentHash { get; set; }
}

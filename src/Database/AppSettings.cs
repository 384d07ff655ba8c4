/*
 * Holds one named setting row: a required key of at most 100 characters, an optional value and
 * description, and the time it was last changed.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace OCRNotesTray.Database;

public class AppSettings
{
    [Key]
    public int Id { get; set; }

    [Required]
    [MaxLength(100)]
    public string Key { get; set; } = "";

    public string? Value { get; set; }

    public DateTime LastModified { get; set; } = DateTime.Now;

    [MaxLength(500)]
    public string? Description { get; set; }
}

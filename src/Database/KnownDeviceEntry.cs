/*
 * Remembers one device seen before: its identity, host, last address and MAC, its first and last
 * connection times, a connection counter, and favorite and active flags. Both times default to
 * local time when the object is created.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace OCRNotesTray.Database;

public class KnownDeviceEntry
{
    [Key]
    public int Id { get; set; }

    [Required]
    [MaxLength(100)]
    public string DeviceId { get; set; } = "";

    [Required]
    [MaxLength(200)]
    public string DeviceName { get; set; } = "";

    [MaxLength(200)]
    public string Hostname { get; set; } = "";

    [MaxLength(45)]
    public string LastKnownIP { get; set; } = "";

    [MaxLength(17)]
    public string MACAddress { get; set; } = "";

    public DateTime LastConnected { get; set; } = DateTime.Now;

    public DateTime FirstConnected { get; set; } = DateTime.Now;

    public int ConnectionCount { get; set; }

    public bool IsFavorite { get; set; }

    public string? PublicKey { get; set; }

    public bool IsActive { get; set; } = true;
}

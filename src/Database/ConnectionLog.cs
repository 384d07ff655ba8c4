/*
 * Logs one device connection: the device's identity, its address, the start time and the outcome.
 * The end time, duration and disconnect reason stay null unless they are set, and WasSuccessful
 * starts as true.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace OCRNotesTray.Database;

public class ConnectionLog
{
    [Key]
    public int Id { get; set; }

    [Required]
    [MaxLength(100)]
    public string DeviceId { get; set; } = "";

    [Required]
    [MaxLength(200)]
    public string DeviceName { get; set; } = "";

    /// <summary>
    /// 45 characters is enough for the longest textual form of an IPv6 address.
    /// </summary>
    [MaxLength(45)]
    public string IPAddress { get; set; } = "";

    public DateTime ConnectedAt { get; set; } = DateTime.Now;

    public DateTime? DisconnectedAt { get; set; }

    public TimeSpan? Duration { get; set; }

    public bool WasSuccessful { get; set; } = true;

    [MaxLength(500)]
    public string? DisconnectReason { get; set; }
}

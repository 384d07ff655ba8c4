/*
 * Shapes exchanged with paired devices and kept about them: connection details, device identity
 * records, a message hierarchy and clipboard history items. Each Message subclass fixes its Type
 * in its constructor. MessageTypeConverter reads that enum from JSON strings or numbers and always
 * writes it as a string, so round trips work whatever casing the other side sends.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OCRNotesTray.Models;

// Informações de conexão
public class ConnectionInfo
{
    /// <summary>
    /// ServerIP, Port and SessionId are what the QR dialog prints and copies; that dialog shows an
    /// empty SessionId as not required.
    /// </summary>
    public string ServerIP { get; set; } = "";
    public int Port { get; set; }
    public string SessionId { get; set; } = "";
}

// Informações de dispositivo conectado
public class DeviceConnection
{
    /// <summary>
    /// Every property carries an explicit camelCase JSON name, so the wire keys stay fixed
    /// regardless of the serializer's naming policy.
    /// </summary>
    [JsonPropertyName("deviceName")]
    public string DeviceName { get; set; } = "";
    
    [JsonPropertyName("ipAddress")]
    public string IPAddress { get; set; } = "";
    
    [JsonPropertyName("androidVersion")]
    public string AndroidVersion { get; set; } = "";
    
    [JsonPropertyName("appVersion")]
    public string AppVersion { get; set; } = "";
    
    [JsonPropertyName("deviceId")]
    public string DeviceId { get; set; } = ""; // ANDROID_ID único
    
    /// <summary>
    /// ConnectedAt defaults to the UTC time the object was created and IsActive starts true, so a
    /// deserialized payload without these keys keeps those values.
    /// </summary>
    [JsonPropertyName("connectedAt")]
    public DateTime ConnectedAt { get; set; } = DateTime.UtcNow;
    
    [JsonPropertyName("isActive")]
    public bool IsActive { get; set; } = true;
    
    [JsonPropertyName("hostname")]
    public string Hostname { get; set; } = ""; // Nome da máquina
    
    [JsonPropertyName("macAddress")]
    public string MACAddress { get; set; } = ""; // MAC Address
}

// Conversor personalizado para MessageType
public class MessageTypeConverter : JsonConverter<MessageType>
{
    public override MessageType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            // Strings are lowercased before matching, so "ClipboardSync", "clipboardsync" and
            // "CLIPBOARDSYNC" all map to ClipboardSync. A null string or any unlisted name falls
            // back to NoteShare.
            return reader.GetString()?.ToLowerInvariant() switch
            {
                "clipboardsync" => MessageType.ClipboardSync,
                "noteshare" => MessageType.NoteShare,
                "statusrequest" => MessageType.StatusRequest,
                "statusresponse" => MessageType.StatusResponse,
                "connectiontest" => MessageType.ConnectionTest,
                "heartbeat" => MessageType.Heartbeat,
                "filetransfer" => MessageType.FileTransfer,
                "command" => MessageType.Command,
                _ => MessageType.NoteShare // Default fallback
            };
        }
        
        // Fallback para números
        if (reader.TokenType == JsonTokenType.Number)
        {
            // Numeric tokens are cast straight to the enum. Any other token type, such as null or
            // an object, reaches the NoteShare fallback below.
            return (MessageType)reader.GetInt32();
        }
        
        return MessageType.NoteShare; // Default fallback
    }
    
    /// <summary>
    /// Writes the enum member name, for example ClipboardSync becomes "ClipboardSync", which Read
    /// turns back into the same member after lowercasing.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, MessageType value, JsonSerializerOptions options)
    {
        // Serializar sempre como string para compatibilidade com PHP
        writer.WriteStringValue(value.ToString());
    }
}

// Mensagem base para comunicação
public class Message
{
    public MessageType Type { get; set; }
    public string Content { get; set; } = "";
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    public string Source { get; set; } = ""; // IP de origem
    public string? Signature { get; set; } // Assinatura digital
    public Dictionary<string, object>? Metadata { get; set; }
}

// Mensagem de clipboard
public class ClipboardMessage : Message
{
    public string ClipboardContent { get; set; } = "";
    public string ContentType { get; set; } = "text/plain"; // text/plain, text/html, text/rtf
    public int ContentLength { get; set; }
    
    /// <summary>
    /// The constructor sets the inherited Type, so a new instance is tagged ClipboardSync without
    /// the caller doing it. The other Message subclasses follow the same pattern.
    /// </summary>
    public ClipboardMessage() 
    {
        Type = MessageType.ClipboardSync;
    }
}

// Mensagem de compartilhamento de anotação
public class NoteShareMessage : Message
{
    public string Title { get; set; } = "";
    public string NoteContent { get; set; } = ""; // Renomeado para evitar conflito
    public string Category { get; set; } = "";
    public List<string>? DetectedDates { get; set; }
    
    public NoteShareMessage()
    {
        Type = MessageType.NoteShare;
    }
}

// Status de conexão
public class StatusMessage : Message
{
    public string DeviceName { get; set; } = "";
    public bool ClipboardSyncEnabled { get; set; }
    public DateTime LastActivity { get; set; }
    public string SystemInfo { get; set; } = "";
    
    /// <summary>
    /// Instances are tagged StatusResponse, so this class carries the reply rather than the
    /// request.
    /// </summary>
    public StatusMessage()
    {
        Type = MessageType.StatusResponse;
    }
}

// Dispositivo conhecido com reconhecimento persistente
public class KnownDevice
{
    public string DeviceId { get; set; } = ""; // ANDROID_ID único
    public string DeviceName { get; set; } = "";
    public string Hostname { get; set; } = ""; // Nome da máquina
    public string LastKnownIP { get; set; } = "";
    public string MACAddress { get; set; } = ""; // MAC Address
    /// <summary>
    /// Both timestamps default to the UTC creation time and ConnectionCount starts at 0, so a new
    /// record describes a first-time device until the caller updates it.
    /// </summary>
    public DateTime LastConnected { get; set; } = DateTime.UtcNow;
    public DateTime FirstConnected { get; set; } = DateTime.UtcNow;
    public int ConnectionCount { get; set; } = 0;
    public bool IsFavorite { get; set; } = false;
    public string PublicKey { get; set; } = ""; // Para criptografia futura
}

// Item do histórico de clipboard
public class ClipboardItem
{
    public int Id { get; set; }
    public string Content { get; set; } = "";
    public string Source { get; set; } = ""; // Dispositivo origem
    public DateTime Timestamp { get; set; }
    public string Type { get; set; } = "Text";
    public bool IsFavorite { get; set; } = false;
}

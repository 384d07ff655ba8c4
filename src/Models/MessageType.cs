using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace OCRNotesTray.Models;

/// <summary>
/// Tipos de mensagens para sincronização entre aplicações
/// </summary>
[JsonConverter(typeof(MessageTypeConverter))]
public enum MessageType
{
    /// <summary>
    /// Sincronização de clipboard (texto)
    /// </summary>
    ClipboardSync,

    /// <summary>
    /// Compartilhamento de nota
    /// </summary>
    NoteShare,

    /// <summary>
    /// Solicitação de status da aplicação
    /// </summary>
    StatusRequest,

    /// <summary>
    /// Resposta de status da aplicação
    /// </summary>
    StatusResponse,

    /// <summary>
    /// Teste de conexão
    /// </summary>
    ConnectionTest,

    /// <summary>
    /// Heartbeat/Keep-alive
    /// </summary>
    Heartbeat,

    /// <summary>
    /// Transferência de arquivo
    /// </summary>
    FileTransfer,

    /// <summary>
    /// Comando personalizado
    /// </summary>
    Command
}

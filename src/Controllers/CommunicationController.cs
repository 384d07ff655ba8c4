using System;
using System.Threading.Tasks;
using OCRNotesTray.Models;
using OCRNotesTray.Services;

namespace OCRNotesTray.Controllers;

/// <summary>
/// Controller principal de comunicação com o app Android
/// Coordena todo o fluxo de dados entre Windows e mobile
/// </summary>
public class CommunicationController : IDisposable
{
    /// <summary>
    /// Recreated only by StartServerAsync if null; it is never set to null in this class.
    /// </summary>
    private SocketServer _socketServer;
    private DeviceConnection? _connectedDevice;
    private bool _isConnectionActive;

    // Eventos para notificar a UI
    public event Action<DeviceConnection>? OnDeviceConnected;
    public event Action? OnDeviceDisconnected;
    public event Action<Message>? OnMessageReceived;
    public event Action<string, Exception>? OnError;

    /// <summary>
    /// Both flags must hold; the disconnect handler clears them together.
    /// </summary>
    public bool IsConnected => _isConnectionActive && _connectedDevice != null;
    public DeviceConnection? ConnectedDevice => _connectedDevice;

    public CommunicationController()
    {
        InitializeSocketServer();
    }

    /// <summary>
    /// Inicializa o servidor socket
    /// </summary>
    private void InitializeSocketServer()
    {
        _socketServer = new SocketServer();
        
        // Conectar eventos do SocketServer
        _socketServer.DeviceConnected += HandleDeviceConnected;
        _socketServer.DeviceDisconnected += HandleDeviceDisconnected;
        _socketServer.MessageReceived += HandleMessageReceived;
        // Note: SocketServer não tem evento de erro, vamos tratar exceções no código
    }

    /// <summary>
    /// Inicia o servidor de comunicação
    /// </summary>
    public async Task<bool> StartServerAsync(string ipAddress, int port)
    {
        try
        {
            // Se o servidor já existe, reutilizar
            if (_socketServer == null)
            {
                InitializeSocketServer();
            }
            
            // Start is called on each invocation even if the server already exists. It listens on
            // the requested port on every interface, the requested address and loopback among them.
            _socketServer.Start(port);
            Console.WriteLine($"🚀 Servidor iniciado em {ipAddress}:{port}");
            return true;
        }
        catch (Exception ex)
        {
            OnError?.Invoke($"Erro ao iniciar servidor: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// Para o servidor
    /// </summary>
    public void StopServer()
    {
        try
        {
            // Clears the local connection state directly, since stopping the server may not raise
            // DeviceDisconnected.
            _socketServer?.Stop();
            _isConnectionActive = false;
            _connectedDevice = null;
        }
        catch (Exception ex)
        {
            OnError?.Invoke($"Erro ao parar servidor: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Envia mensagem para o dispositivo Android conectado
    /// </summary>
    public async Task<bool> SendMessageAsync(Message message)
    {
        // Logs diagnostic state before the connection check so failed sends can be traced.
        Console.WriteLine($"🔍 SendMessageAsync - IsConnected: {IsConnected}");
        Console.WriteLine($"🔍 SendMessageAsync - _socketServer != null: {_socketServer != null}");
        Console.WriteLine($"🔍 SendMessageAsync - _isConnectionActive: {_isConnectionActive}");
        Console.WriteLine($"🔍 SendMessageAsync - _connectedDevice != null: {_connectedDevice != null}");
        
        // Returns false and raises OnError with a null exception when nothing is connected, so
        // OnError subscribers must allow a null exception.
        if (!IsConnected)
        {
            OnError?.Invoke("Não há dispositivo conectado", null);
            return false;
        }

        try
        {
            if (_socketServer != null)
            {
                // The whole Message is sent as one JSON text; the receiving side must deserialise
                // the same shape.
                var messageText = System.Text.Json.JsonSerializer.Serialize(message);
                Console.WriteLine($"📤 Enviando mensagem JSON: {messageText}");
                
                var result = await _socketServer.SendMessage(messageText);
                Console.WriteLine($"📤 Resultado do envio: {result}");
                return result;
            }
            else
            {
                Console.WriteLine($"❌ _socketServer é null");
                OnError?.Invoke("SocketServer não está inicializado", null);
                return false;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Exception em SendMessageAsync: {ex.Message}");
            Console.WriteLine($"❌ StackTrace: {ex.StackTrace}");
            OnError?.Invoke($"Erro ao enviar mensagem: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// Envia clipboard para o Android
    /// </summary>
    public async Task<bool> SendClipboardToAndroidAsync(string content)
    {
        var message = new Message
        {
            Type = MessageType.ClipboardSync,
            Content = content,
            Source = "Windows",
            Timestamp = DateTime.UtcNow
        };

        return await SendMessageAsync(message);
    }

    /// <summary>
    /// Envia resposta de status
    /// </summary>
    public async Task<bool> SendStatusResponseAsync()
    {
        // Anonymous object serialised into the Content string, so the status is JSON nested inside
        // the message JSON.
        var statusData = new
        {
            deviceName = Environment.MachineName,
            platform = $"Windows {Environment.OSVersion.Version}",
            isServerRunning = true,
            timestamp = DateTime.UtcNow
        };

        var message = new Message
        {
            Type = MessageType.StatusResponse,
            Content = System.Text.Json.JsonSerializer.Serialize(statusData),
            Source = "Windows",
            Timestamp = DateTime.UtcNow
        };

        return await SendMessageAsync(message);
    }

    /// <summary>
    /// Handlers dos eventos do servidor
    /// </summary>
    private void HandleDeviceConnected(DeviceConnection device)
    {
        // Only one device is tracked; a second connection replaces the first in this field.
        _connectedDevice = device;
        _isConnectionActive = true;
        Console.WriteLine($"✅ Dispositivo conectado: {device.DeviceName}");
        OnDeviceConnected?.Invoke(device);
    }

    private void HandleDeviceDisconnected()
    {
        Console.WriteLine($"❌ Dispositivo desconectado: {_connectedDevice?.DeviceName ?? "Unknown"}");
        _connectedDevice = null;
        _isConnectionActive = false;
        OnDeviceDisconnected?.Invoke();
    }

    private void HandleMessageReceived(string plainMessage)
    {
        try
        {
            // The raw message is logged in full, including any clipboard text it carries.
            Console.WriteLine($"📨 Mensagem recebida: {plainMessage}");

            // Parsear e processar mensagem
            var message = System.Text.Json.JsonSerializer.Deserialize<Message>(plainMessage);
            if (message != null)
            {
                Console.WriteLine($"✅ Mensagem parseada: {message.Type}");
                OnMessageReceived?.Invoke(message);
            }
            else
            {
                Console.WriteLine("❌ Falha ao parsear mensagem");
            }
        }
        catch (Exception ex)
        {
            OnError?.Invoke($"Erro ao processar mensagem: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Has no subscription in this class; SocketServer exposes no error event to attach it to.
    /// </summary>
    private void HandleError(string message, Exception exception)
    {
        Console.WriteLine($"❌ Erro na comunicação: {message}");
        OnError?.Invoke(message, exception);
    }

    /// <summary>
    /// Limpa recursos
    /// </summary>
    public void Dispose()
    {
        StopServer();
        _socketServer?.Dispose();
    }
}

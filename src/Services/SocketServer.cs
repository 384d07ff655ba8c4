/*
 * Runs a TCP server that accepts one device at a time and exchanges length-prefixed UTF-8 frames
 * with it, and works out which local IPv4 address to advertise to devices. Start launches a
 * background accept loop. Each accepted client goes through a handshake and then a listen loop,
 * and the accept loop waits for that connection to end before accepting another. _stream and
 * _connectedClient are shared by the listen loop and SendMessage, and are non-null only while a
 * connection is being handled. The static GetLocalIP chain runs in order: a saved preferred
 * address, then a scan of physical interfaces, then a route lookup, then loopback.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using OCRNotesTray.Models;
using OCRNotesTray.Properties;

namespace OCRNotesTray.Services;

/// <summary>
/// Events are raised from the background task started in Start, not from the thread that called
/// Start, so handlers that touch UI state must marshal themselves.
/// </summary>
public class SocketServer : IDisposable
{
    /// <summary>
    /// Used by Start when no port is given; the listener binds on every local interface
    /// (IPAddress.Any).
    /// </summary>
    public const int DEFAULT_PORT = 8889;
    private TcpListener? _listener;
    /// <summary>
    /// Set only after a client passes the accept loop. HandleClientConnectionAsync's finally block
    /// resets it to null, which lets the next connection be accepted.
    /// </summary>
    private TcpClient? _connectedClient;
    /// <summary>
    /// Stream of the current client. ReceiveDataAsync, SendDataAsync and SendMessage all read this
    /// field rather than taking a parameter, so they only work during a connection.
    /// </summary>
    private NetworkStream? _stream;
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Guards both Start and Stop against repeated calls, and is checked by the accept and listen
    /// loops on every iteration.
    /// </summary>
    private bool _isRunning;

    /// <summary>
    /// Raised only after a successful handshake, with the deserialized device info, just before
    /// message listening begins.
    /// </summary>
    public event Action<DeviceConnection>? DeviceConnected;
    /// <summary>
    /// Can arrive without a preceding DeviceConnected, because a failed handshake still runs the
    /// cleanup that raises it. Stop also raises it whether or not a device was connected.
    /// </summary>
    public event Action? DeviceDisconnected;
    public event Action<string>? MessageReceived;

    /// <summary>
    /// Returns as soon as the listener is bound; accepting and all client traffic continue on a
    /// fire-and-forget task.
    /// </summary>
    public void Start(int port = DEFAULT_PORT)
    {
        if (_isRunning) return;

        try
        {
            _cancellationTokenSource = new CancellationTokenSource();
            // If binding fails, for example because the port is in use, _isRunning stays false, so
            // a later Start call will try again.
            _listener = new TcpListener(IPAddress.Any, port);
            _listener.Start();
            _isRunning = true;

            // The token is captured here so that Stop's Cancel reaches the accept loop and every
            // connection it handles.
            _ = Task.Run(() => AcceptClientsAsync(_cancellationTokenSource.Token));
        }
        catch (Exception ex)
        {
            // Wraps any startup failure so callers catch one exception type, with the original
            // kept as the inner exception.
            throw new InvalidOperationException($"Erro ao iniciar servidor: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Order matters: clearing the flag first makes the loops treat the errors caused by closing
    /// the stream and stopping the listener as shutdown rather than as faults to retry.
    /// </summary>
    public void Stop()
    {
        if (!_isRunning) return;

        _isRunning = false;
        _cancellationTokenSource?.Cancel();
        _stream?.Close();
        _connectedClient?.Close();
        _listener?.Stop();

        // Raised here even when no device was connected, so listeners should treat it as
        // idempotent.
        DeviceDisconnected?.Invoke();
    }

    /// <summary>
    /// Serves one client at a time, because the handling call is awaited inside the loop; a second
    /// device can connect only after the first one's cleanup has finished.
    /// </summary>
    private async Task AcceptClientsAsync(CancellationToken cancellationToken)
    {
        Console.WriteLine("🎧 Iniciando loop de aceitação de clientes...");

        while (_isRunning && !cancellationToken.IsCancellationRequested)
        {
            try
            {
                Console.WriteLine($"👂 Aguardando nova conexão na porta {((IPEndPoint)_listener!.LocalEndpoint).Port}...");
                
                // Stop makes this await fail with ObjectDisposedException or a SocketException.
                // Either way the loop ends, because _isRunning is already false.
                var client = await _listener!.AcceptTcpClientAsync();
                Console.WriteLine($"🔗 Nova conexão recebida de {client.Client.RemoteEndPoint}");
                
                // Verificar se já há um cliente conectado
                if (_connectedClient != null)
                {
                    Console.WriteLine("❌ Rejeitando conexão - já existe um cliente conectado");
                    client.Close();
                    continue;
                }
                
                Console.WriteLine($"✅ Aceitando conexão...");
                
                await HandleClientConnectionAsync(client, cancellationToken);
            }
            catch (ObjectDisposedException)
            {
                // Listener disposed by Stop; leave the loop without logging.
                break;
            }
            catch (Exception ex)
            {
                // Only errors seen while still running are logged and throttled with a one-second
                // pause. After Stop, the loop condition ends the loop instead.
                if (_isRunning)
                {
                    Console.WriteLine($"Erro ao aceitar cliente: {ex.Message}");
                    await Task.Delay(1000, cancellationToken);
                }
            }
        }
    }

    /// <summary>
    /// Owns the whole lifetime of one client: it publishes the client to the shared fields, runs
    /// the handshake and then the listen loop, and always clears the fields and raises
    /// DeviceDisconnected on the way out.
    /// </summary>
    private async Task HandleClientConnectionAsync(TcpClient client, CancellationToken cancellationToken)
    {
        try
        {
            // Delay para garantir que a conexão esteja estável
            await Task.Delay(100, cancellationToken);
            
            // From here on the shared fields point at this client, so SendMessage can write to it
            // even before the handshake has finished.
            _connectedClient = client;
            _stream = client.GetStream();

            // Configurar timeout na conexão
            client.ReceiveTimeout = 30000; // 30 segundos
            client.SendTimeout = 30000;

            // A null result (no frame, unparsable JSON, a JSON literal null, or a failed send)
            // skips straight to cleanup, and the client is disconnected.
            var deviceInfo = await PerformHandshakeAsync(cancellationToken);
            
            if (deviceInfo != null)
            {
                DeviceConnected?.Invoke(deviceInfo);
                await ListenForMessagesAsync(cancellationToken);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Erro na comunicação com cliente: {ex.Message}");
            Console.WriteLine($"Stack trace: {ex.StackTrace}");
        }
        finally
        {
            try
            {
                _stream?.Close();
                _connectedClient?.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Erro ao fechar conexão: {ex.Message}");
            }
            finally
            {
                _connectedClient = null;
                _stream = null;
                Console.WriteLine("🔄 Cliente desconectado - servidor pronto para novas conexões");
                DeviceDisconnected?.Invoke();
            }
        }
    }

    /// <summary>
    /// The device must send one frame holding a JSON DeviceConnection, optionally prefixed with
    /// "PLAIN:". The server then answers with a fixed confirmation frame, and the device info is
    /// returned only once that send has succeeded.
    /// </summary>
    private async Task<DeviceConnection?> PerformHandshakeAsync(CancellationToken cancellationToken)
    {
        try
        {

            Console.WriteLine("🔄 Iniciando handshake simplificado...");

            // 1. Receber informações do dispositivo
            Console.WriteLine("📥 Aguardando informações do dispositivo...");
            // Uses the connection's own token without the five-minute limit, so a silent device
            // keeps the handshake waiting until Stop or until the socket fails.
            var deviceInfoData = await ReceiveDataAsync(cancellationToken);
            if (deviceInfoData == null) 
            {
                Console.WriteLine("❌ Falha ao receber informações do dispositivo");
                return null;
            }

            var deviceInfoJson = Encoding.UTF8.GetString(deviceInfoData);
            Console.WriteLine($"📱 Dados do dispositivo recebidos: {deviceInfoJson}");
            
            // Limpar prefixo PLAIN: se presente
            string cleanJson;
            // Strips exactly six characters. For example, "PLAIN:{\"DeviceName\":\"x\"}" becomes
            // "{\"DeviceName\":\"x\"}", while a payload without the prefix is parsed unchanged.
            if (deviceInfoJson.StartsWith("PLAIN:"))
            {
                cleanJson = deviceInfoJson.Substring(6); // Remove "PLAIN:"
            }
            else
            {
                cleanJson = deviceInfoJson;
            }
            
            DeviceConnection? deviceInfo;
            try
            {
                // Uses default serializer options, so JSON property names must match the model's
                // property names, including case.
                deviceInfo = JsonSerializer.Deserialize<DeviceConnection>(cleanJson);
                Console.WriteLine($"✅ Dispositivo identificado: {deviceInfo?.DeviceName}");
            }
            catch (Exception jsonEx)
            {
                Console.WriteLine($"❌ Erro ao parsear informações do dispositivo: {jsonEx.Message}");
                Console.WriteLine($"📄 Conteúdo recebido: {cleanJson}");
                return null;
            }

            // 2. Enviar confirmação simples
            Console.WriteLine("📤 Enviando confirmação de conexão...");
            // Framed like every other message, with a four-byte length before the text.
            var confirmationData = Encoding.UTF8.GetBytes("PLAIN:CONNECTION_CONFIRMED");
            await SendDataAsync(confirmationData, cancellationToken);
            Console.WriteLine("✅ Confirmação enviada");

            Console.WriteLine("🎉 Handshake simplificado concluído com sucesso!");
            return deviceInfo;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"💥 Erro no handshake simplificado: {ex.Message}");
            Console.WriteLine($"Stack trace: {ex.StackTrace}");
            return null;
        }
    }

    /// <summary>
    /// Loops until cancellation, a closed or broken connection, or Stop. Heartbeats are answered
    /// here and never reach MessageReceived; every other frame, minus any "PLAIN:" prefix, is
    /// handed to MessageReceived.
    /// </summary>
    private async Task ListenForMessagesAsync(CancellationToken cancellationToken)
    {
        Console.WriteLine("🎧 Iniciando escuta de mensagens...");
        
        // _stream is checked too, because Stop closes it from another thread.
        while (_isRunning && _stream != null && !cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Timeout de 5 minutos por mensagem individual
                using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // The limit is recreated for every frame, so it bounds the idle time before each
                // message, not the length of the whole session.
                timeoutCts.CancelAfter(TimeSpan.FromMinutes(5));
                
                var data = await ReceiveDataAsync(timeoutCts.Token);
                
                if (data != null)
                {
                    var message = Encoding.UTF8.GetString(data);
                    
                    // Remover prefixo PLAIN: se presente
                    if (message.StartsWith("PLAIN:"))
                    {
                        message = message.Substring(6); // Remove "PLAIN:"
                    }
                    
                    // Heartbeat detection is a plain substring match on the compact form:
                    // "type":"Heartbeat" with either capitalisation of the key, with no whitespace
                    // around the colon. Any other spacing is delivered to MessageReceived as an
                    // ordinary message.
                    Console.WriteLine($"📨 Mensagem recebida: {message.Length} chars");
                    
                    // Detectar heartbeat
                    if (message.Contains("\"type\":\"Heartbeat\"") || message.Contains("\"Type\":\"Heartbeat\""))
                    {
                        Console.WriteLine($"💓 Heartbeat recebido - enviando resposta");
                        // Responder ao heartbeat
                        try
                        {
                            var response = Encoding.UTF8.GetBytes("PLAIN:{\"type\":\"HeartbeatResponse\",\"status\":\"ok\"}");
                            await SendDataAsync(response, cancellationToken);
                            Console.WriteLine($"💓 Resposta ao heartbeat enviada");
                            // Skips MessageReceived, so subscribers never see heartbeats. A failed
                            // reply also continues, leaving any broken socket to be detected on
                            // the next read.
                            continue;
                        }
                        catch (Exception hbEx)
                        {
                            Console.WriteLine($"❌ Erro ao responder heartbeat: {hbEx.Message}");
                            continue;
                        }
                    }
                    
                    // Runs synchronously on the listen loop, so a slow handler delays reading the
                    // next frame.
                    MessageReceived?.Invoke(message);
                }
                else
                {
                    // DeviceDisconnected é disparado uma vez, no finally de HandleClientConnectionAsync
                    Console.WriteLine($"🔌 Conexão perdida - encerrando escuta");
                    break;
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Cancelamento solicitado
                Console.WriteLine($"🛑 Cancelamento solicitado - saindo do loop de escuta");
                // Only the outer token, triggered by Stop, ends listening; the filter tells this
                // apart from the per-message timeout below.
                break;
            }
            catch (OperationCanceledException)
            {
                // Timeout na mensagem individual
                Console.WriteLine($"⏰ Timeout na escuta de mensagens - continuando...");
                // The five-minute idle limit expired while waiting for the start of a frame.
                // Nothing was consumed, so the next read starts cleanly at a frame boundary.
                continue;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao receber dados: {ex.Message}");
                Console.WriteLine($"Stack trace: {ex.StackTrace}");
                
                // Se for erro de rede, desconectar
                if (ex is SocketException || ex is System.IO.IOException)
                {
                    // ReceiveDataAsync already turns read failures into null, so exceptions
                    // reaching here come mostly from MessageReceived handlers or from other code
                    // run in this loop.
                    Console.WriteLine($"🔌 Erro na conexão - encerrando escuta");
                    break;
                }
                
                // Para outros erros, continuar tentando
                Console.WriteLine($"⚠️ Erro recuperável - continuando escuta...");
                // If Stop cancels during this pause, the cancellation leaves the loop and is
                // logged by HandleClientConnectionAsync's catch.
                await Task.Delay(1000, cancellationToken);
            }
        }
        
        Console.WriteLine($"🔇 Escuta de mensagens finalizada");
    }

    /// <summary>
    /// Returns false instead of throwing when there is no connection or when the send fails. It
    /// cannot be cancelled by Stop, but closing the stream makes the pending write fail, which
    /// yields false.
    /// </summary>
    public async Task<bool> SendMessage(string plainMessage)
    {
        if (_stream == null || !_isRunning) return false;

        try
        {
            // The prefix is added here, so callers pass bare text, mirroring the stripping done on
            // received frames.
            var messageWithPrefix = "PLAIN:" + plainMessage;
            var messageBytes = Encoding.UTF8.GetBytes(messageWithPrefix);
            await SendDataAsync(messageBytes, CancellationToken.None);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Erro ao enviar mensagem: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Reads one frame: a four-byte little-endian Int32 length followed by that many payload bytes.
    /// Returns null on a missing stream, on end of stream, on an out-of-range length or on any read
    /// error; only cancellation is thrown.
    /// </summary>
    private async Task<byte[]?> ReceiveDataAsync(CancellationToken cancellationToken)
    {
        if (_stream == null) 
        {
            Console.WriteLine("❌ Stream é null");
            return null;
        }

        try
        {
            Console.WriteLine("📥 Aguardando dados...");
            
            // Ler tamanho dos dados (4 bytes)
            var lengthBuffer = new byte[4];
            var bytesRead = 0;
            
            // Só a espera pelo início de um quadro é cancelável: um quadro começado é lido inteiro,
            // senão o resto dele seria lido depois como o tamanho do próximo
            while (bytesRead < 4)
            {
                var read = await _stream.ReadAsync(lengthBuffer.AsMemory(bytesRead, 4 - bytesRead), bytesRead == 0 ? cancellationToken : CancellationToken.None);
                if (read == 0) 
                {
                    Console.WriteLine("❌ Conexão fechada pelo cliente durante leitura do tamanho");
                    return null;
                }
                bytesRead += read;
                Console.WriteLine($"📥 Lidos {read} bytes do tamanho ({bytesRead}/4)");
            }
            
            // Tamanho recebido em little-endian
            var dataLength = BitConverter.IsLittleEndian ? 
                           BitConverter.ToInt32(lengthBuffer, 0) : 
                           BitConverter.ToInt32(lengthBuffer.Reverse().ToArray(), 0);
            // Example: the bytes 0A 00 00 00 give a length of 10 on any host, because the buffer
            // is reversed on big-endian machines before conversion.
            Console.WriteLine($"📏 Tamanho dos dados: {dataLength} bytes");
            
            // Accepted range is 1 to 1,048,576 bytes. A zero or negative length, or 1,048,577,
            // throws; the catch below turns that into null, which ends the connection.
            if (dataLength <= 0 || dataLength > 1024 * 1024) // Máximo 1MB
            {
                Console.WriteLine($"❌ Tamanho de dados inválido: {dataLength}");
                throw new InvalidOperationException($"Tamanho de dados inválido: {dataLength}");
            }
            
            // Ler dados
            var dataBuffer = new byte[dataLength];
            bytesRead = 0;
            
            while (bytesRead < dataLength)
            {
                // The payload read ignores cancellation, so once a length has arrived the whole
                // frame is read even if the timeout or Stop fires in the meantime.
                var read = await _stream.ReadAsync(dataBuffer.AsMemory(bytesRead, dataLength - bytesRead), CancellationToken.None);
                if (read == 0) 
                {
                    Console.WriteLine("❌ Conexão fechada pelo cliente durante leitura dos dados");
                    return null;
                }
                bytesRead += read;
                Console.WriteLine($"📥 Lidos {read} bytes dos dados ({bytesRead}/{dataLength})");
            }
            
            Console.WriteLine($"✅ Dados recebidos com sucesso: {dataLength} bytes");
            return dataBuffer;
        }
        // O cancelamento (o tempo limite de uma mensagem) chega a quem espera, que continua a escuta
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Console.WriteLine($"💥 Erro ao receber dados: {ex.Message}");
            Console.WriteLine($"Stack trace: {ex.StackTrace}");
            // Null is what the listen loop reads as connection lost, so any unexpected read
            // failure disconnects the client.
            return null;
        }
    }

    /// <summary>
    /// Writes the mirror of ReceiveDataAsync's format. For example, a 9-byte payload is sent as 09
    /// 00 00 00 followed by the 9 bytes.
    /// </summary>
    private async Task SendDataAsync(byte[] data, CancellationToken cancellationToken)
    {
        if (_stream == null) throw new InvalidOperationException("Stream não disponível");

        // Enviar tamanho dos dados em little-endian
        var lengthBytes = BitConverter.GetBytes(data.Length);
        // Forces little-endian on big-endian hosts, so the byte order on the wire does not depend
        // on the machine.
        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(lengthBytes);
        }
        
        // Length and payload go out as two writes with no lock, so frame boundaries rely on the
        // receiver reading the length first.
        await _stream.WriteAsync(lengthBytes, cancellationToken);
        await _stream.WriteAsync(data, cancellationToken);
        await _stream.FlushAsync(cancellationToken);
    }

    public static string GetLocalIP(bool forceDetection = false)
    {
        try
        {
            // 1. Verificar se existe IP preferido salvo - SOMENTE se não for forçar detecção
            if (!forceDetection)
            {
                // A saved address is reused only if it parses as non-loopback IPv4 and is still
                // bound to an interface that is up.
                var savedIP = Settings.Default.PreferredIP;
                if (!string.IsNullOrEmpty(savedIP) && IsValidIP(savedIP) && IsIPCurrentlyActive(savedIP))
                {
                    Console.WriteLine($"✅ Usando IP preferido (ainda ativo): {savedIP}");
                    return savedIP;
                }
                else if (!string.IsNullOrEmpty(savedIP))
                {
                    Console.WriteLine($"⚠️ IP preferido '{savedIP}' não está mais ativo - detectando novo IP...");
                    // Limpar IP inativo das configurações
                    Settings.Default.PreferredIP = "";
                    // A stale preference is erased and persisted immediately, so later calls go
                    // straight to detection.
                    Settings.Default.Save();
                }
            }
            else
            {
                Console.WriteLine("🔄 Forçando detecção de IP (ignorando cache)...");
            }

            // Each entry pairs an address with its interface's priority. An interface with several
            // IPv4 addresses adds one entry for each.
            var candidateIPs = new List<(string ip, int priority)>();

            // 2. Buscar todas as interfaces de rede disponíveis e operacionais
            var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && 
                            ni.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback);

            foreach (var networkInterface in networkInterfaces)
            {
                // Lowercased because IsVirtualInterface compares against lowercase keywords.
                var interfaceDescription = networkInterface.Description.ToLower();
                var interfaceName = networkInterface.Name.ToLower();
                
                // Filtrar interfaces virtuais e problemáticas
                if (IsVirtualInterface(interfaceDescription, interfaceName))
                    continue;
                
                // Buscar endereços IPv4 da interface
                var ipProperties = networkInterface.GetIPProperties();
                foreach (var address in ipProperties.UnicastAddresses)
                {
                    // Keeps only IPv4 (InterNetwork); IPv6 unicast addresses are skipped.
                    if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        var ipAddress = address.Address.ToString();
                        
                        // Ignorar loopback E IPs virtuais problemáticos
                        if (!System.Net.IPAddress.IsLoopback(address.Address) && !IsPrivateVirtualIP(ipAddress))
                        {
                            // Priorizar por tipo de interface
                            var priority = GetNetworkPriority(networkInterface.NetworkInterfaceType, interfaceDescription);
                            
                            // Only addresses that passed the interface keyword filter, the
                            // loopback check and the address-prefix filter reach this point.
                            candidateIPs.Add((ipAddress, priority));
                        }
                    }
                }
            }

            // 3. Ordenar por prioridade
            if (candidateIPs.Any())
            {
                // OrderByDescending is stable, so when priorities tie the first address in
                // enumeration order wins. For example, a Wi-Fi address at 80 and a GigabitEthernet
                // address at 90 yield the GigabitEthernet one.
                var bestIP = candidateIPs.OrderByDescending(x => x.priority).First();
                Console.WriteLine($"Usando IP: {bestIP.ip}");
                return bestIP.ip;
            }

            // 4. Usar conexão externa como último recurso
            return GetIPByExternalConnection();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Erro ao obter IP local: {ex.Message}");
            return GetIPByExternalConnection();
        }
    }

    /// <summary>
    /// Matches any keyword as a substring of the description or the name, so short keywords like
    /// "tap" or "tun" also exclude any interface whose text merely contains those letters.
    /// </summary>
    private static bool IsVirtualInterface(string description, string name)
    {
        // Filtrar interfaces virtuais conhecidas
        var virtualKeywords = new[]
        {
            "virtual", "vmware", "virtualbox", "vbox", "hyper-v", "docker", 
            "vethernet", "wsl", "tap", "tun", "vpn", "hamachi", "loopback",
            "microsoft km-test", "teredo", "isatap", "6to4", "bluetooth",
            "npcap", "winpcap", "bridge", "vnic", "vswitch"
        };

        // Case-sensitive Contains, so both arguments must already be lowercase, as GetLocalIP
        // passes them.
        return virtualKeywords.Any(keyword => 
            description.Contains(keyword) || name.Contains(keyword));
    }

    private static bool IsPrivateVirtualIP(string ip)
    {
        // IPs privados que geralmente são de interfaces virtuais/problemáticas
        var problematicRanges = new[]
        {
            "172.16.",    // Docker default
            "172.17.",    // Docker bridge
            "172.18.",    // Docker networks
            "172.19.",    // Docker networks
            "172.20.",    // Docker networks
            "192.168.99.", // VirtualBox default
            "10.0.75.",   // VMware default
            "169.254.",   // APIPA (Auto-configuration)
            "127."        // Loopback
        };

        return problematicRanges.Any(range => ip.StartsWith(range));
    }

    /// <summary>
    /// Higher means preferred. Interface types not listed get 50, below every listed type.
    /// </summary>
    private static int GetNetworkPriority(System.Net.NetworkInformation.NetworkInterfaceType type, string description)
    {
        // Prioridade simplificada: Ethernet > WiFi > Outras físicas
        return type switch
        {
            System.Net.NetworkInformation.NetworkInterfaceType.Ethernet => description.Contains("virtual") ? 60 : 100,
            System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 => 80,
            System.Net.NetworkInformation.NetworkInterfaceType.GigabitEthernet => 90,
            System.Net.NetworkInformation.NetworkInterfaceType.FastEthernetT => 70,
            _ => 50 // Reduzir prioridade de interfaces desconhecidas
        };
    }

    /// <summary>
    /// Connecting a datagram socket sends no packet; it only makes the operating system choose the
    /// local address it would route through to that external destination, and that address is read
    /// back.
    /// </summary>
    private static string GetIPByExternalConnection()
    {
        try
        {
            // Como último recurso, descobrir IP através de conexão externa
            using var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.IP);
            // Throws when no route exists, for example with every network down, which leads to the
            // loopback fallback.
            socket.Connect("8.8.8.8", 80);
            var endPoint = socket.LocalEndPoint as System.Net.IPEndPoint;
            socket.Close();
            
            // Falls back to loopback if the socket reports no IP endpoint.
            var ip = endPoint?.Address.ToString() ?? "127.0.0.1";
            Console.WriteLine($"IP descoberto via conexão externa: {ip}");
            return ip;
        }
        catch
        {
            Console.WriteLine("Fallback para localhost");
            return "127.0.0.1";
        }
    }

    /// <summary>
    /// Accepts only a parseable, non-loopback IPv4 address, so a saved IPv6 or 127.x value is never
    /// reused.
    /// </summary>
    private static bool IsValidIP(string ip)
    {
        return System.Net.IPAddress.TryParse(ip, out var address) && 
               address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
               !System.Net.IPAddress.IsLoopback(address);
    }

    /// <summary>
    /// Unlike detection, this scans every interface that is up, including virtual and loopback
    /// ones, so a saved address on a filtered adapter still counts as active.
    /// </summary>
    private static bool IsIPCurrentlyActive(string ip)
    {
        try
        {
            var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up);

            foreach (var networkInterface in networkInterfaces)
            {
                var ipProperties = networkInterface.GetIPProperties();
                foreach (var address in ipProperties.UnicastAddresses)
                {
                    // Exact text comparison, so the saved value must be in the same textual form
                    // that IPAddress.ToString produces.
                    if (address.Address.ToString() == ip)
                    {
                        Console.WriteLine($"✅ IP {ip} encontrado na interface ativa: {networkInterface.Name}");
                        return true;
                    }
                }
            }
            
            Console.WriteLine($"❌ IP {ip} não encontrado em nenhuma interface ativa");
            return false;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"⚠️ Erro ao verificar se IP está ativo: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Stop is a no-op if the server is not running, so Dispose is safe to call on a server that
    /// was never started or was already stopped.
    /// </summary>
    public void Dispose()
    {
        Stop();
        _cancellationTokenSource?.Dispose();
    }
}

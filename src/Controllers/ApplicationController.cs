/*
 * Acts as the hub of the tray application. The constructor builds every controller and service,
 * wires their events to private handlers, starts clipboard monitoring, and starts the optional
 * startup QR code and the update check. Messages from the connected phone are routed by type into
 * the local clipboard and re-raised as events for the UI. Local clipboard changes and OCR results
 * go to the phone only when clipboard sync is on and a device is connected, so the flag
 * _clipboardSyncEnabled is the shared state that gates every outgoing send. UI code uses only the
 * public methods and events here, and some events are raised from background tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OCRNotesTray.Models;
using OCRNotesTray.Services;
using OCRNotesTray.Themes;

namespace OCRNotesTray.Controllers
{
    /// <summary>
    /// Controlador principal da aplicação (Orquestrador)
    /// </summary>
    public class ApplicationController : IDisposable
    {
        /// <summary>
        /// All these components are created in the constructor and never reassigned afterwards.
        /// </summary>
        private readonly CommunicationController _communicationController;
        private readonly ClipboardController _clipboardController;
        private readonly OCRController _ocrController;
        private readonly ScreenCaptureController _screenCaptureController;
        private readonly CaptureHistoryService _captureHistoryService;
        private readonly KnownDevicesManager _knownDevicesManager;
        private readonly QRCodeService _qrCodeService;
        private readonly SettingsService _settingsService;
        private readonly ThemeManager _themeManager;
        private readonly MaterialThemeManager _materialThemeManager;
        private readonly UpdateService _updateService;
        private readonly LocalizationService _localizationService;
        private readonly HotKeyService _hotKeyService;

        /// <summary>
        /// Gates every outgoing clipboard and OCR send to the phone. It starts false, is flipped
        /// only by ToggleClipboardSync, and is forced back to false in HandleDeviceDisconnected, so
        /// each new connection starts with sync off.
        /// </summary>
        private bool _clipboardSyncEnabled = false;
        /// <summary>
        /// Written by StartServerAndShowQRAsync before the server is started, so they keep the
        /// attempted address even when the start fails.
        /// </summary>
        private string? _currentServerIP;
        private int _currentServerPort;

        // Eventos
        public event Action<DeviceConnection>? OnDeviceConnected;
        /// <summary>
        /// Raised with no argument from HandleDeviceDisconnected, after the sync flag has already
        /// been cleared.
        /// </summary>
        public event Action? OnDeviceDisconnected;
        /// <summary>
        /// Receives short status texts such as "Aguardando conexão...", "Conectado: " plus the
        /// device name, "Desconectado", or the sync state.
        /// </summary>
        public event Action<string>? OnStatusChanged;
        /// <summary>
        /// Collects errors from communication, OCR, screen capture, startup, the QR server and
        /// settings. The exception is null when the failure is a plain condition, such as no device
        /// being connected or the server refusing to start.
        /// </summary>
        public event Action<string, Exception?>? OnError;
        /// <summary>
        /// Raised only for NoteShare messages, after the note text has already been placed on the
        /// local clipboard.
        /// </summary>
        public event Action<Message>? OnNoteReceived;
        /// <summary>
        /// Raised from three sources: the clipboard controller's own history event, a 200 ms
        /// delayed continuation after each non-empty remote message, and every new screen capture.
        /// Subscribers may therefore see several calls for one change, and some of them off the UI
        /// thread.
        /// </summary>
        public event Action? OnClipboardHistoryUpdated;
        public event Action<string>? OnOCRTextExtracted; // 📝 Evento para OCR extraído
        public event Action<string>? OnOCRStatusChanged;  // 📊 Evento para status OCR
        /// <summary>
        /// Raised only after DownloadAndInstallUpdateAsync returns without throwing. When the check
        /// was started by the startup timer, this runs on a thread-pool thread.
        /// </summary>
        public event Action? OnExitRequested; // 🚪 O instalador de uma atualização foi iniciado

        // Propriedades públicas
        public bool IsConnected => _communicationController.IsConnected;
        /// <summary>
        /// Reports the flag alone. It can be true while no device is connected, and in that case
        /// nothing is sent.
        /// </summary>
        public bool IsClipboardSyncEnabled => _clipboardSyncEnabled;
        public DeviceConnection? ConnectedDevice => _communicationController.ConnectedDevice;
        /// <summary>
        /// Read-only view passed straight through from the clipboard controller, which holds the
        /// actual list.
        /// </summary>
        public IReadOnlyList<ClipboardItem> ClipboardHistory => _clipboardController.History;
        public SettingsService Settings => _settingsService;
        public ThemeManager ThemeManager => _themeManager;
        public MaterialThemeManager MaterialThemeManager => _materialThemeManager;
        public OCRController OCRController => _ocrController;
        public CaptureHistoryService CaptureHistoryService => _captureHistoryService;
        public LocalizationService Localization => _localizationService;

        /// <summary>
        /// Order matters here. SettingsService and ClipboardController must exist before
        /// OCRController receives them, and CaptureHistoryService must exist before the capture
        /// service and controller that share it. Event handlers are wired before monitoring starts,
        /// so HandleClipboardChanged is already subscribed when the first change is reported.
        /// </summary>
        public ApplicationController()
        {
            // Inicializar controllers
            _communicationController = new CommunicationController();
            _clipboardController = new ClipboardController();
            _settingsService = new SettingsService();
            _ocrController = new OCRController(_settingsService, _clipboardController);
            _captureHistoryService = new CaptureHistoryService();
            
            // The capture service and this OCRService are locals that only the screen capture
            // controller keeps.
            var screenCaptureService = new ScreenCaptureService(_captureHistoryService);
            var ocrService = new OCRService(_settingsService);
            _screenCaptureController = new ScreenCaptureController(screenCaptureService, ocrService, _clipboardController, _captureHistoryService, _settingsService);
            
            // Inicializar serviços
            _knownDevicesManager = new KnownDevicesManager();
            _qrCodeService = new QRCodeService();
            _materialThemeManager = new MaterialThemeManager(_settingsService);
            // Both theme fields point at the one MaterialThemeManager, so the ThemeManager and
            // MaterialThemeManager properties return the same object.
            _themeManager = _materialThemeManager;
            _updateService = new UpdateService(_settingsService);
            
            // Inicializar sistema de localização
            _localizationService = new LocalizationService(_settingsService);
            
            // Inicializar HotKey Service
            _hotKeyService = new HotKeyService(this, _settingsService);

            // Conectar eventos
            SetupEventHandlers();

            // Inicializar monitoramento de clipboard
            InitializeClipboardMonitoring();

            // Configurar inicialização com base nas configurações
            InitializeStartupBehavior();
            
            // Inicializar verificação de atualizações
            InitializeUpdateChecking();
        }

        /// <summary>
        /// Configura os event handlers entre os controllers
        /// </summary>
        private void SetupEventHandlers()
        {
            // Communication Controller Events
            _communicationController.OnDeviceConnected += HandleDeviceConnected;
            _communicationController.OnDeviceDisconnected += HandleDeviceDisconnected;
            _communicationController.OnMessageReceived += HandleMessageReceived;
            _communicationController.OnError += HandleCommunicationError;

            // Clipboard Controller Events  
            _clipboardController.OnClipboardChanged += HandleClipboardChanged;
            _clipboardController.OnHistoryUpdated += HandleClipboardHistoryUpdated;
            
            // OCR Controller Events
            _ocrController.OnOCRTextExtracted += HandleOCRTextExtracted;
            _ocrController.OnOCRStatusChanged += HandleOCRStatusChanged;
            _ocrController.OnOCRError += HandleOCRError;
            
            // Screen Capture Controller Events
            _screenCaptureController.OnCaptureAdded += HandleScreenCaptureAdded;
            _screenCaptureController.OnCaptureCompleted += HandleScreenCaptureCompleted;
            _screenCaptureController.OnCaptureError += HandleScreenCaptureError;
        }

        /// <summary>
        /// Inicializa o monitoramento automático de clipboard
        /// </summary>
        private void InitializeClipboardMonitoring()
        {
            _clipboardController.StartMonitoring();
        }
        
        /// <summary>
        /// Configura comportamento de inicialização da aplicação
        /// </summary>
        private async void InitializeStartupBehavior()
        {
            // This is async void and is called from the constructor. With ShowQRCodeOnStartup on,
            // the constructor returns at the first await, and the server start follows about a
            // second later, once callers have had the chance to subscribe to OnError and
            // OnStatusChanged.
            try
            {
                // Se a configuração ShowQRCodeOnStartup estiver ativada,
                // mostrar QR Code automaticamente após inicialização
                if (_settingsService.Settings.ShowQRCodeOnStartup)
                {
                    // Delay para garantir que toda a inicialização foi concluída
                    await Task.Delay(1000);
                    System.Console.WriteLine("⚙️ Configuração ativa: Mostrar QR Code no startup");
                    
                    // Iniciar servidor e exibir QR Code automaticamente
                    await StartServerAndShowQRAsync();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"❌ Erro na inicialização automática do QR Code: {ex.Message}");
                // Exceptions raised after the delay are handled here, because an async void method
                // gives the caller no task to observe.
                OnError?.Invoke("Erro na inicialização automática do QR Code", ex);
            }
        }

        /// <summary>
        /// Inicia o servidor de conexão e exibe o QR Code automaticamente
        /// </summary>
        public async Task<bool> StartServerAndShowQRAsync()
        {
            // Picks the local IP and default port, starts the listening server, and only then
            // shows the QR code carrying that address; HandleDeviceConnected closes it later.
            // Returns false, after raising OnError, when the server does not start or anything
            // throws.
            try
            {
                // Detectar IP de rede
                _currentServerIP = SocketServer.GetLocalIP();
                _currentServerPort = SocketServer.DEFAULT_PORT;

                // Iniciar servidor
                var serverStarted = await _communicationController.StartServerAsync(_currentServerIP, _currentServerPort);
                // A start that returns false does not throw, so it is reported here with a null
                // exception.
                if (!serverStarted)
                {
                    OnError?.Invoke("Falha ao iniciar servidor", null);
                    return false;
                }

                // Gerar informações de conexão
                var connectionInfo = new ConnectionInfo
                {
                    ServerIP = _currentServerIP,
                    Port = _currentServerPort,
                    SessionId = "simple"
                };

                // A janela do QR Code é modal e só fecha quando o telefone conecta
                OnStatusChanged?.Invoke("Aguardando conexão...");
                _qrCodeService.ShowQRCode(connectionInfo);
                
                return true;
            }
            catch (Exception ex)
            {
                OnError?.Invoke($"Erro ao iniciar servidor: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Para o servidor e fecha conexões
        /// </summary>
        public void StopServer()
        {
            // The "Desconectado" status is raised directly here, whether or not a disconnect event
            // also follows.
            _communicationController.StopServer();
            OnStatusChanged?.Invoke("Desconectado");
        }

        /// <summary>
        /// Alterna o status da sincronização de clipboard
        /// </summary>
        public void ToggleClipboardSync()
        {
            // Example: with no device connected, enabling sync sets the flag to true, but the
            // status still reads "Sync inativo", because that text requires both the flag and a
            // live connection.
            _clipboardSyncEnabled = !_clipboardSyncEnabled;
            
            string status = IsConnected && _clipboardSyncEnabled ? "Sync ativo" : "Sync inativo";
            OnStatusChanged?.Invoke(status);
            
            System.Console.WriteLine($"🔄 Clipboard sync: {(_clipboardSyncEnabled ? "ATIVADO" : "DESATIVADO")}");
        }

        /// <summary>
        /// Envia uma nota manual para o Android
        /// </summary>
        public async Task<bool> SendNoteToAndroidAsync(string content)
        {
            // Fails at once with OnError and false instead of keeping the note for a later
            // connection.
            if (!IsConnected)
            {
                OnError?.Invoke("Dispositivo não conectado", null);
                return false;
            }

            // Manual notes use the same ClipboardSync message type as automatic clipboard sync.
            // The Source value marks the manual path, and the timestamp is in UTC.
            var message = new Message
            {
                Type = MessageType.ClipboardSync,
                Content = content,
                Source = "Windows-Manual",
                Timestamp = DateTime.UtcNow
            };

            var success = await _communicationController.SendMessageAsync(message);
            if (success)
            {
                // Log preview: a 12-character note is printed whole, a 200-character note is cut
                // to its first 50 characters, and "..." is appended either way.
                System.Console.WriteLine($"📤 Nota enviada para Android: {content.Substring(0, Math.Min(50, content.Length))}...");
            }

            return success;
        }

        /// <summary>
        /// Envia item do histórico para o Android
        /// </summary>
        public async Task<bool> SendHistoryItemToAndroidAsync(ClipboardItem item)
        {
            // Delegates to SendNoteToAndroidAsync, so the connection check and message format are
            // the same as for manual notes.
            return await SendNoteToAndroidAsync(item.Content);
        }

        /// <summary>
        /// Limpa o histórico de clipboard
        /// </summary>
        public void ClearClipboardHistory()
        {
            _clipboardController.ClearHistory();
        }

        /// <summary>
        /// Remove item específico do histórico de clipboard
        /// </summary>
        public void RemoveClipboardHistoryItem(DateTime timestamp, string content)
        {
            // An item is identified by its timestamp together with its content, not by object
            // reference.
            _clipboardController.RemoveHistoryItem(timestamp, content);
        }

        /// <summary>
        /// Copia item do histórico para o clipboard
        /// </summary>
        public void CopyHistoryItemToClipboard(ClipboardItem item)
        {
            _clipboardController.CopyHistoryItemToClipboard(item);
        }

        /// <summary>
        /// Obtém a lista de dispositivos conhecidos
        /// </summary>
        public List<KnownDevice> GetKnownDevices()
        {
            return _knownDevicesManager.GetKnownDevices();
        }

        /// <summary>
        /// Remove um dispositivo conhecido
        /// </summary>
        public void RemoveKnownDevice(string deviceId)
        {
            _knownDevicesManager.RemoveDevice(deviceId);
        }

        /// <summary>
        /// Marca/desmarca um dispositivo como favorito
        /// </summary>
        public void SetDeviceFavorite(string deviceId, bool isFavorite)
        {
            _knownDevicesManager.SetFavorite(deviceId, isFavorite);
        }

        /// <summary>
        /// Atualiza a última conexão de um dispositivo
        /// </summary>
        public void UpdateDeviceLastConnection(string deviceId)
        {
            // Only looks the device up and logs its name. An unknown ID is ignored, and nothing is
            // written back here.
            var device = _knownDevicesManager.GetDeviceById(deviceId);
            if (device != null)
            {
                System.Console.WriteLine($"🔄 Atualizando última conexão para: {device.DeviceName}");
            }
        }

        // Métodos OCR

        /// <summary>
        /// Processa OCR no conteúdo atual do clipboard
        /// </summary>
        public async Task<bool> ProcessClipboardOCRAsync()
        {
            // The block below only logs. The actual send happens in HandleOCRTextExtracted, which
            // also requires clipboard sync to be enabled, so this message can appear without a
            // send following.
            var success = await _ocrController.ProcessClipboardOCRAsync();
            
            // Auto-sync OCR results to Android if enabled
            if (success && _settingsService.Settings.OCRAutoSync && IsConnected)
            {
                // The OCR result will be processed through HandleOCRTextExtracted
                // which will handle auto-sync automatically
                System.Console.WriteLine("🔄 OCR text will be auto-synced to Android");
            }
            
            return success;
        }

        /// <summary>
        /// Processa OCR em um arquivo de imagem específico
        /// </summary>
        public async Task<bool> ProcessFileOCRAsync(string filePath)
        {
            // Works the same way as ProcessClipboardOCRAsync. Handling of the file path is left to
            // the OCR controller.
            var success = await _ocrController.ProcessFileOCRAsync(filePath);
            
            // Auto-sync OCR results to Android if enabled
            if (success && _settingsService.Settings.OCRAutoSync && IsConnected)
            {
                // The OCR result will be processed through HandleOCRTextExtracted
                // which will handle auto-sync automatically
                System.Console.WriteLine("🔄 OCR text will be auto-synced to Android");
            }
            
            return success;
        }

        /// <summary>
        /// Verifica se OCR está disponível
        /// </summary>
        public bool IsOCRAvailable()
        {
            return _ocrController.IsOCRAvailable();
        }

        /// <summary>
        /// Verifica se está processando OCR
        /// </summary>
        public bool IsOCRProcessing()
        {
            return _ocrController.IsProcessing;
        }

        // Event Handlers

        /// <summary>
        /// Manipula conexão de dispositivo
        /// </summary>
        private void HandleDeviceConnected(DeviceConnection device)
        {
            // The device is recorded and the QR window closed before subscribers are notified, so
            // listeners find the device already known.
            _knownDevicesManager.AddOrUpdateDevice(device);
            _qrCodeService.CloseQRCode();

            OnDeviceConnected?.Invoke(device);
            OnStatusChanged?.Invoke($"Conectado: {device.DeviceName}");
            
            System.Console.WriteLine($"✅ Dispositivo conectado: {device.DeviceName}");
        }

        /// <summary>
        /// Manipula desconexão de dispositivo
        /// </summary>
        private void HandleDeviceDisconnected()
        {
            // Clearing the flag here means a reconnecting device never inherits the earlier sync
            // choice.
            _clipboardSyncEnabled = false;

            OnDeviceDisconnected?.Invoke();
            OnStatusChanged?.Invoke("Desconectado");
            
            System.Console.WriteLine("❌ Dispositivo desconectado");
        }

        /// <summary>
        /// Manipula mensagens recebidas
        /// </summary>
        private void HandleMessageReceived(Message message)
        {
            System.Console.WriteLine($"📨 Processando mensagem: {message.Type}");

            // Unknown types are only logged, and a Heartbeat gets no reply from this class.
            switch (message.Type)
            {
                case MessageType.ClipboardSync:
                    HandleClipboardSyncMessage(message);
                    break;
                case MessageType.NoteShare:
                    HandleNoteShareMessage(message);
                    break;
                case MessageType.StatusRequest:
                    // HandleStatusRequest is async void, so the switch returns before the status
                    // response has been sent.
                    HandleStatusRequest();
                    break;
                case MessageType.Heartbeat:
                    // Heartbeat recebido - manter viva a conexão
                    System.Console.WriteLine("💓 Heartbeat recebido");
                    break;
                default:
                    System.Console.WriteLine($"❓ Tipo de mensagem desconhecido: {message.Type}");
                    break;
            }
        }

        private void HandleClipboardSyncMessage(Message message)
        {
            // Null or empty content is ignored: there is no clipboard write and no history
            // refresh.
            if (!string.IsNullOrEmpty(message.Content))
            {
                _clipboardController.SetClipboardFromRemote(message.Content);
                System.Console.WriteLine("📋 Clipboard sincronizado do Android");

                // Garantir que o histórico seja atualizado após mudança remota
                _ = System.Threading.Tasks.Task.Delay(200).ContinueWith(_ =>
                {
                    System.Console.WriteLine("🔄 Forçando atualização do histórico após clipboard do Android");
                    OnClipboardHistoryUpdated?.Invoke();
                });
            }
        }

        private void HandleNoteShareMessage(Message message)
        {
            if (!string.IsNullOrEmpty(message.Content))
            {
                // Unlike ClipboardSync, a NoteShare also raises OnNoteReceived, after the
                // clipboard has been set.
                _clipboardController.SetClipboardFromRemote(message.Content);
                OnNoteReceived?.Invoke(message);
                System.Console.WriteLine($"📝 Nota recebida do Android: {message.Content.Substring(0, Math.Min(50, message.Content.Length))}...");

                // Garantir que o histórico seja atualizado após nota recebida
                _ = System.Threading.Tasks.Task.Delay(200).ContinueWith(_ =>
                {
                    System.Console.WriteLine("🔄 Forçando atualização do histórico após nota do Android");
                    OnClipboardHistoryUpdated?.Invoke();
                });
            }
        }

        /// <summary>
        /// Runs without being awaited by HandleMessageReceived, so the log line below appears only
        /// after the response send has finished.
        /// </summary>
        private async void HandleStatusRequest()
        {
            await _communicationController.SendStatusResponseAsync();
            System.Console.WriteLine("📊 Status enviado para Android");
        }

        /// <summary>
        /// Sincronizar clipboard para Android quando mudar (apenas se habilitado)
        /// </summary>
        private void HandleClipboardChanged(string content)
        {
            // Uma imagem chega sem texto: só o texto vai para o Android
            if (_clipboardSyncEnabled && IsConnected && content.Length > 0)
            {
                // The send runs on the thread pool so the clipboard event returns at once. A
                // failed send leaves no trace except the missing log line.
                _ = Task.Run(async () =>
                {
                    var success = await _communicationController.SendClipboardToAndroidAsync(content);
                    if (success)
                    {
                        System.Console.WriteLine($"📤 Clipboard enviado para Android: {content.Substring(0, Math.Min(50, content.Length))}...");
                    }
                });
            }
        }

        /// <summary>
        /// Manipula erros de comunicação
        /// </summary>
        private void HandleCommunicationError(string message, Exception? exception)
        {
            // Communication errors are passed on unchanged, without the prefixes that OCR and
            // capture errors get.
            OnError?.Invoke(message, exception);
        }

        /// <summary>
        /// Manipula atualização do histórico de clipboard
        /// </summary>
        private void HandleClipboardHistoryUpdated()
        {
            System.Console.WriteLine("📋 Histórico de clipboard atualizado - notificando UI");
            // Forwards the clipboard controller's own history event. The delayed refreshes after
            // remote messages raise the same event separately.
            OnClipboardHistoryUpdated?.Invoke();
        }

        // OCR Event Handlers

        /// <summary>
        /// Manipula texto OCR extraído
        /// </summary>
        private void HandleOCRTextExtracted(string extractedText)
        {
            // The text is forwarded to subscribers first, regardless of whether the auto-sync
            // below sends it.
            System.Console.WriteLine($"📝 ApplicationController: Texto OCR extraído ({extractedText.Length} caracteres)");
            
            // Repassar evento para outros componentes
            OnOCRTextExtracted?.Invoke(extractedText);
            
            // Auto-sync OCR text to Android if enabled
            if (_settingsService.Settings.OCRAutoSync && IsConnected && _clipboardSyncEnabled)
            {
                // Auto-sync needs three conditions: OCRAutoSync set in settings, a device
                // connected, and clipboard sync enabled. Missing any one means the text stays
                // local.
                _ = Task.Run(async () =>
                {
                    var success = await _communicationController.SendClipboardToAndroidAsync(extractedText);
                    if (success)
                    {
                        System.Console.WriteLine($"📤 Texto OCR enviado para Android automaticamente");
                    }
                    else
                    {
                        System.Console.WriteLine($"❌ Falha ao enviar texto OCR para Android");
                    }
                });
            }
        }

        /// <summary>
        /// Manipula mudanças de status OCR
        /// </summary>
        private void HandleOCRStatusChanged(string status)
        {
            // Status strings come straight from the OCR controller and are re-raised unchanged.
            System.Console.WriteLine($"🔍 OCR Status: {status}");
            
            // Repassar evento para outros componentes
            OnOCRStatusChanged?.Invoke(status);
        }

        /// <summary>
        /// Manipula erros de OCR
        /// </summary>
        private void HandleOCRError(string message, Exception? exception)
        {
            System.Console.WriteLine($"❌ ApplicationController OCR Error: {message}");
            System.Console.WriteLine($"🔍 ApplicationController: Verificando se é erro de idiomas...");
            
            // Check if this is a language-related error and automatically open language manager
            if (message.Contains("Nenhum idioma OCR instalado") || 
                message.Contains("não estão instalados") ||
                message.Contains("arquivos de idioma") ||
                message.Contains("OCR não disponível"))
            {
                // Detection depends on these exact Portuguese substrings in the OCR error text.
                // Rewording those messages where they are produced stops the language manager from
                // opening automatically.
                System.Console.WriteLine($"✅ ApplicationController: Detectado erro de idiomas - abrindo gerenciador...");
                
                // Force open the language manager automatically
                _ = Task.Run(async () =>
                {
                    // Small delay to let the notification show first
                    await Task.Delay(1000);
                    
                    try
                    {
                        // The service and form are created on a thread-pool thread inside
                        // Task.Run, before they are shown.
                        var languageManagerService = new OCRLanguageService();
                        var languageManager = new Forms.OCRLanguageManagerForm(languageManagerService, _themeManager, _localizationService);
                        
                        // Show dialog on UI thread
                        if (System.Windows.Forms.Application.OpenForms.Count > 0)
                        {
                            // Invoke on the first open form runs the dialog on that form's UI
                            // thread and blocks this background task until the dialog closes.
                            // ReinitializeOCR therefore runs only after the user is done, so newly
                            // installed languages are picked up.
                            System.Windows.Forms.Application.OpenForms[0]!.Invoke(new Action(() =>
                            {
                                languageManager.ShowDialog();
                                _ocrController.ReinitializeOCR();
                                System.Console.WriteLine("🔄 OCR reinicializado após gerenciamento de idiomas");
                            }));
                        }
                        else
                        {
                            // Fallback - show on current thread
                            languageManager.ShowDialog();
                            // In this fallback the modal dialog runs on the thread-pool thread
                            // itself.
                            _ocrController.ReinitializeOCR();
                            System.Console.WriteLine("🔄 OCR reinicializado após gerenciamento de idiomas");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures here are only logged. OnError below was already raised, because
                        // Task.Run is not awaited and the one-second delay is still running when
                        // the method continues.
                        System.Console.WriteLine($"❌ Erro ao abrir gerenciador de idiomas: {ex.Message}");
                    }
                });
            }
            
            // Repassar evento para outros componentes
            OnError?.Invoke($"OCR: {message}", exception);
        }

        // Screen Capture Event Handlers

        /// <summary>
        /// Manipula nova captura adicionada
        /// </summary>
        private void HandleScreenCaptureAdded(ScreenCapture capture)
        {
            // For the UI, a capture counts as history, so it reuses OnClipboardHistoryUpdated
            // instead of a separate event.
            System.Console.WriteLine($"📸 ApplicationController: Nova captura adicionada: {capture.Id}");
            
            // Notificar UI que o histórico foi atualizado (para atualizar o form)
            OnClipboardHistoryUpdated?.Invoke();
        }

        /// <summary>
        /// Manipula conclusão de processamento de captura
        /// </summary>
        private void HandleScreenCaptureCompleted(ScreenCapture capture)
        {
            System.Console.WriteLine($"✅ ApplicationController: Captura concluída: {capture.Id}");
        }

        /// <summary>
        /// Manipula erros de captura de tela
        /// </summary>
        private void HandleScreenCaptureError(string error)
        {
            System.Console.WriteLine($"❌ ApplicationController Screen Capture Error: {error}");
            // Capture errors carry no exception object, only the text prefixed with "Captura de
            // Tela:".
            OnError?.Invoke($"Captura de Tela: {error}", null);
        }

        // Screen Capture Methods

        /// <summary>
        /// Inicia captura de área da tela
        /// </summary>
        public void StartScreenCapture()
        {
            _screenCaptureController.StartAreaCapture();
        }

        /// <summary>
        /// Captura tela inteira
        /// </summary>
        public void CaptureFullScreen()
        {
            _screenCaptureController.CaptureFullScreen();
        }

        /// <summary>
        /// Pega capturas recentes
        /// </summary>
        public List<ScreenCapture> GetRecentScreenCaptures(int count)
        {
            // Take covers the edge cases: a count of zero or less gives an empty list, and a count
            // larger than the history returns everything, in CaptureHistory's order.
            return _screenCaptureController.CaptureHistory.Take(count).ToList();
        }

        /// <summary>
        /// Copia captura para o clipboard
        /// </summary>
        public void CopyScreenCaptureToClipboard(ScreenCapture capture)
        {
            // Clipboard.SetImage needs an STA thread, so this must be called from the UI thread.
            // The history then gets a text entry labelled with the capture time, not the image
            // itself: a capture at 14:05:09 is listed as "Screenshot 14:05:09".
            System.Windows.Forms.Clipboard.SetImage(capture.Image);
            
            // Adicionar imagem ao histórico de clipboard
            _clipboardController.AddToHistory($"Screenshot {capture.Timestamp:HH:mm:ss}", $"Screenshot_{capture.Timestamp:yyyy-MM-dd_HH-mm-ss}");
        }

        /// <summary>
        /// Salva captura como arquivo
        /// </summary>
        public void SaveScreenCapture(ScreenCapture capture)
        {
            // The using declaration disposes the dialog when the method returns. The suggested
            // file name is built from the capture timestamp, with hyphens in the date and time and
            // an underscore between them.
            using var saveDialog = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "PNG Image|*.png|JPEG Image|*.jpg|Bitmap Image|*.bmp",
                DefaultExt = "png",
                FileName = $"Screenshot_{capture.Timestamp:yyyy-MM-dd_HH-mm-ss}"
            };

            if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                capture.Image.Save(saveDialog.FileName);
                // FilePath is set only when the user confirms; a cancelled dialog leaves the
                // capture untouched.
                capture.FilePath = saveDialog.FileName;
                
                System.Console.WriteLine($"💾 Captura salva: {saveDialog.FileName}");
            }
        }

        /// <summary>
        /// Executa OCR em captura específica
        /// </summary>
        public async Task<bool> PerformOCROnScreenCapture(ScreenCapture capture)
        {
            try
            {
                // Salvar temporariamente em arquivo
                var tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                capture.Image.Save(tempPath);
                
                // The inner finally deletes the temp file whether OCR succeeds, returns false or
                // throws.
                try
                {
                    // Usar OCR do arquivo temporário
                    var success = await _ocrController.ProcessFileOCRAsync(tempPath);
                    
                    if (success)
                    {
                        System.Console.WriteLine($"✅ OCR da captura concluído com sucesso");
                        return true;
                    }
                    
                    return false;
                }
                finally
                {
                    // Limpar arquivo temporário
                    if (System.IO.File.Exists(tempPath))
                    {
                        System.IO.File.Delete(tempPath);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"❌ Erro no OCR da captura: {ex.Message}");
                // Unlike most methods here, this one rethrows, so callers must handle exceptions
                // from saving the image or from OCR.
                throw;
            }
        }

        /// <summary>
        /// Inicializa verificação de atualizações automática
        /// </summary>
        private void InitializeUpdateChecking()
        {
            // With auto-updates off, neither the timer nor LastUpdateCheck is touched.
            // CheckForUpdatesManuallyAsync still works.
            if (!_settingsService.Settings.EnableAutoUpdates)
            {
                System.Console.WriteLine("🔄 Auto-update desabilitado nas configurações");
                return;
            }

            // Verificar se precisa checar baseado no intervalo
            var lastCheck = _settingsService.Settings.LastUpdateCheck;
            var intervalHours = _settingsService.Settings.UpdateCheckIntervalHours;
            // Example: a last check at 08:00 with a 24-hour interval gives a next check at 08:00
            // the following day. A startup before that time only logs it, and a startup after it
            // schedules a check. An interval of zero or less makes every startup check.
            var nextCheckTime = lastCheck.AddHours(intervalHours);

            // Local time is compared here, and CheckForUpdatesAsync also stores LastUpdateCheck
            // with DateTime.Now.
            if (DateTime.Now >= nextCheckTime)
            {
                // Verificar em background após 5 segundos do startup
                _ = Task.Run(async () =>
                {
                    // The 5-second wait runs inside Task.Run, so the constructor is not held up by
                    // it.
                    await Task.Delay(5000);
                    await CheckForUpdatesAsync();
                });
            }
            else
            {
                System.Console.WriteLine($"🔄 Próxima verificação de atualização: {nextCheckTime.ToString("HH:mm dd/MM")}");
            }
        }

        /// <summary>
        /// Verifica se há atualizações disponíveis
        /// </summary>
        public async Task CheckForUpdatesAsync()
        {
            try
            {
                System.Console.WriteLine("🔍 Verificando atualizações disponíveis...");
                
                // A null result means no newer version, and the method then only records the check
                // time.
                var updateInfo = await _updateService.CheckForUpdatesAsync();
                
                // Atualizar timestamp da última verificação
                _settingsService.Settings.LastUpdateCheck = DateTime.Now;
                // The timestamp is saved only when the check itself did not throw, so a failed
                // check is tried again at the next startup instead of after a full interval.
                _settingsService.SaveSettings();

                // Both branches below download and install. NotifyBeforeUpdate only adds a
                // notification and a 10-second pause first; the user is not asked to confirm.
                if (updateInfo != null)
                {
                    System.Console.WriteLine($"✅ Nova versão disponível: {updateInfo.Version}");
                    
                    if (_settingsService.Settings.NotifyBeforeUpdate)
                    {
                        // Mostrar notificação antes de atualizar
                        NotificationService.ShowInfo(
                            $"Nova versão disponível: {updateInfo.Version} - Clique para atualizar agora",
                            15000
                        );
                        
                        // Aguardar um pouco para o usuário ver a notificação
                        await Task.Delay(10000);
                        
                        // Iniciar download automaticamente
                        await _updateService.DownloadAndInstallUpdateAsync(updateInfo);
                    }
                    else
                    {
                        // Se notificação está desabilitada, baixar silenciosamente
                        await _updateService.DownloadAndInstallUpdateAsync(updateInfo);
                    }

                    // Encerrar como o item Sair do menu, liberando os arquivos para o instalador
                    OnExitRequested?.Invoke();
                }
            }
            catch (Exception ex)
            {
                // Errors end up here, including a failed download. They are only logged, and
                // OnExitRequested is not raised.
                System.Console.WriteLine($"❌ Erro na verificação de atualizações: {ex.Message}");
                // Não mostrar erro para o usuário em verificação automática
            }
        }

        /// <summary>
        /// Verifica atualizações manualmente (com feedback visual)
        /// </summary>
        public async Task<bool> CheckForUpdatesManuallyAsync()
        {
            try
            {
                // The manual check neither updates LastUpdateCheck nor installs anything. It only
                // reports the result and returns true when a newer version exists.
                var updateInfo = await _updateService.CheckForUpdatesAsync();
                
                if (updateInfo != null)
                {
                    NotificationService.ShowSuccess(
                        $"Nova versão encontrada: {updateInfo.Version}",
                        3000
                    );
                    return true;
                }
                else
                {
                    NotificationService.ShowInfo(
                        "Sua aplicação já está atualizada",
                        3000
                    );
                    return false;
                }
            }
            catch (Exception ex)
            {
                NotificationService.ShowError(
                    $"Erro ao verificar atualizações: {ex.Message}",
                    5000
                );
                return false;
            }
        }

        /// <summary>
        /// Aplica configurações atualizadas aos serviços
        /// </summary>
        public void ApplySettings()
        {
            // The steps run in order: hotkeys, OCR languages, theme. An exception in one step
            // skips the rest and is reported through OnError.
            try
            {
                System.Console.WriteLine("⚙️ ApplicationController: Aplicando configurações atualizadas");
                
                // Aplicar configurações de HotKeys
                _hotKeyService.ApplySettings();

                // Os idiomas OCR salvos valem já no próximo OCR
                _ocrController.ReinitializeOCR();
                
                // Aplicar configurações de tema Material
                if (_materialThemeManager != null)
                {
                    _materialThemeManager.LoadSettings();
                    System.Console.WriteLine("✅ Configurações de tema Material atualizadas");
                }
                
                System.Console.WriteLine("✅ ApplicationController: Configurações aplicadas com sucesso");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"❌ ApplicationController: Erro ao aplicar configurações: {ex.Message}");
                OnError?.Invoke($"Erro ao aplicar configurações: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Limpa recursos
        /// </summary>
        public void Dispose()
        {
            // Disposes the owned components, starting with the communication controller.
            _communicationController?.Dispose();
            _clipboardController?.Dispose();
            _ocrController?.Dispose();
            _screenCaptureController?.Dispose();
            _captureHistoryService?.Dispose();
            _updateService?.Dispose();
            _localizationService?.Dispose();
            _hotKeyService?.Dispose();
        }
    }
}

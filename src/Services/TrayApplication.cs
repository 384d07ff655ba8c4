/*
 * Runs the notification-area icon and its context menu, and connects them to a socket server, a
 * clipboard manager and a store of known devices. Socket events set or clear _connectedDevice,
 * which controls whether pairing, clipboard sync and connecting to known devices are allowed, and
 * which drives the icon tooltip and the menu labels. Incoming text is parsed as a JSON Message and
 * dispatched by type: clipboard text, shared notes, or a status request that is answered through
 * the same server. Menu handlers open forms or message boxes. Exit stops the server and disposes
 * the resources before the application ends.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OCRNotesTray.Models;
using System.Text.Json;
using OCRNotesTray.Forms;

namespace OCRNotesTray.Services
{
    public class TrayApplication
    {
        /// <summary>
        /// Stays visible from construction until exit; its Text and balloon tips reflect the
        /// connection state.
        /// </summary>
        private NotifyIcon _trayIcon;
        /// <summary>
        /// UpdateMenuItems finds the Sync and Status entries in this menu by position, so the item
        /// order built in InitializeTrayIcon must not change.
        /// </summary>
        private ContextMenuStrip _contextMenu;
        private SocketServer _socketServer;
        private ClipboardManager _clipboardManager;
        private QRCodeService _qrCodeService;
        private readonly KnownDevicesManager _knownDevicesManager;
        /// <summary>
        /// Null while no device is connected. OnDeviceConnected sets it, and OnDeviceDisconnected,
        /// which the forced reset also calls, clears it.
        /// </summary>
        private DeviceConnection _connectedDevice;

        public TrayApplication()
        {
            // Created first because OnDeviceConnected writes to it once the server is running.
            _knownDevicesManager = new KnownDevicesManager();
            // The icon must exist before the services start, because the connection handlers write
            // to _trayIcon.
            InitializeTrayIcon();
            InitializeServices();
        }

        private void InitializeTrayIcon()
        {
            // Criar context menu melhorado
            _contextMenu = new ContextMenuStrip();
            _contextMenu.Items.Add("📱 Conectar Novo Dispositivo", null, ShowQRCode);
            _contextMenu.Items.Add("🔄 Dispositivos Conhecidos", null, ShowKnownDevices);
            _contextMenu.Items.Add("🌐 Selecionar Rede", null, ShowNetworkSelection);
            _contextMenu.Items.Add("🔄 Forçar Reset Estado", null, ForceResetConnectionState);
            _contextMenu.Items.Add(new ToolStripSeparator());
            // Index 5 in the menu (0 to 3 are actions, 4 is a separator); UpdateMenuItems rewrites
            // this label by that index.
            _contextMenu.Items.Add("🔄 Sync Clipboard: OFF", null, ToggleClipboardSync);
            _contextMenu.Items.Add("📋 Ver Histórico", null, ShowClipboardHistory);
            // Index 7, after the history item at 6; UpdateMenuItems rewrites this label by that
            // index.
            _contextMenu.Items.Add("🔗 Status: Desconectado", null, ShowStatus);
            _contextMenu.Items.Add(new ToolStripSeparator());
            _contextMenu.Items.Add("⚙️ Configurações", null, ShowSettings);
            _contextMenu.Items.Add("📖 Sobre", null, ShowAbout);
            _contextMenu.Items.Add(new ToolStripSeparator());
            _contextMenu.Items.Add("❌ Sair", null, ExitApplication);

            // Criar ícone do tray
            _trayIcon = new NotifyIcon()
            {
                Icon = CreateTrayIcon(),
                ContextMenuStrip = _contextMenu,
                Visible = true,
                Text = "Ralsaro Notes Tray - Desconectado"
            };

            // A double-click on the icon runs the same pairing flow as the first menu entry.
            _trayIcon.MouseDoubleClick += (s, e) => ShowQRCode(s, e);
        }

        private Icon CreateTrayIcon()
        {
            // Criar ícone simples azul
            Bitmap bitmap = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Transparent);
                g.FillEllipse(Brushes.DodgerBlue, 2, 2, 12, 12);
                g.DrawString("N", new Font("Arial", 8, FontStyle.Bold), Brushes.White, 4, 2);
            }
            return Icon.FromHandle(bitmap.GetHicon());
        }

        private void InitializeServices()
        {
            _qrCodeService = new QRCodeService();
            _clipboardManager = new ClipboardManager();
            _socketServer = new SocketServer();
            
            // Conectar clipboard manager ao socket server
            _clipboardManager.SetSocketServer(_socketServer);

            _socketServer.DeviceConnected += OnDeviceConnected;
            _socketServer.DeviceDisconnected += OnDeviceDisconnected;
            _socketServer.MessageReceived += OnMessageReceived;

            // Iniciar servidor
            _socketServer.Start();
        }

        private void ShowQRCode(object sender, EventArgs e)
        {
            try
            {
                // Only one device at a time: pairing is refused while _connectedDevice is set.
                if (_connectedDevice != null)
                {
                    MessageBox.Show("Dispositivo já conectado. Desconecte primeiro para conectar outro.", 
                        "Já Conectado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                Console.WriteLine("🔍 Iniciando processo de geração de QR Code...");
                
                // SEMPRE detectar IP fresh para evitar problemas
                string ip = null;
                try
                {
                    Console.WriteLine("🌐 Detectando IP local...");
                    // The IP is detected again on every call instead of being cached. Both a
                    // thrown exception and an empty result stop the flow with an error box.
                    ip = SocketServer.GetLocalIP(true); // Force verbose
                    Console.WriteLine($"🌐 IP detectado: '{ip}'");
                }
                catch (Exception ipEx)
                {
                    Console.WriteLine($"❌ Erro ao detectar IP: {ipEx.Message}");
                    MessageBox.Show($"Erro ao detectar IP local: {ipEx.Message}\n\nVerifique sua conexão de rede.", 
                        "Erro de Rede", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                
                if (string.IsNullOrEmpty(ip))
                {
                    Console.WriteLine("❌ IP detectado está vazio");
                    MessageBox.Show("Erro: Não foi possível detectar o IP local.\n\nVerifique sua conexão de rede.", 
                        "Erro de Rede", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                Console.WriteLine("🔌 Porta: 8889");
                    
                // Criar ConnectionInfo simplificado
                var connectionInfo = new ConnectionInfo
                {
                    ServerIP = ip,
                    Port = SocketServer.DEFAULT_PORT,
                    SessionId = "simple"
                };

                Console.WriteLine($"✅ ConnectionInfo criado. Iniciando QRCodeService...");
                
                // Garantir que QRCodeService existe
                if (_qrCodeService == null)
                {
                    Console.WriteLine("❌ QRCodeService é null - recriando...");
                    _qrCodeService = new QRCodeService();
                }

                Console.WriteLine("🔄 Criando QRCodeForm...");
                var qrForm = new QRCodeForm(_qrCodeService, connectionInfo);
                
                Console.WriteLine("⚠️ Tema será aplicado pelo ThemeService quando disponível");
                
                // Um QR Code que não pôde ser gerado já foi avisado e o formulário descartado
                if (qrForm.IsDisposed)
                    return;

                Console.WriteLine("👁️ Mostrando QRCodeForm...");
                qrForm.Show();
                
                Console.WriteLine("✅ QR Code exibido com sucesso!");
            }
            catch (Exception ex)
            {
                // Any other failure in the flow ends here and shows the message together with the
                // stack trace.
                Console.WriteLine($"❌ ERRO CRÍTICO em ShowQRCode: {ex.Message}");
                Console.WriteLine($"❌ Stack Trace: {ex.StackTrace}");
                
                MessageBox.Show($"Erro crítico ao gerar QR Code:\n\n{ex.Message}\n\nStack Trace:\n{ex.StackTrace}", 
                    "Erro Crítico", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowKnownDevices(object sender, EventArgs e)
        {
            // Stops with an information box when the store is empty, so the dialog below always
            // has at least one row.
            var devices = _knownDevicesManager.GetKnownDevices();
            
            if (devices.Count == 0)
            {
                MessageBox.Show("Nenhum dispositivo conhecido encontrado.\n\nConecte um dispositivo primeiro usando 'Conectar Novo Dispositivo'.", 
                    "Nenhum Dispositivo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var devicesForm = new Form
            {
                Text = "Dispositivos Conhecidos",
                Size = new Size(400, 300),
                StartPosition = FormStartPosition.CenterScreen,
                MaximizeBox = false,
                MinimizeBox = false
            };

            var listView = new ListView
            {
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                Dock = DockStyle.Fill
            };

            listView.Columns.Add("Nome", 150);
            listView.Columns.Add("Última Conexão", 120);
            listView.Columns.Add("Conexões", 60);
            listView.Columns.Add("IP", 100);

            // Each row keeps its KnownDevice in Tag; every button and the double-click read the
            // device back from the first selected row, and do nothing when no row is selected.
            foreach (var device in devices)
            {
                var item = new ListViewItem(device.DeviceName);
                item.SubItems.Add(device.LastConnected.ToString("dd/MM HH:mm"));
                item.SubItems.Add(device.ConnectionCount.ToString());
                item.SubItems.Add(device.LastKnownIP);
                item.Tag = device;
                
                // Favourites are marked in blue bold text.
                if (device.IsFavorite)
                {
                    item.ForeColor = Color.Blue;
                    item.Font = new Font(item.Font, FontStyle.Bold);
                }
                
                listView.Items.Add(item);
            }

            listView.DoubleClick += (s, args) =>
            {
                if (listView.SelectedItems.Count > 0)
                {
                    var device = (KnownDevice)listView.SelectedItems[0].Tag;
                    ConnectToKnownDevice(device);
                    devicesForm.Close();
                }
            };

            // Panel para botões
            var buttonPanel = new Panel { Height = 40, Dock = DockStyle.Bottom };

            var connectButton = new Button
            {
                Text = "Conectar",
                Size = new Size(80, 30),
                Location = new Point(10, 5)
            };
            connectButton.Click += (s, args) =>
            {
                if (listView.SelectedItems.Count > 0)
                {
                    var device = (KnownDevice)listView.SelectedItems[0].Tag;
                    ConnectToKnownDevice(device);
                    devicesForm.Close();
                }
            };

            var favoriteButton = new Button
            {
                Text = "Favorito",
                Size = new Size(80, 30),
                Location = new Point(100, 5)
            };
            favoriteButton.Click += (s, args) =>
            {
                if (listView.SelectedItems.Count > 0)
                {
                    var device = (KnownDevice)listView.SelectedItems[0].Tag;
                    _knownDevicesManager.SetFavorite(device.DeviceId, !device.IsFavorite);
                    // The refreshed list opens as a new modal dialog from inside this handler.
                    // This form closes only after that dialog returns.
                    ShowKnownDevices(sender, e); // Refresh
                    devicesForm.Close();
                }
            };

            var removeButton = new Button
            {
                Text = "Remover",
                Size = new Size(80, 30),
                Location = new Point(190, 5)
            };
            // Removal happens only after a Yes confirmation; the list is then reopened the same
            // way as for favourites.
            removeButton.Click += (s, args) =>
            {
                if (listView.SelectedItems.Count > 0)
                {
                    var device = (KnownDevice)listView.SelectedItems[0].Tag;
                    var result = MessageBox.Show($"Remover '{device.DeviceName}' dos dispositivos conhecidos?", 
                        "Confirmar Remoção", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    
                    if (result == DialogResult.Yes)
                    {
                        _knownDevicesManager.RemoveDevice(device.DeviceId);
                        ShowKnownDevices(sender, e); // Refresh
                        devicesForm.Close();
                    }
                }
            };

            var closeButton = new Button
            {
                Text = "Fechar",
                Size = new Size(80, 30),
                Location = new Point(300, 5)
            };
            closeButton.Click += (s, args) => devicesForm.Close();

            buttonPanel.Controls.AddRange(new Control[] { connectButton, favoriteButton, removeButton, closeButton });
            // The list is added before the panel. WinForms docks the last added control first, so
            // the panel takes the bottom strip and the list fills what is left.
            devicesForm.Controls.Add(listView);
            devicesForm.Controls.Add(buttonPanel);

            devicesForm.ShowDialog();
        }

        /// <summary>
        /// Refuses while a device is connected. Otherwise it shows the conditions the device must
        /// meet and its last known IP.
        /// </summary>
        private void ConnectToKnownDevice(KnownDevice device)
        {
            if (_connectedDevice != null)
            {
                MessageBox.Show("Já existe um dispositivo conectado. Desconecte primeiro.", 
                    "Já Conectado", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            // Mostrar mensagem informativa sobre conexão direta
            MessageBox.Show($"Tentando conectar com {device.DeviceName}...\n\n" +
                          $"Certifique-se de que o dispositivo está:\n" +
                          $"• Na mesma rede WiFi\n" +
                          $"• Com o app Ralsaro Notes aberto\n" +
                          $"• Com 'Aguardar Conexão Windows' ativado\n\n" +
                          $"IP: {device.LastKnownIP}", 
                          "Conectando...", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ShowNetworkSelection(object sender, EventArgs e)
        {
            try
            {
                var form = new OCRNotesTray.Forms.NetworkSelectionForm();
                
                // Persists the chosen address only when the dialog returns OK with a non-empty
                // SelectedIP. Cancelling leaves the stored PreferredIP unchanged.
                if (form.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(form.SelectedIP))
                {
                    // Salvar IP selecionado para próximo QR
                    var selectedIP = form.SelectedIP;
                    
                    MessageBox.Show($"✅ Interface selecionada!\n\n" +
                        $"IP: {selectedIP}\n\n" +
                        $"Este IP será usado para o próximo QR Code gerado.", 
                        "Interface Configurada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        
                    // Salvar nas configurações
                    OCRNotesTray.Properties.Settings.Default.PreferredIP = selectedIP;
                    OCRNotesTray.Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao abrir seleção de rede: {ex.Message}", 
                    "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ToggleClipboardSync(object sender, EventArgs e)
        {
            // Sync can only be toggled while a device is connected; the menu label is then
            // refreshed from IsSyncEnabled.
            if (_connectedDevice == null)
            {
                MessageBox.Show("Conecte um dispositivo primeiro.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _clipboardManager?.ToggleSync();
            UpdateMenuItems();
        }

        private void ShowStatus(object sender, EventArgs e)
        {
            // Reads _connectedDevice at click time, so it reflects the latest connect or
            // disconnect event.
            string status = _connectedDevice != null 
                ? $"Conectado: {_connectedDevice.DeviceName}\nIP: {_connectedDevice.IPAddress}"
                : "Desconectado";
            
            MessageBox.Show(status, "Status da Conexão", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ShowSettings(object sender, EventArgs e)
        {
            try
            {
                // A new SettingsService is created for each opening of the dialog; errors while
                // building or showing it end in an error box.
                var settingsForm = new OCRNotesTray.Forms.SettingsForm(new SettingsService());
                settingsForm.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao abrir configurações: {ex.Message}", "Erro", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowAbout(object sender, EventArgs e)
        {
            string about = "Ralsaro Notes Tray v1.0\n\n" +
                          "Sistema de sincronização segura entre\n" +
                          "Ralsaro Notes Android e Windows.\n\n" +
                          "• Comunicação criptografada\n" +
                          "• Sincronização de clipboard\n" +
                          "• Pareamento via QR Code";

            MessageBox.Show(about, "Sobre", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Stops the server, then releases the clipboard manager and the tray icon, so the icon
        /// leaves the notification area before the message loop ends.
        /// </summary>
        private void ExitApplication(object sender, EventArgs e)
        {
            _socketServer?.Stop();
            _clipboardManager?.Dispose();
            _trayIcon?.Dispose();
            Application.Exit();
        }

        /// <summary>
        /// Stores the device first, so the menu refresh at the end sees it as connected, then
        /// updates the tooltip, shows a 3-second balloon and records the device in the
        /// known-devices store.
        /// </summary>
        private void OnDeviceConnected(DeviceConnection device)
        {
            _connectedDevice = device;
            _trayIcon.Text = $"Ralsaro Notes - {device.DeviceName}";
            _trayIcon.ShowBalloonTip(3000, "Dispositivo Conectado", 
                $"Conectado com {device.DeviceName}", ToolTipIcon.Info);
            
            // Salvar dispositivo na lista de conhecidos
            _knownDevicesManager.AddOrUpdateDevice(device);
            
            UpdateMenuItems();
        }

        /// <summary>
        /// Clears the connection and resets the tooltip and menu labels. It touches only this
        /// object's state and makes no call to _socketServer.
        /// </summary>
        private void OnDeviceDisconnected()
        {
            _connectedDevice = null;
            _trayIcon.Text = "Ralsaro Notes Tray - Desconectado";
            _trayIcon.ShowBalloonTip(3000, "Dispositivo Desconectado", 
                "Conexão perdida com dispositivo Android", ToolTipIcon.Warning);
            UpdateMenuItems();
        }

        /// <summary>
        /// Turns incoming text into a Message. JSON that is literally null leaves the message null
        /// and only logs it. Malformed JSON, or any exception from the handlers, lands in the catch
        /// block and is reported through a balloon tip.
        /// </summary>
        private void OnMessageReceived(string plainMessage)
        {
            try
            {
                Console.WriteLine($"📨 PROCESSANDO MENSAGEM RAW: {plainMessage}");
                
                var message = JsonSerializer.Deserialize<OCRNotesTray.Models.Message>(plainMessage);
                if (message != null)
                {
                    // The content preview is capped at 50 characters: a 20-character content gives
                    // Substring(0, 20), and null content gives null through the null-conditional
                    // operator.
                    Console.WriteLine($"🔍 MENSAGEM PARSEADA: Tipo={message.Type}, Conteúdo={message.Content?.Substring(0, Math.Min(50, message.Content?.Length ?? 0))}...");
                    HandleMessage(message);
                }
                else
                {
                    Console.WriteLine($"❌ MENSAGEM NÃO PÔDE SER PARSEADA: {plainMessage}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao processar mensagem: {ex.Message}");
                Console.WriteLine($"❌ Stack trace: {ex.StackTrace}");
                
                // Notificar usuário sobre o erro
                _trayIcon?.ShowBalloonTip(3000, "Erro de Comunicação", 
                    $"Erro ao processar mensagem: {ex.Message}", ToolTipIcon.Error);
            }
        }

        private void HandleMessage(OCRNotesTray.Models.Message message)
        {
            Console.WriteLine($"🎯 PROCESSANDO MENSAGEM DO TIPO: {message.Type}");
            
            // Types other than the three listed are only logged.
            switch (message.Type)
            {
                case MessageType.ClipboardSync:
                    Console.WriteLine($"📋 PROCESSANDO CLIPBOARD SYNC");
                    // Clipboard sync text goes only to the clipboard manager.
                    _clipboardManager?.SetClipboardText(message.Content);
                    break;
                    
                case MessageType.NoteShare:
                    Console.WriteLine($"📝 PROCESSANDO NOTE SHARE");
                    HandleSharedNote(message.Content);
                    break;
                    
                case MessageType.StatusRequest:
                    Console.WriteLine($"📊 PROCESSANDO STATUS REQUEST");
                    SendStatusResponse();
                    break;
                    
                default:
                    Console.WriteLine($"❓ TIPO DE MENSAGEM DESCONHECIDO: {message.Type}");
                    break;
            }
        }

        /// <summary>
        /// A shared note goes to the clipboard manager and also straight to the Windows clipboard.
        /// The balloon shows at most 50 characters, so a 30-character note is shown whole followed
        /// by an ellipsis; the console log shows up to 100.
        /// </summary>
        private void HandleSharedNote(string noteContent)
        {
            // Mostrar notificação
            _trayIcon?.ShowBalloonTip(5000, "Nova Nota Recebida", 
                $"Nota: {noteContent.Substring(0, Math.Min(50, noteContent.Length))}...", 
                ToolTipIcon.Info);

            // Adicionar nota ao histórico do ClipboardManager
            _clipboardManager?.SetClipboardText(noteContent);
            
            // Também definir no clipboard do Windows
            Clipboard.SetText(noteContent);
            
            Console.WriteLine($"📝 Nota recebida do Android adicionada ao histórico: {noteContent.Substring(0, Math.Min(100, noteContent.Length))}...");
        }

        /// <summary>
        /// Replies with a StatusResponse that names this machine, stamped in UTC, and sends it as
        /// JSON through the socket server.
        /// </summary>
        private void SendStatusResponse()
        {
            var response = new OCRNotesTray.Models.Message
            {
                Type = MessageType.StatusResponse,
                Content = "Windows conectado - " + Environment.MachineName,
                Timestamp = DateTime.UtcNow
            };

            var jsonResponse = JsonSerializer.Serialize(response);
            Console.WriteLine($"📤 Enviando status: {jsonResponse}");
            
            _socketServer?.SendMessage(jsonResponse);
        }

        /// <summary>
        /// Asks for confirmation and then runs the normal disconnect handler, which clears the
        /// local state so that a new pairing is allowed.
        /// </summary>
        private void ForceResetConnectionState(object sender, EventArgs e)
        {
            if (_connectedDevice != null)
            {
                var result = MessageBox.Show($"Estado atual: Conectado com '{_connectedDevice.DeviceName}'\n\n" +
                    $"Forçar reset do estado? Isso permitirá novas conexões.",
                    "Reset Estado da Conexão", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    
                if (result == DialogResult.Yes)
                {
                    Console.WriteLine("🔄 Forçando reset do estado da conexão...");
                    
                    // Simular desconexão para limpar estado
                    OnDeviceDisconnected();
                    
                    MessageBox.Show("Estado resetado! Agora você pode conectar um novo dispositivo.", 
                        "Reset Concluído", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                MessageBox.Show("Nenhum dispositivo conectado. Estado já limpo.", 
                    "Estado OK", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void ShowClipboardHistory(object sender, EventArgs e)
        {
            // Checked here because the form receives the manager directly.
            if (_clipboardManager == null)
            {
                MessageBox.Show("Gerenciador de clipboard não está inicializado.", "Erro", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                var historyForm = new ClipboardHistoryForm(_clipboardManager);
                historyForm.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao abrir histórico de clipboard: {ex.Message}", "Erro", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Rewrites the two dynamic labels. Sync shows ON only when IsSyncEnabled is true, so a
        /// null manager shows OFF. Status follows _connectedDevice. The casts return null if the
        /// items at 5 and 7 are not menu items, and each label is then skipped.
        /// </summary>
        private void UpdateMenuItems()
        {
            if (_contextMenu?.Items == null) return;

            var syncItem = (_contextMenu.Items[5] as ToolStripMenuItem);
            var statusItem = (_contextMenu.Items[7] as ToolStripMenuItem);

            if (syncItem != null)
                syncItem.Text = $"🔄 Sync Clipboard: {(_clipboardManager?.IsSyncEnabled == true ? "ON" : "OFF")}";
            
            if (statusItem != null)
                statusItem.Text = $"🔗 Status: {(_connectedDevice != null ? "Conectado" : "Desconectado")}";
        }
    }
}

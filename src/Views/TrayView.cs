/*
 * Runs the notification-area icon and its context menu as the front end of an
 * ApplicationController. The menu shows recent clipboard entries and screen captures and offers
 * OCR, connection, settings and exit actions; each action calls into the controller and reports
 * the outcome through a balloon tip or a message box. When history, connection or language
 * changes, RefreshContextMenu throws the whole menu away and CreateContextMenu rebuilds it from
 * the controller's data and the connection flags kept in this class, while UpdateMenuItems only
 * rewrites the text of the status, sync and auto-OCR items in place. Controller events that may
 * arrive on worker threads are re-posted to the UI thread through the SynchronizationContext
 * captured in the constructor. Dispose detaches every handler that SetupEventHandlers attached.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OCRNotesTray.Controllers;
using OCRNotesTray.Models;

namespace OCRNotesTray.Views
{
    /// <summary>
    /// View responsável pela interface do system tray
    /// </summary>
    public class TrayView : IDisposable
    {
        /// <summary>
        /// Created once by CreateTrayIcon and kept for the object's lifetime; only its Icon, Text
        /// and ContextMenuStrip are swapped afterwards, the last one on every menu rebuild.
        /// </summary>
        private NotifyIcon _trayIcon;
        /// <summary>
        /// Replaced by a fresh strip on every rebuild, so any item reference taken from an earlier
        /// menu (such as a captured ToolStripMenuItem) points at a disposed control once
        /// RefreshContextMenu has run.
        /// </summary>
        private ContextMenuStrip _contextMenu;
        private readonly ApplicationController _applicationController;
        /// <summary>
        /// Written only by the connect and disconnect handlers; CreateClipboardSection reads it at
        /// build time to decide whether entries get a send-to-Android subitem, and UpdateTrayIcon
        /// reads it to pick the icon variant.
        /// </summary>
        private bool _isConnected = false;
        /// <summary>
        /// Local copy of the controller's IsClipboardSyncEnabled, re-read after a connection or a
        /// toggle and forced to false on disconnect; GetSyncMenuText chooses the on/off label from
        /// it.
        /// </summary>
        private bool _isClipboardSyncEnabled = false;
        /// <summary>
        /// Shown in the connection header of the menu and in the icon tooltip. HandleStatusChanged
        /// stores whatever string the controller sends, while HandleLanguageChanged replaces it
        /// with the plain localized connected/disconnected text.
        /// </summary>
        private string _currentStatus = "Desconectado";
        /// <summary>
        /// Re-entrancy guard for HandleClipboardHistoryUpdated: set for the duration of a rebuild
        /// so an update raised while the menu is being recreated is skipped instead of nesting a
        /// second rebuild.
        /// </summary>
        private bool _isUpdatingMenu = false;
        /// <summary>
        /// Starts at MinValue so the very first history update is always older than the 100 ms
        /// throttle window and is never skipped.
        /// </summary>
        private DateTime _lastUpdateTime = DateTime.MinValue;
        /// <summary>
        /// Points at the sync toggle of the current menu so its label can be changed without a
        /// rebuild; CreateClipboardSection reassigns it every time the menu is recreated.
        /// </summary>
        private ToolStripMenuItem? _syncMenuItem;
        /// <summary>
        /// The field initializer runs on whichever thread constructs the view, so that thread is
        /// treated as the UI thread; PostToUiThread compares the calling thread against it.
        /// </summary>
        private readonly Thread _uiThread = Thread.CurrentThread;
        /// <summary>
        /// Null until the constructor reads SynchronizationContext.Current; while it is null,
        /// PostToUiThread never marshals and handlers run on the thread that raised the event.
        /// </summary>
        private SynchronizationContext? _uiContext;
        private int _trayClickCount; // Cliques no ícone; o duplo clique anula a captura do seu primeiro clique

        /// <summary>
        /// Construction order matters: the localized status must exist before the menu is built,
        /// the context can only be captured once a control exists, handlers are attached after
        /// that, and a final rebuild picks up any history that arrived while subscribing.
        /// </summary>
        public TrayView(ApplicationController applicationController)
        {
            // A null controller is rejected immediately, because every menu section and handler
            // dereferences it.
            _applicationController = applicationController ?? throw new ArgumentNullException(nameof(applicationController));
            // CreateContextMenu writes _currentStatus into the connection header, so it is
            // localized here before InitializeTrayIcon builds the menu.
            _currentStatus = _applicationController.Localization.GetString("app.disconnected");

            InitializeTrayIcon();
            // WinForms installs its synchronization context the first time a control is created on
            // a thread that lacks one, so reading Current after InitializeTrayIcon has created the
            // ContextMenuStrip yields the UI context, which would not be guaranteed before it.
            _uiContext = SynchronizationContext.Current;
            // Subscribing only after _uiContext is set means an event raised at once on a worker
            // thread already gets marshaled instead of touching the menu off-thread.
            SetupEventHandlers();
            // O histórico do banco pode ter chegado antes da inscrição nos eventos
            RefreshContextMenu();
        }

        /// <summary>
        /// Eventos do socket, do monitor de clipboard e das capturas chegam em threads de trabalho;
        /// o menu e o ícone só são refeitos no thread da interface. True quando a chamada foi repassada.
        /// </summary>
        private bool PostToUiThread(Action action)
        {
            // Returns false when there is no context or the caller is already on the UI thread,
            // and the caller then runs its body directly. Example: a socket event on a pool thread
            // gets true and its handler returns; the posted copy runs on the UI thread, gets
            // false, and does the work.
            if (_uiContext == null || Thread.CurrentThread == _uiThread)
                return false;
            // Post is asynchronous: the worker thread returns immediately, and the action runs
            // later when the UI message loop processes it, so the handler's effects are not
            // visible yet when the event call returns.
            _uiContext.Post(_ => action(), null);
            return true;
        }

        /// <summary>
        /// Inicializa o ícone do system tray usando padrão WinForms simples
        /// </summary>
        private void InitializeTrayIcon()
        {
            // Criar menu de contexto primeiro
            CreateContextMenu();

            // Criar ícone do system tray - padrão .NET simples
            CreateTrayIcon();
        }

        /// <summary>
        /// Cria o menu de contexto usando padrão Microsoft simples
        /// </summary>
        private void CreateContextMenu()
        {
            // Builds a brand-new strip each call; the caller owns disposal of the previous one,
            // which RefreshContextMenu does before calling this.
            _contextMenu = new ContextMenuStrip();

            // Configurações para layout mais estável e altura adaptável
            _contextMenu.ShowImageMargin = true;
            // With only the image margin shown, checked state is never drawn; the sync and
            // auto-OCR toggles show their state through their label text instead.
            _contextMenu.ShowCheckMargin = false;
            // 24×24 matches the capture thumbnails produced in
            // CreateScreenCaptureThumbnailsSection and the fallback drawn by
            // CreateSmallCaptureIcon, so all item images scale the same way.
            _contextMenu.ImageScalingSize = new Size(24, 24);

            // Seção de Clipboard
            CreateClipboardSection();

            // Separador
            _contextMenu.Items.Add(new ToolStripSeparator());

            // Seção de Screen Capture Thumbnails
            CreateScreenCaptureThumbnailsSection();

            // Separador
            _contextMenu.Items.Add(new ToolStripSeparator());

            // Seção de Screen Capture Options
            CreateScreenCaptureOptionsSection();

            // The header text begins with "🔍 " followed by the localized title, which is the
            // marker UpdateOCRMenuItems looks for when it rewrites the auto-OCR label.
            var ocrMenu = new ToolStripMenuItem($"🔍 {_applicationController.Localization.GetString("ocr.title")}")
            {
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                ForeColor = GetThemeColor("secondary")
            };

            // Se não há idiomas disponíveis, mostrar opção para baixar
            if (_applicationController.OCRController.GetAvailableLanguages().Count == 0)
            {
                // Added only when the OCR controller reports zero available languages; after the
                // language manager closes with OK the menu is rebuilt, and with languages present
                // this item disappears.
                var installMenuItem = new ToolStripMenuItem(_applicationController.Localization.GetString("ocr.no_languages_installed"), null, OnInstallOCRLanguages)
                {
                    ForeColor = GetThemeColor("error"),
                    Font = new Font("Segoe UI", 9, FontStyle.Bold)
                };
                // The install entry and its separator go first so they sit above the normal OCR
                // actions.
                ocrMenu.DropDownItems.Add(installMenuItem);
                ocrMenu.DropDownItems.Add(new ToolStripSeparator());
            }

            // The OCR actions stay in the menu even with no languages installed; their handlers
            // check IsOCRAvailable before doing any work.
            ocrMenu.DropDownItems.Add(_applicationController.Localization.GetString("ocr.from_clipboard"), null, OnOCRFromClipboard);
            ocrMenu.DropDownItems.Add(_applicationController.Localization.GetString("ocr.from_file"), null, OnOCRFromFile);
            ocrMenu.DropDownItems.Add(new ToolStripSeparator());
            // The on/off label is picked from EnableAutoOCR at build time; a later toggle rewrites
            // it through UpdateOCRMenuItems without rebuilding the menu.
            ocrMenu.DropDownItems.Add($"🔄 {_applicationController.Localization.GetString(_applicationController.Settings.Settings.EnableAutoOCR ? "ocr.auto_ocr_on" : "ocr.auto_ocr_off")}", null, OnToggleAutoOCR);
            ocrMenu.DropDownItems.Add(_applicationController.Localization.GetString("ocr.manage_languages"), null, OnManageOCRLanguages);
            ocrMenu.DropDownItems.Add(_applicationController.Localization.GetString("ocr.settings"), null, OnShowOCRSettings);
            _contextMenu.Items.Add(ocrMenu);

            // Seção de Conexão
            var connectionMenu = new ToolStripMenuItem($"🔗 {_applicationController.Localization.GetString("app.status")}: {_currentStatus}")
            {
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                ForeColor = GetThemeColor("primary")
            };
            // OnConnectDevice is also wired to the icon's double click, so both paths start the
            // server and show the QR code in the same way.
            connectionMenu.DropDownItems.Add(_applicationController.Localization.GetString("connection.connect_device"), null, OnConnectDevice);
            connectionMenu.DropDownItems.Add(_applicationController.Localization.GetString("connection.known_devices"), null, OnShowKnownDevices);
            connectionMenu.DropDownItems.Add(_applicationController.Localization.GetString("connection.select_network"), null, OnShowNetworkSelection);
            // Force reset only stops the server through the controller; the connection flags here
            // change when the controller raises its disconnect event.
            connectionMenu.DropDownItems.Add(_applicationController.Localization.GetString("connection.force_reset"), null, OnForceResetState);
            connectionMenu.DropDownItems.Add(_applicationController.Localization.GetString("app.status"), null, OnShowStatus);
            // The header carries "🔗" and the localized status label, the two substrings
            // UpdateMenuItems matches to find it again.
            _contextMenu.Items.Add(connectionMenu);

            var settingsItem = new ToolStripMenuItem($"⚙️ {_applicationController.Localization.GetString("app.settings")}")
            {
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                ForeColor = GetThemeColor("info")
            };
            // Settings changes confirmed with OK trigger a full menu rebuild in OnShowSettings,
            // since limits such as MaxTrayMenuItems are read only while building.
            settingsItem.Click += OnShowSettings;
            _contextMenu.Items.Add(settingsItem);

            // Item Sair
            var exitItem = new ToolStripMenuItem($"🚪 {_applicationController.Localization.GetString("app.exit")}")
            {
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                ForeColor = GetThemeColor("error")
            };
            // Exit uses the same handler as a controller-requested exit, so both stop the server
            // before leaving the message loop.
            exitItem.Click += OnExitApplication;
            _contextMenu.Items.Add(exitItem);

            // Aplicar Material Design diretamente se habilitado (depois dos itens, para os submenus)
            if (_applicationController.MaterialThemeManager?.MaterialModeEnabled == true)
            {
                // When the material flag is on but no material theme is loaded,
                // ApplyMaterialDesignToMenu returns without touching the menu, leaving the default
                // renderer in place.
                ApplyMaterialDesignToMenu(_contextMenu);
                Console.WriteLine("🎨 TrayView: Material Design aplicado ao ContextMenuStrip");
            }
            else
            {
                // Aplicar tema padrão
                _applicationController.ThemeManager.ApplyTheme(_contextMenu);
                Console.WriteLine("🎨 TrayView: Tema padrão aplicado ao ContextMenuStrip pelo ThemeManager");
            }

            Console.WriteLine("✅ TrayView: ContextMenuStrip criado com renderer customizado");
        }

        /// <summary>
        /// Cria a seção de clipboard no menu (itens mais recentes)
        /// </summary>
        private void CreateClipboardSection()
        {
            // The setting caps the number of clipboard entries listed directly in the root menu;
            // the full history stays reachable through the history dialog.
            var maxItems = _applicationController.Settings.Settings.MaxTrayMenuItems;
            // GetRecentClipboards returns an empty list on any error, so a failing history read
            // shows the empty placeholder instead of breaking the menu build.
            var recentClipboards = GetRecentClipboards(maxItems);

            // With zero entries a single disabled placeholder is shown; the history, sync and
            // clear items below are still added in both cases.
            if (recentClipboards.Count == 0)
            {
                var emptyItem = new ToolStripMenuItem(_applicationController.Localization.GetString("tray.no_clipboard_saved"))
                {
                    Enabled = false,
                    ForeColor = GetThemeColor("disabled")
                };
                _contextMenu.Items.Add(emptyItem);
            }
            else
            {
                // Each preview is capped at 35 characters: a 40-character text becomes its first
                // 32 characters plus "..." (35 in all), a 35-character text is kept whole; line
                // breaks are flattened only after truncation, so "\r\n" pairs turn into one space.
                foreach (var clipboard in recentClipboards)
                {
                    // Preview do texto (até 35 caracteres + timestamp compactado)
                    var preview = clipboard.Content.Length > 35
                        ? clipboard.Content.Substring(0, 32) + "..."
                        : clipboard.Content;

                    // Substituir quebras de linha por espaços
                    preview = preview.Replace("\r", "").Replace("\n", " ");

                    // Calcular tempo relativo
                    var timeAgo = GetTimeAgo(clipboard.Timestamp);

                    // Any source string containing "Android" is tagged "[A]" and coloured as
                    // success; every other source, including an empty one, is tagged "[W]" and
                    // coloured as primary.
                    var sourceIcon = clipboard.Source.Contains("Android") ? "[A]" : "[W]";
                    var item = new ToolStripMenuItem($"{sourceIcon} {preview} ({timeAgo})");

                    // Definir cor com base na origem
                    if (clipboard.Source.Contains("Android"))
                    {
                        item.ForeColor = GetThemeColor("success");
                    }
                    else
                    {
                        item.ForeColor = GetThemeColor("primary");
                    }

                    // Tag keeps the history item on the menu entry; the click lambda below
                    // captures the same item directly, so a click copies exactly that entry even
                    // if the history changes before the menu is rebuilt.
                    item.Tag = clipboard;
                    item.Click += (s, e) => CopyClipboardItem(clipboard);

                    // Se conectado, adicionar opção de enviar para Android (PC → Android)
                    if (_isConnected)
                    {
                        // Built only if the view was connected when the menu was created;
                        // connection and disconnection rebuild the menu so this subitem appears
                        // and disappears with the link.
                        var sendToAndroidItem = new ToolStripMenuItem(_applicationController.Localization.GetString("clipboard.send_to_android"), null, (s, e) => SendClipboardToAndroid(clipboard));
                        item.DropDownItems.Add(sendToAndroidItem);
                    }

                    _contextMenu.Items.Add(item);
                }
            }

            // Menu: Ver histórico completo
            var historyItem = new ToolStripMenuItem(_applicationController.Localization.GetString("tray.view_all_clipboards"))
            {
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                ForeColor = GetThemeColor("warning")
            };
            // The history dialog reads the controller's history itself, so it is not limited by
            // MaxTrayMenuItems.
            historyItem.Click += OnShowClipboardHistory;
            _contextMenu.Items.Add(historyItem);

            // Sincronização do clipboard com o Android e limpeza do histórico
            _syncMenuItem = new ToolStripMenuItem(GetSyncMenuText(), null, OnToggleClipboardSync);
            // The label reflects _isClipboardSyncEnabled at build time; OnToggleClipboardSync and
            // UpdateMenuItems change it later through the _syncMenuItem reference.
            _contextMenu.Items.Add(_syncMenuItem);
            // Clearing asks for confirmation in OnClearClipboardHistory and then rebuilds the menu
            // so the removed entries vanish immediately.
            _contextMenu.Items.Add(_applicationController.Localization.GetString("clipboard.clear_history"), null, OnClearClipboardHistory);
        }

        /// <summary>
        /// Cria a seção de miniaturas das capturas recentes no menu principal
        /// </summary>
        private void CreateScreenCaptureThumbnailsSection()
        {
            // Header para miniaturas
            var thumbnailsHeader = new ToolStripMenuItem(_applicationController.Localization.GetString("tray.recent_captures"))
            {
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                ForeColor = GetThemeColor("info")
            };

            // Unlike the clipboard section, captures are listed inside a submenu under one header,
            // and MaxCapturesInMenu caps how many are asked for.
            var maxCaptures = _applicationController.Settings.Settings.MaxCapturesInMenu;
            var recentCaptures = GetRecentScreenCaptures(maxCaptures);

            // An empty capture list still adds the header, holding one disabled placeholder, so
            // the section never disappears from the root menu.
            if (recentCaptures.Count == 0)
            {
                var emptyItem = new ToolStripMenuItem(_applicationController.Localization.GetString("tray.no_captures"))
                {
                    Enabled = false,
                    ForeColor = GetThemeColor("disabled")
                };
                thumbnailsHeader.DropDownItems.Add(emptyItem);
            }
            else
            {
                foreach (var capture in recentCaptures)
                {
                    // Criar item com miniatura + menu individual
                    var timeAgo = GetTimeAgo(capture.Timestamp);
                    // The label is the capture size plus relative age, e.g. a 1920×1080 capture
                    // taken 5 minutes ago shows "1920x1080 (5min)".
                    var captureItem = new ToolStripMenuItem($"{capture.Width}x{capture.Height} ({timeAgo})");
                    captureItem.Tag = capture;

                    // Image choice falls through three options: a stored thumbnail with positive
                    // size scaled to 24×24, otherwise a thumbnail generated from the full image,
                    // otherwise a drawn placeholder; an exception from any of them also falls back
                    // to the placeholder.
                    try
                    {
                        // Usar miniatura se disponível, senão criar a partir da imagem
                        if (capture.Thumbnail != null && capture.Thumbnail.Width > 0 && capture.Thumbnail.Height > 0)
                        {
                            Console.WriteLine("✅ Usando miniatura existente para " + capture.Id);
                            // A new 24×24 bitmap is created from the stored thumbnail, so the menu
                            // item holds its own scaled copy rather than the capture's thumbnail
                            // object.
                            captureItem.Image = new Bitmap(capture.Thumbnail, new Size(24, 24));
                        }
                        else if (capture.Image != null)
                        {
                            Console.WriteLine("📸 Criando miniatura para " + capture.Id);
                            // Se imagem existe, apenas cria miniatura pequena 
                            captureItem.Image = capture.GetThumbnail(24, 24);
                        }
                        else
                        {
                            Console.WriteLine("🎨 Usando ícone padrão para " + capture.Id);
                            // Inicializar ícone padrão
                            captureItem.Image = CreateSmallCaptureIcon();
                        }
                    }
                    catch (Exception thumbEx)
                    {
                        Console.WriteLine("⚠️ Erro ao criar miniatura para " + capture.Id + ": " + thumbEx.Message);
                        // The placeholder from CreateSmallCaptureIcon keeps every capture entry
                        // with an image even when thumbnail creation throws.
                        captureItem.Image = CreateSmallCaptureIcon();
                    }

                    // Todas as ações agora abrem o editor de imagens flutuante
                    captureItem.Click += (s, e) => EditScreenCapture(capture);

                    // Every capture, whatever thumbnail path it took, opens the floating editor on
                    // click.
                    thumbnailsHeader.DropDownItems.Add(captureItem);
                }
            }

            // The header is added only after its dropdown is filled, so the whole section appears
            // at once in the root menu.
            _contextMenu.Items.Add(thumbnailsHeader);
        }

        /// <summary>
        /// Cria a seção de opções de screen capture no menu principal
        /// </summary>
        private void CreateScreenCaptureOptionsSection()
        {
            // Item: Selecionar área (inicia screen capture)
            var selectAreaItem = new ToolStripMenuItem($"{_applicationController.Localization.GetString("tray.select_area")}");
            // A lambda is needed because OnStartScreenCapture takes no sender or event arguments;
            // it is the same entry point used by a single left click on the icon.
            selectAreaItem.Click += (s, e) => OnStartScreenCapture();
            _contextMenu.Items.Add(selectAreaItem);

            // Item: Capturar tela completa
            var fullScreenItem = new ToolStripMenuItem($"{_applicationController.Localization.GetString("tray.full_screen")}");
            // Full-screen capture goes straight to the controller without the area selection step.
            fullScreenItem.Click += OnCaptureFullScreen;
            _contextMenu.Items.Add(fullScreenItem);
        }

        /// <summary>
        /// Cria o ícone do system tray usando padrão WinForms da Microsoft
        /// </summary>
        private void CreateTrayIcon()
        {
            // The icon starts in its disconnected form and text; UpdateTrayIcon switches both when
            // the connection status changes.
            _trayIcon = new NotifyIcon()
            {
                Icon = CreateTrayIcon(false),
                ContextMenuStrip = _contextMenu,
                Visible = true,
                Text = "Ralsaro Notes Tray - " + _applicationController.Localization.GetString("app.disconnected")
            };

            // Evento para PopupMenu (botão esquerdo do mouse) 
            _trayIcon.MouseClick += OnTrayIconClick;

            // Duplo clique inicia a conexão de dispositivo
            _trayIcon.MouseDoubleClick += (s, e) => _trayClickCount++;
            // Registration order matters: the counter increment above is attached first, so by the
            // time a double click reaches OnConnectDevice the pending single-click capture already
            // sees a changed counter and will not start.
            _trayIcon.MouseDoubleClick += OnConnectDevice;
        }

        /// <summary>
        /// Cria ícone do tray carregando arquivo .ico
        /// </summary>
        private Icon CreateTrayIcon(bool connected = false)
        {
            try
            {
                // Carregar ícone do arquivo .ico
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // The connected and disconnected icons are two embedded resources selected by the
                // flag; the resource name joins them with the fixed "OCRNotesTray.Resources."
                // prefix.
                var iconName = connected ? "tray-icon-connected.ico" : "tray-icon.ico";
                var resourceName = $"OCRNotesTray.Resources.{iconName}";
                // The stream is disposed when the method returns, whether the icon is built from
                // it or the fallback is drawn.
                using var stream = assembly.GetManifestResourceStream(resourceName);

                if (stream != null)
                {
                    // On success the method returns here; the fallback bitmap below is only built
                    // when the resource is missing or loading throws.
                    return new Icon(stream);
                }
                else
                {
                    // A missing resource is not an error: the method logs it and falls through to
                    // the drawn icon.
                    Console.WriteLine($"⚠️ TrayView: Ícone {iconName} não encontrado, usando fallback");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"⚠️ TrayView: Erro ao carregar ícone - {ex.Message}");
            }

            // Fallback: criar ícone simples 16x16 programaticamente como último recurso
            var bitmap = new Bitmap(16, 16);
            // The fallback is a 16×16 circle, lime green when connected and blue otherwise, with a
            // white letter drawn over it, so the two states remain distinguishable without the
            // resource files.
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Transparent);

                var color = connected ? Brushes.LimeGreen : Brushes.DodgerBlue;

                g.FillEllipse(color, 2, 2, 12, 12);
                g.DrawString("K", new Font("Arial", 8, FontStyle.Bold), Brushes.White, 4, 2);
            }

            // GetHicon creates a native icon handle from the bitmap, and Icon.FromHandle wraps
            // that handle for the NotifyIcon.
            return Icon.FromHandle(bitmap.GetHicon());
        }

        /// <summary>
        /// Configura os event handlers dos eventos da aplicação
        /// </summary>
        private void SetupEventHandlers()
        {
            // Every subscription made here has a matching removal in Dispose; adding an event here
            // requires adding its removal there as well.
            _applicationController.OnDeviceConnected += HandleDeviceConnected;
            _applicationController.OnDeviceDisconnected += HandleDeviceDisconnected;
            _applicationController.OnStatusChanged += HandleStatusChanged;
            _applicationController.OnError += HandleError;
            _applicationController.OnExitRequested += HandleExitRequested;
            _applicationController.OnNoteReceived += HandleNoteReceived;
            _applicationController.OnClipboardHistoryUpdated += HandleClipboardHistoryUpdated;

            // Conectar ao evento de mudança de tema
            _applicationController.ThemeManager.OnThemeChanged += HandleThemeChanged;

            // The material manager is optional; without it only the standard theme change event
            // drives restyling.
            if (_applicationController.MaterialThemeManager != null)
            {
                _applicationController.MaterialThemeManager.OnMaterialThemeChanged += HandleMaterialThemeChanged;
                Console.WriteLine("🔗 TrayView: Conectado ao evento OnMaterialThemeChanged");
            }
            else
            {
                Console.WriteLine("⚠️ TrayView: MaterialThemeManager não encontrado!");
            }

            // A language change rebuilds the whole menu, since every label is looked up from the
            // localization service while building.
            _applicationController.Localization.OnLanguageChanged += HandleLanguageChanged;
        }

        /// <summary>
        /// Event handler quando dispositivo é conectado
        /// </summary>
        private void HandleDeviceConnected(DeviceConnection device)
        {
            // Self-posting pattern: on a worker thread the call is re-queued and this invocation
            // ends; the queued copy runs on the UI thread, where PostToUiThread returns false and
            // the body executes.
            if (PostToUiThread(() => HandleDeviceConnected(device))) return;
            _isConnected = true;
            // The sync state is read back from the controller on connection rather than assumed,
            // because the controller decides whether sync starts enabled.
            _isClipboardSyncEnabled = _applicationController.IsClipboardSyncEnabled;
            // The status embeds the device name; a later language change replaces it with the
            // generic localized "connected" text.
            _currentStatus = $"Conectado - {device.DeviceName}";

            Console.WriteLine($"🔗 TrayView: Dispositivo conectado, atualizando status para: {_currentStatus}");
            Console.WriteLine($"🔗 TrayView: _isConnected = {_isConnected}, _isClipboardSyncEnabled = {_isClipboardSyncEnabled}");

            // The icon and tooltip change before the rebuild so they reflect the new state even if
            // the menu rebuild throws.
            UpdateTrayIcon();
            RefreshContextMenu(); // os itens "Enviar para Android" seguem a conexão
            ShowBalloonTip("Dispositivo Conectado", $"Conectado com {device.DeviceName}", ToolTipIcon.Info);
        }

        /// <summary>
        /// Event handler quando dispositivo é desconectado
        /// </summary>
        private void HandleDeviceDisconnected()
        {
            // Same marshaling pattern as the connect handler; the lambda just re-invokes this
            // method on the UI thread.
            if (PostToUiThread(() => HandleDeviceDisconnected())) return;
            _isConnected = false;
            // Sync is forced off locally on disconnect without asking the controller, so the
            // toggle reads "off" until the next connection reads the controller again.
            _isClipboardSyncEnabled = false;
            _currentStatus = _applicationController.Localization.GetString("app.disconnected");

            UpdateTrayIcon();
            RefreshContextMenu(); // os itens "Enviar para Android" seguem a conexão
            ShowBalloonTip("Dispositivo Desconectado", "Conexão perdida com dispositivo Android", ToolTipIcon.Warning);
        }

        /// <summary>
        /// Event handler quando status é alterado
        /// </summary>
        private void HandleStatusChanged(string status)
        {
            // Status changes update texts in place instead of rebuilding, so an open menu keeps
            // its items.
            if (PostToUiThread(() => HandleStatusChanged(status))) return;
            _currentStatus = status;
            // UpdateTrayIcon also rewrites the tooltip with the new status, not only the icon.
            UpdateTrayIcon(); // Atualizar ícone quando status mudar
            UpdateMenuItems();
        }

        /// <summary>
        /// Event handler para erros
        /// </summary>
        private void HandleError(string message, Exception exception)
        {
            // Errors raised from worker threads reach the balloon tip only on the UI thread,
            // through the same re-post.
            if (PostToUiThread(() => HandleError(message, exception))) return;
            ShowBalloonTip("Erro", message, ToolTipIcon.Error);
            Console.WriteLine($"❌ Erro: {message}");
            // The exception argument may be null; only the message is then logged.
            if (exception != null)
            {
                Console.WriteLine($"❌ Exception: {exception.Message}");
            }
        }

        /// <summary>
        /// Event handler quando nota é recebida
        /// </summary>
        private void HandleNoteReceived(Models.Message message)
        {
            // A null note content is treated as an empty string so the preview below cannot throw.
            if (PostToUiThread(() => HandleNoteReceived(message))) return;
            var content = message.Content ?? "";
            // The preview keeps at most 50 characters and always appends "...": a 120-character
            // note shows its first 50, an empty note shows "Nota: ...".
            ShowBalloonTip("Nova Nota Recebida", $"Nota: {content.Substring(0, Math.Min(50, content.Length))}...", ToolTipIcon.Info);
        }

        /// <summary>
        /// Event handler quando clipboard history é atualizado
        /// </summary>
        private void HandleClipboardHistoryUpdated()
        {
            // Marshaling happens before the throttle check, so the timestamp and guard are always
            // read and written on the UI thread.
            if (PostToUiThread(() => HandleClipboardHistoryUpdated())) return;
            Console.WriteLine("🔄 TrayView: Recebido evento HandleClipboardHistoryUpdated");

            // Proteção contra recursão e updates em sequência
            var now = DateTime.Now;
            // Throttle example: an update at t=0 rebuilds the menu, one at t=50 ms is dropped, one
            // at t=150 ms rebuilds again; a dropped update is not queued for later, it only relies
            // on the next event.
            if (_isUpdatingMenu || (now - _lastUpdateTime).TotalMilliseconds < 100)
            {
                Console.WriteLine("⏭️ TrayView: Ignorando atualização (muito recente ou em andamento)");
                return;
            }

            // The time is stamped before the rebuild, so the 100 ms window counts from when the
            // rebuild started, not from when it finished.
            _lastUpdateTime = now;
            // The guard covers the rebuild, in case it raises another history event synchronously.
            _isUpdatingMenu = true;

            try
            {
                // Update imediato - usuário quer ver novo item assim que copiar
                Console.WriteLine("⚡ TrayView: Atualizando menu IMEDIATAMENTE");
                // Exceptions are logged rather than rethrown, because this runs from an event
                // raised by the controller.
                RefreshContextMenu();
                Console.WriteLine("✅ TrayView: Menu atualizado com sucesso");
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Erro ao atualizar menu: " + ex.Message);
            }
            finally
            {
                // The guard is cleared in finally so a failed rebuild does not block every later
                // update.
                _isUpdatingMenu = false;
            }
        }

        /// <summary>
        /// Event handler quando tema muda
        /// </summary>
        private void HandleThemeChanged()
        {
            // Unlike the connection handlers, theme changes are not marshaled, so they run on
            // whatever thread raises OnThemeChanged.
            Console.WriteLine("🎨 TrayView: Tema mudou - aplicando tema correto");

            // Restyling is skipped when the menu has not been built yet; the next build applies
            // the current theme anyway.
            if (_contextMenu == null) return;

            // Material mode takes precedence: a standard theme change while material mode is on
            // reapplies the material styling instead of the ThemeManager theme.
            try
            {
                // Verificar se Material Design está habilitado
                if (_applicationController.MaterialThemeManager?.MaterialModeEnabled == true)
                {
                    // Manter Material Design ativo
                    ApplyMaterialDesignToMenu(_contextMenu);
                    Console.WriteLine("✅ TrayView: Material Design aplicado ao menu");
                }
                else
                {
                    // Aplicar tema padrão apenas se Material Design estiver desabilitado
                    _applicationController.ThemeManager.ApplyTheme(_contextMenu);
                    Console.WriteLine("✅ TrayView: Tema padrão aplicado pelo ThemeManager");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao aplicar tema: {ex.Message}");
            }
        }

        /// <summary>
        /// Event handler quando Material Theme muda
        /// </summary>
        private void HandleMaterialThemeChanged()
        {
            // Runs on the thread that raised OnMaterialThemeChanged; it restyles the existing menu
            // without rebuilding it.
            Console.WriteLine($"🎨 TrayView: HandleMaterialThemeChanged CHAMADO - MaterialModeEnabled: {_applicationController.MaterialThemeManager?.MaterialModeEnabled}");

            // Logged and skipped when no menu exists yet; CreateContextMenu applies the current
            // theme when the menu is eventually built.
            if (_contextMenu == null)
            {
                Console.WriteLine("❌ TrayView: _contextMenu é null!");
                return;
            }
            
            // The branch depends only on MaterialModeEnabled at the time of the event, so turning
            // material mode off falls back to the ThemeManager theme on the same strip.
            try
            {
                // Verificar se Material Design está habilitado
                if (_applicationController.MaterialThemeManager?.MaterialModeEnabled == true)
                {
                    Console.WriteLine("🔄 TrayView: Aplicando Material Design ao menu...");
                    // Reaplicar Material Design ao menu existente
                    ApplyMaterialDesignToMenu(_contextMenu);
                    Console.WriteLine("✅ TrayView: Material Design reaplicado ao menu");
                }
                else
                {
                    Console.WriteLine("🔄 TrayView: Aplicando tema padrão ao menu...");
                    // Aplicar tema padrão se Material Design estiver desabilitado
                    _applicationController.ThemeManager.ApplyTheme(_contextMenu);
                    Console.WriteLine("✅ TrayView: Voltou ao tema padrão");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao aplicar Material theme: {ex.Message}");
            }
        }

        /// <summary>
        /// Event handler quando idioma muda
        /// </summary>
        private void HandleLanguageChanged(string newLanguage)
        {
            // Not marshaled; the rebuild runs on whichever thread the localization service raises
            // the event from.
            Console.WriteLine("🌐 TrayView: Idioma mudou para " + newLanguage + " - recriando menu");

            // The status text is rebuilt from the connection flag alone, so "Conectado - device"
            // from a connection event becomes the plain localized connected text.
            try
            {
                // Recriar menu com novo idioma
                _currentStatus = _isConnected ? _applicationController.Localization.GetString("app.connected") : _applicationController.Localization.GetString("app.disconnected");
                // A full rebuild is needed because every label, including submenu texts, is read
                // from the localization service only while building.
                RefreshContextMenu();
                Console.WriteLine("✅ TrayView: Menu recriado com novo idioma");
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Erro ao atualizar menu para novo idioma: " + ex.Message);
            }
        }

        /// <summary>
        /// Event handler para clique esquerdo no tray icon (PopupMenu)
        /// </summary>
        private async void OnTrayIconClick(object? sender, MouseEventArgs e)
        {
            // Botão esquerdo inicia captura de tela, se nenhum outro clique vier no tempo do duplo clique
            if (e.Button == MouseButtons.Left)
            {
                // The click takes a ticket from the shared counter and checks it after the system
                // double-click time. Example: a single click sets 1, nothing else happens, 1 == 1
                // and the capture starts; on a double click the double-click handler bumps the
                // counter to 2 during the wait, 1 != 2 and no capture starts.
                var click = ++_trayClickCount;
                // The wait lasts the user's double-click interval, so a single click starts
                // capturing only after that delay.
                await Task.Delay(SystemInformation.DoubleClickTime);
                // The counter is compared after the await; the continuation resumes on the UI
                // thread, where the double-click handler also runs, so both access it on one
                // thread.
                if (click == _trayClickCount)
                    OnStartScreenCapture();
            }
            // Botão direito não faz nada, deixa o menu aparecer automaticamente
        }

        /// <summary>
        /// Event handler para iniciar captura de tela (similar ao Win+Shift+S)
        /// </summary>
        private void OnStartScreenCapture()
        {
            // Shared by the left-click path, the "select area" menu item and nothing else here;
            // controller exceptions become a log line and an error balloon.
            try
            {
                Console.WriteLine("📸 TrayView: Iniciando captura de tela via clique esquerdo");
                _applicationController.StartScreenCapture();
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Erro ao iniciar captura de tela: " + ex.Message);
                ShowBalloonTip("Erro", "Erro ao iniciar captura: " + ex.Message, ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// async void because it is an event handler for both a menu item and the icon's double
        /// click; every exception is caught inside, since one escaping an async void method would
        /// not reach the caller.
        /// </summary>
        private async void OnConnectDevice(object? sender, EventArgs e)
        {
            try
            {
                // A false result means the server did not start and only shows an error balloon; a
                // true result leaves the QR display to the controller.
                var success = await _applicationController.StartServerAndShowQRAsync();
                if (!success)
                {
                    ShowBalloonTip("Erro", "Falha ao iniciar servidor", ToolTipIcon.Error);
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip("Erro", $"Erro ao conectar: {ex.Message}", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// The device list is read once when the dialog opens; the dialog's remove and favorite
        /// actions update both the controller and the list.
        /// </summary>
        private void OnShowKnownDevices(object? sender, EventArgs e)
        {
            try
            {
                var knownDevices = _applicationController.GetKnownDevices();
                ShowKnownDevicesDialog(knownDevices);
            }
            catch (Exception ex)
            {
                ShowBalloonTip("Erro", $"Erro ao mostrar dispositivos: {ex.Message}", ToolTipIcon.Error);
            }
        }

        private void OnShowNetworkSelection(object? sender, EventArgs e)
        {
            try
            {
                using var form = new Forms.NetworkSelectionForm();
                // The preference is stored only when the dialog returns OK with a non-empty
                // address; cancelling leaves the stored preference unchanged.
                if (form.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(form.SelectedIP))
                {
                    // O IP escolhido é o preferido de SocketServer.GetLocalIP no próximo QR Code
                    Properties.Settings.Default.PreferredIP = form.SelectedIP;
                    // Save persists the user setting so the choice survives restarts.
                    Properties.Settings.Default.Save();
                    ShowBalloonTip("Rede", $"Interface selecionada: {form.SelectedIP}", ToolTipIcon.Info);
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip("Erro", $"Erro ao abrir seleção de rede: {ex.Message}", ToolTipIcon.Error);
            }
        }

        private void OnForceResetState(object? sender, EventArgs e)
        {
            try
            {
                // The reset is just a server stop; flags and menu change only if the controller
                // reports a disconnect.
                _applicationController.StopServer();
                ShowBalloonTip("Reset", "Estado da aplicação resetado", ToolTipIcon.Info);
            }
            catch (Exception ex)
            {
                ShowBalloonTip("Erro", $"Erro no reset: {ex.Message}", ToolTipIcon.Error);
            }
        }


        /// <summary>
        /// Label for the sync toggle, chosen from the local sync flag; used both when building the
        /// item and when UpdateMenuItems refreshes it.
        /// </summary>
        private string GetSyncMenuText() =>
            $"🔄 {_applicationController.Localization.GetString(_isClipboardSyncEnabled ? "clipboard.sync_on" : "clipboard.sync_off")}";

        private void OnToggleClipboardSync(object? sender, EventArgs e)
        {
            // Sync cannot be toggled while disconnected; the message box returns before the
            // controller is called.
            if (!_isConnected)
            {
                MessageBox.Show("Conecte um dispositivo primeiro.", "Erro",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The state is flipped by the controller and then read back, so the local flag
            // reflects what the controller ended up with rather than an assumed inversion.
            _applicationController.ToggleClipboardSync();
            _isClipboardSyncEnabled = _applicationController.IsClipboardSyncEnabled;
            // The label changes in place; no rebuild is needed for this toggle.
            UpdateMenuItems();
        }

        private void OnShowClipboardHistory(object? sender, EventArgs e)
        {
            try
            {
                var history = _applicationController.ClipboardHistory;
                ShowClipboardHistoryDialog(history.ToList());
            }
            catch (Exception ex)
            {
                ShowBalloonTip("Erro", $"Erro ao mostrar histórico: {ex.Message}", ToolTipIcon.Error);
            }
        }

        private void OnShowStatus(object? sender, EventArgs e)
        {
            // ConnectedDevice may be null even when _isConnected is true, and the null-conditional
            // accesses then print empty values instead of throwing.
            var device = _applicationController.ConnectedDevice;
            // The dialog text depends on the local flag, not on whether the controller still has a
            // device object.
            var statusText = _isConnected
                ? $"Conectado: {device?.DeviceName}\nIP: {device?.IPAddress}\nVersão: {device?.AndroidVersion}"
                : "Desconectado";

            MessageBox.Show(statusText, "Status da Conexão",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void OnShowSettings(object? sender, EventArgs e)
        {
            try
            {
                using (var settingsForm = new Forms.SettingsForm(_applicationController.Settings, _applicationController.Localization, _applicationController))
                {
                    // The menu is rebuilt only when the dialog returns OK, since settings such as
                    // item limits and auto-OCR are read only at build time.
                    if (settingsForm.ShowDialog() == DialogResult.OK)
                    {
                        RefreshContextMenu();
                        ShowBalloonTip("Configurações", "Configurações salvas com sucesso", ToolTipIcon.Info);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip("Erro", $"Erro ao abrir configurações: {ex.Message}", ToolTipIcon.Error);
            }
        }

        private void HandleExitRequested()
        {
            // Exit requests can come from worker threads; exiting is done on the UI thread so the
            // icon is disposed and the message loop ends there.
            if (PostToUiThread(HandleExitRequested)) return;
            OnExitApplication(this, EventArgs.Empty);
        }

        private void OnExitApplication(object? sender, EventArgs e)
        {
            // Order: stop the server first, then dispose the icon so it leaves the notification
            // area, then end the message loop.
            _applicationController.StopServer();
            _trayIcon?.Dispose();
            Application.Exit();
        }

        private async void OnOCRFromClipboard(object? sender, EventArgs e)
        {
            try
            {
                // Both OCR entry points check availability first, so missing language data gives a
                // warning instead of an OCR exception.
                if (!_applicationController.IsOCRAvailable())
                {
                    MessageBox.Show("OCR não está disponível. Verifique se os dados de idioma foram instalados.", "OCR Indisponível",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Only image content is accepted; text-only clipboard contents stop here with an
                // informational message.
                if (!Clipboard.ContainsImage())
                {
                    MessageBox.Show("Não há imagem no clipboard para processar.", "Clipboard Vazio",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                ShowBalloonTip("OCR", "Processando OCR da imagem...", ToolTipIcon.Info);

                // The controller returns false when no text was found; the OCR result itself is
                // placed on the clipboard by the controller.
                var success = await _applicationController.ProcessClipboardOCRAsync();

                if (success)
                {
                    ShowBalloonTip("OCR", "Texto extraído e copiado para clipboard!", ToolTipIcon.Info);
                }
                else
                {
                    ShowBalloonTip("OCR", "Nenhum texto foi detectado na imagem.", ToolTipIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip("Erro OCR", $"Erro no OCR: {ex.Message}", ToolTipIcon.Error);
            }
        }

        private async void OnOCRFromFile(object? sender, EventArgs e)
        {
            try
            {
                if (!_applicationController.IsOCRAvailable())
                {
                    MessageBox.Show("OCR não está disponível. Verifique se os dados de idioma foram instalados.", "OCR Indisponível",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Single selection only; the localized filter string decides which image
                // extensions are offered.
                using var openFileDialog = new OpenFileDialog
                {
                    Title = _applicationController.Localization.GetString("file_dialog.select_image"),
                    Filter = _applicationController.Localization.GetString("file_dialog.image_filter"),
                    Multiselect = false
                };

                // Cancelling the dialog ends the handler silently with no balloon.
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    ShowBalloonTip("OCR", $"Processando OCR: {Path.GetFileName(openFileDialog.FileName)}...", ToolTipIcon.Info);

                    // The full path goes to the controller; only the file name is shown in the
                    // progress balloon.
                    var success = await _applicationController.ProcessFileOCRAsync(openFileDialog.FileName);

                    if (success)
                    {
                        ShowBalloonTip("OCR", "Texto extraído e copiado para clipboard!", ToolTipIcon.Info);
                    }
                    else
                    {
                        ShowBalloonTip("OCR", "Nenhum texto foi detectado na imagem.", ToolTipIcon.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip("Erro OCR", $"Erro no OCR: {ex.Message}", ToolTipIcon.Error);
            }
        }

        private void OnToggleAutoOCR(object? sender, EventArgs e)
        {
            try
            {
                var settings = _applicationController.Settings.Settings;
                // The setting is flipped and saved immediately, so the new value persists even if
                // the label refresh below fails.
                settings.EnableAutoOCR = !settings.EnableAutoOCR;
                _applicationController.Settings.SaveSettings();

                // Only the label changes in place; the menu is not rebuilt for this toggle.
                UpdateOCRMenuItems();

                var status = settings.EnableAutoOCR ? "ativado" : "desativado";
                ShowBalloonTip("Auto-OCR", $"Auto-OCR {status}", ToolTipIcon.Info);
            }
            catch (Exception ex)
            {
                ShowBalloonTip("Erro", $"Erro ao alterar Auto-OCR: {ex.Message}", ToolTipIcon.Error);
            }
        }

        private void OnShowOCRSettings(object? sender, EventArgs e)
        {
            try
            {
                // The dialog only reports the current OCR settings and points the user to the
                // settings screen for changes.
                var settingsInfo = $"Configurações de OCR:\n\n" +
                                 $"• Auto-OCR: {(_applicationController.Settings.Settings.EnableAutoOCR ? "Ativado" : "Desativado")}\n" +
                                 $"• Idiomas: {_applicationController.Settings.Settings.OCRLanguages}\n" +
                                 $"• Adicionar ao Histórico: {(_applicationController.Settings.Settings.OCRAddToHistory ? "Sim" : "Não")}\n" +
                                 $"• Sync Automático: {(_applicationController.Settings.Settings.OCRAutoSync ? "Sim" : "Não")}\n\n" +
                                 $"Use o menu Configurações → Preferências para alterar estas opções.";

                MessageBox.Show(settingsInfo, "Configurações OCR",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                ShowBalloonTip("Erro", $"Erro ao mostrar configurações OCR: {ex.Message}", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Atualiza ícone do tray baseado no status
        /// </summary>
        private void UpdateTrayIcon()
        {
            // Called from the connection handlers; returns quietly when the icon does not exist
            // yet.
            if (_trayIcon == null) return;

            // A new icon is loaded or drawn on every status change, choosing the connected variant
            // from _isConnected.
            _trayIcon.Icon = CreateTrayIcon(_isConnected);
            _trayIcon.Text = $"Ralsaro Notes Tray - {_currentStatus}";
        }

        /// <summary>
        /// Atualiza os itens do menu baseado no status atual
        /// </summary>
        private void UpdateMenuItems()
        {
            // Only in-place text changes happen here; structural changes such as send-to-Android
            // subitems need RefreshContextMenu.
            if (_contextMenu?.Items == null)
            {
                Console.WriteLine("⚠️ TrayView: _contextMenu é null, não pode atualizar menu");
                return;
            }

            try
            {
                Console.WriteLine($"🔄 TrayView: Atualizando menu. Status atual: {_currentStatus}, Conectado: {_isConnected}");

                // Atualizar menu de status de conexão - busca mais específica
                var connectionMenu = _contextMenu.Items.OfType<ToolStripMenuItem>()
                    .FirstOrDefault(item => item.Text.Contains("🔗") && item.Text.Contains(_applicationController.Localization.GetString("app.status")));
                // The header is found through its "🔗" marker together with the localized status
                // label, so after a language change it is found only because the menu was rebuilt
                // with the new label.
                if (connectionMenu != null)
                {
                    var oldText = connectionMenu.Text;
                    // The rewritten text follows the same format CreateContextMenu uses, so later
                    // lookups still match.
                    connectionMenu.Text = $"🔗 {_applicationController.Localization.GetString("app.status")}: {_currentStatus}";
                    Console.WriteLine($"✅ TrayView: Status do menu atualizado de '{oldText}' para '{connectionMenu.Text}'");
                }
                else
                {
                    Console.WriteLine("⚠️ TrayView: Menu de status não encontrado");
                }

                // The reference always points at the sync item of the latest menu, since every
                // rebuild reassigns it.
                if (_syncMenuItem != null)
                    _syncMenuItem.Text = GetSyncMenuText();

                UpdateOCRMenuItems();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao atualizar menu: {ex.Message}");
            }
        }

        /// <summary>
        /// Atualiza os itens do menu OCR
        /// </summary>
        private void UpdateOCRMenuItems()
        {
            try
            {
                // The OCR submenu is located by the "🔍 OCR" that CreateContextMenu puts before
                // "ocr.title", so the match depends on that title containing "OCR".
                var ocrMenu = _contextMenu?.Items.OfType<ToolStripMenuItem>()
                    .FirstOrDefault(item => item.Text.Contains("🔍 OCR"));

                // When no OCR header matches, nothing changes and the label keeps its build-time
                // text until the next rebuild.
                if (ocrMenu != null)
                {
                    // The toggle added by CreateContextMenu is found by the "Auto-OCR" in its text.
                    var autoOCRItem = ocrMenu.DropDownItems.OfType<ToolStripMenuItem>()
                        .FirstOrDefault(item => item.Text.Contains("Auto-OCR"));

                    if (autoOCRItem != null)
                    {
                        var autoOCREnabled = _applicationController.Settings.Settings.EnableAutoOCR;
                        // The rewritten label keeps the substring "Auto-OCR", so a later call can
                        // locate the same item again.
                        autoOCRItem.Text = $"🔄 Auto-OCR: {(autoOCREnabled ? "ON" : "OFF")}";
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao atualizar itens OCR: {ex.Message}");
            }
        }

        /// <summary>
        /// Mostra balloon tip no system tray
        /// </summary>
        private void ShowBalloonTip(string title, string text, ToolTipIcon icon)
        {
            // Requests a 5000 ms balloon; nothing is shown while the icon is null.
            _trayIcon?.ShowBalloonTip(5000, title, text, icon);
        }

        /// <summary>
        /// Builds a modal dialog in code: a list of known devices over a row of action buttons,
        /// where every action works on the single selected row.
        /// </summary>
        private void ShowKnownDevicesDialog(List<KnownDevice> devices)
        {
            var form = new Form
            {
                Text = _applicationController.Localization.GetString("known_devices.title"),
                Size = new Size(600, 400),
                StartPosition = FormStartPosition.CenterScreen,
                MinimumSize = new Size(500, 300)
            };
            // The theme is applied to the bare form first and again after the buttons are created.
            _applicationController.ThemeManager.ApplyTheme(form);

            var panel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2
            };
            // The list takes 80% of the height and the button row 20%, inside a single-column
            // table.
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 80));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 20));

            // Lista de dispositivos
            var listView = new ListView
            {
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                Dock = DockStyle.Fill,
                MultiSelect = false
            };
            // Five columns matching the subitems added per device below, in the same order.
            listView.Columns.Add("Nome", 150);
            listView.Columns.Add("Última Conexão", 120);
            listView.Columns.Add("IP", 100);
            listView.Columns.Add("MAC Address", 120);
            listView.Columns.Add("Conexões", 80);

            foreach (var device in devices)
            {
                var item = new ListViewItem(device.DeviceName);
                // Last connection is shown as day/month and hour:minute without the year.
                item.SubItems.Add(device.LastConnected.ToString("dd/MM HH:mm"));
                item.SubItems.Add(device.LastKnownIP ?? "N/A");
                item.SubItems.Add(device.MACAddress ?? "N/A");
                item.SubItems.Add(device.ConnectionCount.ToString());
                // Favorites are marked with a star prefix on the name column; the favorite toggle
                // adds or removes the same prefix.
                if (device.IsFavorite)
                {
                    item.Text = "⭐ " + item.Text;
                }
                // The device object is kept in Tag so the buttons can read it back from the
                // selected row.
                item.Tag = device;
                listView.Items.Add(item);
            }

            // Painel de botões
            var buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.LeftToRight,
                Padding = new Padding(10)
            };

            // Connect, remove and favorite start disabled and are enabled only while a row is
            // selected; scan and close are always available.
            var btnConnect = new Button
            {
                Text = _applicationController.Localization.GetString("known_devices.connect"),
                Width = 100,
                Height = 30,
                Enabled = false
            };

            var btnScan = new Button
            {
                Text = _applicationController.Localization.GetString("known_devices.scan"),
                Width = 100,
                Height = 30
            };

            var btnRemove = new Button
            {
                Text = _applicationController.Localization.GetString("known_devices.remove"),
                Width = 100,
                Height = 30,
                Enabled = false
            };

            var btnFavorite = new Button
            {
                Text = _applicationController.Localization.GetString("known_devices.favorite"),
                Width = 100,
                Height = 30,
                Enabled = false
            };

            var btnClose = new Button
            {
                Text = _applicationController.Localization.GetString("known_devices.close"),
                Width = 100,
                Height = 30
            };
            _applicationController.ThemeManager.ApplyTheme(form);

            // Event handlers
            listView.SelectedIndexChanged += (s, e) =>
            {
                // With MultiSelect off there is at most one selected row, so index 0 is the only
                // row every button acts on.
                var hasSelection = listView.SelectedItems.Count > 0;
                btnConnect.Enabled = hasSelection;
                btnRemove.Enabled = hasSelection;
                btnFavorite.Enabled = hasSelection;

                if (hasSelection)
                {
                    var device = (KnownDevice)listView.SelectedItems[0].Tag;
                    // The favorite button label follows the selected device's current state.
                    btnFavorite.Text = device.IsFavorite ? "💔 Desfavoritar" : "⭐ Favoritar";
                }
            };

            btnConnect.Click += (s, e) =>
            {
                if (listView.SelectedItems.Count > 0)
                {
                    var selectedDevice = (KnownDevice)listView.SelectedItems[0].Tag;
                    // Reconnection runs in the background; the dialog closes right after the
                    // attempt is started, not when it finishes.
                    TryReconnectToDevice(selectedDevice);
                    form.Close();
                }
            };

            btnScan.Click += (s, e) =>
            {
                // Scanning receives the form and list so it can find its own button and recolor
                // the rows.
                ScanForDevices(form, listView);
            };

            btnRemove.Click += (s, e) =>
            {
                if (listView.SelectedItems.Count > 0)
                {
                    var device = (KnownDevice)listView.SelectedItems[0].Tag;
                    var result = MessageBox.Show($"Remover dispositivo '{device.DeviceName}'?",
                        "Confirmar", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        // The device is removed from the controller first and then from the list,
                        // after the user confirms.
                        _applicationController.RemoveKnownDevice(device.DeviceId);
                        listView.Items.Remove(listView.SelectedItems[0]);
                        ShowBalloonTip("Dispositivo Removido", $"'{device.DeviceName}' foi removido", ToolTipIcon.Info);
                    }
                }
            };

            btnFavorite.Click += (s, e) =>
            {
                if (listView.SelectedItems.Count > 0)
                {
                    var device = (KnownDevice)listView.SelectedItems[0].Tag;
                    var newFavoriteStatus = !device.IsFavorite;
                    // The controller is updated by device id; the local object in Tag is then
                    // changed to match so the list does not need reloading.
                    _applicationController.SetDeviceFavorite(device.DeviceId, newFavoriteStatus);

                    // Atualizar interface
                    device.IsFavorite = newFavoriteStatus;
                    // Rewrites the name cell from the device name, so the star prefix is added or
                    // removed without doubling.
                    listView.SelectedItems[0].Text = device.IsFavorite ? "⭐ " + device.DeviceName : device.DeviceName;
                    btnFavorite.Text = device.IsFavorite ? "💔 Desfavoritar" : "⭐ Favoritar";

                    ShowBalloonTip("Favorito", $"'{device.DeviceName}' {(newFavoriteStatus ? "adicionado aos favoritos" : "removido dos favoritos")}", ToolTipIcon.Info);
                }
            };

            btnClose.Click += (s, e) => form.Close();

            // Adicionar botões
            buttonPanel.Controls.Add(btnConnect);
            buttonPanel.Controls.Add(btnScan);
            buttonPanel.Controls.Add(btnRemove);
            buttonPanel.Controls.Add(btnFavorite);
            buttonPanel.Controls.Add(btnClose);

            // List in row 0 and buttons in row 1 of the table.
            panel.Controls.Add(listView, 0, 0);
            panel.Controls.Add(buttonPanel, 0, 1);

            form.Controls.Add(panel);
            // ShowDialog blocks until the form closes; the handlers above run during that modal
            // loop.
            form.ShowDialog();
        }

        /// <summary>
        /// Builds an ordered list of targets, last known IP first and hostname second, and tries
        /// them one by one on a thread-pool task; if both are empty the loop never runs and only
        /// the failure is logged.
        /// </summary>
        private void TryReconnectToDevice(KnownDevice device)
        {
            try
            {
                Console.WriteLine($"🔗 Tentando reconectar ao dispositivo: {device.DeviceName}");
                ShowBalloonTip("Reconectando", $"Tentando conectar ao {device.DeviceName}...", ToolTipIcon.Info);

                // Tentar diferentes métodos de conexão
                var connectionAttempts = new List<string>();

                // Primeiro tentar IP específico se disponível
                if (!string.IsNullOrEmpty(device.LastKnownIP))
                {
                    // Empty or null values are skipped, so a device with only a hostname tries
                    // just that.
                    connectionAttempts.Add(device.LastKnownIP);
                }

                // Tentar hostname se disponível
                if (!string.IsNullOrEmpty(device.Hostname))
                {
                    connectionAttempts.Add(device.Hostname);
                }

                // Tentar cada método de conexão
                Task.Run(async () =>
                {
                    // The first target whose attempt completes without an exception records the
                    // connection and ends the loop; an exception moves on to the next target.
                    foreach (var target in connectionAttempts)
                    {
                        try
                        {
                            Console.WriteLine($"🔍 Tentando conectar em: {target}");

                            await Task.Delay(1000); // Simulando tentativa de conexão

                            Console.WriteLine($"✅ Conectado ao {device.DeviceName} via {target}");

                            // Atualizar informações de conexão no dispositivo
                            _applicationController.UpdateDeviceLastConnection(device.DeviceId);

                            return;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"❌ Falha na conexão com {target}: {ex.Message}");
                        }
                    }

                    // Reached only after every target has thrown, or when no target was available.
                    Console.WriteLine($"❌ Não foi possível conectar ao {device.DeviceName}");
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao tentar reconectar: {ex.Message}");
                ShowBalloonTip("Erro", $"Erro na reconexão: {ex.Message}", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Marks known devices in the list with a coloured background while disabling its own
        /// button during the scan.
        /// </summary>
        private void ScanForDevices(Form parentForm, ListView listView)
        {
            try
            {
                Console.WriteLine("🔍 Iniciando escaneamento de dispositivos...");
                ShowBalloonTip("Escaneamento", "Procurando dispositivos disponíveis...", ToolTipIcon.Info);

                // Atualizar botão para mostrar que está escaneando
                // O painel de botões fica dentro da tabela do formulário
                var panel = parentForm.Controls.OfType<TableLayoutPanel>().FirstOrDefault()?.Controls.OfType<FlowLayoutPanel>().FirstOrDefault();
                // The scan button is found by its localized label, the one it got when the dialog was
                // built or after an earlier scan.
                var scanButton = panel?.Controls.OfType<Button>().FirstOrDefault(b => b.Text == _applicationController.Localization.GetString("known_devices.scan") || b.Text == _applicationController.Localization.GetString("known_devices.scan_again"));
                // The button is looked up by its localized scan or scan-again text, so when
                // neither matches no button state changes but the scan still runs.
                if (scanButton != null)
                {
                    scanButton.Enabled = false;
                    scanButton.Text = _applicationController.Localization.GetString("known_devices.scanning");
                }

                // Executar escaneamento assíncrono no thread do formulário: as esperas não o travam, e a
                // lista e o botão só são alterados nele
                parentForm.BeginInvoke(new Func<Task>(async () =>
                {
                    // This body runs on the dialog's thread; after each await it continues there,
                    // so the list and button updates below are made on that thread.
                    try
                    {
                        var foundDevices = new List<KnownDevice>();

                        // Escanear dispositivos conhecidos para ver quais estão online
                        Console.WriteLine("🔍 Escaneando rede local...");

                        // The scan covers only the devices already known to the controller, read
                        // fresh instead of taken from the list items.
                        var knownDevices = _applicationController.GetKnownDevices();
                        foreach (var device in knownDevices)
                        {
                            // Each device adds 200 ms: five known devices finish after about one
                            // second.
                            await Task.Delay(200);

                            // Por enquanto, usar apenas dispositivos conhecidos como disponíveis
                            if (device.ConnectionCount > 2) // Sistema simplificado para indicar dispositivos ativos
                            {
                                // A device counts as found when its ConnectionCount is above 2: a
                                // count of 3 is highlighted, a count of 2 is not.
                                foundDevices.Add(device);
                            }
                        }

                        // The button is re-enabled with the scan-again label before the results
                        // are applied.
                        if (scanButton != null)
                        {
                            scanButton.Enabled = true;
                            scanButton.Text = _applicationController.Localization.GetString("known_devices.scan_again");
                        }

                        // Rows are recolored only when something was found; with no matches the
                        // previous colours remain.
                        if (foundDevices.Count > 0)
                        {
                            Console.WriteLine($"🔍 Encontrados {foundDevices.Count} dispositivos disponíveis");

                            // Marcar dispositivos encontrados na lista
                            foreach (ListViewItem item in listView.Items)
                            {
                                var device = (KnownDevice)item.Tag;
                                // Rows are matched to results by DeviceId, not by object identity,
                                // since the scan works on a fresh copy of the device list.
                                if (foundDevices.Any(d => d.DeviceId == device.DeviceId))
                                {
                                    item.BackColor = Color.LightGreen;
                                    item.ForeColor = Color.DarkGreen;
                                }
                                else
                                {
                                    // Non-matching rows get the list's own colours back, undoing a
                                    // highlight from an earlier scan.
                                    item.BackColor = listView.BackColor;
                                    item.ForeColor = listView.ForeColor;
                                }
                            }
                        }
                        else
                        {
                            Console.WriteLine("🔍 Nenhum dispositivo disponível encontrado");
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"❌ Erro no escaneamento: {ex.Message}");

                        // Restaurar botão em caso de erro
                        if (scanButton != null)
                        {
                            scanButton.Enabled = true;
                            scanButton.Text = _applicationController.Localization.GetString("known_devices.scan_again");
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao iniciar escaneamento: {ex.Message}");
                ShowBalloonTip("Erro", $"Erro ao escanear: {ex.Message}", ToolTipIcon.Error);
            }
        }

        private void ShowClipboardHistoryDialog(List<ClipboardItem> history)
        {
            // The history form reads the history through the controller it receives; it is themed
            // and then shown modally.
            var historyForm = new Forms.ClipboardHistoryForm();
            historyForm.SetApplicationController(_applicationController);
            _applicationController.ThemeManager.ApplyTheme(historyForm);
            historyForm.ShowDialog();
        }

        /// <summary>
        /// Obtém os clipboards mais recentes para exibir no menu
        /// </summary>
        private List<ClipboardItem> GetRecentClipboards(int count)
        {
            try
            {
                // The controller's history is used in its stored order; the first three entries
                // are logged only for diagnostics.
                var allItems = _applicationController.ClipboardHistory;
                Console.WriteLine($"🔍 TrayView: Obtendo clipboards recentes. Total disponível: {allItems.Count}");

                // Mostrar os 3 primeiros itens para debug
                foreach (var item in allItems.Take(3))
                {
                    Console.WriteLine($"📋 TrayView: [{item.Source}] {item.Content.Substring(0, Math.Min(30, item.Content.Length))}... ({item.Timestamp:HH:mm:ss})");
                }

                // Os itens já devem estar ordenados do mais recente para o mais antigo
                var recent = allItems.Take(count).ToList();

                // Take stops at the end of the list, so asking for 10 with 4 stored returns 4; a
                // count of zero or less returns an empty list and the placeholder item is shown.
                Console.WriteLine($"✅ TrayView: Retornando {recent.Count} clipboards para o menu");
                return recent;
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Erro ao obter clipboards recentes: " + ex.Message);
                // Any error while reading history yields an empty list, which
                // CreateClipboardSection turns into the placeholder entry.
                return new List<ClipboardItem>();
            }
        }

        /// <summary>
        /// Calcula tempo relativo desde timestamp
        /// </summary>
        private string GetTimeAgo(DateTime timestamp)
        {
            // Buckets truncate: 30 s gives "agora", 90 min gives "1h" (1.5 h truncated), 26 h
            // gives "1d"; a timestamp in the future gives a negative span and also reads "agora".
            var timeSpan = DateTime.Now - timestamp;

            if (timeSpan.TotalMinutes < 1)
                return "agora";
            if (timeSpan.TotalMinutes < 60)
                return $"{(int)timeSpan.TotalMinutes}min";
            if (timeSpan.TotalHours < 24)
                return $"{(int)timeSpan.TotalHours}h";

            // Days are the largest unit, so a month-old entry shows "30d".
            return $"{(int)timeSpan.TotalDays}d";
        }

        /// <summary>
        /// Event handler para copiar clipboard rápido
        /// </summary>
        private void OnQuickClipboardClick(object? sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item && item.Tag is ClipboardItem clipboard)
            {
                CopyClipboardItem(clipboard);
            }
        }

        /// <summary>
        /// Copia item do clipboard para área de transferência
        /// </summary>
        private void CopyClipboardItem(ClipboardItem clipboard)
        {
            try
            {
                // The controller places the entry on the system clipboard; the balloon then shows
                // at most 50 characters followed by "...".
                _applicationController.CopyHistoryItemToClipboard(clipboard);
                ShowBalloonTip("Clipboard Copiado", $"Texto copiado: {clipboard.Content.Substring(0, Math.Min(50, clipboard.Content.Length))}...", ToolTipIcon.Info);
            }
            catch (Exception ex)
            {
                ShowBalloonTip("Erro", $"Erro ao copiar clipboard: {ex.Message}", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Envia clipboard específico para Android
        /// </summary>
        private async void SendClipboardToAndroid(ClipboardItem clipboard)
        {
            // async void handler for the send-to-Android subitem; all failures, thrown or returned
            // as false, end as an error balloon.
            try
            {
                // A false result means the controller could not deliver the text, which is
                // reported as a connection hint.
                var success = await _applicationController.SendHistoryItemToAndroidAsync(clipboard);
                if (success)
                {
                    ShowBalloonTip("Enviado para Android", $"Texto enviado: {clipboard.Content.Substring(0, Math.Min(50, clipboard.Content.Length))}...", ToolTipIcon.Info);
                }
                else
                {
                    ShowBalloonTip("Erro", "Falha ao enviar para Android\nVerifique a conexão", ToolTipIcon.Error);
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip("Erro", $"Erro ao enviar para Android: {ex.Message}", ToolTipIcon.Error);
            }
        }


        /// <summary>
        /// Limpa histórico de clipboard após confirmação
        /// </summary>
        private void OnClearClipboardHistory(object? sender, EventArgs e)
        {
            // Clearing is irreversible, so nothing is touched unless the user answers Yes.
            var result = MessageBox.Show(
                "🗑️ Limpar todo o histórico de clipboard?\n\n" +
                "Esta ação não pode ser desfeita.",
                "Confirmar Limpeza",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (result == DialogResult.Yes)
            {
                try
                {
                    // The history is cleared through the controller before the menu is rebuilt, so
                    // the rebuild sees the empty list and shows the placeholder.
                    _applicationController.ClearClipboardHistory();
                    ShowBalloonTip("Histórico Limpo", "Histórico de clipboard foi limpo", ToolTipIcon.Info);

                    // Atualizar menu após limpeza
                    RefreshContextMenu();
                }
                catch (Exception ex)
                {
                    ShowBalloonTip("Erro", $"Erro ao limpar histórico: {ex.Message}", ToolTipIcon.Error);
                }
            }
        }

        /// <summary>
        /// Atualiza o menu de contexto para refletir mudanças no histórico
        /// </summary>
        private void RefreshContextMenu()
        {
            // Every content change goes through here: the old strip is disposed, a new one is
            // built from the current state, and the icon is pointed at it.
            Console.WriteLine("🔄 TrayView: RefreshContextMenu chamado - recriando menu do tray");

            // Recriar completamente o menu com novas informações
            _contextMenu?.Dispose();
            // CreateContextMenu also reassigns _syncMenuItem, so the sync reference moves to the
            // new menu at the same time.
            CreateContextMenu();

            // Atualizar o tray icon com novo menu
            if (_trayIcon != null)
            {
                // Without this assignment the icon would keep the disposed strip as its context
                // menu.
                _trayIcon.ContextMenuStrip = _contextMenu;
                Console.WriteLine("✅ TrayView: Menu do tray atualizado sem sidebar");
            }
            else
            {
                Console.WriteLine("⚠️ TrayView: _trayIcon é null, não foi possível atualizar menu");
            }
        }

        // ===== MÉTODOS PARA SCREEN CAPTURES =====

        /// <summary>
        /// Obtém capturas de tela recentes para exibir no menu
        /// </summary>
        private List<ScreenCapture> GetRecentScreenCaptures(int count)
        {
            try
            {
                // The controller limits the count; errors are logged and an empty list is returned
                // so the capture section shows its placeholder.
                var captures = _applicationController.GetRecentScreenCaptures(count);
                Console.WriteLine($"📸 TrayView: Obtendo {captures.Count} capturas recentes");
                return captures;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao obter capturas recentes: {ex.Message}");
                return new List<ScreenCapture>();
            }
        }

        /// <summary>
        /// Event handler para capturar tela completa
        /// </summary>
        private void OnCaptureFullScreen(object? sender, EventArgs e)
        {
            try
            {
                Console.WriteLine("🖥️ TrayView: Iniciando captura de tela completa");
                // Errors from the controller are shown as a balloon; the capture result itself is
                // handled by the controller.
                _applicationController.CaptureFullScreen();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao capturar tela completa: {ex.Message}");
                ShowBalloonTip("Erro", $"Erro na captura: {ex.Message}", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Copia uma captura de tela para o clipboard
        /// </summary>
        private void CopyScreenCaptureToClipboard(ScreenCapture capture)
        {
            try
            {
                _applicationController.CopyScreenCaptureToClipboard(capture);
                ShowBalloonTip("Captura Copiada", $"Imagem {capture.Width}x{capture.Height} copiada para clipboard", ToolTipIcon.Info);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao copiar captura: {ex.Message}");
                ShowBalloonTip("Erro", $"Erro ao copiar: {ex.Message}", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Salva uma captura de tela como arquivo
        /// </summary>
        private void SaveScreenCapture(ScreenCapture capture)
        {
            try
            {
                _applicationController.SaveScreenCapture(capture);
                // O feedback de sucesso/erro é tratado dentro do ApplicationController
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao salvar captura: {ex.Message}");
                ShowBalloonTip("Erro", $"Erro ao salvar: {ex.Message}", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Executa OCR em uma captura de tela
        /// </summary>
        private async void PerformOCROnCapture(ScreenCapture capture)
        {
            try
            {
                ShowBalloonTip("OCR", "Processando OCR da captura...", ToolTipIcon.Info);

                var success = await _applicationController.PerformOCROnScreenCapture(capture);

                if (success)
                {
                    ShowBalloonTip("OCR", "Texto extraído e copiado para clipboard!", ToolTipIcon.Info);
                }
                else
                {
                    ShowBalloonTip("OCR", "Nenhum texto detectado na captura.", ToolTipIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro no OCR da captura: {ex.Message}");
                ShowBalloonTip("Erro OCR", $"Erro: {ex.Message}", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Abre o editor de imagem flutuante para uma captura
        /// </summary>
        private void EditScreenCapture(ScreenCapture capture)
        {
            // Opens the floating editor with the capture history service; the callback starts a
            // fresh area capture when the editor requests a recapture.
            try
            {
                Console.WriteLine($"✏️ Abrindo editor para captura {capture.Id}");
                // Callback para recapturar área disparando nova captura
                Forms.FloatingImageEditor.ShowEditor(capture, _applicationController.CaptureHistoryService, () =>
                {
                    Console.WriteLine("📸 Recaptura solicitada do TrayView - iniciando nova captura de área...");
                    // The recapture uses the same controller entry point as a left click on the
                    // icon.
                    _applicationController.StartScreenCapture();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao abrir editor: {ex.Message}");
                ShowBalloonTip("Erro", $"Erro ao abrir editor: {ex.Message}", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Cria ícone pequeno para thumbnails de capturas
        /// </summary>
        private Image CreateSmallCaptureIcon()
        {
            // Draws a 24×24 placeholder: a dark green frame with a lighter interior and a white
            // cross, sized to match the menu's image scaling.
            var bitmap = new Bitmap(24, 24);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Transparent);

                // Desenhar ícone de captura simples
                g.FillRectangle(Brushes.DarkGreen, 3, 3, 18, 15);   // Fundo escuro
                g.FillRectangle(Brushes.LightGreen, 4, 4, 16, 13);  // Interior claro
                g.DrawRectangle(Pens.Black, 3, 3, 18, 15);          // Borda

                // Desenhar símbolo de captura (+)
                g.DrawLine(new Pen(Color.White, 2), 12, 8, 12, 14);  // Vertical
                g.DrawLine(new Pen(Color.White, 2), 9, 11, 15, 11);  // Horizontal
            }

            return bitmap;
        }

        /// <summary>
        /// Abre o gerenciador de idiomas OCR diretamente
        /// </summary>
        private void OnInstallOCRLanguages(object sender, EventArgs e)
        {
            // Shown only when no OCR languages are installed; after the manager closes with OK,
            // OCR is reinitialized and a new menu is built so the install entry goes away.
            try
            {
                Console.WriteLine("📥 TrayView: Abrindo gerenciador de idiomas OCR (sem idiomas instalados)");
                // A new language service is created for each dialog opening instead of sharing one
                // held elsewhere.
                var ocrLanguageService = new Services.OCRLanguageService();
                var ocrManagerForm = new Forms.OCRLanguageManagerForm(ocrLanguageService, _applicationController.ThemeManager, _applicationController.Localization);

                // Changes count only when the manager returns OK; cancelling leaves OCR and the
                // menu untouched.
                if (ocrManagerForm.ShowDialog() == DialogResult.OK)
                {
                    // Reinicializar OCR após mudanças
                    _applicationController.OCRController.ReinitializeOCR();
                    Console.WriteLine("🔄 TrayView: OCR reinicializado após gerenciamento de idiomas");

                    // Atualizar o menu para refletir os novos idiomas
                    CreateContextMenu();
                    if (_trayIcon != null)
                    {
                        _trayIcon.ContextMenuStrip = _contextMenu;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ TrayView: Erro ao abrir gerenciador de idiomas: {ex.Message}");
                ShowBalloonTip("Erro", $"Erro ao abrir gerenciador de idiomas: {ex.Message}", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Abre o gerenciador de idiomas OCR
        /// </summary>
        private void OnManageOCRLanguages(object? sender, EventArgs e)
        {
            // Same flow as the install entry, but reachable from the OCR submenu at any time.
            try
            {
                Console.WriteLine("🌐 TrayView: Abrindo gerenciador de idiomas OCR");

                // Criar instância dos serviços necessários
                var ocrLanguageService = new Services.OCRLanguageService();
                var ocrManagerForm = new Forms.OCRLanguageManagerForm(ocrLanguageService, _applicationController.ThemeManager, _applicationController.Localization);

                // OK triggers OCR reinitialization and a new menu, so the install entry and
                // auto-OCR label reflect the new languages.
                if (ocrManagerForm.ShowDialog() == DialogResult.OK)
                {
                    // Reinicializar OCR após mudanças
                    _applicationController.OCRController.ReinitializeOCR();
                    Console.WriteLine("🔄 TrayView: OCR reinicializado após gerenciamento de idiomas");

                    // Atualizar o menu para refletir os novos idiomas
                    CreateContextMenu();
                    if (_trayIcon != null)
                    {
                        _trayIcon.ContextMenuStrip = _contextMenu;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ TrayView: Erro ao abrir gerenciador de idiomas: {ex.Message}");
                ShowBalloonTip("Erro", $"Erro ao abrir gerenciador de idiomas: {ex.Message}", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Força atualização visual do menu (corrige problema de highlight)
        /// </summary>
        public void ForceMenuRefresh()
        {
            // Public hook to restyle the current menu without rebuilding it; it does nothing
            // before the menu exists.
            if (_contextMenu == null) return;

            Console.WriteLine($"🔄 TrayView: ForceMenuRefresh - Material Mode: {_applicationController.MaterialThemeManager?.MaterialModeEnabled}");

            // Uses the same material-versus-standard choice as the theme handlers, so a forced
            // refresh and a theme event give the same result.
            if (_applicationController.MaterialThemeManager?.MaterialModeEnabled == true)
            {
                ApplyMaterialDesignToMenu(_contextMenu);
                Console.WriteLine("✅ TrayView: Material Design FORÇADO aplicado ao menu");
            }
            else
            {
                // Forçar refresh do tema se não estiver em Material mode
                _applicationController.ThemeManager.ApplyTheme(_contextMenu);
                Console.WriteLine("✅ TrayView: Tema padrão FORÇADO aplicado pelo ThemeManager");
            }
        }

        /// <summary>
        /// Aplica Material Design diretamente ao ContextMenuStrip  
        /// </summary>
        private void ApplyMaterialDesignToMenu(ContextMenuStrip menu)
        {
            // With no current material theme, the menu keeps whatever renderer and fonts it
            // already had.
            var materialConfig = _applicationController.MaterialThemeManager?.CurrentMaterialTheme;
            if (materialConfig == null) return;

            var materialColors = materialConfig.Colors;
            var materialTypography = materialConfig.Typography;

            // Aplicar cores Material Design diretamente
            menu.Font = materialTypography.BodyMedium;

            // Aplicar MaterialMenuRenderer para controle total das cores
            menu.RenderMode = ToolStripRenderMode.Professional;
            // The professional render mode is set before assigning the material renderer, which
            // then takes over painting colours for the root strip.
            menu.Renderer = new Themes.Renderers.MaterialMenuRenderer(materialColors);

            // Aplicar cores do Material Design aos itens do menu e SUBMENUS
            ApplyMaterialToMenuItems(menu.Items, materialColors, materialTypography);

            Console.WriteLine($"🎨 Material Design aplicado: Surface={materialColors.Surface}, OnSurface={materialColors.OnSurface}");
        }

        /// <summary>
        /// Helper method to get theme-appropriate colors - centralizes color logic (em vez de hardcoded dark/light)
        /// </summary>
        private Color GetThemeColor(string colorType)
        {
            // Item colours are chosen once while building the menu; a theme change afterwards
            // restyles fonts and renderer but does not recompute these fore colours.
            var materialConfig = _applicationController.MaterialThemeManager?.CurrentMaterialTheme;

            // Se Material Design está habilitado, usar cores Material
            if (materialConfig != null && _applicationController.MaterialThemeManager.MaterialModeEnabled)
            {
                var materialColors = materialConfig.Colors;

                // Material colours apply only when a theme is loaded and material mode is on. The
                // status colours depend on the theme key: any key containing "dark" maps "error"
                // to LightCoral, otherwise Red; unknown names fall back to OnSurface here and to
                // Black in standard mode.
                return colorType switch
                {
                    "primary" => materialColors.Primary,
                    "secondary" => materialColors.Secondary,
                    "onSurface" => materialColors.OnSurface,
                    "outline" => materialColors.Outline,
                    // Cores dinâmicas do tema system
                    "success" => _applicationController.MaterialThemeManager.CurrentThemeKey.Contains("dark") ? Color.LightGreen : Color.DarkGreen,
                    "info" => _applicationController.MaterialThemeManager.CurrentThemeKey.Contains("dark") ? Color.LightBlue : Color.DarkBlue,
                    "warning" => _applicationController.MaterialThemeManager.CurrentThemeKey.Contains("dark") ? Color.Orange : Color.DarkOrange,
                    "error" => _applicationController.MaterialThemeManager.CurrentThemeKey.Contains("dark") ? Color.LightCoral : Color.Red,
                    "disabled" => _applicationController.MaterialThemeManager.CurrentThemeKey.Contains("dark") ? Color.DarkGray : Color.Gray,
                    _ => materialColors.OnSurface
                };
            }
            else
            {
                // Cores padrão para WinForms
                return colorType switch
                {
                    "primary" => Color.Blue,
                    "secondary" => Color.Green,
                    "success" => Color.DarkGreen,
                    "info" => Color.DarkBlue,
                    "warning" => Color.DarkOrange,
                    "error" => Color.Red,
                    "disabled" => Color.Gray,
                    _ => Color.Black
                };
            }
        }


        /// <summary>
        /// Aplica tipografia Material aos itens do menu recursivamente
        /// </summary>
        private void ApplyMaterialToMenuItems(ToolStripItemCollection items, dynamic colors, dynamic typography)
        {
            // Walks the items recursively, setting the body font on every item and preparing each
            // submenu; colours and typography are dynamic, so their members are resolved at
            // runtime.
            foreach (ToolStripItem item in items)
            {
                // Apenas aplicar tipografia (cores são controladas pelo MaterialMenuRenderer)
                item.Font = typography.BodyMedium;

                // Se é um submenu, aplicar recursivamente AO SUBMENU também
                if (item is ToolStripMenuItem menuItem && menuItem.HasDropDownItems)
                {
                    // Aplicar a cada item do submenu também
                    var subMenu = menuItem.DropDown;
                    // The dropdown's own font is set too, not just its items, so its layout uses
                    // the same typography.
                    subMenu.Font = typography.BodyMedium;

                    // FORÇAR o uso do nosso renderer para todos os submenus
                    if (!(subMenu.Renderer is Themes.Renderers.MaterialMenuRenderer))
                    {
                        // A submenu that already has a material renderer keeps it, so repeated
                        // application does not create a new renderer each time.
                        subMenu.RenderMode = ToolStripRenderMode.Professional;
                        subMenu.Renderer = new Themes.Renderers.MaterialMenuRenderer(colors);
                        Console.WriteLine($"🎨 MaterialMenuRenderer aplicado ao submenu: {menuItem.Text}");
                    }

                    // Manter apenas a atualização das fontes dos submenus quando abertos (sem reaplicar colors)
                    menuItem.DropDownOpening -= OnSubMenuOpening;
                    // Removing before adding keeps exactly one subscription per submenu, since
                    // this method runs again on every theme change and forced refresh.
                    menuItem.DropDownOpening += OnSubMenuOpening;

                    // Aplicar aos subitens (apenas fonte, renderer controla cores)
                    ApplyMaterialToMenuItems(menuItem.DropDownItems, colors, typography);
                }
            }
        }

        /// <summary>
        /// Event handler para quando submenu é aberto - reaplica Material Design
        /// </summary>
        private void OnSubMenuOpening(object? sender, EventArgs e)
        {
            // Runs each time a submenu opens and reapplies only the current material body font to
            // the dropdown and its direct items.
            if (sender is ToolStripMenuItem menuItem)
            {
                // Apenas reaplica fonte (cores são controladas pelo renderer)
                if (_applicationController.MaterialThemeManager?.CurrentMaterialTheme != null)
                {
                    // Reads the typography at open time, so a font change in the material theme
                    // shows on the next opening.
                    var typography = _applicationController.MaterialThemeManager.CurrentMaterialTheme.Typography;

                    // Apenas reaplicar tipografia (cores são controladas pelo renderer)
                    menuItem.DropDown.Font = typography.BodyMedium;

                    foreach (ToolStripItem item in menuItem.DropDownItems)
                    {
                        item.Font = typography.BodyMedium;
                    }

                    Console.WriteLine($"🔄 Submenu '{menuItem.Text}' fonte reaplicada (cores via renderer) com {menuItem.DropDownItems.Count} itens");
                }
            }
        }

        /// <summary>
        /// Dispose dos recursos
        /// </summary>
        public void Dispose()
        {
            // Remover event handlers
            if (_applicationController != null)
            {
                // Removes exactly the handlers added in SetupEventHandlers; as long as the
                // controller holds them, it keeps this view reachable and keeps calling it.
                _applicationController.OnDeviceConnected -= HandleDeviceConnected;
                _applicationController.OnDeviceDisconnected -= HandleDeviceDisconnected;
                _applicationController.OnStatusChanged -= HandleStatusChanged;
                _applicationController.OnError -= HandleError;
                _applicationController.OnExitRequested -= HandleExitRequested;
                _applicationController.OnNoteReceived -= HandleNoteReceived;
                _applicationController.OnClipboardHistoryUpdated -= HandleClipboardHistoryUpdated;
                _applicationController.ThemeManager.OnThemeChanged -= HandleThemeChanged;
                if (_applicationController.MaterialThemeManager != null)
                {
                    _applicationController.MaterialThemeManager.OnMaterialThemeChanged -= HandleMaterialThemeChanged;
                }
                _applicationController.Localization.OnLanguageChanged -= HandleLanguageChanged;
            }

            // The icon is disposed before the menu, which removes it from the notification area
            // before its context menu goes away.
            _trayIcon?.Dispose();
            _contextMenu?.Dispose();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading.Tasks;
using OCRNotesTray.Models;
using OCRNotesTray.Services;
using OCRNotesTray.Forms;

namespace OCRNotesTray.Controllers
{
    /// <summary>
    /// Controller para gerenciar todas as operações de captura de tela
    /// </summary>
    public class ScreenCaptureController : IDisposable
    {
        #region Fields

        /// <summary>
        /// Each capture service raises OnCaptureCompleted and OnCaptureError, which are hooked in
        /// SetupEventHandlers; Dispose disposes it without unhooking those handlers.
        /// </summary>
        private readonly ScreenCaptureService _captureService;
        private readonly OCRService _ocrService;
        private readonly ClipboardController _clipboardController;
        /// <summary>
        /// Owned by this controller: Dispose disposes it, so it must not be shared with code that
        /// outlives the controller.
        /// </summary>
        private readonly CaptureHistoryService _captureHistoryService;
        private readonly SettingsService _settingsService;

        /// <summary>
        /// Guards Dispose so a second call does nothing.
        /// </summary>
        private bool _disposed;

        #endregion

        #region Events

        /// <summary>
        /// Evento disparado quando uma nova captura é adicionada ao histórico
        /// </summary>
        public event Action<ScreenCapture>? OnCaptureAdded;

        /// <summary>
        /// Evento disparado quando uma captura é completada
        /// </summary>
        public event Action<ScreenCapture>? OnCaptureCompleted;

        /// <summary>
        /// Evento disparado quando ocorre erro na captura
        /// </summary>
        public event Action<string>? OnCaptureError;
        
        #endregion

        #region Properties

        /// <summary>
        /// Histórico de capturas recentes
        /// </summary>
        public IReadOnlyList<ScreenCapture> CaptureHistory => _captureHistoryService.GetRecentCaptures(50).AsReadOnly();

        #endregion

        #region Constructor

        /// <summary>
        /// Inicializa uma nova instância do ScreenCaptureController
        /// </summary>
        public ScreenCaptureController(
            ScreenCaptureService captureService,
            OCRService ocrService,
            ClipboardController clipboardController,
            CaptureHistoryService captureHistoryService,
            SettingsService settingsService)
        {
            // Every dependency is required; a null argument throws before any event handler is
            // attached.
            _captureService = captureService ?? throw new ArgumentNullException(nameof(captureService));
            _ocrService = ocrService ?? throw new ArgumentNullException(nameof(ocrService));
            _clipboardController = clipboardController ?? throw new ArgumentNullException(nameof(clipboardController));
            _captureHistoryService = captureHistoryService ?? throw new ArgumentNullException(nameof(captureHistoryService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));

            // Runs after all fields are assigned, so service events raised from here on can reach
            // OnCaptureError.
            SetupEventHandlers();

            Console.WriteLine($"📸 ScreenCaptureController: Controller inicializado com persistência");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Inicia o modo de seleção de área para captura
        /// </summary>
        public void StartAreaCapture()
        {
            // Exceptions raised while the overlay is being shown are reported through
            // OnCaptureError instead of escaping to the tray menu.
            try
            {
                Console.WriteLine($"🎯 Iniciando captura com seleção de área...");
                
                // Mostrar overlay para seleção de área
                AreaSelectionOverlay.ShowSelectionOverlay(
                    OnAreaSelected,
                    OnCaptureSelectionCancelled
                );
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao iniciar captura de área: {ex.Message}");
                OnCaptureError?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Captura a tela inteira
        /// </summary>
        public void CaptureFullScreen()
        {
            // Esperar 500ms para o menu do tray se fechar antes de copiar a tela, como na seleção de área
            var timer = new System.Windows.Forms.Timer { Interval = 500 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                timer.Dispose();
                CaptureFullScreenNow();
            };
            timer.Start();
        }

        private void CaptureFullScreenNow()
        {
            try
            {
                Console.WriteLine($"📸 Capturando tela completa...");
                
                // A failure here or in ProcessCapture's synchronous start is reported once through
                // OnCaptureError.
                var capture = _captureService.CaptureFullScreen();
                ProcessCapture(capture);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro na captura de tela completa: {ex.Message}");
                OnCaptureError?.Invoke(ex.Message);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Configura os manipuladores de eventos
        /// </summary>
        private void SetupEventHandlers()
        {
            // These handlers are never removed, so the service keeps this controller reachable for
            // as long as it lives.
            _captureService.OnCaptureCompleted += OnServiceCaptureCompleted;
            _captureService.OnCaptureError += OnServiceCaptureError;
        }

        /// <summary>
        /// Manipula a seleção de área para captura
        /// </summary>
        private void OnAreaSelected(Rectangle area)
        {
            // Runs as the overlay callback, so an exception here would otherwise escape into the
            // overlay's own code.
            try
            {
                Console.WriteLine($"✅ Área selecionada recebida pelo controller: {area}");
                // The rectangle comes straight from the overlay; any check on its size or position
                // is left to CaptureArea.
                var capture = _captureService.CaptureArea(area);
                Console.WriteLine($"✅ Captura criada: {capture.Id}, tamanho: {capture.Image.Width}x{capture.Image.Height}");
                ProcessCapture(capture);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro na captura de área: {ex.Message}");
                OnCaptureError?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Manipula o cancelamento da seleção de captura
        /// </summary>
        private void OnCaptureSelectionCancelled()
        {
            Console.WriteLine($"❌ Captura cancelada pelo usuário");
        }

        /// <summary>
        /// Processa uma captura completa
        /// </summary>
        private async void ProcessCapture(ScreenCapture capture)
        {
            // As an async void method, any exception not caught here would go to the
            // synchronization context and could end the process.
            try
            {
                // Criar thumbnail primeiro para preview imediato
                capture.Thumbnail = _captureService.CreateThumbnail(capture.Image, 48, 48);

                // Abrir editor primeiro para que o usuário possa decidir se quer capturar ou editar
                OnEditRequested(capture);

                // Verificar configuração para decidir se deve adicionar automaticamente ao histórico
                if (_settingsService.Settings.AddCaptureOnScreenshot)
                {
                    // Fire-and-forget: AddToHistory catches its own errors, so a failed save is
                    // logged and shown by the history service and never reaches OnCaptureError.
                    _ = Task.Run(async () =>
                    {
                        await AddToHistory(capture);
                    });
                    // Logged as soon as the task is queued, before the history write has actually
                    // finished.
                    Console.WriteLine($"📸 Captura {capture.Id} adicionada ao histórico (configurado para captura)");
                }
                else
                {
                    Console.WriteLine($"📸 Captura {capture.Id} NÃO adicionada ao histórico (será adicionada ao copiar/salvar)");
                }

                // Raised right after the editor is opened and the history task is queued, without
                // waiting for the save or for the editor to close.
                OnCaptureCompleted?.Invoke(capture);
                
                Console.WriteLine($"✅ Captura processada: {capture.Id}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao processar captura: {ex.Message}");
                OnCaptureError?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Adiciona uma captura ao histórico de forma assíncrona
        /// </summary>
        private async Task AddToHistory(ScreenCapture capture)
        {
            // Only raises OnCaptureAdded once the write succeeds; listeners run on a thread-pool
            // thread, not on the UI thread.
            try
            {
                await _captureHistoryService.AddCaptureAsync(capture);
                OnCaptureAdded?.Invoke(capture);

                Console.WriteLine($"💾 Captura adicionada ao histórico: {capture.Id}");
            }
            catch (Exception ex)
            {
                // Errors here are swallowed, so callers cannot tell whether the capture ever
                // reached the history.
                Console.WriteLine($"❌ Erro ao adicionar captura ao histórico: {ex.Message}");
            }
        }

        /// <summary>
        /// Manipula solicitação de cópia para clipboard
        /// </summary>
        private void OnCopyRequested(ScreenCapture capture)
        {
            // When AddCaptureOnScreenshot is true the capture was already stored in
            // ProcessCapture, so copying does not store it again.
            try
            {
                _captureService.CopyToClipboard(capture);

                // Adicionar ao histórico de clipboard também
                _clipboardController.AddToHistory(
                    $"Screenshot {capture.Timestamp:HH:mm:ss}",
                    $"Screenshot_{capture.Timestamp:yyyy-MM-dd_HH-mm-ss}"
                );

                // Se a captura ainda não foi adicionada ao histórico, adicionar agora
                if (!_settingsService.Settings.AddCaptureOnScreenshot)
                {
                    // Copying the same capture twice with the setting off queues two history
                    // writes for one capture.
                    _ = Task.Run(async () =>
                    {
                        await AddToHistory(capture);
                    });
                    Console.WriteLine($"📋 Captura {capture.Id} adicionada ao histórico (ao copiar)");
                }

                Console.WriteLine($"📋 Captura copiada para clipboard");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao copiar captura: {ex.Message}");
                OnCaptureError?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Manipula solicitação de salvamento
        /// </summary>
        private void OnSaveRequested(ScreenCapture capture)
        {
            try
            {
                // The proposed name has no extension; DefaultExt adds ".png" when the user types
                // none.
                using var saveDialog = new SaveFileDialog
                {
                    Filter = "PNG Image|*.png|JPEG Image|*.jpg|Bitmap Image|*.bmp",
                    DefaultExt = "png",
                    FileName = $"Screenshot_{capture.Timestamp:yyyy-MM-dd_HH-mm-ss}"
                };
                
                // Cancelling the dialog skips both the save and the history write.
                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    // The notification shows the path returned by SaveCapture, which may differ
                    // from the name chosen in the dialog.
                    var savedPath = _captureService.SaveCapture(capture, saveDialog.FileName);
                    NotificationService.ShowSuccess($"Captura salva: {Path.GetFileName(savedPath)}", 3000);
                    
                    // Se a captura ainda não foi adicionada ao histórico, adicionar agora
                    if (!_settingsService.Settings.AddCaptureOnScreenshot)
                    {
                        _ = Task.Run(async () =>
                        {
                            await AddToHistory(capture);
                        });
                        Console.WriteLine($"💾 Captura {capture.Id} adicionada ao histórico (ao salvar)");
                    }
                }
            }
            catch (Exception ex)
            {
                // Save errors show a notification and do not raise OnCaptureError.
                Console.WriteLine($"❌ Erro ao salvar captura: {ex.Message}");
                NotificationService.ShowError($"Erro ao salvar captura: {ex.Message}", 5000);
            }
        }

        /// <summary>
        /// Manipula solicitação de OCR
        /// </summary>
        private async void OnOCRRequested(ScreenCapture capture)
        {
            // Async void, so this try block is the only guard against a crash if OCR or the
            // clipboard fails.
            try
            {
                Console.WriteLine($"🔍 Iniciando OCR da captura...");
                
                var extractedText = await ExtractTextFromCaptureAsync(capture);
                
                // Blank or whitespace-only OCR results leave the clipboard and ExtractedText
                // unchanged.
                if (!string.IsNullOrWhiteSpace(extractedText))
                {
                    // Copiar texto extraído para clipboard
                    Clipboard.SetText(extractedText);
                    
                    // Adicionar ao histórico
                    _clipboardController.AddToHistory(
                        extractedText,
                        $"OCR_{capture.Timestamp:yyyy-MM-dd_HH-mm-ss}"
                    );

                    // Atualizar captura com texto extraído
                    capture.ExtractedText = extractedText;
                    
                    // Cuts long text to its first 50 characters, so a 120-character result shows
                    // 50 characters followed by "...".
                    var preview = extractedText.Length > 50 ? extractedText.Substring(0, 50) + "..." : extractedText;
                    NotificationService.ShowSuccess($"OCR concluído e copiado: {preview}", 3000);
                }
                else
                {
                    NotificationService.ShowWarning("Nenhum texto foi detectado na imagem", 4000);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro no OCR: {ex.Message}");
                NotificationService.ShowError($"Erro no OCR: {ex.Message}", 5000);
            }
        }

        /// <summary>
        /// Manipula solicitação de edição da captura
        /// </summary>
        private void OnEditRequested(ScreenCapture capture)
        {
            // Errors opening the editor only show a notification; ProcessCapture still carries on
            // with the history step.
            try
            {
                Console.WriteLine($"✏️ Abrindo editor de imagem flutuante...");
                
                // Abrir editor flutuante com callback para recaptura
                FloatingImageEditor.ShowEditor(capture, _captureHistoryService, () =>
                {
                    // The recapture callback opens a fresh area selection, whose result goes
                    // through ProcessCapture like any other capture.
                    Console.WriteLine($"📸 Recaptura solicitada - iniciando nova captura de área...");
                    StartAreaCapture();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao abrir editor: {ex.Message}");
                NotificationService.ShowError($"Erro ao abrir editor: {ex.Message}", 5000);
            }
        }

        /// <summary>
        /// Manipula cancelamento de ações
        /// </summary>
        private void OnCancelRequested()
        {
            Console.WriteLine($"❌ Ações da captura canceladas");
        }

        /// <summary>
        /// Extrai texto de uma captura usando OCR
        /// </summary>
        private async Task<string> ExtractTextFromCaptureAsync(ScreenCapture capture)
        {
            // Salvar imagem temporariamente para OCR
            var tempPath = Path.GetTempFileName() + ".png";
            // GetTempFileName already creates an empty file without the ".png" suffix; only the
            // suffixed file is deleted in finally.
            try
            {
                // Saved to disk because the OCR service is given a file path rather than an image.
                capture.Image.Save(tempPath);
                
                // Usar OCR service existente
                return await _ocrService.ExtractTextFromFileAsync(tempPath);
            }
            finally
            {
                // Limpar arquivo temporário
                if (File.Exists(tempPath))
                {
                    // Runs even when OCR throws, so a failed read leaves no suffixed temp image
                    // behind.
                    File.Delete(tempPath);
                }
            }
        }

        /// <summary>
        /// Remove uma captura do histórico
        /// </summary>
        public async void RemoveCapture(string captureId)
        {
            // Async void: failures are only logged, and the caller cannot await completion.
            try
            {
                await _captureHistoryService.RemoveCaptureAsync(captureId);
                Console.WriteLine($"🗑️ Captura removida: {captureId}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao remover captura: {ex.Message}");
            }
        }

        /// <summary>
        /// Limpa todo o histórico de capturas
        /// </summary>
        public async void ClearHistory()
        {
            // Async void: callers regain control before the history has been cleared.
            try
            {
                await _captureHistoryService.ClearHistoryAsync();
                Console.WriteLine($"🧹 Histórico de capturas limpo");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao limpar histórico: {ex.Message}");
            }
        }

        /// <summary>
        /// Manipula eventos do serviço de captura
        /// </summary>
        private void OnServiceCaptureCompleted(ScreenCapture capture)
        {
            Console.WriteLine($"📸 Captura concluída: {capture.Id}");
        }

        /// <summary>
        /// Manipula erros do serviço de captura
        /// </summary>
        private void OnServiceCaptureError(string error)
        {
            Console.WriteLine($"❌ Erro no serviço de captura: {error}");
            // Forwards service errors so subscribers see them just as they see errors from this
            // controller.
            OnCaptureError?.Invoke(error);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Libera os recursos utilizados pelo controller
        /// </summary>
        public void Dispose()
        {
            // Only the capture and history services are disposed; the OCR, clipboard and settings
            // services are left to their owner.
            if (!_disposed)
            {
                _captureService?.Dispose();
                _captureHistoryService?.Dispose();
                _disposed = true;
                
                Console.WriteLine($"🧹 ScreenCaptureController: Recursos liberados");
            }
        }

        #endregion
    }
}

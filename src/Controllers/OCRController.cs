using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using OCRNotesTray.Services;
using OCRNotesTray.Models;

namespace OCRNotesTray.Controllers;

/// <summary>
/// Controller responsável por gerenciar o OCR (Reconhecimento Óptico de Caracteres)
/// </summary>
public class OCRController : IDisposable
{
    private readonly OCRService _ocrService;
    private readonly SettingsService _settingsService;
    private readonly ClipboardController _clipboardController;
    private bool _disposed = false;
    /// <summary>
    /// Plain flag, not a lock: it only prevents overlapping runs when calls arrive on the same
    /// thread, such as UI events.
    /// </summary>
    private bool _processingOCR;

    // Eventos
    public event Action<string>? OnOCRTextExtracted;
    public event Action<string>? OnOCRStatusChanged;
    public event Action<string, Exception>? OnOCRError;

    public OCRController(SettingsService settingsService, ClipboardController clipboardController)
    {
        _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        _clipboardController = clipboardController ?? throw new ArgumentNullException(nameof(clipboardController));
        
        // Owned by this controller and disposed in Dispose; the settings and clipboard controller
        // are shared and not disposed here.
        _ocrService = new OCRService(_settingsService);
        
        // Conectar eventos
        SetupEventHandlers();
        
        Console.WriteLine("✅ OCRController: Inicializado");
    }

    /// <summary>
    /// Configura os handlers de eventos
    /// </summary>
    private void SetupEventHandlers()
    {
        _ocrService.OnTextExtracted += HandleTextExtracted;
        _ocrService.OnError += HandleOCRError;
        // Unsubscribed in Dispose, so the shared clipboard controller does not keep this instance.
        _clipboardController.OnClipboardChanged += HandleClipboardChanged;
    }

    /// <summary>
    /// Executa OCR na imagem do clipboard
    /// </summary>
    public async Task<bool> ProcessClipboardOCRAsync()
    {
        // A second request while one is running returns false immediately rather than queueing.
        if (_processingOCR)
        {
            Console.WriteLine("⚠️ OCRController: OCR já em processamento, ignorando");
            return false;
        }

        // Checked before setting the busy flag, so an unavailable engine never blocks later
        // requests.
        if (!_ocrService.IsOCRAvailable())
        {
            OnOCRError?.Invoke("OCR não disponível", null);
            return false;
        }

        try
        {
            _processingOCR = true;
            OnOCRStatusChanged?.Invoke("Processando OCR...");
            
            // Extrair texto do OCR
            var extractedText = await _ocrService.ExtractTextFromClipboardAsync();
            
            // Whitespace-only results count as no text and are not added to history or the
            // clipboard.
            if (!string.IsNullOrWhiteSpace(extractedText))
            {
                // Processar texto extraído
                await ProcessExtractedText(extractedText, "OCR-Clipboard");
                
                OnOCRStatusChanged?.Invoke("OCR concluído");
                return true;
            }
            else
            {
                OnOCRStatusChanged?.Invoke("Nenhum texto detectado");
                return false;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ OCRController: Erro durante OCR: {ex.Message}");
            OnOCRError?.Invoke("Erro durante OCR", ex);
            OnOCRStatusChanged?.Invoke("Erro no OCR");
            return false;
        }
        finally
        {
            // Always cleared, including after an exception, so a failure does not block later OCR
            // runs.
            _processingOCR = false;
        }
    }

    /// <summary>
    /// Executa OCR em um arquivo de imagem
    /// </summary>
    public async Task<bool> ProcessFileOCRAsync(string filePath)
    {
        if (_processingOCR)
        {
            Console.WriteLine("⚠️ OCRController: OCR já em processamento, ignorando");
            return false;
        }

        if (!_ocrService.IsOCRAvailable())
        {
            OnOCRError?.Invoke("OCR não disponível", null);
            return false;
        }

        try
        {
            _processingOCR = true;
            OnOCRStatusChanged?.Invoke($"Processando OCR: {Path.GetFileName(filePath)}...");
            
            // Extrair texto do arquivo
            var extractedText = await _ocrService.ExtractTextFromFileAsync(filePath);
            
            if (!string.IsNullOrWhiteSpace(extractedText))
            {
                // Processar texto extraído
                await ProcessExtractedText(extractedText, $"OCR-{Path.GetFileName(filePath)}");
                
                OnOCRStatusChanged?.Invoke("OCR concluído");
                return true;
            }
            else
            {
                OnOCRStatusChanged?.Invoke("Nenhum texto detectado");
                return false;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ OCRController: Erro durante OCR: {ex.Message}");
            OnOCRError?.Invoke("Erro durante OCR", ex);
            OnOCRStatusChanged?.Invoke("Erro no OCR");
            return false;
        }
        finally
        {
            _processingOCR = false;
        }
    }

    /// <summary>
    /// Processa o texto extraído pelo OCR
    /// </summary>
    private async Task ProcessExtractedText(string extractedText, string source)
    {
        try
        {
            // Adicionar ao histórico se configurado
            if (_settingsService.Settings.OCRAddToHistory)
            {
                _clipboardController.AddToHistory(extractedText, source);
                Console.WriteLine($"📝 OCRController: Texto OCR adicionado ao histórico");
            }
            
            // Copiar para o clipboard
            _clipboardController.SetClipboardFromRemote(extractedText, historySource: null);
            Console.WriteLine($"📋 OCRController: Texto OCR copiado para clipboard");
            
            // Notificar texto extraído
            OnOCRTextExtracted?.Invoke(extractedText);
            
            Console.WriteLine($"✅ OCRController: Texto OCR processado com sucesso ({extractedText.Length} caracteres)");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ OCRController: Erro ao processar texto extraído: {ex.Message}");
            // O chamador informa o erro e devolve false, em vez de dar o OCR como concluído
            throw;
        }
    }

    /// <summary>
    /// Handler para quando o clipboard muda
    /// </summary>
    private async void HandleClipboardChanged(string content)
    {
        // Verificar se OCR automático está habilitado
        if (!_settingsService.Settings.EnableAutoOCR)
            return;

        // Verificar se há imagem no clipboard
        if (!Clipboard.ContainsImage())
            return;

        // Evitar processar múltiplas vezes
        if (_processingOCR)
            return;

        Console.WriteLine("🔍 OCRController: Detectada imagem no clipboard, iniciando OCR automático");
        
        // Pequeno delay para garantir que a imagem foi completamente copiada
        await Task.Delay(500);
        
        await ProcessClipboardOCRAsync();
    }

    /// <summary>
    /// Handler para texto extraído pelo serviço OCR
    /// </summary>
    private void HandleTextExtracted(string extractedText)
    {
        // The log preview is limited to the first 100 characters; shorter text is logged whole.
        Console.WriteLine($"📝 OCRController: Texto extraído pelo OCR: {extractedText.Substring(0, Math.Min(100, extractedText.Length))}...");
        // O processamento principal é feito em ProcessExtractedText
    }

    /// <summary>
    /// Handler para erros do OCR
    /// </summary>
    private void HandleOCRError(string message, Exception exception)
    {
        Console.WriteLine($"❌ OCRController: Erro OCR: {message}");
        OnOCRError?.Invoke(message, exception);
    }

    /// <summary>
    /// Verifica se OCR está disponível
    /// </summary>
    public bool IsOCRAvailable()
    {
        return _ocrService.IsOCRAvailable();
    }

    /// <summary>
    /// Obtém lista de idiomas disponíveis
    /// </summary>
    public List<string> GetAvailableLanguages()
    {
        return _ocrService.GetAvailableLanguages();
    }

    /// <summary>
    /// Reinicializa o OCR (útil após mudanças de configuração)
    /// </summary>
    public void ReinitializeOCR()
    {
        _ocrService.ReinitializeOCR();
    }

    /// <summary>
    /// Verifica se está processando OCR
    /// </summary>
    public bool IsProcessing => _processingOCR;

    /// <summary>
    /// Libera recursos
    /// </summary>
    public void Dispose()
    {
        // Guarded so repeated Dispose calls release the OCR service only once.
        if (!_disposed)
        {
            _clipboardController.OnClipboardChanged -= HandleClipboardChanged;
            _ocrService?.Dispose();
            _disposed = true;
            Console.WriteLine("🧹 OCRController: Recursos liberados");
        }
    }
}

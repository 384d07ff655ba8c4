/*
 * Mirrors text between the Windows clipboard and a remote peer reached through SocketServer, and
 * records each transfer in a history kept by DatabaseService. While sync is on, a WinForms timer
 * polls the clipboard every 500 ms. New text goes to history, raises ClipboardChanged and is sent
 * as a serialized Message. Incoming text arrives through SetClipboardText, which writes the
 * clipboard and raises _isUpdatingFromRemote for about a second so the poll does not echo it back.
 * SetSocketServer must be called before anything can be sent, and polling starts only when
 * ToggleSync turns sync on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using OCRNotesTray.Models;

namespace OCRNotesTray.Services;

public class ClipboardManager : IDisposable
{
    private SocketServer? _socketServer;
    private bool _isSyncEnabled = false;
    /// <summary>
    /// A WinForms timer raises Tick on the UI thread's message loop, which matters because
    /// clipboard access needs an STA thread.
    /// </summary>
    private System.Windows.Forms.Timer? _clipboardTimer;
    /// <summary>
    /// Holds the last text seen or set, from either direction. The poll compares against it, so
    /// text just written by SetClipboardText is not treated as a new local change.
    /// </summary>
    private string _lastClipboardContent = "";
    /// <summary>
    /// While this is true, CheckClipboardChanges returns at once. This suppresses the poll that
    /// would otherwise fire right after a remote write.
    /// </summary>
    private bool _isUpdatingFromRemote = false;
    private readonly int _maxHistoryItems = 50;
    private readonly DatabaseService _databaseService;
    
    public bool IsSyncEnabled => _isSyncEnabled;
    
    public event Action<string>? ClipboardChanged;
    public event Action? HistoryUpdated;
    
    public ClipboardManager()
    {
        _databaseService = new DatabaseService();
        InitializeClipboardMonitoring();
    }
    
    public void SetSocketServer(SocketServer socketServer)
    {
        _socketServer = socketServer;
    }
    
    public void ToggleSync()
    {
        _isSyncEnabled = !_isSyncEnabled;
        
        if (_isSyncEnabled)
        {
            _clipboardTimer?.Start();
            // Turning sync on pushes the current text immediately instead of waiting for it to
            // change. Turning sync off only stops the timer, and _lastClipboardContent is kept.
            SyncCurrentClipboard();
        }
        else
        {
            _clipboardTimer?.Stop();
        }
    }
    
    private void InitializeClipboardMonitoring()
    {
        _clipboardTimer = new System.Windows.Forms.Timer
        {
            Interval = 500 // Check every 500ms - balanced performance
        };
        _clipboardTimer.Tick += (s, e) => CheckClipboardChanges();
    }
    
    private void CheckClipboardChanges()
    {
        if (!_isSyncEnabled || _isUpdatingFromRemote)
            return;
            
        try
        {
            if (System.Windows.Forms.Clipboard.ContainsText())
            {
                var currentContent = System.Windows.Forms.Clipboard.GetText();
                
                // Empty text is ignored, and so is text equal to the last value, which stops the
                // same content from being sent on every 500 ms tick.
                if (!string.IsNullOrEmpty(currentContent) && currentContent != _lastClipboardContent)
                {
                    _lastClipboardContent = currentContent;
                    
                    // Adiciona ao histórico
                    AddToHistory(currentContent, "Windows");
                    
                    OnClipboardChanged(currentContent);
                    SendClipboardToAndroid(currentContent);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Erro ao verificar clipboard: {ex.Message}");
        }
    }
    
    /// <summary>
    /// Records the text as last seen but does not add it to history, so the next tick treats it as
    /// unchanged and does not send it again.
    /// </summary>
    private void SyncCurrentClipboard()
    {
        try
        {
            if (System.Windows.Forms.Clipboard.ContainsText())
            {
                var content = System.Windows.Forms.Clipboard.GetText();
                if (!string.IsNullOrEmpty(content))
                {
                    _lastClipboardContent = content;
                    SendClipboardToAndroid(content);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Erro ao sincronizar clipboard atual: {ex.Message}");
        }
    }
    
    private void SendClipboardToAndroid(string content)
    {
        // Returns silently when no server is set, unlike SendToAndroid, which throws.
        if (_socketServer == null)
            return;
            
        try
        {
            var message = new Message
            {
                Type = MessageType.ClipboardSync,
                Content = content,
                Timestamp = DateTime.UtcNow,
                Source = "Windows"
            };
            
            var messageJson = JsonSerializer.Serialize(message);
            Console.WriteLine($"📤 Enviando clipboard: {messageJson}");
            
            // Envia de forma assíncrona
            Task.Run(async () =>
            {
                await _socketServer.SendMessage(messageJson);
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Erro ao enviar clipboard para Android: {ex.Message}");
        }
    }
    
    public void SetClipboardText(string text)
    {
        // Repeating the current content is a no-op. This also stops a value that is echoed back
        // from the peer from being written again.
        if (string.IsNullOrEmpty(text) || text == _lastClipboardContent)
            return;
            
        try
        {
            _isUpdatingFromRemote = true;
            _lastClipboardContent = text;
            
            // Adiciona ao histórico
            AddToHistory(text, "Android");
            
            // Executa na thread principal (UI thread) para evitar erro STA
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
            {
                // Se há formulários abertos, executa na thread da UI
                System.Windows.Forms.Application.OpenForms[0].Invoke(new Action(() =>
                {
                    System.Windows.Forms.Clipboard.SetText(text);
                }));
            }
            else
            {
                // Fallback: executa numa thread STA separada
                var thread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        System.Windows.Forms.Clipboard.SetText(text);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Erro ao definir clipboard: {ex.Message}");
                    }
                });
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                // Waits at most one second. If the thread has not finished by then, execution goes
                // on and ClipboardChanged is raised regardless.
                thread.Join(1000); // Aguarda até 1 segundo
            }
            
            OnClipboardChanged(text);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Erro ao definir texto do clipboard: {ex.Message}");
        }
        finally
        {
            // Resetando após um delay para evitar loop infinito
            Task.Delay(1000).ContinueWith(_ => _isUpdatingFromRemote = false);
        }
    }
    
    public string GetClipboardText()
    {
        try
        {
            // Returns an empty string both when the clipboard holds no text and when reading it
            // throws.
            return System.Windows.Forms.Clipboard.ContainsText() ? System.Windows.Forms.Clipboard.GetText() : "";
        }
        catch
        {
            return "";
        }
    }
    
    public void ClearClipboard()
    {
        try
        {
            _isUpdatingFromRemote = true;
            System.Windows.Forms.Clipboard.Clear();
            // After a clear there is no text, so the next poll finds nothing; the reset value lets
            // the next real text count as a change.
            _lastClipboardContent = "";
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Erro ao limpar clipboard: {ex.Message}");
        }
        finally
        {
            _isUpdatingFromRemote = false;
        }
    }
    
    private void OnClipboardChanged(string content)
    {
        ClipboardChanged?.Invoke(content);
    }
    
    /// <summary>
    /// An async void method, so callers go on without waiting for the database write. All its
    /// failures are caught and logged here.
    /// </summary>
    private async void AddToHistory(string content, string source)
    {
        if (string.IsNullOrEmpty(content))
            return;
            
        try
        {
            var success = await _databaseService.AddClipboardEntryAsync(content, source, "Text");
            if (success)
            {
                // The log shows at most 50 characters: a 120-character entry prints its first 50,
                // while a 20-character entry prints whole.
                Console.WriteLine($"📋 Adicionado ao histórico: {source} - {content.Substring(0, Math.Min(50, content.Length))}...");
                HistoryUpdated?.Invoke();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Erro ao adicionar ao histórico do clipboard: {ex.Message}");
        }
    }
    
    public async Task<ClipboardHistory> GetHistoryAsync()
    {
        try
        {
            // Asks for at most _maxHistoryItems entries (50) and copies each one into a
            // ClipboardItem. On any error an empty history is returned, never null.
            var entries = await _databaseService.GetClipboardHistoryAsync(_maxHistoryItems);
            var items = entries.Select(e => new ClipboardItem
            {
                Id = e.Id,
                Content = e.Content,
                Timestamp = e.Timestamp,
                Source = e.Source,
                Type = e.ContentType,
                IsFavorite = e.IsFavorite
            }).ToList();
            
            return new ClipboardHistory { Items = items };
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Erro ao buscar histórico do clipboard: {ex.Message}");
            return new ClipboardHistory { Items = new List<ClipboardItem>() };
        }
    }
    
    // Método síncrono para compatibilidade
    public ClipboardHistory GetHistory()
    {
        // Blocks the calling thread until the database read completes.
        return GetHistoryAsync().GetAwaiter().GetResult();
    }
    
    public async Task ClearHistoryAsync()
    {
        try
        {
            await _databaseService.ClearClipboardHistoryAsync(includeFavorites: false);
            Console.WriteLine("✅ Histórico do clipboard limpo (favoritos preservados)");
            // HistoryUpdated is raised only when the clear succeeds. Entries marked as favorites
            // are kept because includeFavorites is false.
            HistoryUpdated?.Invoke();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Erro ao limpar histórico: {ex.Message}");
        }
    }
    
    // Método síncrono para compatibilidade
    public void ClearHistory()
    {
        ClearHistoryAsync().GetAwaiter().GetResult();
    }
    
    /// <summary>
    /// Sends even when sync is off, because it does not check _isSyncEnabled. It throws if no
    /// server is set, and rethrows any error raised while building the message.
    /// </summary>
    public void SendToAndroid(string content)
    {
        if (_socketServer == null)
        {
            throw new InvalidOperationException("Servidor de socket não está configurado");
        }
        
        try
        {
            var message = new Message
            {
                Type = MessageType.ClipboardSync,
                Content = content,
                Timestamp = DateTime.UtcNow,
                Source = "Windows-Manual"
            };
            
            var messageJson = JsonSerializer.Serialize(message);
            Console.WriteLine($"📤 Enviando clipboard manual para Android: {messageJson}");
            
            // Envia de forma assíncrona
            Task.Run(async () =>
            {
                await _socketServer.SendMessage(messageJson);
            });
            
            // Adiciona ao histórico como item manual
            AddToHistory(content, "Windows-Manual");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Erro ao enviar clipboard manual para Android: {ex.Message}");
            throw;
        }
    }
    
    public void Dispose()
    {
        _clipboardTimer?.Stop();
        _clipboardTimer?.Dispose();
        // Only objects created here are disposed. The SocketServer is supplied from outside and is
        // left alone.
        _databaseService?.Dispose();
    }
}

/// <summary>
/// Wraps the entries returned by GetHistoryAsync. Items starts as an empty list, so it is never
/// null by default.
/// </summary>
public class ClipboardHistory
{
    public List<ClipboardItem> Items { get; set; } = new();
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using OCRNotesTray.Database;
using OCRNotesTray.Models;
using OCRNotesTray.Services;

namespace OCRNotesTray.Controllers;

/// <summary>
/// Controller responsável por gerenciar clipboard, histórico e sincronização
/// </summary>
public class ClipboardController : IDisposable
{
    /// <summary>
    /// Owned by this controller and disposed in Dispose, so callers must not dispose it separately.
    /// </summary>
    private readonly DatabaseService _databaseService;
    /// <summary>
    /// A WinForms timer raises Tick on the thread that created it, so the controller must be
    /// constructed on the UI thread for the clipboard reads in the tick to work.
    /// </summary>
    private System.Windows.Forms.Timer? _clipboardTimer;
    /// <summary>
    /// Set while this class writes to the clipboard itself so the polling tick does not record its
    /// own write as a new copy; it is cleared about 100 ms later on a thread-pool continuation.
    /// </summary>
    private bool _isUpdatingFromRemote;
    private bool _isMonitoringEnabled;

    // Eventos
    public event Action<string>? OnClipboardChanged;
    public event Action<ClipboardItem>? OnNewClipboardItem;
    public event Action? OnHistoryUpdated;

    // Propriedades
    public bool IsMonitoringEnabled => _isMonitoringEnabled;
    /// <summary>
    /// Returns a read-only copy taken under the lock, so enumerating it while another thread
    /// inserts is safe; it does not follow later changes.
    /// </summary>
    public IReadOnlyList<ClipboardItem> History { get { lock (_history) return _history.ToList().AsReadOnly(); } }

    /// <summary>
    /// Newest item is kept at index 0; every mutation takes a lock on this list because the
    /// database load and saves run on thread-pool threads.
    /// </summary>
    private readonly List<ClipboardItem> _history = [];
    /// <summary>
    /// Caps both the in-memory list and the number of rows read back from the database at startup.
    /// </summary>
    private readonly int _maxHistoryItems = 50;
    /// <summary>
    /// Content last seen or written by this class; a tick only records text that differs from it,
    /// so copying the same text twice in a row adds one entry.
    /// </summary>
    private string _lastClipboardContent = "";
    /// <summary>
    /// Stands in _lastClipboardContent for an image, so each copied image is announced once.
    /// </summary>
    private const string ImageOnClipboard = "\0image";

    public ClipboardController()
    {
        _databaseService = new DatabaseService();
        InitializeClipboardMonitoring();

        // Fire-and-forget load: the history starts empty and is replaced wholesale when the load
        // finishes, so anything added before then is dropped from memory (it is still saved to the
        // database).
        _ = Task.Run(async () => await LoadHistoryFromDatabaseSafe());
    }

    /// <summary>
    /// Inicializa o monitoramento de clipboard
    /// </summary>
    private void InitializeClipboardMonitoring()
    {
        // Created stopped; nothing is polled until StartMonitoring is called.
        _clipboardTimer = new()
        {
            Interval = 500 // Verificar a cada 500ms
        };
        _clipboardTimer.Tick += OnClipboardTimerTick;
    }

    /// <summary>
    /// Inicia o monitoramento de clipboard
    /// </summary>
    public void StartMonitoring()
    {
        // Guard keeps repeated calls from re-reading the current clipboard and adding it again.
        if (_isMonitoringEnabled) return;

        _isMonitoringEnabled = true;
        _clipboardTimer?.Start();
        Console.WriteLine("📋 Monitoramento de clipboard iniciado");

        // Carregar conteúdo atual do clipboard
        SyncCurrentClipboard();
    }

    /// <summary>
    /// Para o monitoramento de clipboard
    /// </summary>
    public void StopMonitoring()
    {
        if (!_isMonitoringEnabled) return;

        _isMonitoringEnabled = false;
        _clipboardTimer?.Stop();
        Console.WriteLine("📋 Monitoramento de clipboard parado");
    }

    /// <summary>
    /// Recebe conteúdo do Android e atualiza clipboard local
    /// </summary>
    public void SetClipboardFromRemote(string content, string? historySource = "Android")
    {
        // Null or empty content is ignored, so the clipboard is never cleared from the phone side.
        if (string.IsNullOrEmpty(content)) return;

        try
        {
            _isUpdatingFromRemote = true;

            // ✅ Thread-safe clipboard update
            if (Application.OpenForms.Count > 0)
            {
                // Marshals onto the UI thread of the first open form, because clipboard access
                // needs an STA thread; Invoke blocks until the write finishes.
                Application.OpenForms[0]!.Invoke(new Action(() =>
                {
                    try
                    {
                        Clipboard.SetText(content);
                        Console.WriteLine($"📋 Clipboard atualizado pelo Android (via Invoke): {content[..Math.Min(50, content.Length)]}...");
                    }
                    catch (Exception clipEx)
                    {
                        Console.WriteLine($"❌ Erro ao definir clipboard via Invoke: {clipEx.Message}");
                    }
                }));
            }
            else
            {
                // ✅ Fallback: tentar diretamente (pode falhar se não estiver na UI thread)
                try
                {
                    Clipboard.SetText(content);
                    Console.WriteLine($"📋 Clipboard atualizado pelo Android (direto): {content[..Math.Min(50, content.Length)]}...");
                }
                catch (Exception directEx)
                {
                    Console.WriteLine($"❌ Erro ao definir clipboard diretamente: {directEx.Message}");
                    Console.WriteLine($"❌ Nenhum form disponível para Invoke - clipboard não pode ser atualizado");
                }
            }

            // Updated even when the write failed, so the next tick will not re-add this text as a
            // Windows copy.
            _lastClipboardContent = content;

            // Adicionar ao histórico também quando vem do Android (o OCR decide o seu próprio)
            if (historySource != null)
                AddToHistory(content, historySource);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Erro ao definir clipboard: {ex.Message}");
        }
        finally
        {
            // The 100 ms delay outlasts the UI write but is shorter than the 500 ms poll; a tick
            // that lands after the flag clears still sees matching content in
            // _lastClipboardContent.
            Task.Delay(100).ContinueWith(_ => _isUpdatingFromRemote = false);
        }
    }

    /// <summary>
    /// Obtém o conteúdo atual do clipboard
    /// </summary>
    public string GetCurrentClipboardContent()
    {
        try
        {
            return Clipboard.ContainsText() ? Clipboard.GetText() : "";
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Erro ao obter clipboard: {ex.Message}");
            return "";
        }
    }

    /// <summary>
    /// Adiciona item ao histórico
    /// </summary>
    public void AddToHistory(string content, string source)
    {
        // Null or empty text is never stored.
        if (string.IsNullOrEmpty(content)) return;

        // ✅ Verificar se já existe uma entrada muito recente do mesmo conteúdo
        lock (_history)
        {
            // Only an exact repeat of the newest entry from the same source is skipped; the same
            // text from another source, or further down the list, is added again.
            if (_history.Count > 0 &&
                _history[0].Content == content &&
                _history[0].Source == source)
            {
                return; // Evitar duplicatas imediatas
            }
        }

        var item = new ClipboardItem
        {
            Content = content,
            Timestamp = DateTime.Now,
            Source = source,
            Type = "Text"
        };

        // ✅ Adicionar à lista na memória primeiro (thread-safe)
        lock (_history)
        {
            // Example: with 50 items, inserting one makes 51 and RemoveRange drops index 50, the
            // oldest.
            _history.Insert(0, item);

            // Manter apenas os itens mais recentes
            if (_history.Count > _maxHistoryItems)
            {
                _history.RemoveRange(_maxHistoryItems, _history.Count - _maxHistoryItems);
            }
        }

        Console.WriteLine($"📝 Item adicionado ao histórico [{source}]: {content[..Math.Min(30, content.Length)]}...");

        // Events fire on the caller's thread, which is the timer's UI thread for Windows copies
        // but can be any thread for remote or OCR text.
        OnNewClipboardItem?.Invoke(item);

        Console.WriteLine($"🔔 Disparando OnHistoryUpdated para [{source}]...");
        OnHistoryUpdated?.Invoke();
        Console.WriteLine($"✅ OnHistoryUpdated disparado para [{source}]");

        // ✅ Salvar no banco de dados de forma assíncrona
        _ = Task.Run(async () =>
        {
            try
            {
                // Persisted after the in-memory insert, so the UI shows the item even when the
                // save fails or reports false.
                // Same timestamp as the item in memory, which is what removal matches on
                if (await _databaseService.AddClipboardEntryAsync(content, source, "Text", item.Timestamp))
                {
                    Console.WriteLine($"💾 Item salvo no banco: [{source}] - {content[..Math.Min(30, content.Length)]}...");
                }
                else
                {
                    Console.WriteLine($"⚠️ Item não foi salvo no banco: [{source}] - pode ser duplicata");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ ERRO ao salvar no banco: [{source}] - {ex.Message}");
                Console.WriteLine($"❌ Stack trace: {ex.StackTrace}");
            }
        });
    }

    /// <summary>
    /// Carrega histórico do banco de dados (versão segura)
    /// </summary>
    private async Task LoadHistoryFromDatabaseSafe()
    {
        try
        {
            Console.WriteLine($"🔄 Iniciando carregamento do histórico do banco de dados...");

            // Aguardar um pouco para garantir que o banco esteja totalmente inicializado
            await Task.Delay(1000);

            Console.WriteLine($"📊 Consultando banco de dados para histórico...");
            var dbEntries = await _databaseService.GetClipboardHistoryAsync(_maxHistoryItems);
            
            Console.WriteLine($"🔍 Encontradas {dbEntries.Count} entradas no banco de dados");

            lock (_history)
            {
                // Clears before refilling, replacing whatever was added since startup with the
                // stored rows in the order the service returns them.
                _history.Clear();
                foreach (var entry in dbEntries)
                {
                    var item = new ClipboardItem
                    {
                        Id = entry.Id, // Definir o ID do banco
                        Content = entry.Content,
                        Timestamp = entry.Timestamp,
                        Source = entry.Source,
                        Type = entry.ContentType,
                        IsFavorite = entry.IsFavorite
                    };
                    _history.Add(item);
                    // Substring is bounded by the content length, so short entries log in full
                    // without throwing.
                    Console.WriteLine($"📋 Carregado: [{entry.Source}] {entry.Content.Substring(0, Math.Min(50, entry.Content.Length))}...");
                }
            }

            Console.WriteLine($"📚 Carregado {_history.Count} itens do histórico de clipboard do banco de dados");

            // ✅ Notificar UI sobre carregamento
            Console.WriteLine($"🔔 Notificando UI sobre carregamento do histórico...");
            // Raised from a thread-pool thread; subscribers that touch controls must marshal to
            // the UI thread.
            OnHistoryUpdated?.Invoke();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Erro ao carregar histórico do banco de dados: {ex.Message}");
            Console.WriteLine($"❌ Stack trace: {ex.StackTrace}");

            // ✅ NÃO quebrar a aplicação por causa de erro no banco
            // O app deve continuar funcionando mesmo com problemas de banco
        }
    }

    /// <summary>
    /// Limpa o histórico
    /// </summary>
    public void ClearHistory()
    {
        lock (_history)
        {
            // Clears all in-memory items, favourites included, while the database call below is
            // told to keep favourites, so favourites come back after the next load.
            _history.Clear();
        }
        OnHistoryUpdated?.Invoke();
        Console.WriteLine("🗑️ Histórico de clipboard limpo");

        // Limpar o banco de forma assíncrona
        _ = Task.Run(async () =>
        {
            try
            {
                await _databaseService.ClearClipboardHistoryAsync(false);
                Console.WriteLine("💾 Histórico limpo do banco (favoritos preservados)");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"⚠️ Erro ao limpar banco (não crítico): {ex.Message}");
            }
        });
    }

    /// <summary>
    /// Remove um item específico do histórico
    /// </summary>
    public void RemoveHistoryItem(DateTime timestamp, string content)
    {
        try
        {
            var itemRemoved = false;
            lock (_history)
            {
                // Matches on exact timestamp plus content; only the first match is removed from
                // memory.
                var itemToRemove = _history.FirstOrDefault(h =>
                    h.Timestamp == timestamp && h.Content == content);

                if (itemToRemove != null)
                {
                    _history.Remove(itemToRemove);
                    itemRemoved = true;
                    Console.WriteLine($"🗑️ Item removido do histórico: {content[..Math.Min(30, content.Length)]}...");
                }
            }

            if (itemRemoved)
            {
                OnHistoryUpdated?.Invoke();

                // Remover do banco de forma assíncrona
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // Runs only when something was found in memory, so an entry present only
                        // in the database is not removed here.
                        if (await _databaseService.RemoveClipboardEntryAsync(content, timestamp))
                            Console.WriteLine("💾 Item removido do banco de dados");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"⚠️ Erro ao remover item do banco (não crítico): {ex.Message}");
                    }
                });
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Erro ao remover item do histórico: {ex.Message}");
        }
    }

    /// <summary>
    /// Copia um item específico do histórico para o clipboard
    /// </summary>
    public void CopyHistoryItemToClipboard(ClipboardItem item)
    {
        try
        {
            // Suppresses the polling tick so reusing an entry is not recorded as a fresh Windows
            // copy.
            _isUpdatingFromRemote = true; // Evitar loop

            // ✅ Thread-safe clipboard update
            if (Application.OpenForms.Count > 0)
            {
                Application.OpenForms[0]!.Invoke(new Action(() =>
                {
                    try
                    {
                        Clipboard.SetText(item.Content);
                        Console.WriteLine($"📋 Item do histórico copiado para clipboard (via Invoke)");
                    }
                    catch (Exception clipEx)
                    {
                        Console.WriteLine($"❌ Erro ao copiar item do histórico via Invoke: {clipEx.Message}");
                    }
                }));
            }
            else
            {
                // ✅ Fallback: tentar diretamente
                try
                {
                    Clipboard.SetText(item.Content);
                    Console.WriteLine($"📋 Item do histórico copiado para clipboard (direto)");
                }
                catch (Exception directEx)
                {
                    Console.WriteLine($"❌ Erro ao copiar item do histórico diretamente: {directEx.Message}");
                }
            }
            // Kept in step with the clipboard so the next tick treats this text as already seen.
            _lastClipboardContent = item.Content;

            // ✅ Mover item para o topo do histórico automaticamente
            MoveItemToTop(item);

            Console.WriteLine($"📋 Item do histórico copiado: {item.Content[..Math.Min(50, item.Content.Length)]}...");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Erro ao copiar do histórico: {ex.Message}");
        }
        finally
        {
            Task.Delay(100).ContinueWith(_ => _isUpdatingFromRemote = false);
        }
    }

    /// <summary>
    /// Move um item específico para o topo da lista de histórico
    /// </summary>
    public void MoveItemToTop(ClipboardItem item)
    {
        // Matches on content and source, not identity, so the first entry with the same text and
        // source is moved even if the argument is a different instance.
        try
        {
            lock (_history)
            {
                // Encontrar o item na lista
                var existingItem = _history.FirstOrDefault(h =>
                    h.Content == item.Content && h.Source == item.Source);

                // Nothing happens when no match is found; the item is not re-added.
                if (existingItem != null)
                {
                    // Remover da posição atual
                    _history.Remove(existingItem);

                    // Atualizar o timestamp para agora (para refletir quando foi usado)
                    existingItem.Timestamp = DateTime.Now;

                    // Inserir no topo
                    _history.Insert(0, existingItem);

                    Console.WriteLine($"📌 Item movido para o topo: {item.Content.Substring(0, Math.Min(30, item.Content.Length))}...");

                    // Notificar mudança no histórico
                    OnHistoryUpdated?.Invoke();
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Erro ao mover item para o topo: {ex.Message}");
        }
    }

    /// <summary>
    /// Evento do timer - verifica mudanças no clipboard
    /// </summary>
    private void OnClipboardTimerTick(object? sender, EventArgs e)
    {
        CheckClipboardChanges();
    }

    /// <summary>
    /// Verifica se houve mudança no clipboard
    /// </summary>
    private void CheckClipboardChanges()
    {
        // Skips ticks while this class is writing the clipboard itself and after monitoring is
        // stopped.
        if (_isUpdatingFromRemote || !_isMonitoringEnabled) return;

        try
        {
            // Only text formats are recorded here; an image copy produces no history entry, only an
            // OnClipboardChanged event with empty text.
            if (Clipboard.ContainsText())
            {
                var currentContent = Clipboard.GetText();
                if (!string.IsNullOrEmpty(currentContent) && currentContent != _lastClipboardContent)
                {
                    _lastClipboardContent = currentContent;

                    // Adicionar ao histórico
                    AddToHistory(currentContent, "Windows");

                    // Notificar mudança
                    OnClipboardChanged?.Invoke(currentContent);

                    Console.WriteLine($"📋 Nova entrada detectada: {currentContent[..Math.Min(50, currentContent.Length)]}...");
                }
            }
            // Imagens não entram no histórico, mas avisam quem as processa (OCR automático)
            else if (Clipboard.ContainsImage() && _lastClipboardContent != ImageOnClipboard)
            {
                _lastClipboardContent = ImageOnClipboard;
                OnClipboardChanged?.Invoke(string.Empty);
                Console.WriteLine("📋 Nova imagem detectada no clipboard");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Erro ao verificar clipboard: {ex.Message}");
        }
    }

    /// <summary>
    /// Sincroniza conteúdo atual do clipboard na inicialização
    /// </summary>
    private void SyncCurrentClipboard()
    {
        try
        {
            if (Clipboard.ContainsText())
            {
                var content = Clipboard.GetText();
                if (!string.IsNullOrEmpty(content))
                {
                    _lastClipboardContent = content;
                    // Adds whatever is on the clipboard at start, so a restart can add the current
                    // text again if it is not already newest with source Windows.
                    AddToHistory(content, "Windows");
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Erro na sincronização inicial: {ex.Message}");
        }
    }

    /// <summary>
    /// Libera recursos
    /// </summary>
    public void Dispose()
    {
        // Timer is stopped before disposal so no tick runs against a disposed database service.
        StopMonitoring();
        _clipboardTimer?.Dispose();
        _databaseService?.Dispose();
    }
}

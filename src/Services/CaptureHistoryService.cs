/*
 * Keeps a history of screen captures in two tiers: the newest captures as live objects in a list,
 * and every capture as a row in a database that is trimmed to the newest 500. The constructor
 * creates the schema and then fills the list from the newest rows. Adding a capture updates the
 * list under _lock first, then writes the row while holding _dbSemaphore. Callers mark captures as
 * in use with AddActiveReference so that trimming skips them, and must call RemoveActiveReference
 * afterwards so that trimming can catch up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using OCRNotesTray.Data;
using OCRNotesTray.Models;

namespace OCRNotesTray.Services
{
    public class CaptureHistoryService : IDisposable
    {
        /// <summary>
        /// One context shared by every method, so any use of it must hold _dbSemaphore.
        /// </summary>
        private readonly CaptureDbContext _context;
        /// <summary>
        /// Guards both _inMemoryCaptures and _activeReferences. When a method needs both guards, it
        /// takes _dbSemaphore before this lock and never waits on the semaphore while holding the
        /// lock, which keeps the order the same everywhere.
        /// </summary>
        private readonly object _lock = new object();
        // Um DbContext não aceita operações simultâneas: cada uso do _context passa por aqui
        private readonly System.Threading.SemaphoreSlim _dbSemaphore = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Ordered newest first, since new captures are inserted at index 0 and loading sorts by
        /// descending Timestamp. Trimming therefore always works from the end.
        /// </summary>
        private readonly List<ScreenCapture> _inMemoryCaptures;
        /// <summary>
        /// This is a set, not a counter: adding the same id twice and removing it once leaves it
        /// unmarked.
        /// </summary>
        private readonly HashSet<string> _activeReferences; // Para rastrear capturas em uso
        private const int MaxCapturesInMemory = 50;
        private const int MaxCapturesInDatabase = 500;

        public CaptureHistoryService()
        {
            _context = new CaptureDbContext();
            _inMemoryCaptures = new List<ScreenCapture>();
            _activeReferences = new HashSet<string>();
            
            // The two steps run in this order so the table exists before it is queried. If
            // EnsureCreated fails, the load that follows logs its own error and the list stays
            // empty.
            InitializeDatabase();
            LoadRecentCaptures();
        }

        private void InitializeDatabase()
        {
            try
            {
                _context.Database.EnsureCreated();
                Console.WriteLine("✅ Banco de dados de capturas inicializado");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao inicializar banco: {ex.Message}");
                NotificationService.ShowError($"Erro ao inicializar banco de capturas: {ex.Message}", 5000);
            }
        }

        private void LoadRecentCaptures()
        {
            try
            {
                lock (_lock)
                {
                    var recentEntities = _context.Captures
                        .OrderByDescending(c => c.Timestamp)
                        .Take(MaxCapturesInMemory)
                        .ToList();

                    _inMemoryCaptures.Clear();
                    foreach (var entity in recentEntities)
                    {
                        try
                        {
                            // Each row is converted on its own, so one bad row is logged and
                            // skipped instead of aborting the whole load.
                            var capture = entity.ToScreenCapture();
                            _inMemoryCaptures.Add(capture);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"⚠️ Erro ao carregar captura {entity.Id}: {ex.Message}");
                        }
                    }

                    Console.WriteLine($"📸 Carregadas {_inMemoryCaptures.Count} capturas do histórico");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao carregar histórico: {ex.Message}");
            }
        }

        public async Task AddCaptureAsync(ScreenCapture capture)
        {
            try
            {
                // Adiciona na memória primeiro
                lock (_lock)
                {
                    // The capture is visible in memory before the database write starts. If the
                    // write fails, the capture stays in the list even though the exception reaches
                    // the caller.
                    _inMemoryCaptures.Insert(0, capture);
                    
                    // Remove capturas antigas da memória (mas mantém as que estão sendo usadas)
                    while (_inMemoryCaptures.Count > MaxCapturesInMemory)
                    {
                        // This is the oldest entry. If it is free, it is removed and disposed, and
                        // the loop repeats until the count is back to 50.
                        var oldCapture = _inMemoryCaptures.Last();
                        
                        // Verifica se a captura está sendo usada
                        if (_activeReferences.Contains(oldCapture.Id))
                        {
                            // Se está em uso, pula ela e descarta as mais novas que estão livres
                            Console.WriteLine($"⚠️ Captura {oldCapture.Id} está em uso, não será descartada");
                            // TryCleanupMemory skips in-use captures, so the list goes back to
                            // MaxCapturesInMemory unless every capture beyond it is in use.
                            TryCleanupMemory();
                            // The loop stops here because TryCleanupMemory has already done all
                            // the trimming that in-use captures allow.
                            break;
                        }
                        
                        _inMemoryCaptures.RemoveAt(_inMemoryCaptures.Count - 1);
                        Console.WriteLine($"🗑️ Descartando captura antiga da memória: {oldCapture.Id}");
                        oldCapture.Dispose();
                    }
                }

                // Salva no banco de forma assíncrona
                await Task.Run(async () =>
                {
                    await _dbSemaphore.WaitAsync();
                    try
                    {
                        // The database write runs after the lock is released; the shared _context
                        // is used only while holding _dbSemaphore.
                        var entity = CaptureEntity.FromScreenCapture(capture);
                        // The semaphore is held across the insert, the save and
                        // CleanupOldCaptures. CleanupOldCaptures does not take the semaphore
                        // itself, because SemaphoreSlim is not reentrant and would block forever.
                        await _context.Captures.AddAsync(entity);
                        await _context.SaveChangesAsync();
                        
                        // Limpa capturas antigas do banco
                        await CleanupOldCaptures();
                        
                        Console.WriteLine($"💾 Captura {capture.Id} salva no banco");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"❌ Erro ao salvar captura no banco: {ex.Message}");
                        // The rethrow fails the Task.Run task, which sends control to the outer
                        // catch. That catch shows a notification and throws again to the caller.
                        throw;
                    }
                    finally
                    {
                        _dbSemaphore.Release();
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao adicionar captura: {ex.Message}");
                NotificationService.ShowError($"Erro ao salvar captura: {ex.Message}", 5000);
                // Quem chamou também fica sabendo que a captura não foi gravada
                throw;
            }
        }

        /// <summary>
        /// Must only be called while _dbSemaphore is held. Its errors are logged and swallowed, so
        /// a failed trim does not undo a capture that was already saved.
        /// </summary>
        private async Task CleanupOldCaptures()
        {
            try
            {
                var totalCount = await _context.Captures.CountAsync();
                
                if (totalCount > MaxCapturesInDatabase)
                {
                    var toRemove = _context.Captures
                        .OrderBy(c => c.Timestamp)
                        .Take(totalCount - MaxCapturesInDatabase);

                    _context.Captures.RemoveRange(toRemove);
                    await _context.SaveChangesAsync();
                    
                    Console.WriteLine($"🧹 Removidas {totalCount - MaxCapturesInDatabase} capturas antigas");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro na limpeza de capturas antigas: {ex.Message}");
            }
        }

        public List<ScreenCapture> GetRecentCaptures(int count = 10)
        {
            lock (_lock)
            {
                // Returns a new list holding the same capture objects, so the caller can enumerate
                // it without holding the lock. If count exceeds the list size, every entry is
                // returned.
                return _inMemoryCaptures.Take(count).ToList();
            }
        }

        public ScreenCapture? GetCaptureById(string id)
        {
            lock (_lock)
            {
                // Primeiro busca na memória
                var memoryCapture = _inMemoryCaptures.FirstOrDefault(c => c.Id == id);
                if (memoryCapture != null)
                {
                    return memoryCapture;
                }
            }

            // Se não está na memória, busca no banco
            _dbSemaphore.Wait();
            try
            {
                var entity = _context.Captures.FirstOrDefault(c => c.Id == id);
                // A capture loaded from the database is not added to _inMemoryCaptures. Returns
                // null both when the id is not found and when the query throws.
                return entity?.ToScreenCapture();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao buscar captura {id}: {ex.Message}");
                return null;
            }
            finally
            {
                _dbSemaphore.Release();
            }
        }

        public async Task RemoveCaptureAsync(string id)
        {
            // The semaphore is taken first and the lock inside it, matching the order used
            // everywhere else.
            await _dbSemaphore.WaitAsync();
            try
            {
                // Remove da memória
                lock (_lock)
                {
                    var memoryCapture = _inMemoryCaptures.FirstOrDefault(c => c.Id == id);
                    if (memoryCapture != null)
                    {
                        _inMemoryCaptures.Remove(memoryCapture);
                        // Uma captura em uso (editor aberto) não é descartada: quem a usa ainda a desenha
                        if (!_activeReferences.Contains(id))
                            memoryCapture.Dispose();
                    }
                }

                // Remove do banco
                var entity = await _context.Captures.FirstOrDefaultAsync(c => c.Id == id);
                // Missing ids are ignored both in memory and in the database, so removing the same
                // id twice is harmless. Errors are only logged and are not rethrown.
                if (entity != null)
                {
                    _context.Captures.Remove(entity);
                    await _context.SaveChangesAsync();
                }

                Console.WriteLine($"🗑️ Captura {id} removida do histórico");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao remover captura: {ex.Message}");
            }
            finally
            {
                _dbSemaphore.Release();
            }
        }

        public async Task ClearHistoryAsync()
        {
            await _dbSemaphore.WaitAsync();
            try
            {
                lock (_lock)
                {
                    foreach (var capture in _inMemoryCaptures)
                    {
                        capture.Dispose();
                    }
                    _inMemoryCaptures.Clear();
                }

                // Enumerating _context.Captures loads every row, and each one is then marked for
                // deletion before the single save.
                _context.Captures.RemoveRange(_context.Captures);
                await _context.SaveChangesAsync();

                Console.WriteLine("🧹 Histórico de capturas limpo");
                NotificationService.ShowInfo("Histórico de capturas limpo", 3000);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao limpar histórico: {ex.Message}");
                NotificationService.ShowError($"Erro ao limpar histórico: {ex.Message}", 5000);
            }
            finally
            {
                _dbSemaphore.Release();
            }
        }

        // Método para marcar uma captura como "em uso" para não ser descartada
        public void AddActiveReference(string captureId)
        {
            lock (_lock)
            {
                _activeReferences.Add(captureId);
                Console.WriteLine($"📍 Referência ativa adicionada para captura {captureId}");
            }
        }

        // Método para remover a marcação de "em uso"
        public void RemoveActiveReference(string captureId)
        {
            lock (_lock)
            {
                _activeReferences.Remove(captureId);
                Console.WriteLine($"📍 Referência ativa removida para captura {captureId}");
                
                // Tenta limpar a memória agora que a captura pode ser descartada
                TryCleanupMemory();
            }
        }

        // Método para tentar limpar a memória respeitando as capturas ativas
        private void TryCleanupMemory()
        {
            // Precondition: the caller holds _lock. When the list is at or below 50, this returns
            // without doing anything.
            if (_inMemoryCaptures.Count <= MaxCapturesInMemory)
                return;

            Console.WriteLine($"🧹 Tentando limpeza: {_inMemoryCaptures.Count} capturas na memória, máximo {MaxCapturesInMemory}");
            
            var removedCount = 0;
            // Walks from the oldest entry toward the newest and skips in-use captures. Removing at
            // index i does not shift lower indices, so decrementing i stays correct. Example: with
            // 51 entries where index 50 is in use and index 49 is free, index 49 is removed, the
            // count reaches 50 and the loop ends.
            for (int i = _inMemoryCaptures.Count - 1; i >= 0 && _inMemoryCaptures.Count > MaxCapturesInMemory; i--)
            {
                var capture = _inMemoryCaptures[i];
                if (!_activeReferences.Contains(capture.Id))
                {
                    _inMemoryCaptures.RemoveAt(i);
                    Console.WriteLine($"🗑️ Limpeza: Descartando captura {capture.Id}");
                    capture.Dispose();
                    removedCount++;
                }
            }
            
            Console.WriteLine($"🧹 Limpeza concluída: {removedCount} capturas removidas");
        }

        public async Task<(int InMemory, int InDatabase, long StorageMB, int ActiveReferences)> GetStatsAsync()
        {
            await _dbSemaphore.WaitAsync();
            try
            {
                var inMemory = _inMemoryCaptures.Count;
                var inDatabase = await _context.Captures.CountAsync();
                var storageBytes = await _context.Captures.SumAsync(c => c.SizeInBytes);
                // Integer division truncates: 5,767,168 bytes gives 5 MB rather than 5.5.
                var storageMB = storageBytes / (1024 * 1024);
                var activeReferences = _activeReferences.Count;

                return (inMemory, inDatabase, storageMB, activeReferences);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao obter estatísticas: {ex.Message}");
                // On any failure all four counts come back as zero, so a zero does not prove the
                // history is empty.
                return (0, 0, 0, 0);
            }
            finally
            {
                _dbSemaphore.Release();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                foreach (var capture in _inMemoryCaptures)
                {
                    capture.Dispose();
                }
                _inMemoryCaptures.Clear();
            }

            // The captures are disposed first because they live only in memory, and the shared
            // context is disposed last.
            _context.Dispose();
        }
    }
}

using Microsoft.EntityFrameworkCore;
using OCRNotesTray.Database;
using OCRNotesTray.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Serviço de banco de dados para gerenciar histórico e configurações
    /// </summary>
    public class DatabaseService : IDisposable
    {
        private readonly OCRNotesDbContext _context;
        private readonly System.Threading.SemaphoreSlim _dbSemaphore = new System.Threading.SemaphoreSlim(1, 1);
        private bool _disposed = false;

        public DatabaseService()
        {
            _context = new OCRNotesDbContext();
            InitializeDatabase();
        }

        /// <summary>
        /// Inicializa o banco de dados
        /// </summary>
        private void InitializeDatabase()
        {
            try
            {
                Console.WriteLine("🔄 Inicializando banco de dados...");
                
                // Caminho do banco para logs
                var dbPath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                    "OCRNotesTray", 
                    "OCRNotesTray.db"
                );
                
                Console.WriteLine($"🗄️ Caminho do banco: {dbPath}");
                
                // Verificar se o banco já existe e é válido
                if (System.IO.File.Exists(dbPath))
                {
                    // A file that opens is treated as valid. A file that fails to open is deleted,
                    // and EnsureCreated below then builds an empty schema, so all stored settings,
                    // history and devices are lost.
                    try
                    {
                        // Test connection to verify database is valid
                        using (var testContext = new OCRNotesDbContext())
                        {
                            testContext.Database.OpenConnection();
                            testContext.Database.CloseConnection();
                            Console.WriteLine("ℹ️ Banco de dados existe e está válido");
                        }
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("🗑️ Banco corrompido detectado - removendo arquivo...");
                        System.IO.File.Delete(dbPath);
                        Console.WriteLine("✅ Arquivo de banco corrompido removido");
                    }
                }
                
                // Cria o banco se não existir
                var created = _context.Database.EnsureCreated();
                
                if (created)
                {
                    Console.WriteLine("✅ Banco de dados criado com sucesso");
                }
                else
                {
                    Console.WriteLine("ℹ️ Banco de dados já existe e está funcionando");
                }

                // Log do estado atual
                var historyCount = _context.ClipboardHistory.Count();
                Console.WriteLine($"📊 Banco inicializado com {historyCount} entradas no histórico");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao inicializar banco de dados: {ex.Message}");
                Console.WriteLine($"❌ Stack trace: {ex.StackTrace}");
                
                // Em caso de erro crítico, continua sem o banco
                Console.WriteLine("⚠️ Aplicativo continuará sem persistência de dados");
            }
        }

        /// <summary>
        /// Obtém uma configuração do banco
        /// </summary>
        /// <param name="key">Chave da configuração</param>
        /// <param name="defaultValue">Valor padrão se não encontrada</param>
        /// <returns>Valor da configuração</returns>
        public async Task<string?> GetSettingAsync(string key, string? defaultValue = null)
        {
            try
            {
                // A missing key and a stored null value both give defaultValue.
                var setting = await _context.Settings.FirstOrDefaultAsync(s => s.Key == key);
                return setting?.Value ?? defaultValue;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao buscar configuração '{key}': {ex.Message}");
                return defaultValue;
            }
        }

        /// <summary>
        /// Obtém uma configuração como tipo específico
        /// </summary>
        /// <typeparam name="T">Tipo da configuração</typeparam>
        /// <param name="key">Chave da configuração</param>
        /// <param name="defaultValue">Valor padrão</param>
        /// <returns>Valor convertido</returns>
        public async Task<T?> GetSettingAsync<T>(string key, T? defaultValue = null) where T : struct
        {
            try
            {
                var stringValue = await GetSettingAsync(key);
                // An empty string saved by the generic setter, for a null value, reads back as the
                // default.
                if (string.IsNullOrEmpty(stringValue))
                    return defaultValue;

                var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                if (converter.CanConvertFrom(typeof(string)))
                {
                    // ConvertFromString can throw for text that does not parse, for example "abc"
                    // for int. The catch then returns defaultValue.
                    return (T?)converter.ConvertFromString(stringValue);
                }

                return defaultValue;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao converter configuração '{key}': {ex.Message}");
                return defaultValue;
            }
        }

        /// <summary>
        /// Define uma configuração no banco
        /// </summary>
        /// <param name="key">Chave da configuração</param>
        /// <param name="value">Valor</param>
        /// <param name="description">Descrição opcional</param>
        /// <returns>True se o valor foi salvo com sucesso</returns>
        public async Task<bool> SetSettingAsync(string key, string value, string? description = null)
        {
            try
            {
                var existingSetting = await _context.Settings.FirstOrDefaultAsync(s => s.Key == key);
                
                if (existingSetting != null)
                {
                    existingSetting.Value = value;
                    existingSetting.LastModified = DateTime.Now;
                    // An empty or null description leaves the existing description unchanged. It
                    // never clears it.
                    if (!string.IsNullOrEmpty(description))
                        existingSetting.Description = description;
                }
                else
                {
                    var newSetting = new AppSettings
                    {
                        Key = key,
                        Value = value,
                        Description = description,
                        LastModified = DateTime.Now
                    };
                    _context.Settings.Add(newSetting);
                }

                // Returns false only when an exception is thrown. The new or changed row then
                // stays tracked in the context, so the next SaveChangesAsync from any method may
                // still write it.
                await _context.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao salvar configuração '{key}': {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Define uma configuração como tipo específico
        /// </summary>
        public async Task<bool> SetSettingAsync<T>(string key, T value, string? description = null)
        {
            // A null value is stored as an empty string, which GetSettingAsync<T> reads back as
            // the default.
            return await SetSettingAsync(key, value?.ToString() ?? "", description);
        }

        /// <summary>
        /// Adiciona uma entrada ao histórico da área de transferência
        /// </summary>
        /// <param name="content">Conteúdo copiado</param>
        /// <param name="source">Origem</param>
        /// <param name="contentType">Tipo de conteúdo</param>
        /// <returns>True se foi adicionado com sucesso</returns>
        public async Task<bool> AddClipboardEntryAsync(string content, string source, string contentType = "Text", DateTime? timestamp = null)
        {
            // Null or empty content is rejected before the semaphore is taken, so no lock or
            // database call is made.
            if (string.IsNullOrEmpty(content))
                return false;

            // Only the add, read and connection-log paths take the semaphore. The other methods use
            // the same DbContext without it, so their calls must not overlap with these.
            await _dbSemaphore.WaitAsync();
            try
            {
                try
                {
                    // Criar hash do conteúdo para evitar duplicatas exatas
                    string contentHash = ComputeHash(content);

                    // Verifica se já existe uma entrada recente idêntica
                    var recentEntry = await _context.ClipboardHistory
                        .Where(e => e.ContentHash == contentHash)
                        .OrderByDescending(e => e.Timestamp)
                        .FirstOrDefaultAsync();

                    // Evita duplicatas muito recentes (menos de 1 minuto)
                    if (recentEntry != null && (DateTime.Now - recentEntry.Timestamp).TotalMinutes < 1)
                    {
                        return false;
                    }

                    var entry = new ClipboardHistoryEntry
                    {
                        Content = content,
                        Source = source,
                        ContentType = contentType,
                        ContentLength = content.Length,
                        Timestamp = timestamp ?? DateTime.Now,
                        ContentHash = contentHash
                    };

                    _context.ClipboardHistory.Add(entry);
                    
                    // Limita o histórico ao tamanho configurado
                    await CleanupClipboardHistoryAsync();
                    
                    await _context.SaveChangesAsync();
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"❌ Erro ao adicionar entrada ao histórico: {ex.Message}");
                    return false;
                }
            }
            finally
            {
                // Released in the outer finally, so the early return for a recent repeat also
                // frees the semaphore.
                _dbSemaphore.Release();
            }
        }

        /// <summary>
        /// Remove entradas antigas do histórico baseado na configuração
        /// </summary>
        private async Task CleanupClipboardHistoryAsync()
        {
            // Reads the setting through the same context inside the semaphore held by
            // AddClipboardEntryAsync. A missing, empty or non-numeric value falls back to 50.
            var maxEntries = await GetSettingAsync<int>("ClipboardHistorySize", 50) ?? 50;
            
            // The count includes favourites, but only non-favourites are removed, so when
            // favourites alone reach the limit the table keeps growing past it.
            var totalEntries = await _context.ClipboardHistory.CountAsync();
            if (totalEntries >= maxEntries)
            {
                // Remove as entradas mais antigas (exceto favoritos)
                var entriesToRemove = await _context.ClipboardHistory
                    .Where(e => !e.IsFavorite)
                    .OrderBy(e => e.Timestamp)
                    .Take(Math.Max(1, totalEntries - maxEntries + 10)) // Remove 10 extras de uma vez para eficiência
                    .ToListAsync();

                if (entriesToRemove.Any())
                {
                    _context.ClipboardHistory.RemoveRange(entriesToRemove);
                    Console.WriteLine($"🧹 Removidas {entriesToRemove.Count} entradas antigas do histórico");
                }
            }
        }

        /// <summary>
        /// Obtém o histórico da área de transferência
        /// </summary>
        /// <param name="limit">Limite de entradas</param>
        /// <returns>Lista de entradas</returns>
        public async Task<List<ClipboardHistoryEntry>> GetClipboardHistoryAsync(int limit = 50)
        {
            await _dbSemaphore.WaitAsync();
            try
            {
                return await _context.ClipboardHistory
                    .OrderByDescending(e => e.Timestamp)
                    .Take(limit)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao buscar histórico: {ex.Message}");
                return new List<ClipboardHistoryEntry>();
            }
            finally
            {
                _dbSemaphore.Release();
            }
        }

        /// <summary>
        /// Marca/desmarca uma entrada como favorita
        /// </summary>
        /// <param name="entryId">ID da entrada</param>
        /// <returns>True se foi atualizada</returns>
        public async Task<bool> ToggleClipboardFavoriteAsync(int entryId)
        {
            try
            {
                // FindAsync looks in entries the context already tracks before it queries the
                // database.
                var entry = await _context.ClipboardHistory.FindAsync(entryId);
                if (entry != null)
                {
                    // A second call flips the flag back. Entries that are favourites are never
                    // removed by the size cleanup.
                    entry.IsFavorite = !entry.IsFavorite;
                    await _context.SaveChangesAsync();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao alterar favorito: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Limpa todo o histórico (exceto favoritos se especificado)
        /// </summary>
        /// <param name="includeFavorites">Se deve incluir favoritos na limpeza</param>
        /// <returns>True se foi limpo com sucesso</returns>
        public async Task<bool> ClearClipboardHistoryAsync(bool includeFavorites = false)
        {
            try
            {
                var query = _context.ClipboardHistory.AsQueryable();
                
                // By default favourites survive the clear. With true, every row is removed.
                if (!includeFavorites)
                {
                    query = query.Where(e => !e.IsFavorite);
                }

                var entries = await query.ToListAsync();
                _context.ClipboardHistory.RemoveRange(entries);
                await _context.SaveChangesAsync();
                
                Console.WriteLine($"🧹 Removidas {entries.Count} entradas do histórico");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao limpar histórico: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Remove uma entry específica do histórico por conteúdo
        /// </summary>
        /// <param name="content">Conteúdo da entry a ser removida</param>
        /// <param name="timestamp">Timestamp da entry para identificação única</param>
        /// <returns>True se foi removida com sucesso</returns>
        public async Task<bool> RemoveClipboardEntryAsync(string content, DateTime timestamp)
        {
            try
            {
                // Matches on exact content: the newest row not newer than the item, whose timestamp
                // MoveItemToTop may have moved forward in memory only. Only that one row is removed.
                var entry = await _context.ClipboardHistory
                    .Where(e => e.Content == content && e.Timestamp <= timestamp)
                    .OrderByDescending(e => e.Timestamp)
                    .FirstOrDefaultAsync();
                    
                if (entry != null)
                {
                    _context.ClipboardHistory.Remove(entry);
                    await _context.SaveChangesAsync();
                    // Logs at most the first 30 characters of the content.
                    Console.WriteLine($"🗑️ Entry removida do banco: {content.Substring(0, Math.Min(30, content.Length))}...");
                    return true;
                }
                
                Console.WriteLine($"⚠️ Entry não encontrada para remoção");
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao remover entry do banco: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Adiciona ou atualiza um dispositivo conhecido
        /// </summary>
        /// <param name="device">Dispositivo a ser salvo</param>
        /// <returns>True se foi salvo com sucesso</returns>
        public async Task<bool> AddOrUpdateKnownDeviceAsync(DeviceConnection device)
        {
            try
            {
                // DeviceId is the lookup key. A match is updated in place and is not added again.
                var existingDevice = await _context.KnownDevices
                    .FirstOrDefaultAsync(d => d.DeviceId == device.DeviceId);

                if (existingDevice != null)
                {
                    existingDevice.DeviceName = device.DeviceName;
                    existingDevice.LastKnownIP = device.IPAddress;
                    existingDevice.Hostname = device.Hostname;
                    existingDevice.MACAddress = device.MACAddress;
                    existingDevice.LastConnected = DateTime.Now;
                    // Counts each call, whether or not a real new connection took place.
                    existingDevice.ConnectionCount++;
                    // Setting IsActive to true brings a device back into GetKnownDevicesAsync if
                    // it had been set inactive.
                    existingDevice.IsActive = true;
                }
                else
                {
                    var newDevice = new KnownDeviceEntry
                    {
                        DeviceId = device.DeviceId,
                        DeviceName = device.DeviceName,
                        LastKnownIP = device.IPAddress,
                        Hostname = device.Hostname,
                        MACAddress = device.MACAddress,
                        FirstConnected = DateTime.Now,
                        LastConnected = DateTime.Now,
                        ConnectionCount = 1,
                        IsActive = true
                    };
                    _context.KnownDevices.Add(newDevice);
                }

                await _context.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao salvar dispositivo conhecido: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Obtém dispositivos conhecidos
        /// </summary>
        /// <returns>Lista de dispositivos conhecidos</returns>
        public async Task<List<KnownDeviceEntry>> GetKnownDevicesAsync()
        {
            try
            {
                // Only active devices are returned, most recently connected first.
                return await _context.KnownDevices
                    .Where(d => d.IsActive)
                    .OrderByDescending(d => d.LastConnected)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao buscar dispositivos conhecidos: {ex.Message}");
                return new List<KnownDeviceEntry>();
            }
        }

        /// <summary>
        /// Registra um log de conexão
        /// </summary>
        public async Task<bool> LogConnectionAsync(string deviceId, string deviceName, string ipAddress, bool wasSuccessful = true)
        {
            await _dbSemaphore.WaitAsync();
            try
            {
                // A log row is written for every call, including failed connections when
                // wasSuccessful is false.
                var log = new ConnectionLog
                {
                    DeviceId = deviceId,
                    DeviceName = deviceName,
                    IPAddress = ipAddress,
                    ConnectedAt = DateTime.Now,
                    WasSuccessful = wasSuccessful
                };
                _context.ConnectionLogs.Add(log);
                await _context.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao registrar conexão: {ex.Message}");
                return false;
            }
            finally
            {
                _dbSemaphore.Release();
            }
        }

        /// <summary>
        /// Calcula hash SHA-256 de uma string
        /// </summary>
        private static string ComputeHash(string input)
        {
            using var sha256 = System.Security.Cryptography.SHA256.Create();
            var bytes = System.Text.Encoding.UTF8.GetBytes(input);
            var hash = sha256.ComputeHash(bytes);
            // Gives 64 uppercase hex characters, from the 32 bytes of SHA-256 over the UTF-8 bytes
            // of the input.
            return Convert.ToHexString(hash);
        }

        /// <summary>
        /// Implementação do IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Runs only once, and only from Dispose(). There is no finalizer that would pass
            // false.
            if (!_disposed && disposing)
            {
                _context?.Dispose();
                _dbSemaphore?.Dispose();
                _disposed = true;
            }
        }
    }
}

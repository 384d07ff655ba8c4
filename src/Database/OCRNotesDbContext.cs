/*
 * Entity Framework Core context for a local SQLite database in the user's roaming application data
 * folder, holding clipboard history, key-value settings, known devices and connection logs. When
 * no options were passed in, OnConfiguring creates the folder and builds the connection string
 * itself. OnModelCreating adds lookup indexes, unique keys on setting names and device ids, and
 * seven default settings rows. A static field reads or creates a random key file in the same
 * folder once per process.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using OCRNotesTray.Models;
using System.IO;
using System;

namespace OCRNotesTray.Database
{
    public class OCRNotesDbContext : DbContext
    {
        /// <summary>
        /// Computed once per process by GenerateOrGetEncryptionKey when the static field is
        /// initialized.
        /// </summary>
        private static readonly string EncryptionKey = GenerateOrGetEncryptionKey();

        public DbSet<ClipboardHistoryEntry> ClipboardHistory { get; set; }
        public DbSet<AppSettings> Settings { get; set; }
        public DbSet<KnownDeviceEntry> KnownDevices { get; set; }
        public DbSet<ConnectionLog> ConnectionLogs { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Options configured by the caller take precedence; only an unconfigured builder gets
            // the default SQLite file.
            if (!optionsBuilder.IsConfigured)
            {
                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var dataDirectory = Path.Combine(appDataPath, "OCRNotesTray");
                // CreateDirectory does nothing if the folder already exists; SQLite needs the
                // folder in place before it can create the database file.
                Directory.CreateDirectory(dataDirectory);
                
                var dbPath = Path.Combine(dataDirectory, "OCRNotesTray.db");
                
                Console.WriteLine($"🗄️ Configurando banco de dados em: {dbPath}");
                
                var connectionString = new SqliteConnectionStringBuilder
                {
                    DataSource = dbPath,
                }.ToString();
                
                optionsBuilder.UseSqlite(connectionString);
                
                Console.WriteLine($"✅ String de conexão configurada: {connectionString}");
            }
        }

        /// <summary>
        /// Returns the text of the hidden key file if it can be read. Otherwise it makes a new
        /// random key and saves it there.
        /// </summary>
        private static string GenerateOrGetEncryptionKey()
        {
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var keyDirectory = Path.Combine(appDataPath, "OCRNotesTray");
            Directory.CreateDirectory(keyDirectory);
            var keyFile = Path.Combine(keyDirectory, ".key");

            // If the read fails, control falls through to making a new key.
            if (File.Exists(keyFile))
            {
                try
                {
                    return File.ReadAllText(keyFile);
                }
                catch
                {
                    // Se não conseguir ler, gerar nova chave
                }
            }

            // Gerar nova chave aleatória: dados públicos da máquina dariam uma chave que qualquer um calcula
            var randomBytes = new byte[32];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                rng.GetBytes(randomBytes);
            // 32 random bytes, which Base64 turns into a 44-character string.
            var key = Convert.ToBase64String(randomBytes);
            
            try
            {
                // If this write fails, the key is still returned, and the next run makes another
                // one.
                File.WriteAllText(keyFile, key);
                // The Hidden attribute only keeps the file out of normal listings and is set after
                // the write.
                File.SetAttributes(keyFile, FileAttributes.Hidden);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"⚠️ Não foi possível salvar chave de criptografia: {ex.Message}");
            }
            
            return key;
        }

        /// <summary>
        /// The plain indexes speed lookups and ordering by time, hash, source and device; the
        /// unique ones make saving a duplicate setting key or device id fail in the database.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Configurar índices para melhor performance
            modelBuilder.Entity<ClipboardHistoryEntry>()
                .HasIndex(e => e.Timestamp)
                .HasName("IX_ClipboardHistory_Timestamp");

            // Supports lookups of history entries by ContentHash.
            modelBuilder.Entity<ClipboardHistoryEntry>()
                .HasIndex(e => e.ContentHash)
                .HasName("IX_ClipboardHistory_ContentHash");

            modelBuilder.Entity<ClipboardHistoryEntry>()
                .HasIndex(e => e.Source)
                .HasName("IX_ClipboardHistory_Source");

            // With this unique index, a second settings row with an existing Key is rejected by
            // the database.
            modelBuilder.Entity<AppSettings>()
                .HasIndex(e => e.Key)
                .IsUnique()
                .HasName("IX_AppSettings_Key");

            modelBuilder.Entity<KnownDeviceEntry>()
                .HasIndex(e => e.DeviceId)
                .IsUnique()
                .HasName("IX_KnownDevices_DeviceId");

            modelBuilder.Entity<KnownDeviceEntry>()
                .HasIndex(e => e.LastConnected)
                .HasName("IX_KnownDevices_LastConnected");

            modelBuilder.Entity<ConnectionLog>()
                .HasIndex(e => e.ConnectedAt)
                .HasName("IX_ConnectionLogs_ConnectedAt");

            modelBuilder.Entity<ConnectionLog>()
                .HasIndex(e => e.DeviceId)
                .HasName("IX_ConnectionLogs_DeviceId");

            // Seed inicial de configurações padrão, com data fixa para o modelo ser o mesmo a cada build
            var seedDate = new DateTime(2024, 1, 1);
            // Seed rows need fixed Ids and constant values, including LastModified, so that
            // migrations see the same model on every build. Values are stored as strings that
            // readers must parse, such as "8889" for the port and "30" for seconds.
            modelBuilder.Entity<AppSettings>().HasData(
                new AppSettings { Id = 1, Key = "ClipboardHistorySize", Value = "50", LastModified = seedDate, Description = "Número máximo de entradas no histórico do clipboard" },
                new AppSettings { Id = 2, Key = "AutoClipboardSync", Value = "true", LastModified = seedDate, Description = "Ativar sincronização automática do clipboard" },
                new AppSettings { Id = 3, Key = "NotificationsEnabled", Value = "true", LastModified = seedDate, Description = "Exibir notificações de eventos" },
                new AppSettings { Id = 4, Key = "AutoStartWithWindows", Value = "false", LastModified = seedDate, Description = "Iniciar automaticamente com o Windows" },
                new AppSettings { Id = 5, Key = "DefaultServerPort", Value = "8889", LastModified = seedDate, Description = "Porta padrão do servidor TCP" },
                new AppSettings { Id = 6, Key = "ConnectionTimeout", Value = "30", LastModified = seedDate, Description = "Timeout de conexão em segundos" },
                new AppSettings { Id = 7, Key = "LogLevel", Value = "Info", LastModified = seedDate, Description = "Nível de log (Debug, Info, Warning, Error)" }
            );
        }
    }
}

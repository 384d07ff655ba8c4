/*
 * Keeps a list in memory of devices that have connected before. The list is loaded once from a
 * JSON file in the user's application data folder when the manager is built, and the whole list is
 * written back after each change. AddOrUpdateDevice matches an incoming connection against stored
 * entries by MAC address, then by device ID, then by hostname, and either refreshes the match or
 * appends a new entry. All queries read only the list in memory, so later edits to the file by
 * anything else are not seen. Favorite flags, connection counts and last-connected times drive the
 * auto-reconnect selection and the age-based cleanup.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;
using OCRNotesTray.Models;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// 🧠 Gerenciador de dispositivos conhecidos para auto-reconexão
    /// </summary>
    public class KnownDevicesManager
    {
        /// <summary>
        /// Path of the store file, fixed at construction and used by both LoadDevices and
        /// SaveDevices.
        /// </summary>
        private readonly string _devicesFilePath;
        /// <summary>
        /// Working copy of every device. SaveDevices serializes it whole, so after a successful
        /// save the file mirrors it exactly.
        /// </summary>
        private List<KnownDevice> _knownDevices;

        public KnownDevicesManager()
        {
            _devicesFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "OCRNotesTray", "known_devices.json");
            
            // Ensure directory exists
            Directory.CreateDirectory(Path.GetDirectoryName(_devicesFilePath)!);
            
            // A missing or unreadable file gives an empty list here instead of an exception, so
            // construction only fails if the folder cannot be created.
            _knownDevices = LoadDevices();
        }

        /// <summary>
        /// Obter todos os dispositivos conhecidos
        /// </summary>
        public List<KnownDevice> GetKnownDevices()
        {
            // Returns a new list sorted by most recent connection first, so callers can reorder or
            // trim it without changing the stored order.
            return _knownDevices.OrderByDescending(d => d.LastConnected).ToList();
        }

        /// <summary>
        /// Obter apenas dispositivos marcados como favoritos
        /// </summary>
        public List<KnownDevice> GetFavoriteDevices()
        {
            return _knownDevices.Where(d => d.IsFavorite).OrderByDescending(d => d.LastConnected).ToList();
        }

        /// <summary>
        /// Adicionar ou atualizar dispositivo conhecido
        /// </summary>
        public void AddOrUpdateDevice(DeviceConnection device)
        {
            Console.WriteLine($"📱 Adicionando/atualizando dispositivo: {device.DeviceName}");

            // PRIORITY: Check by MAC address first (most reliable for network identification)
            KnownDevice? existingDevice = null;
            
            // The MAC lookup is skipped when the connection carries no MAC, so empty values never
            // match each other.
            if (!string.IsNullOrEmpty(device.MACAddress))
            {
                existingDevice = GetDeviceByMACAddress(device.MACAddress);
                if (existingDevice != null)
                {
                    Console.WriteLine($"🔍 Dispositivo identificado por MAC address: {device.MACAddress}");
                }
            }
            
            // Fallback: Check by DeviceId
            if (existingDevice == null)
            {
                // Device ID uses exact, case-sensitive equality, unlike the MAC and hostname
                // lookups, which ignore case.
                existingDevice = _knownDevices.FirstOrDefault(d => d.DeviceId == device.DeviceId);
                if (existingDevice != null)
                {
                    Console.WriteLine($"🔍 Dispositivo identificado por DeviceId: {device.DeviceId}");
                }
            }
            
            // Fallback: Check by hostname
            if (existingDevice == null && !string.IsNullOrEmpty(device.Hostname))
            {
                existingDevice = GetDeviceByHostname(device.Hostname);
                if (existingDevice != null)
                {
                    Console.WriteLine($"🔍 Dispositivo identificado por Hostname: {device.Hostname}");
                }
            }

            if (existingDevice != null)
            {
                // Update existing device
                existingDevice.DeviceName = device.DeviceName;
                // Every identity field is overwritten with the incoming value, even when that
                // value is empty. A device matched by hostname therefore takes on the new MAC and
                // ID, and one matched by ID loses its stored hostname if none was sent.
                existingDevice.LastKnownIP = device.IPAddress;
                existingDevice.Hostname = device.Hostname;
                existingDevice.MACAddress = device.MACAddress;
                existingDevice.DeviceId = device.DeviceId; // Update device ID in case it changed
                existingDevice.LastConnected = DateTime.UtcNow;
                // The count rises once per call for this entry. Reaching 3 makes a device with a
                // MAC eligible for auto-reconnect without being a favorite.
                existingDevice.ConnectionCount++;
                
                Console.WriteLine($"✅ Dispositivo atualizado: {existingDevice.ConnectionCount} conexões");
            }
            else
            {
                // Add new device
                var newDevice = new KnownDevice
                {
                    DeviceId = device.DeviceId,
                    DeviceName = device.DeviceName,
                    Hostname = device.Hostname,
                    LastKnownIP = device.IPAddress,
                    MACAddress = device.MACAddress,
                    LastConnected = DateTime.UtcNow,
                    FirstConnected = DateTime.UtcNow,
                    ConnectionCount = 1,
                    IsFavorite = false
                };
                
                _knownDevices.Add(newDevice);
                Console.WriteLine($"✅ Novo dispositivo adicionado: {newDevice.DeviceName}");
            }

            // Both branches end here, so the file is rewritten after every add or update.
            SaveDevices();
        }

        /// <summary>
        /// Marcar/desmarcar dispositivo como favorito
        /// </summary>
        public void SetFavorite(string deviceId, bool isFavorite)
        {
            // An unknown ID is ignored and nothing is saved. With duplicate IDs, only the first
            // entry changes.
            var device = _knownDevices.FirstOrDefault(d => d.DeviceId == deviceId);
            if (device != null)
            {
                device.IsFavorite = isFavorite;
                SaveDevices();
                Console.WriteLine($"⭐ Dispositivo {device.DeviceName} {(isFavorite ? "adicionado aos" : "removido dos")} favoritos");
            }
        }

        /// <summary>
        /// Buscar dispositivo por hostname
        /// </summary>
        public KnownDevice? GetDeviceByHostname(string hostname)
        {
            // Entries without a hostname are skipped. A null argument matches nothing, because
            // string.Equals with a null value returns false.
            return _knownDevices.FirstOrDefault(d => 
                !string.IsNullOrEmpty(d.Hostname) && 
                d.Hostname.Equals(hostname, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Buscar dispositivo por ID
        /// </summary>
        public KnownDevice? GetDeviceById(string deviceId)
        {
            return _knownDevices.FirstOrDefault(d => d.DeviceId == deviceId);
        }

        /// <summary>
        /// Buscar dispositivo por MAC address
        /// </summary>
        public KnownDevice? GetDeviceByMACAddress(string macAddress)
        {
            // Guards against an empty argument, so entries that also lack a MAC are never
            // returned.
            if (string.IsNullOrEmpty(macAddress))
                return null;
                
            return _knownDevices.FirstOrDefault(d => 
                !string.IsNullOrEmpty(d.MACAddress) && 
                d.MACAddress.Equals(macAddress, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Remover dispositivo conhecido
        /// </summary>
        public void RemoveDevice(string deviceId)
        {
            // Removes only the first entry with this ID. An unknown ID leaves the list and the
            // file untouched.
            var device = _knownDevices.FirstOrDefault(d => d.DeviceId == deviceId);
            if (device != null)
            {
                _knownDevices.Remove(device);
                SaveDevices();
                Console.WriteLine($"🗑️ Dispositivo removido: {device.DeviceName}");
            }
        }

        /// <summary>
        /// Atualizar chave pública de dispositivo
        /// </summary>
        public void CachePublicKey(string deviceId, string publicKey)
        {
            // Stores the key on the entry and persists it. An unknown ID drops the key without
            // notice.
            var device = _knownDevices.FirstOrDefault(d => d.DeviceId == deviceId);
            if (device != null)
            {
                device.PublicKey = publicKey;
                SaveDevices();
                Console.WriteLine($"🔑 Chave pública cacheada para: {device.DeviceName}");
            }
        }

        private List<KnownDevice> LoadDevices()
        {
            try
            {
                // With no file present, control falls through to the empty list below.
                if (File.Exists(_devicesFilePath))
                {
                    var json = File.ReadAllText(_devicesFilePath);
                    // A file holding the JSON literal null deserializes to null, which is replaced
                    // with an empty list.
                    var devices = JsonSerializer.Deserialize<List<KnownDevice>>(json) ?? new List<KnownDevice>();
                    Console.WriteLine($"📂 Carregados {devices.Count} dispositivos conhecidos");
                    return devices;
                }
            }
            catch (Exception ex)
            {
                // Read or parse errors are only logged. The manager then starts empty, and the
                // next save overwrites the unreadable file with the new list.
                Console.WriteLine($"⚠️ Erro ao carregar dispositivos conhecidos: {ex.Message}");
            }
            
            return new List<KnownDevice>();
        }

        private void SaveDevices()
        {
            try
            {
                // The whole list is serialized as indented JSON on every call, so save cost grows
                // with the number of devices.
                var json = JsonSerializer.Serialize(_knownDevices, new JsonSerializerOptions 
                { 
                    WriteIndented = true 
                });
                File.WriteAllText(_devicesFilePath, json);
            }
            catch (Exception ex)
            {
                // Write failures are only logged. The list in memory keeps the change, so memory
                // and file differ until a later save succeeds.
                Console.WriteLine($"⚠️ Erro ao salvar dispositivos conhecidos: {ex.Message}");
            }
        }

        /// <summary>
        /// Obter dispositivos para auto-reconexão (aqueles conectados recentemente)
        /// </summary>
        public List<KnownDevice> GetDevicesForAutoReconnect(TimeSpan recentConnectionWindow)
        {
            // With a 7-day window, a device passes only if it last connected less than 7 days ago,
            // has a MAC, and is either a favorite or has at least 3 connections. A non-favorite
            // seen twice yesterday is excluded until its third connection.
            var cutoffDate = DateTime.UtcNow - recentConnectionWindow;
            return _knownDevices
                .Where(d => d.LastConnected > cutoffDate && 
                           !string.IsNullOrEmpty(d.MACAddress) && // Must have MAC for reliable identification
                           (d.IsFavorite || d.ConnectionCount >= 3)) // Favorites or frequently used devices
                .OrderByDescending(d => d.LastConnected)
                .ToList();
        }

        /// <summary>
        /// Verificar se dispositivo é conhecido por MAC address
        /// </summary>
        public bool IsKnownDeviceByMAC(string macAddress)
        {
            // Returns false for an empty argument instead of matching stored entries that lack a
            // MAC.
            if (string.IsNullOrEmpty(macAddress))
                return false;

            return _knownDevices.Any(d => 
                !string.IsNullOrEmpty(d.MACAddress) && 
                d.MACAddress.Equals(macAddress, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Atualizar informações de rede de um dispositivo
        /// </summary>
        public void UpdateDeviceNetworkInfo(string macAddress, string newIpAddress, string? newHostname = null)
        {
            // Only a MAC lookup is done here. An unrecognized MAC changes nothing.
            var device = GetDeviceByMACAddress(macAddress);
            if (device != null)
            {
                device.LastKnownIP = newIpAddress;
                // A null or empty hostname keeps the stored one.
                if (!string.IsNullOrEmpty(newHostname))
                {
                    device.Hostname = newHostname;
                }
                // Refreshing LastConnected without raising ConnectionCount keeps the device inside
                // auto-reconnect windows and out of cleanup, but does not count as a new
                // connection.
                device.LastConnected = DateTime.UtcNow;
                
                SaveDevices();
                Console.WriteLine($"🔄 Informações de rede atualizadas para {device.DeviceName}: {newIpAddress}");
            }
        }

        /// <summary>
        /// Limpar dispositivos antigos (opcional)
        /// </summary>
        public void CleanupOldDevices(TimeSpan maxAge)
        {
            var cutoffDate = DateTime.UtcNow - maxAge;
            // The list is materialized first, so removing entries in the loop never changes a
            // collection that is still being enumerated. Favorites are never selected, whatever
            // their age.
            var devicesToRemove = _knownDevices
                .Where(d => d.LastConnected < cutoffDate && !d.IsFavorite)
                .ToList();

            foreach (var device in devicesToRemove)
            {
                _knownDevices.Remove(device);
                Console.WriteLine($"🧹 Removido dispositivo antigo: {device.DeviceName}");
            }

            // The file is rewritten only when at least one device was removed.
            if (devicesToRemove.Count > 0)
            {
                SaveDevices();
            }
        }
    }
}

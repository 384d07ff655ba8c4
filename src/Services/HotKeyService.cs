/*
 * Turns system-wide key combinations into application actions by registering them against a hidden
 * native window. The constructor creates the window handle first, because RegisterHotKey binds
 * each id to that handle. When WM_HOTKEY arrives, ids 1 and 2 tell the OCR shortcut from the Print
 * Screen replacement. ApplySettings drops both ids and registers again from the current settings,
 * and Dispose unregisters before it destroys the handle. Hotkey text is parsed by TryParseHotkey
 * into modifier flags plus one Keys value.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OCRNotesTray.Controllers;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Atalhos globais: o atalho de OCR (OCRHotkey) e, quando ativado, a tecla Print Screen
    /// no lugar da captura nativa. Registrados numa janela oculta que recebe WM_HOTKEY.
    /// </summary>
    public class HotKeyService : NativeWindow, IDisposable
    {
        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// The id in a WM_HOTKEY message tells which registration fired; each id is unique on this
        /// window.
        /// </summary>
        private const int OCRHotkeyId = 1;
        private const int PrintScreenHotkeyId = 2;
        /// <summary>
        /// Modifier flags in the form RegisterHotKey takes; TryParseHotkey ORs them together.
        /// </summary>
        private const uint MOD_ALT = 0x1, MOD_CONTROL = 0x2, MOD_SHIFT = 0x4, MOD_WIN = 0x8;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private readonly ApplicationController _applicationController;
        private readonly SettingsService _settingsService;

        public HotKeyService(ApplicationController applicationController, SettingsService settingsService)
        {
            _applicationController = applicationController;
            _settingsService = settingsService;
            // The handle must exist before RegisterHotKeys, which passes it to RegisterHotKey.
            CreateHandle(new CreateParams { Caption = "OCRNotesTray HotKeys" });
            RegisterHotKeys();
        }

        /// <summary>
        /// Registra de novo os atalhos a partir das configurações atuais
        /// </summary>
        public void ApplySettings()
        {
            // Unregistering first also drops a hotkey that the settings now disable or have
            // changed, for example Print Screen after the replacement is turned off.
            UnregisterHotKeys();
            RegisterHotKeys();
        }

        private void RegisterHotKeys()
        {
            Register(OCRHotkeyId, _settingsService.Settings.OCRHotkey);
            if (_settingsService.Settings.EnablePrintScreenReplacement)
                Register(PrintScreenHotkeyId, "PrintScreen");
        }

        /// <summary>
        /// Failures are logged and never thrown: text that does not parse, a combination
        /// RegisterHotKey refuses because it is already taken, or an exception.
        /// </summary>
        private void Register(int id, string? hotkey)
        {
            try
            {
                if (!TryParseHotkey(hotkey, out var modifiers, out var key))
                    Console.WriteLine($"⚠️ HotKeyService: Atalho inválido: '{hotkey}'");
                else if (RegisterHotKey(Handle, id, modifiers, (uint)key))
                    Console.WriteLine($"⌨️ HotKeyService: Atalho registrado: {hotkey}");
                else
                    Console.WriteLine($"⚠️ HotKeyService: Não foi possível registrar o atalho {hotkey} (em uso?)");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ HotKeyService: Erro ao registrar o atalho {hotkey}: {ex.Message}");
            }
        }

        private void UnregisterHotKeys()
        {
            try
            {
                // Unregistering an id that was never registered only returns false, and that
                // result is ignored.
                UnregisterHotKey(Handle, OCRHotkeyId);
                UnregisterHotKey(Handle, PrintScreenHotkeyId);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ HotKeyService: Erro ao remover atalhos: {ex.Message}");
            }
        }

        /// <summary>
        /// Converte um texto como "Ctrl+Shift+O" nos modificadores e na tecla de RegisterHotKey
        /// </summary>
        public static bool TryParseHotkey(string? text, out uint modifiers, out Keys key)
        {
            // Both outputs get defaults up front because the empty-input return leaves them
            // untouched.
            modifiers = 0;
            key = Keys.None;
            if (string.IsNullOrWhiteSpace(text))
                return false;

            // Parts are split on '+' and trimmed, and case is ignored. For example, "ctrl + shift
            // + o" gives MOD_CONTROL|MOD_SHIFT and Keys.O, and a repeated modifier is simply ORed
            // again.
            foreach (var part in text!.Split('+').Select(p => p.Trim()))
            {
                switch (part.ToLowerInvariant())
                {
                    case "ctrl": case "control": modifiers |= MOD_CONTROL; break;
                    case "shift": modifiers |= MOD_SHIFT; break;
                    case "alt": modifiers |= MOD_ALT; break;
                    case "win": modifiers |= MOD_WIN; break;
                    // Rejects a second key, an all-digit part (Enum.TryParse would accept a number
                    // as a raw value), an unknown name, and a parsed value that is not a defined
                    // Keys member.
                    default:
                        // Uma só tecla, com nome de Keys (O, F12, PrintScreen...)
                        if (key != Keys.None || part.All(char.IsDigit) || !Enum.TryParse(part, true, out key)
                            || !Enum.IsDefined(typeof(Keys), key))
                            return false;
                        break;
                }
            }
            // Text with only modifiers, such as "Ctrl+Shift", has no key and fails.
            return key != Keys.None;
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Only WM_HOTKEY is acted on; every message, this one included, still goes on to the
            // base procedure.
            if (m.Msg == WM_HOTKEY)
            {
                // WParam carries the id that was given to RegisterHotKey.
                var id = m.WParam.ToInt32();
                Console.WriteLine($"⌨️ HotKeyService: Atalho acionado (id {id})");
                // The OCR task is discarded, so the message loop is not held up while it runs.
                if (id == OCRHotkeyId)
                    _ = _applicationController.ProcessClipboardOCRAsync();
                else if (id == PrintScreenHotkeyId)
                    _applicationController.StartScreenCapture();
            }
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            // Unregistering happens while the handle still exists, because UnregisterHotKey needs
            // it.
            UnregisterHotKeys();
            try
            {
                DestroyHandle();
            }
            catch (InvalidCastException)
            {
                // Mono falha ao destruir uma NativeWindow que não é de um Control; a janela some com o processo
            }
        }
    }
}

using System.Threading;
using System.Windows.Forms;
using OCRNotesTray.Forms;

namespace OCRNotesTray.Services;

/// <summary>
/// Avisos rápidos na tela. Pode ser chamado de qualquer thread, mesmo antes do loop de mensagens:
/// cada aviso roda no seu próprio thread de interface até se fechar.
/// </summary>
public static class NotificationService
{
    public static void ShowInfo(string message, int durationMs) => Show(message, NotificationType.Info, durationMs);
    public static void ShowSuccess(string message, int durationMs) => Show(message, NotificationType.Success, durationMs);
    public static void ShowWarning(string message, int durationMs) => Show(message, NotificationType.Warning, durationMs);
    public static void ShowError(string message, int durationMs) => Show(message, NotificationType.Error, durationMs);

    private static void Show(string message, NotificationType type, int durationMs)
    {
        Console.WriteLine($"🔔 Notificação ({type}): {message}");
        var thread = new Thread(() => Application.Run(new NotificationForm(message, type, durationMs)))
        {
            IsBackground = true
        };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }
}

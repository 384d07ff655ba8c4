using System.Windows.Forms;
using OCRNotesTray.Forms;

namespace OCRNotesTray.Services;

/// <summary>
/// Avisos rápidos na tela. Pode ser chamado de qualquer thread, mesmo antes do loop de mensagens:
/// cada aviso é mostrado no thread da interface que chamou Initialize.
/// </summary>
public static class NotificationService
{
    private static Control? _uiControl;

    /// <summary>
    /// Chamado no thread que roda Application.Run; a alça do controle oculto o prende a esse thread
    /// </summary>
    public static void Initialize()
    {
        _uiControl = new Control();
        _ = _uiControl.Handle;
    }

    public static void ShowInfo(string message, int durationMs) => Show(message, NotificationType.Info, durationMs);
    public static void ShowSuccess(string message, int durationMs) => Show(message, NotificationType.Success, durationMs);
    public static void ShowWarning(string message, int durationMs) => Show(message, NotificationType.Warning, durationMs);
    public static void ShowError(string message, int durationMs) => Show(message, NotificationType.Error, durationMs);

    private static void Show(string message, NotificationType type, int durationMs)
    {
        Console.WriteLine($"🔔 Notificação ({type}): {message}");
        _uiControl?.BeginInvoke(new Action(() => new NotificationForm(message, type, durationMs).Show()));
    }
}

/*
 * Starts the tray application as a single instance: it initializes configuration and
 * notifications, and exits if another process already holds the named mutex. Otherwise it builds
 * the tray application, opens the language manager when launched with --open-language-manager, and
 * runs a form-less message loop.
 */
using OCRNotesTray.Services;
using OCRNotesTray.Views;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace OCRNotesTray;

/// <summary>
/// Ponto de entrada principal da aplicação Ralsaro Notes Tray.
/// </summary>
internal static class Program
{
    [DllImport("kernel32.dll")]
    private static extern bool AllocConsole();

    [STAThread]
    static void Main(string[] args)
    {
        ApplicationConfiguration.Initialize();
        NotificationService.Initialize();

        // Verificar se deve abrir gerenciador de idiomas
        var openLanguageManager = args.Contains("--open-language-manager");

        // Evitar múltiplas instâncias
        var mutexName = "OCRNotesTray_SingleInstance";

        // The mutex is created already owned; createdNew is false when another process holds the
        // same name, and the using keeps it held until Main returns.
        using var mutex = new Mutex(true, mutexName, out bool createdNew);
        if (!createdNew)
        {
            MessageBox.Show("Ralsaro Notes Tray já está em execução.", "Aviso",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        try
        {
            var trayApp = new RefactoredTrayApplication();
            
            if (openLanguageManager)
            {
                trayApp.OpenLanguageManager();
            }

            // Run without a form keeps the message loop alive until Application.Exit is called
            // elsewhere.
            Application.Run();
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Erro crítico: {ex.Message}", "Erro",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

/*
 * Builds the application controller and the tray view on top of it, and logs startup to the
 * console. It also offers a one-off flow that asks the user before showing the OCR language
 * manager dialog. Dispose tears both parts down in reverse order of creation.
 */
using OCRNotesTray.Controllers;
using System;
using System.Windows.Forms;

namespace OCRNotesTray.Views;

/// <summary>
/// Aplicação tray usando a arquitetura modular.
/// </summary>
public class RefactoredTrayApplication : IDisposable
{
    private readonly ApplicationController _applicationController;
    private readonly TrayView _trayView;

    /// <summary>
    /// Obtém a TrayView para uso externo
    /// </summary>
    public TrayView TrayView => _trayView;

    /// <summary>
    /// The controller must exist before the view, because the view receives it in its constructor.
    /// </summary>
    public RefactoredTrayApplication()
    {
        Console.WriteLine("=== Ralsaro Notes Tray Debug Console (Refatorado) ===");
        Console.WriteLine($"Iniciado em: {DateTime.Now}");
        Console.WriteLine("Iniciando TrayApplication refatorada...");

        // Inicializar controller principal
        _applicationController = new ApplicationController();

        // Inicializar view
        _trayView = new TrayView(_applicationController);

        Console.WriteLine("✅ TrayApplication refatorada iniciada com sucesso.");
    }


    /// <summary>
    /// Abre o gerenciador de idiomas OCR
    /// </summary>
    public void OpenLanguageManager()
    {
        try
        {
            Console.WriteLine("🔍 RefactoredTrayApplication: Abrindo gerenciador de idiomas OCR");

            var ocrLanguageService = new OCRNotesTray.Services.OCRLanguageService();
            // The form is built with the controller's theme manager and localization before the
            // user is asked, so it is created and disposed even when the user answers No.
            using var languageManagerForm = new OCRNotesTray.Forms.OCRLanguageManagerForm(
                ocrLanguageService, _applicationController.ThemeManager, _applicationController.Localization);

            // Mostrar mensagem explicando a situação
            var result = MessageBox.Show(
                "Nenhum idioma OCR foi encontrado!\n\n" +
                "O Ralsaro Notes Tray precisa de pelo menos um idioma instalado para funcionar corretamente.\n\n" +
                "Deseja abrir o gerenciador de idiomas para baixar os idiomas necessários?",
                "⚠️ Configuração OCR Necessária",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (result == DialogResult.Yes)
            {
                languageManagerForm.ShowDialog();
                // Reinitialization runs once the modal dialog has closed, whatever the user did
                // inside it.
                _applicationController.OCRController.ReinitializeOCR();
            }

            ocrLanguageService.Dispose();
        }
        catch (Exception ex)
        {
            // Any failure, including one while building the service or form, is logged and shown
            // to the user rather than propagated to Main.
            Console.WriteLine($"❌ Erro ao abrir gerenciador de idiomas: {ex.Message}");
            MessageBox.Show($"Erro ao abrir gerenciador de idiomas: {ex.Message}", "Erro", 
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }


    /// <summary>
    /// Implementação da interface IDisposable
    /// </summary>
    public void Dispose()
    {
        Console.WriteLine("🔌 Finalizando aplicação...");

        // The view is disposed before the controller it was built on.
        _trayView?.Dispose();
        _applicationController?.Dispose();

        Console.WriteLine("✅ Aplicação finalizada");
    }
}

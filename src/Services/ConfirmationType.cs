/*
 * Holds the string keys for confirmations the user can switch off, the result type of a prompt,
 * and a modal Yes/No dialog. ShowConfirmation first asks SettingsService whether the key should
 * still be shown. If not, it returns Yes with no UI at all. Otherwise it builds an auto-sized form
 * with the icon, message, checkbox and buttons stacked top to bottom. After the dialog closes, it
 * turns the key off only when Yes was chosen with the checkbox ticked.
 */
using System.Drawing;
using System.Windows.Forms;
using OCRNotesTray.Themes;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Tipos de confirmação padrão
    /// </summary>
    public static class ConfirmationType
    {
        /// <summary>
        /// These values are passed as confirmationType and act as the keys under which
        /// SettingsService stores each on or off flag.
        /// </summary>
        public const string ClearHistory = "ClearHistory";
        public const string RemoveHistoryItems = "RemoveHistoryItems";
        public const string ForceResetState = "ForceResetState";
        public const string ExitApplication = "ExitApplication";
    }

    /// <summary>
    /// Resposta de um diálogo de confirmação
    /// </summary>
    public class ConfirmationResult
    {
        public DialogResult Result { get; set; }
        /// <summary>
        /// When the prompt was skipped, this is true and Result is Yes.
        /// </summary>
        public bool DontShowAgain { get; set; }
    }

    /// <summary>
    /// Diálogo Sim/Não com a opção "não mostrar novamente", guardada nas configurações
    /// </summary>
    public static class ConfirmationDialog
    {
        public static ConfirmationResult ShowConfirmation(string title, string message, MessageBoxIcon icon,
            string confirmationType, SettingsService settings)
        {
            // Confirmação desligada pelo usuário: responde Sim sem perguntar
            if (!settings.ShouldShowConfirmation(confirmationType))
                return new ConfirmationResult { Result = DialogResult.Yes, DontShowAgain = true };

            // The form is disposed when the method returns. For that reason, the checkbox state is
            // read before the return.
            using var form = new Form
            {
                Text = title,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(12)
            };
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            // Any icon value other than Error, Warning or Information falls back to the question
            // icon.
            var image = icon switch
            {
                MessageBoxIcon.Error => SystemIcons.Error,
                MessageBoxIcon.Warning => SystemIcons.Warning,
                MessageBoxIcon.Information => SystemIcons.Information,
                _ => SystemIcons.Question
            };
            layout.Controls.Add(new PictureBox { Image = image.ToBitmap(), Size = new Size(32, 32) });
            // A maximum width of 400 with height 0 wraps long messages at 400 pixels and lets the
            // height grow freely.
            layout.Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(400, 0) });
            var dontShowAgain = new CheckBox { Text = "Não mostrar novamente", AutoSize = true };
            layout.Controls.Add(dontShowAgain);
            var buttons = new FlowLayoutPanel { AutoSize = true };
            var yes = new Button { Text = "Sim", DialogResult = DialogResult.Yes };
            var no = new Button { Text = "Não", DialogResult = DialogResult.No };
            buttons.Controls.AddRange(new Control[] { yes, no });
            layout.Controls.Add(buttons);
            form.Controls.Add(layout);
            // Enter chooses Yes and Escape chooses No. Closing through the title bar returns
            // Cancel instead, which never disables the prompt.
            form.AcceptButton = yes;
            form.CancelButton = no;

            // A No or Cancel answer with the box ticked is returned as such but not saved, so the
            // prompt still appears the next time.
            var result = new ConfirmationResult { Result = form.ShowDialog(), DontShowAgain = dontShowAgain.Checked };
            // Só uma resposta Sim é lembrada: a próxima vez responde Sim sem perguntar
            if (result.DontShowAgain && result.Result == DialogResult.Yes)
                settings.SetShowConfirmation(confirmationType, false);
            return result;
        }
    }
}

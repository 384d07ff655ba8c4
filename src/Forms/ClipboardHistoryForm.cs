/*
 * Shows the shared clipboard history in a fixed-size dialog, newest entries first, and lets the
 * user preview an entry, send it to Android, copy it to the Windows clipboard, clear the history
 * or remove selected entries. Each list row carries a ClipboardEntry in its Tag, and every button
 * handler reads its data back from there. An ApplicationController, when injected, takes
 * precedence over the ClipboardManager in every load, send, clear and remove path. Its history and
 * theme events reload and restyle the form, marshalled onto the UI thread. Without a controller
 * the list falls back to the manager's history, or stays empty, and drawing falls back to default
 * rendering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OCRNotesTray.Services;
using OCRNotesTray.Controllers;
using OCRNotesTray.Models;

namespace OCRNotesTray.Forms
{
    public class ClipboardHistoryForm : Form
    {
        /// <summary>
        /// Both sources may be set at once. Every branch in this form checks the controller first,
        /// so the manager is used only while the controller is null.
        /// </summary>
        private ClipboardManager _clipboardManager;
        private OCRNotesTray.Controllers.ApplicationController _applicationController;
        private ListView listViewHistory;
        private Button btnSendToAndroid;
        private Button btnCopyToClipboard;
        private Button btnClear;
        private Button btnRemoveSelected;
        private TextBox txtPreview;
        private Label lblStatus;
        
        public ClipboardHistoryForm(ClipboardManager clipboardManager)
        {
            // The manager is stored before InitializeComponent and LoadClipboardHistory run,
            // because the load reads it to fill the list at once.
            _clipboardManager = clipboardManager;
            InitializeComponent();
            LoadClipboardHistory();
        }

        // Constructor para compatibilidade com o código existente
        public ClipboardHistoryForm()
        {
            // With neither source set, the controls exist but the list stays empty until
            // SetApplicationController supplies a controller and reloads.
            InitializeComponent();
            // Não carregar histórico no construtor padrão - será chamado quando ApplicationController for injetado
        }
        
        /// <summary>
        /// This method subscribes to the controller's events until the form closes. Calling it
        /// more than once adds duplicate handlers, and each history update would then reload the
        /// list once per subscription.
        /// </summary>
        public void SetApplicationController(OCRNotesTray.Controllers.ApplicationController applicationController)
        {
            _applicationController = applicationController;
            
            // Subscrever eventos para refresh automático
            _applicationController.OnClipboardHistoryUpdated += HandleClipboardHistoryUpdated;
            _applicationController.ThemeManager.OnThemeChanged += HandleThemeChanged;
            // Parar de ouvir ao fechar: o Invoke de uma janela fechada lançaria no thread de quem avisou
            FormClosed += (sender, e) =>
            {
                // The handler uses the captured parameter rather than the field, so it
                // unsubscribes from the same controller that was subscribed even if the field is
                // later reassigned.
                applicationController.OnClipboardHistoryUpdated -= HandleClipboardHistoryUpdated;
                applicationController.ThemeManager.OnThemeChanged -= HandleThemeChanged;
            };

            // Aplicar tema inicial
            _applicationController.ThemeManager.ApplyTheme(this);
            
            // Recarregar histórico quando o controlador for definido
            LoadClipboardHistory();
        }
        
        /// <summary>
        /// Builds every control with absolute positions and sizes. FixedDialog and the disabled
        /// maximize box keep that layout from being resized. The selection-dependent buttons start
        /// disabled and are enabled only by the selection handler. OwnerDraw routes header and cell
        /// painting to the two draw handlers below.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = "📋 Gerenciar Clipboard";
            this.Size = new Size(600, 500);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            
            // Label título
            var lblTitle = new Label
            {
                Text = "📋 Gerenciador de Clipboard Compartilhado",
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                Location = new Point(10, 10),
                Size = new Size(400, 25)
            };
            
            // ListView do histórico
            listViewHistory = new ListView
            {
                Location = new Point(10, 45),
                Size = new Size(570, 200),
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = true,
                GridLines = true
            };
            
            listViewHistory.Columns.Add("Hora", 80);
            listViewHistory.Columns.Add("Origem", 100);
            listViewHistory.Columns.Add("Conteúdo", 350);
            listViewHistory.Columns.Add("Tamanho", 70);
            
            listViewHistory.SelectedIndexChanged += ListViewHistory_SelectedIndexChanged;
            listViewHistory.OwnerDraw = true;
            listViewHistory.DrawColumnHeader += ListViewHistory_DrawColumnHeader;
            listViewHistory.DrawSubItem += ListViewHistory_DrawSubItem;
            
            // Label preview
            var lblPreview = new Label
            {
                Text = "🔍 Preview:",
                Location = new Point(10, 255),
                Size = new Size(100, 20),
                Font = new Font("Segoe UI", 9, FontStyle.Bold)
            };
            
            // TextBox de preview
            txtPreview = new TextBox
            {
                Location = new Point(10, 280),
                Size = new Size(570, 120),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Font = new Font("Consolas", 9)
            };
            
            // Botões
            btnSendToAndroid = new Button
            {
                Text = "📱 Enviar para Android",
                Location = new Point(10, 410),
                Size = new Size(130, 30),
                Enabled = false
            };
            btnSendToAndroid.Click += BtnSendToAndroid_Click;
            
            btnCopyToClipboard = new Button
            {
                Text = "📋 Copiar",
                Location = new Point(150, 410),
                Size = new Size(80, 30),
                Enabled = false
            };
            btnCopyToClipboard.Click += BtnCopyToClipboard_Click;
            
            btnClear = new Button
            {
                Text = "🗑️ Limpar Histórico",
                Location = new Point(240, 410),
                Size = new Size(120, 30)
            };
            btnClear.Click += BtnClear_Click;
            
            btnRemoveSelected = new Button
            {
                Text = "🗑️ Remover",
                Location = new Point(370, 410),
                Size = new Size(80, 30),
                Enabled = false
            };
            btnRemoveSelected.Click += BtnRemoveSelected_Click;
            
            var btnClose = new Button
            {
                Text = "❌ Fechar",
                Location = new Point(500, 410),
                Size = new Size(80, 30)
            };
            btnClose.Click += (s, e) => this.Close();
            
            // Label status
            lblStatus = new Label
            {
                Text = "📊 Status: Carregado",
                Location = new Point(10, 450),
                Size = new Size(400, 20),
                Font = new Font("Segoe UI", 8F)
            };

            // Add controls
            this.Controls.AddRange(new Control[]
            {
                lblTitle, listViewHistory, lblPreview, txtPreview,
                btnSendToAndroid, btnCopyToClipboard, btnClear, btnRemoveSelected, btnClose,
                lblStatus
            });
        }
        
        /// <summary>
        /// Rebuilds the whole list from the current source. Items are sorted by Timestamp
        /// descending so the newest is on top. One row is added per item, with a ClipboardEntry in
        /// its Tag, and the status then shows the item count. Callers that want a different status
        /// must call UpdateStatus after this method, since it overwrites the label.
        /// </summary>
        private void LoadClipboardHistory()
        {
            // Clearing first lets the method be called repeatedly, from buttons and from the
            // history event, without duplicating rows.
            listViewHistory.Items.Clear();

            // Tentar carregar do ApplicationController primeiro (novo sistema)
            List<ClipboardItem> items;
            
            if (_applicationController != null)
            {
                // Usar histórico direto do ApplicationController
                items = _applicationController.ClipboardHistory.OrderByDescending(x => x.Timestamp).ToList();
            }
            else if (_clipboardManager != null)
            {
                // Fallback para o ClipboardManager antigo
                var history = _clipboardManager.GetHistory();
                // The manager's items are projected into the model ClipboardItem type, so the rest
                // of the method handles one type whatever the source.
                items = history.Items.Select(x => new OCRNotesTray.Models.ClipboardItem
                {
                    Content = x.Content,
                    Timestamp = x.Timestamp,
                    Source = x.Source,
                    Type = x.Type
                }).OrderByDescending(x => x.Timestamp).ToList();
            }
            else
            {
                // Nenhum sistema disponível
                items = new List<OCRNotesTray.Models.ClipboardItem>();
            }
            
            foreach (var item in items)
            {
                // Only the time of day is shown, so entries from different days with the same time
                // look alike in this column.
                var listItem = new ListViewItem(item.Timestamp.ToString("HH:mm:ss"));
                listItem.SubItems.Add(item.Source);
                // Content longer than 50 characters is cut to its first 47 plus "...", giving
                // exactly 50. For example, 60 characters display as 47 + "...", while exactly 50
                // are shown unchanged.
                listItem.SubItems.Add(item.Content.Length > 50 ? item.Content.Substring(0, 47) + "..." : item.Content);
                // Length counts UTF-16 code units, so some emoji and other surrogate pairs count
                // as two.
                listItem.SubItems.Add($"{item.Content.Length} chars");
                
                // Determinar sourceType
                string sourceType = "Other";
                // Android is tested first, so a source containing both words becomes "Android".
                // The string Contains check is case-sensitive, so "android" falls through to
                // "Other".
                if (item.Source.Contains("Android"))
                    sourceType = "Android";
                else if (item.Source.Contains("Windows"))
                    sourceType = "Windows";
                
                // Every row gets this Tag, and the selection, button and draw handlers cast it
                // back without checking. Rows must never be added without it.
                listItem.Tag = new ClipboardEntry
                {
                    Timestamp = item.Timestamp,
                    Source = item.Source,
                    Content = item.Content,
                    Size = item.Content.Length,
                    SourceType = sourceType
                };
                
                listViewHistory.Items.Add(listItem);
            }
            
            UpdateStatus($"📊 {items.Count} itens no histórico");
            
            // Reaplicar tema após popular itens (para aplicar cores baseadas em origem)
            if (_applicationController != null)
            {
                // Theming runs again after the rows exist so that the newly added items are
                // covered as well.
                _applicationController.ThemeManager.ApplyTheme(this);
            }
        }
        
        /// <summary>
        /// Keeps the preview and buttons consistent with the selection. With one item, the preview
        /// and all three actions apply to it. With several, only removal stays enabled, since send
        /// and copy act on a single entry. With none, the preview is cleared and the three actions
        /// are disabled.
        /// </summary>
        private void ListViewHistory_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listViewHistory.SelectedItems.Count > 0)
            {
                // Para múltiplos itens, mostrar apenas do primeiro
                var selectedEntry = (ClipboardEntry)listViewHistory.SelectedItems[0].Tag;
                // The full content is written first and is replaced by a placeholder below when
                // more than one row is selected.
                txtPreview.Text = selectedEntry.Content;
                btnSendToAndroid.Enabled = true;
                btnCopyToClipboard.Enabled = true;
                btnRemoveSelected.Enabled = true; // Habilitar botão de remoção
                
                if (listViewHistory.SelectedItems.Count == 1)
                {
                    UpdateStatus($"📋 Selecionado: {selectedEntry.Source} - {selectedEntry.Content.Length} caracteres");
                }
                else
                {
                    UpdateStatus($"📋 {listViewHistory.SelectedItems.Count} itens selecionados");
                    txtPreview.Text = "[Múltiplos itens selecionados]";
                    btnSendToAndroid.Enabled = false; // Desabilitar para múltiplos itens
                    btnCopyToClipboard.Enabled = false;
                }
            }
            else
            {
                txtPreview.Clear();
                btnSendToAndroid.Enabled = false;
                btnCopyToClipboard.Enabled = false;
                btnRemoveSelected.Enabled = false; // Desabilitar botão de remoção
                UpdateStatus("📊 Nenhum item selecionado");
            }
        }
        
        /// <summary>
        /// The handler is async void, so the try block is what keeps failures from the awaited send
        /// from escaping the click handler. After the await, the code continues on the UI thread
        /// that raised the click.
        /// </summary>
        private async void BtnSendToAndroid_Click(object sender, EventArgs e)
        {
            if (listViewHistory.SelectedItems.Count > 0)
            {
                // Only the first selected entry is sent. The button is disabled for
                // multi-selection, so normally this is the only one.
                var selectedEntry = (ClipboardEntry)listViewHistory.SelectedItems[0].Tag;
                try
                {
                    bool success = false;
                    
                    // Usar o ApplicationController se disponível (novo sistema)
                    if (_applicationController != null)
                    {
                        Console.WriteLine("🔄 Usando ApplicationController para enviar para Android");
                        success = await _applicationController.SendNoteToAndroidAsync(selectedEntry.Content);
                    }
                    // Fallback para o ClipboardManager (sistema antigo)
                    else if (_clipboardManager != null)
                    {
                        Console.WriteLine("🔄 Usando ClipboardManager para enviar para Android");
                        // This call's outcome isn't read: success is set true whenever it returns
                        // without throwing.
                        _clipboardManager.SendToAndroid(selectedEntry.Content);
                        success = true;
                    }
                    else
                    {
                        Console.WriteLine("❌ Nenhum controlador disponível para envio");
                        MessageBox.Show("❌ Nenhum controlador disponível para envio", "Erro", 
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    
                    if (success)
                    {
                        // The confirmation shows at most the first 100 characters. Math.Min keeps
                        // Substring within range for shorter content.
                        MessageBox.Show($"📱 Enviado para Android:\n\n{selectedEntry.Content.Substring(0, Math.Min(100, selectedEntry.Content.Length))}...", 
                            "Sucesso", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // Atualizar histórico (antes do status: a recarga escreve a contagem de itens)
                        LoadClipboardHistory();
                        UpdateStatus("✅ Enviado para Android com sucesso!");
                    }
                    else
                    {
                        // A false result from the controller only updates the status and explains
                        // likely connection causes. It doesn't reload the list.
                        UpdateStatus("❌ Falha ao enviar para Android - Verifique a conexão");
                        MessageBox.Show("❌ Falha ao enviar para Android\n\nVerifique se:\n• O dispositivo Android está conectado\n• O app Ralsaro Notes está aberto no Android\n• Ambos estão na mesma rede WiFi", 
                            "Erro de Conexão", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"❌ Exception em BtnSendToAndroid_Click: {ex.Message}");
                    Console.WriteLine($"❌ StackTrace: {ex.StackTrace}");
                    MessageBox.Show($"❌ Erro ao enviar para Android:\n{ex.Message}", 
                        "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    UpdateStatus("❌ Falha ao enviar para Android - Verifique a conexão");
                }
            }
        }
        
        /// <summary>
        /// Copies the first selected entry's full content, not the truncated list text. Failures
        /// from Clipboard.SetText are reported in a message box and leave the status unchanged.
        /// </summary>
        private void BtnCopyToClipboard_Click(object sender, EventArgs e)
        {
            if (listViewHistory.SelectedItems.Count > 0)
            {
                var selectedEntry = (ClipboardEntry)listViewHistory.SelectedItems[0].Tag;
                try
                {
                    Clipboard.SetText(selectedEntry.Content);
                    UpdateStatus("📋 Copiado para clipboard do Windows!");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"❌ Erro ao copiar:\n{ex.Message}", 
                        "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        
        private void BtnClear_Click(object sender, EventArgs e)
        {
            ConfirmationResult result;

            // With a controller, the confirmation goes through ConfirmationDialog with the
            // controller's settings. Otherwise a plain Yes/No box is wrapped in a
            // ConfirmationResult so that both paths are checked the same way below.
            if (_applicationController != null)
            {
                // Usar ConfirmationDialog diretamente (sem dupla confirmação)
                result = ConfirmationDialog.ShowConfirmation(
                    "Confirmar Limpeza",
                    "🗑️ Limpar todo o histórico de clipboard?\n\nEsta ação não pode ser desfeita.",
                    MessageBoxIcon.Question,
                    ConfirmationType.ClearHistory,
                    _applicationController.Settings
                );
            }
            else
            {
                // Fallback para MessageBox padrão
                var dialogResult = MessageBox.Show("🗑️ Limpar todo o histórico de clipboard?\n\nEsta ação não pode ser desfeita.",
                    "Confirmar Limpeza",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                result = new ConfirmationResult
                {
                    Result = dialogResult,
                    DontShowAgain = false
                };
            }

            // Only an explicit Yes proceeds. DontShowAgain is not read in this form.
            if (result.Result == DialogResult.Yes)
            {
                // Usar o sistema unificado via ApplicationController
                if (_applicationController != null)
                {
                    Console.WriteLine("🔄 Usando ApplicationController para limpar histórico");
                    _applicationController.ClearClipboardHistory();
                }
                else if (_clipboardManager != null)
                {
                    Console.WriteLine("🔄 Usando ClipboardManager para limpar histórico");
                    _clipboardManager.ClearHistory();
                }
                else
                {
                    Console.WriteLine("❌ Nenhum controlador disponível para limpar histórico");
                }
                
                // The list is reloaded even when no source was available, so it reflects whatever
                // the source holds now. The status line is then set after the reload's count
                // message.
                LoadClipboardHistory();
                txtPreview.Clear();
                btnSendToAndroid.Enabled = false;
                btnCopyToClipboard.Enabled = false;
                UpdateStatus("🗑️ Histórico limpo");
            }
        }
        
        /// <summary>
        /// Removes every selected entry after a confirmation. Removal by item needs the controller.
        /// In manager-only mode a warning is shown and nothing is removed or reloaded.
        /// </summary>
        private void BtnRemoveSelected_Click(object sender, EventArgs e)
        {
            if (listViewHistory.SelectedItems.Count == 0)
            {
                MessageBox.Show("📋 Selecione um ou mais itens para remover.", 
                    "Nenhum Item Selecionado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            // The count is captured now because LoadClipboardHistory later clears the list and its
            // selection.
            int selectedCount = listViewHistory.SelectedItems.Count;
            ConfirmationResult confirmResult;

            if (_applicationController != null)
            {
                // Usar ConfirmationDialog diretamente (sem dupla confirmação)
                confirmResult = ConfirmationDialog.ShowConfirmation(
                    "Confirmar Remoção",
                    $"🗑️ Remover {selectedCount} item(s) selecionado(s) do histórico?\n\nEsta ação não pode ser desfeita.",
                    MessageBoxIcon.Question,
                    ConfirmationType.RemoveHistoryItems,
                    _applicationController.Settings
                );
            }
            else
            {
                // Fallback para MessageBox padrão
                var dialogResult = MessageBox.Show($"🗑️ Remover {selectedCount} item(s) selecionado(s) do histórico?\n\nEsta ação não pode ser desfeita.", 
                    "Confirmar Remoção", 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                confirmResult = new ConfirmationResult
                {
                    Result = dialogResult,
                    DontShowAgain = false
                };
            }

            if (confirmResult.Result == DialogResult.Yes)
            {
                try
                {
                    // Criar lista dos itens a serem removidos
                    var itemsToRemove = new List<ClipboardEntry>();
                    // Entries are copied out of the live SelectedItems collection first, so the
                    // removal loop doesn't depend on rows that a reload during the loop would
                    // discard.
                    foreach (ListViewItem item in listViewHistory.SelectedItems)
                    {
                        itemsToRemove.Add((ClipboardEntry)item.Tag);
                    }
                    
                    // Remover usando ApplicationController
                    if (_applicationController != null)
                    {
                        foreach (var entry in itemsToRemove)
                        {
                            // Each entry is identified to the controller only by its Timestamp and
                            // Content pair, since the entry keeps no other key.
                            _applicationController.RemoveClipboardHistoryItem(entry.Timestamp, entry.Content);
                        }
                    }
                    else if (_clipboardManager != null)
                    {
                        // Compatibilidade com sistema antigo
                        MessageBox.Show("❌ Remoção seletiva não suportada no modo de compatibilidade.", 
                            "Funcionalidade Limitada", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    
                    // Atualizar interface
                    LoadClipboardHistory();
                    txtPreview.Clear();
                    btnSendToAndroid.Enabled = false;
                    btnCopyToClipboard.Enabled = false;
                    btnRemoveSelected.Enabled = false;
                    
                    UpdateStatus($"🗑️ {selectedCount} item(s) removido(s) do histórico");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"❌ Erro ao remover itens:\n{ex.Message}", 
                        "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        
        /// <summary>
        /// Picks the label color from the message's leading symbol. "❌" maps to the error color and
        /// "✅" to the primary color (red and green without a controller). Any other prefix, such as
        /// "📊" or "📋", gets the neutral color.
        /// </summary>
        private void UpdateStatus(string message)
        {
            lblStatus.Text = message;
            // Aplicar cor baseada na mensagem usando tema atual
            if (_applicationController != null)
            {
                // GetLegacyTheme is read on every call, so a theme change is reflected the next
                // time the status is updated.
                var theme = _applicationController.ThemeManager.GetLegacyTheme();
                lblStatus.ForeColor = message.StartsWith("❌") ? theme.Error :
                                     message.StartsWith("✅") ? theme.Primary :
                                     theme.OnSurface;
            }
            else
            {
                lblStatus.ForeColor = message.StartsWith("❌") ? Color.Red :
                                     message.StartsWith("✅") ? Color.Green :
                                     Color.DarkBlue;
            }
        }

        /// <summary>
        /// The history event may be raised on a non-UI thread. Invoke marshals the reload onto the
        /// UI thread and blocks the raising thread until it finishes.
        /// </summary>
        private void HandleClipboardHistoryUpdated()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(LoadClipboardHistory));
            }
            else
            {
                LoadClipboardHistory();
            }
        }

        /// <summary>
        /// Reapplies the current theme on the UI thread. The null check also runs inside the
        /// marshalled delegate, since that is where the controller is used.
        /// </summary>
        private void HandleThemeChanged()
        {
            // Aplicar tema quando mudado
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => {
                    if (_applicationController != null)
                    {
                        _applicationController.ThemeManager.ApplyTheme(this);
                        Console.WriteLine("🎨 ClipboardHistoryForm: Tema atualizado");
                    }
                }));
            }
            else
            {
                if (_applicationController != null)
                {
                    _applicationController.ThemeManager.ApplyTheme(this);
                    Console.WriteLine("🎨 ClipboardHistoryForm: Tema atualizado");
                }
            }
        }

        // Métodos para owner draw do ListView
        private void ListViewHistory_DrawColumnHeader(object? sender, DrawListViewColumnHeaderEventArgs e)
        {
            try
            {
                if (_applicationController == null)
                {
                    Console.WriteLine("❌ DrawColumnHeader: _applicationController is null.");
                    e.DrawDefault = true;
                    return;
                }

                var colors = _applicationController.ThemeManager.CurrentTheme.Configuration.Colors;
                using (var brush = new SolidBrush(colors.SurfaceVariant))
                {
                    e.Graphics.FillRectangle(brush, e.Bounds);
                }
                TextRenderer.DrawText(e.Graphics, e.Header.Text, e.Font, e.Bounds, colors.OnSurfaceVariant, TextFormatFlags.VerticalCenter);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Error in DrawColumnHeader: {ex.Message}");
                e.DrawDefault = true;
            }
        }

        /// <summary>
        /// Paints each cell. Selection colors take priority; otherwise Android entries get a tinted
        /// background and all others use the list background. As with headers, a missing controller
        /// or an exception falls back to default drawing.
        /// </summary>
        private void ListViewHistory_DrawSubItem(object? sender, DrawListViewSubItemEventArgs e)
        {
            try
            {
                if (_applicationController == null)
                {
                    Console.WriteLine("❌ DrawSubItem: _applicationController is null.");
                    e.DrawDefault = true;
                    return;
                }

                var colors = _applicationController.ThemeManager.CurrentTheme.Configuration.Colors;
                
                Color bgColor;
                Color textColor;

                if (e.Item.Selected)
                {
                    bgColor = colors.MenuHover;
                    textColor = colors.MenuHoverText;
                }
                else
                {
                    // This cast relies on the Tag that LoadClipboardHistory sets on every row.
                    var entry = (ClipboardEntry)e.Item.Tag;
                    if (entry.SourceType == "Android")
                    {
                        // An alpha of 50 out of 255 makes the primary color mostly transparent, so
                        // it blends with what is already painted instead of fully covering it.
                        bgColor = Color.FromArgb(50, colors.Primary);
                    }
                    else
                    {
                        bgColor = colors.ListViewBackground;
                    }
                    textColor = colors.ListViewForeground;
                }

                using (var brush = new SolidBrush(bgColor))
                {
                    e.Graphics.FillRectangle(brush, e.Bounds);
                }
                TextRenderer.DrawText(e.Graphics, e.SubItem.Text, e.SubItem.Font, e.Bounds, textColor, TextFormatFlags.VerticalCenter);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Error in DrawSubItem: {ex.Message}");
                e.DrawDefault = true;
            }
        }

        private void ListViewHistory_DrawItem(object? sender, DrawListViewItemEventArgs e)
        {
            // This event is now handled by DrawSubItem
            e.DrawDefault = false;
        }
    }
    
    /// <summary>
    /// View data kept in each list row's Tag. Size is set to Content.Length, and SourceType is one
    /// of "Android", "Windows" or "Other" as chosen in LoadClipboardHistory. The draw handler
    /// checks only for "Android".
    /// </summary>
    public class ClipboardEntry
    {
        public DateTime Timestamp { get; set; }
        public string Source { get; set; } = "";
        public string Content { get; set; } = "";
        public int Size { get; set; }
        public string SourceType { get; set; } = "";
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using OCRNotesTray.Models;

namespace OCRNotesTray.Forms
{
    /// <summary>
    /// Barra lateral para mostrar lista das últimas capturas
    /// </summary>
    public class CapturesSidebarForm : Form
    {
        /// <summary>
        /// Holds a private copy of the list given to UpdateCaptures, so later changes by the caller
        /// do not affect the displayed thumbnails.
        /// </summary>
        private List<ScreenCapture> _captures = new List<ScreenCapture>();
        private FlowLayoutPanel _thumbnailPanel = null!;
        
        // Configurações da barra lateral
        private const int SIDEBAR_WIDTH = 80;
        private const int THUMBNAIL_SIZE = 60;
        private const int THUMBNAIL_MARGIN = 5;
        
        // Eventos
        public event Action<ScreenCapture>? OnCaptureClicked;
        public event Action<ScreenCapture>? OnCaptureDoubleClicked;

        public CapturesSidebarForm()
        {
            InitializeSidebar();
            SetupThumbnailPanel();
            SetupEventHandlers();
            
            Console.WriteLine("📸 CapturesSidebarForm: Barra lateral de capturas criada");
        }

        private void InitializeSidebar()
        {
            // Configurar form da barra lateral
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            
            // Usar Multi-Monitor Helper para obter a área de trabalho
            var screenBounds = Services.MultiMonitorHelper.GetWorkingAreaForWindow(this);
            
            // Posicionar no canto superior esquerdo da área de trabalho
            Location = screenBounds.Location;
            // Width is fixed at 80, which fits a 70-pixel panel plus margins; height follows the
            // working area of the monitor holding this form.
            Size = new Size(SIDEBAR_WIDTH, screenBounds.Height);
            
            // Estilo escuro
            BackColor = Color.FromArgb(40, 40, 40);
            
            AutoScroll = false;
            
            Console.WriteLine($"📸 CapturesSidebarForm: Configurada {SIDEBAR_WIDTH}px x {screenBounds.Height}px");
        }

        private void SetupThumbnailPanel()
        {
            _thumbnailPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                Padding = new Padding(THUMBNAIL_MARGIN),
                BackColor = Color.Transparent
            };

            Controls.Add(_thumbnailPanel);
            
            Console.WriteLine("📸 CapturesSidebarForm: Painel de miniaturas configurado");
        }

        private void SetupEventHandlers()
        {
            // Eventos da janela
            MouseDown += OnMouseDown;
            
            // Monitorar mudanças de configuração de display
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        }

        /// <summary>
        /// Atualiza lista de capturas na barra lateral
        /// </summary>
        public void UpdateCaptures(List<ScreenCapture> captures)
        {
            // A null argument clears the bar instead of throwing.
            _captures = captures?.ToList() ?? new List<ScreenCapture>();
            RefreshThumbnails();
            
            Console.WriteLine($"📸 CapturesSidebarForm: {_captures.Count} capturas carregadas");
        }

        /// <summary>
        /// Atualiza as miniaturas na barra lateral
        /// </summary>
        private void RefreshThumbnails()
        {
            // Layout is suspended while up to 20 panels are added, so the panel arranges them once
            // at ResumeLayout.
            _thumbnailPanel.SuspendLayout();
            // Clear removes the old panels; disposing them right after also releases their tooltips,
            // fonts and the thumbnails made only for them.
            var oldThumbnails = _thumbnailPanel.Controls.Cast<Control>().ToList();
            _thumbnailPanel.Controls.Clear();
            oldThumbnails.ForEach(old => old.Dispose());

            // Mostrar apenas as primeiras 20 capturas
            var recentCaptures = _captures.Take(20);

            foreach (var capture in recentCaptures)
            {
                var thumbnail = CreateThumbnail(capture);
                // A capture whose thumbnail creation throws is skipped and the rest still appear.
                if (thumbnail != null)
                {
                    _thumbnailPanel.Controls.Add(thumbnail);
                }
            }

            _thumbnailPanel.ResumeLayout();
        }

        /// <summary>
        /// Cria controle de miniatura para uma captura
        /// </summary>
        private Control? CreateThumbnail(ScreenCapture capture)
        {
            try
            {
                // Painel contendor
                var panel = new Panel
                {
                    Size = new Size(THUMBNAIL_SIZE + 10, THUMBNAIL_SIZE + 10),
                    Margin = new Padding(THUMBNAIL_MARGIN),
                    BackColor = Color.FromArgb(60, 60, 60),
                    Cursor = Cursors.Hand,
                    Tag = capture
                };

                // Obter miniatura da captura
                var thumbnailImage = capture.GetThumbnail(THUMBNAIL_SIZE, THUMBNAIL_SIZE);
                
                // When GetThumbnail returns null a camera glyph label is shown instead; it carries
                // the same Tag and click handlers, so the events still fire.
                if (thumbnailImage != null)
                {
                    // PictureBox para a miniatura
                    var pictureBox = new PictureBox
                    {
                        Size = new Size(THUMBNAIL_SIZE, THUMBNAIL_SIZE),
                        Location = new Point(5, 5),
                        SizeMode = PictureBoxSizeMode.Zoom,
                        Image = thumbnailImage,
                        Tag = capture
                    };

                    // Event handlers
                    pictureBox.Click += OnThumbnailClick;
                    // A double-click also raises Click first, so subscribers to OnCaptureClicked
                    // also run on every double-click.
                    pictureBox.DoubleClick += OnThumbnailDoubleClick;

                    panel.Controls.Add(pictureBox);
                }
                else
                {
                    // Fallback: ícone ou texto
                    var label = new Label
                    {
                        Text = "📷",
                        Font = new Font("Segoe UI", 16),
                        ForeColor = Color.White,
                        BackColor = Color.Transparent,
                        TextAlign = ContentAlignment.MiddleCenter,
                        Dock = DockStyle.Fill,
                        Tag = capture
                    };

                    label.Click += OnThumbnailClick;
                    label.DoubleClick += OnThumbnailDoubleClick;
                    label.Disposed += (s, e) => label.Font.Dispose();
                    
                    panel.Controls.Add(label);
                }

                // Tooltip com informações
                var toolTip = new ToolTip();
                // The tooltip is attached to the outer panel and to the picture box or label
                // filling it, which is the one that receives the hover.
                var info = $"{capture.Width}x{capture.Height}\n{capture.Timestamp:dd/MM HH:mm}";
                toolTip.SetToolTip(panel, info);
                toolTip.SetToolTip(panel.Controls[0], info);
                // Descartar a dica com o painel, e a miniatura se não for a guardada na captura
                panel.Disposed += (s, e) =>
                {
                    toolTip.Dispose();
                    if (thumbnailImage != capture.Thumbnail) thumbnailImage?.Dispose();
                };

                return panel;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao criar miniatura: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Handler para clique na miniatura
        /// </summary>
        private void OnThumbnailClick(object? sender, EventArgs e)
        {
            // Both handlers find the capture through the sender's Tag, so every clickable child
            // must carry the capture in Tag.
            if (sender is Control control && control.Tag is ScreenCapture capture)
            {
                OnCaptureClicked?.Invoke(capture);
                Console.WriteLine($"📸 Miniatura clicada: {capture.Width}x{capture.Height}");
            }
        }

        /// <summary>
        /// Handler para duplo-clique na miniatura
        /// </summary>
        private void OnThumbnailDoubleClick(object? sender, EventArgs e)
        {
            if (sender is Control control && control.Tag is ScreenCapture capture)
            {
                OnCaptureDoubleClicked?.Invoke(capture);
                Console.WriteLine($"📸 Miniatura duplo-clique: {capture.Width}x{capture.Height}");
            }
        }

        /// <summary>
        /// Handler para clique na barra lateral
        /// </summary>
        private void OnMouseDown(object? sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Reposiciona a barra lateral quando mudarem as configurações de display
        /// </summary>
        private void OnDisplaySettingsChanged(object? sender, EventArgs e)
        {
            // Usar Invoke para thread safety
            if (InvokeRequired)
            {
                // DisplaySettingsChanged may arrive on a thread other than the UI thread, so the
                // handler calls itself again on the UI thread.
                Invoke(new EventHandler(OnDisplaySettingsChanged), new object[] { sender!, e });
                return;
            }

            var screenBounds = Services.MultiMonitorHelper.GetWorkingAreaForWindow(this);
            Location = screenBounds.Location;
            // The bar goes back to the working area's top-left corner and takes its height; the
            // width stays fixed.
            Height = screenBounds.Height;
        }

        /// <summary>
        /// Mostra/oculta barra lateral
        /// </summary>
        public void ToggleVisible()
        {
            Visible = !Visible;
            Console.WriteLine($"📸 CapturesSidebarForm: Visibilidade = {Visible}");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cleanup
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
                
                // Dispose das imagens das miniaturas
                foreach (Control control in _thumbnailPanel.Controls)
                {
                    if (control is Panel panel)
                    {
                        foreach (Control innerControl in panel.Controls)
                        {
                            // Only picture box images are disposed here; the controls themselves,
                            // with their tooltips, are disposed by base.Dispose through the control tree.
                            if (innerControl is PictureBox pb && pb.Image != null)
                            {
                                pb.Image.Dispose();
                            }
                        }
                    }
                }
            }
            base.Dispose(disposing);
            Console.WriteLine("📸 CapturesSidebarForm: Disposed");
        }
    }
}

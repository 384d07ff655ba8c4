/*
 * A dialog that shows a QR code built by QRCodeService from a ConnectionInfo, prints the
 * connection details beneath it and lets the user copy them to the clipboard. The constructor
 * builds the controls and renders the code. Only then does it start a one-second countdown that
 * closes the dialog when time runs out. The countdown rewrites the fourth line of the details
 * label, so GenerateAndDisplayQRCode and the timer both rely on that label's line order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OCRNotesTray.Models;

namespace OCRNotesTray.Services;

public class QRCodeForm : Form
{
    private readonly QRCodeService _qrCodeService;
    private readonly ConnectionInfo _connectionInfo;
    private PictureBox _qrPictureBox;
    private Label _instructionLabel;
    private Label _detailsLabel;
    private Button _copyButton;
    private Button _closeButton;
    /// <summary>
    /// Assigned only in StartTimeoutTimer, which is skipped when QR generation failed; this is why
    /// OnFormClosed uses null-conditional calls.
    /// </summary>
    private System.Windows.Forms.Timer _timeoutTimer = null!;
    /// <summary>
    /// Seconds left, decremented once per tick from 300 (shown as 5 minutes) down to 0.
    /// </summary>
    private int _timeoutSeconds = 300; // 5 minutos

    public QRCodeForm(QRCodeService qrCodeService, ConnectionInfo connectionInfo)
    {
        _qrCodeService = qrCodeService;
        _connectionInfo = connectionInfo;
        
        InitializeComponent();
        GenerateAndDisplayQRCode();
        // Se a geração falhou, Close já descartou o formulário: sem contagem de tempo
        if (!IsDisposed)
            StartTimeoutTimer();
    }

    private void InitializeComponent()
    {
        this.SuspendLayout();
        
        // Configurações do formulário
        this.Text = "Conectar Dispositivo Android";
        this.Size = new Size(450, 600);
        this.StartPosition = FormStartPosition.CenterScreen;
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        
        // Instructions label
        _instructionLabel = new Label
        {
            Text = "📱 Escaneie este QR Code com o app Ralsaro Notes no Android:",
            Location = new Point(20, 20),
            Size = new Size(400, 40),
            Font = new Font("Segoe UI", 10F, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleCenter
        };
        this.Controls.Add(_instructionLabel);

        // QR Code PictureBox
        _qrPictureBox = new PictureBox
        {
            Location = new Point(75, 70),
            Size = new Size(300, 300),
            SizeMode = PictureBoxSizeMode.StretchImage,
            BorderStyle = BorderStyle.FixedSingle
        };
        this.Controls.Add(_qrPictureBox);

        // Details label
        _detailsLabel = new Label
        {
            Location = new Point(20, 380),
            Size = new Size(400, 80),
            Font = new Font("Segoe UI", 9F),
            TextAlign = ContentAlignment.TopCenter
        };
        this.Controls.Add(_detailsLabel);

        // Copy button
        _copyButton = new Button
        {
            Text = "📋 Copiar Dados de Conexão",
            Location = new Point(20, 470),
            Size = new Size(180, 35),
            Font = new Font("Segoe UI", 9F),
            FlatStyle = FlatStyle.Flat
        };
        _copyButton.Click += CopyButton_Click;
        this.Controls.Add(_copyButton);

        // Close button  
        _closeButton = new Button
        {
            Text = "❌ Fechar",
            Location = new Point(250, 470),
            Size = new Size(180, 35),
            Font = new Font("Segoe UI", 9F),
            FlatStyle = FlatStyle.Flat
        };
        _closeButton.Click += (s, e) => Close();
        this.Controls.Add(_closeButton);

        this.ResumeLayout(false);
    }

    private void GenerateAndDisplayQRCode()
    {
        try
        {
            // Debug detalhado antes de gerar
            Console.WriteLine($"🔍 Debug QRCode - Iniciando geração...");
            Console.WriteLine($"🔍 ServerIP: '{_connectionInfo.ServerIP}' (Length: {_connectionInfo.ServerIP?.Length ?? 0})");
            Console.WriteLine($"🔍 Port: {_connectionInfo.Port}");
            Console.WriteLine($"🔍 SessionId: '{_connectionInfo.SessionId}' (Length: {_connectionInfo.SessionId?.Length ?? 0})");
            
            // Gerar QR Code
            var qrBitmap = _qrCodeService.GenerateQRCode(_connectionInfo);
            _qrPictureBox.Image = qrBitmap;
            
            Console.WriteLine($"✅ QR Code gerado com sucesso!");
            
            // Atualizar detalhes
            var displaySessionId = string.IsNullOrEmpty(_connectionInfo.SessionId) 
                ? "Não necessário (QR simplificado)" 
                : (_connectionInfo.SessionId.Length > 8 ? _connectionInfo.SessionId.Substring(0, 8) + "..." : _connectionInfo.SessionId);
            
            var serverIP = _connectionInfo.ServerIP ?? "N/A";
            // Exactly four lines. The timer replaces index 3 with the remaining time, so adding or
            // reordering lines changes which one gets overwritten.
            _detailsLabel.Text = $"🌐 IP: {serverIP}\n" +
                               $"🔌 Porta: {_connectionInfo.Port}\n" +
                               $"🔑 Sessão: {displaySessionId}\n" +
                               $"⏱️ Tempo limite: {_timeoutSeconds / 60} minutos";
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Erro ao gerar QR Code: {ex.Message}", "Erro", 
                          MessageBoxButtons.OK, MessageBoxIcon.Error);
            Close();
        }
    }

    private void CopyButton_Click(object? sender, EventArgs e)
    {
        try
        {
            var displaySessionId = string.IsNullOrEmpty(_connectionInfo.SessionId) 
                ? "Não necessário (QR simplificado)" 
                : _connectionInfo.SessionId;
            
            var serverIP = _connectionInfo.ServerIP ?? "N/A";
            var connectionText = $"IP: {serverIP}\n" +
                               $"Porta: {_connectionInfo.Port}\n" +
                               $"Sessão: {displaySessionId}\n" +
                               $"Conexão: Simplificada (sem criptografia)";
                               
            Clipboard.SetText(connectionText);
            
            // Feedback visual
            _copyButton.Text = "✅ Copiado!";
            // A one-shot 2-second timer restores the button caption, then stops and disposes
            // itself on its first tick.
            var resetTimer = new System.Windows.Forms.Timer { Interval = 2000 };
            resetTimer.Tick += (s, args) =>
            {
                _copyButton.Text = "📋 Copiar Dados de Conexão";
                resetTimer.Stop();
                resetTimer.Dispose();
            };
            resetTimer.Start();
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Erro ao copiar: {ex.Message}", "Erro", 
                          MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private void StartTimeoutTimer()
    {
        _timeoutTimer = new System.Windows.Forms.Timer
        {
            Interval = 1000 // Atualizar a cada segundo
        };
        _timeoutTimer.Tick += (s, e) =>
        {
            _timeoutSeconds--;
            
            // On reaching zero, the timer stops before the message box appears, so no further
            // ticks run while the box is open; then the form closes.
            if (_timeoutSeconds <= 0)
            {
                _timeoutTimer.Stop();
                MessageBox.Show("Tempo limite esgotado. Tente novamente.", "Timeout", 
                              MessageBoxButtons.OK, MessageBoxIcon.Information);
                Close();
                return;
            }
            
            // Atualizar display do tempo
            try
            {
                if (_detailsLabel?.Text != null)
                {
                    var lines = _detailsLabel.Text.Split('\n');
                    if (lines.Length >= 4)
                    {
                        // With 299 seconds left this shows 04:59. The line is rewritten only if
                        // the label still has at least four lines.
                        lines[3] = $"⏱️ Tempo restante: {_timeoutSeconds / 60:D2}:{_timeoutSeconds % 60:D2}";
                        _detailsLabel.Text = string.Join("\n", lines);
                    }
                }
            }
            catch (Exception ex)
            {
                // Ignorar erros de atualização da UI durante timer
                System.Console.WriteLine($"Erro ao atualizar timer: {ex.Message}");
            }
        };
        _timeoutTimer.Start();
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        _timeoutTimer?.Stop();
        _timeoutTimer?.Dispose();
        // The form disposes the QR bitmap it was given, along with the countdown timer.
        _qrPictureBox?.Image?.Dispose();
        base.OnFormClosed(e);
    }
}

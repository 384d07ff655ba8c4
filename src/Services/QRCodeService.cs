using QRCoder;
using System.Drawing;
using OCRNotesTray.Models;
using System.Drawing.Imaging;
using System.Text.Json;
using System.Windows.Forms;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Serviço responsável por gerar e decodificar QR Codes para conexão PC-Android
    /// </summary>
    public class QRCodeService
    {
        /// <summary>
        /// Only the most recently shown form is kept; CloseQRCode acts on that one.
        /// </summary>
        private Form? _currentQRForm;
        /// <summary>
        /// Gera um QR Code com as informações de conexão
        /// </summary>
        /// <param name="connectionInfo">Informações de conexão</param>
        /// <returns>Imagem do QR Code</returns>
        public Bitmap GenerateQRCode(ConnectionInfo connectionInfo)
        {
            try
            {
                // Serializa as informações de conexão como JSON SIMPLIFICADO (sem qrCodeData)
                var simpleInfo = new
                {
                    serverIP = connectionInfo.ServerIP,
                    port = connectionInfo.Port,
                    sessionId = connectionInfo.SessionId
                };
                
                // The anonymous type's names are already camelCase, so the naming policy changes
                // nothing here; the phone side reads serverIP, port and sessionId.
                var jsonData = JsonSerializer.Serialize(simpleInfo, new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    WriteIndented = false
                });

                Console.WriteLine($"🔍 JSON do QR Code SIMPLIFICADO:");
                Console.WriteLine(jsonData);
                Console.WriteLine($"📏 Tamanho do JSON: {jsonData.Length} chars");
                
                // Teste: JSON distinto para comparar
                Console.WriteLine($"🧪 TESTE MANUAL - Cole este JSON no Android para testar:");
                Console.WriteLine($"={jsonData}=");

                // Cria o gerador de QR Code
                var qrGenerator = new QRCodeGenerator();
                
                // Cria os dados do QR Code com nível de correção médio
                var qrCodeData = qrGenerator.CreateQrCode(jsonData, QRCodeGenerator.ECCLevel.M);
                
                // Renderiza o QR Code como imagem
                var qrCode = new QRCode(qrCodeData);
                // Ten pixels per module, with the quiet zone drawn, gives the margin scanners need
                // around the code.
                var qrCodeBitmap = qrCode.GetGraphic(
                    pixelsPerModule: 10,
                    darkColor: Color.Black,
                    lightColor: Color.White,
                    drawQuietZones: true
                );

                return qrCodeBitmap;
            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException.
                throw new InvalidOperationException($"Erro ao gerar QR Code: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Decodifica um QR Code para obter as informações de conexão
        /// </summary>
        /// <param name="qrCodeImage">Imagem do QR Code</param>
        /// <returns>Informações de conexão ou null se inválido</returns>
        public ConnectionInfo? DecodeQRCode(Bitmap qrCodeImage)
        {
            try
            {
                // Esta funcionalidade requer uma biblioteca de leitura de QR Code
                // A leitura é feita no lado Android
                throw new NotImplementedException("Decodificação de QR Code ainda não implementada");
            }
            catch (Exception ex)
            {
                // Every call ends here wrapping NotImplementedException, so callers always get
                // InvalidOperationException.
                throw new InvalidOperationException($"Erro ao decodificar QR Code: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Gera uma URL de conexão formatada
        /// </summary>
        /// <param name="connectionInfo">Informações de conexão</param>
        /// <returns>URL formatada para conexão</returns>
        public static string FormatConnectionUrl(ConnectionInfo connectionInfo)
        {
            // The values are inserted without URL encoding, so a session id containing '&' or '='
            // would corrupt the query string.
            return $"ocrnotes://connect?" +
                   $"ip={connectionInfo.ServerIP}&" +
                   $"port={connectionInfo.Port}&" +
                   $"session={connectionInfo.SessionId}";
        }

        /// <summary>
        /// Mostra o QR Code em uma janela
        /// </summary>
        /// <param name="connectionInfo">Informações de conexão</param>
        public void ShowQRCode(ConnectionInfo connectionInfo)
        {
            try
            {
                // The bitmap goes to the PictureBox; it and the form are disposed once the dialog
                // closes.
                using var qrBitmap = GenerateQRCode(connectionInfo);
                
                using var qrForm = _currentQRForm = new Form
                {
                    Text = "QR Code - Escaneie no Android",
                    Size = new Size(400, 450),
                    StartPosition = FormStartPosition.CenterScreen,
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    MaximizeBox = false
                };

                var pictureBox = new PictureBox
                {
                    Image = qrBitmap,
                    SizeMode = PictureBoxSizeMode.Zoom,
                    Size = new Size(350, 350),
                    Location = new Point(25, 25)
                };
                
                var label = new Label
                {
                    Text = $"Servidor: {connectionInfo.ServerIP}:{connectionInfo.Port}",
                    Location = new Point(25, 380),
                    Size = new Size(350, 20),
                    TextAlign = ContentAlignment.MiddleCenter
                };

                _currentQRForm.Controls.Add(pictureBox);
                _currentQRForm.Controls.Add(label);
                // ShowDialog blocks the calling thread until the form closes; CloseQRCode
                // therefore has to be called from another thread.
                _currentQRForm.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(
                    $"Erro ao mostrar QR Code: {ex.Message}",
                    "Erro",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Fecha o QR Code se estiver aberto
        /// </summary>
        public void CloseQRCode()
        {
            try
            {
                // IsDisposed guards against a form the user has already closed, since closing a
                // modal dialog does not clear the field.
                if (_currentQRForm != null && !_currentQRForm.IsDisposed)
                {
                    if (_currentQRForm.InvokeRequired)
                    {
                        // Invoke marshals the call to the thread that created the form, because
                        // controls may only be touched on that thread.
                        _currentQRForm.Invoke(new Action(() => {
                            _currentQRForm.Close();
                            _currentQRForm = null;
                        }));
                    }
                    else
                    {
                        _currentQRForm.Close();
                        _currentQRForm = null;
                    }
                    
                    Console.WriteLine("✅ QR Code fechado após conexão bem-sucedida");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Erro ao fechar QR Code: {ex.Message}");
            }
        }
    }
} 

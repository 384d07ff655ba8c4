using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Tesseract;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Serviço de OCR (Optical Character Recognition) usando Tesseract
    /// Extrai texto de imagens de forma automática ou manual
    /// </summary>
    public class OCRService : IDisposable
    {
        /// <summary>
        /// Stays null when no language data is found or initialization fails; extraction then
        /// reports an error and returns null instead of throwing.
        /// </summary>
        private TesseractEngine? _ocrEngine;
        private readonly SettingsService _settingsService;
        private bool _disposed = false;
        // O motor do Tesseract processa uma imagem por vez: extrações e reinicialização se revezam
        private readonly object _engineLock = new object();

        // Eventos
        public event Action<string>? OnTextExtracted;
        /// <summary>
        /// The exception argument is null for configuration problems such as missing language
        /// files, so handlers must not dereference it.
        /// </summary>
        public event Action<string, Exception>? OnError;

        public OCRService(SettingsService settingsService)
        {
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            // This runs inside the constructor, before any caller can subscribe, so OnError raised
            // here reaches no handler; only the console output records the failure.
            InitializeOCREngine();
        }

        /// <summary>
        /// Inicializa o engine do Tesseract OCR
        /// </summary>
        private void InitializeOCREngine()
        {
            // Every failure is caught here so construction never throws; check IsOCRAvailable to
            // learn the outcome.
            try
            {
                // Caminho para os dados de idioma
                var tessdataPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "OCRNotesTray",
                    "tessdata"
                );

                // Cria o diretório se não existir
                if (!Directory.Exists(tessdataPath))
                {
                    // An empty directory is created so a later language download has a place to
                    // land; the language check that follows still finds nothing.
                    Directory.CreateDirectory(tessdataPath);
                    Console.WriteLine($"📁 OCRService: Diretório tessdata criado: {tessdataPath}");
                }

                // Verifica quais idiomas estão disponíveis
                var availableLanguages = GetAvailableLanguages();
                // With no traineddata files the engine is left null rather than constructed with
                // an empty language list.
                if (availableLanguages.Count == 0)
                {
                    Console.WriteLine("⚠️ OCRService: Nenhum idioma OCR encontrado - será necessário fazer download");
                    OnError?.Invoke("Nenhum idioma OCR instalado. É necessário fazer download dos arquivos de idioma.", null);
                    return;
                }

                // Usa configuração do usuário ou padrão inteligente
                var configuredLanguages = _settingsService.Settings.OCRLanguages ?? GetDefaultLanguages(availableLanguages);
                // Tesseract takes several languages joined by '+', for example "por+eng"; each
                // part must match a traineddata file name.
                var requestedLanguages = configuredLanguages.Split('+');
                // List.Contains is case-sensitive and exact, so "Por" or " eng" counts as missing
                // even if por.traineddata exists.
                var missingLanguages = requestedLanguages.Where(lang => !availableLanguages.Contains(lang)).ToList();

                // Missing languages are dropped instead of failing, so "por+eng" with only
                // eng.traineddata present runs as "eng".
                if (missingLanguages.Any())
                {
                    Console.WriteLine($"⚠️ OCRService: Idiomas faltando: {string.Join(", ", missingLanguages)}");
                    
                    // Tenta usar apenas os idiomas disponíveis
                    configuredLanguages = string.Join("+", requestedLanguages.Where(lang => availableLanguages.Contains(lang)));
                    // Reached when none of the requested languages are installed, for example
                    // "deu" alone with only por and eng present.
                    if (string.IsNullOrEmpty(configuredLanguages))
                    {
                        OnError?.Invoke("Idiomas OCR solicitados não estão instalados. Faça download dos arquivos necessários.", null);
                        return;
                    }
                }

                // Inicializa o engine com os idiomas disponíveis
                _ocrEngine = new TesseractEngine(tessdataPath, configuredLanguages, EngineMode.Default);
                
                // Configurações para melhor performance e qualidade
                // Lista de caracteres vazia: sem restrição, cada idioma instalado reconhece todo o
                // seu alfabeto e os símbolos comuns
                _ocrEngine.SetVariable("tessedit_char_whitelist", "");
                // Keeps runs of spaces between words in the output; CleanExtractedText later
                // collapses them to single spaces anyway.
                _ocrEngine.SetVariable("preserve_interword_spaces", "1");

                Console.WriteLine($"✅ OCRService: Motor Tesseract inicializado com idiomas: {configuredLanguages}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ OCRService: Erro ao inicializar Tesseract: {ex.Message}");
                OnError?.Invoke("Falha ao inicializar OCR. Verifique se os arquivos de idioma estão instalados.", ex);
            }
        }

        /// <summary>
        /// Determina os idiomas padrão baseado nos idiomas disponíveis
        /// </summary>
        private string GetDefaultLanguages(List<string> availableLanguages)
        {
            // Prioriza português e inglês se disponíveis
            if (availableLanguages.Contains("por"))
            {
                // Portuguese is listed first, so Tesseract treats it as the primary language.
                return availableLanguages.Contains("eng") ? "por+eng" : "por";
            }
            
            if (availableLanguages.Contains("eng"))
            {
                // The empty-list case never reaches this method, because the caller returns
                // earlier; First() would throw on an empty list.
                return "eng";
            }
            
            // Usa o primeiro idioma disponível
            return availableLanguages.First();
        }

        /// <summary>
        /// Extrai texto da imagem presente no clipboard
        /// </summary>
        public async Task<string?> ExtractTextFromClipboardAsync()
        {
            // Clipboard access needs an STA thread; calling from an MTA thread throws, and this
            // catch turns that into a null return.
            try
            {
                // Verifica se há imagem no clipboard
                if (!Clipboard.ContainsImage())
                {
                    Console.WriteLine("⚠️ OCRService: Clipboard não contém imagem");
                    return null;
                }

                using var image = Clipboard.GetImage();
                if (image == null)
                {
                    Console.WriteLine("⚠️ OCRService: Falha ao obter imagem do clipboard");
                    // ContainsImage can be true while GetImage still yields null, for example when
                    // the data format cannot be converted.
                    return null;
                }

                Console.WriteLine("🔍 OCRService: Extraindo texto de imagem do clipboard...");
                return await ExtractTextFromImageAsync(image);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ OCRService: Erro ao extrair texto do clipboard: {ex.Message}");
                OnError?.Invoke("Erro no OCR do clipboard", ex);
                return null;
            }
        }

        /// <summary>
        /// Extrai texto de um arquivo de imagem
        /// </summary>
        public async Task<string?> ExtractTextFromFileAsync(string filePath)
        {
            try
            {
                // Throwing here sends the missing-file case through the same catch, so callers see
                // null plus an OnError event.
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException($"Arquivo não encontrado: {filePath}");
                }

                // Image.FromFile keeps the file locked until the image is disposed, which happens
                // when this method exits.
                using var image = Image.FromFile(filePath);
                Console.WriteLine($"🔍 OCRService: Extraindo texto de arquivo: {Path.GetFileName(filePath)}");
                return await ExtractTextFromImageAsync(image);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ OCRService: Erro ao extrair texto do arquivo {filePath}: {ex.Message}");
                OnError?.Invoke($"Erro no OCR do arquivo: {Path.GetFileName(filePath)}", ex);
                return null;
            }
        }

        /// <summary>
        /// Extrai texto de uma imagem genérica
        /// </summary>
        private async Task<string?> ExtractTextFromImageAsync(Image image)
        {
            // Verifica se o motor OCR foi inicializado
            if (_ocrEngine == null)
            {
                // Also reached when initialization failed for a reason other than missing
                // languages; the message does not tell the two apart.
                Console.WriteLine("⚠️ OCRService: Motor OCR não inicializado - idiomas faltantes");
                OnError?.Invoke("Nenhum idioma OCR instalado. É necessário fazer download dos arquivos de idioma.", null);
                return null;
            }
            // Recognition runs on a thread-pool thread; OnTextExtracted is raised from that
            // thread, so UI handlers must marshal back.
            return await Task.Run(() =>
            {
                try
                {
                    // Converte para Bitmap se necessário
                    Bitmap bitmap;
                    if (image is Bitmap bmp)
                    {
                        // No copy is made here, so the using block below disposes the caller's own
                        // bitmap.
                        bitmap = bmp;
                    }
                    else
                    {
                        bitmap = new Bitmap(image);
                    }

                    // Disposes either the caller's image or the copy made above; callers that also
                    // dispose in a using block dispose it twice.
                    using (bitmap)
                    {
                        // Pré-processa a imagem para melhor qualidade de OCR
                        using var processedImage = PreprocessImage(bitmap);
                        
                        // Converte Bitmap para Pix usando stream (método mais confiável)
                        using var memoryStream = new MemoryStream();
                        // Saving to PNG and reloading avoids direct pixel-format conversion
                        // between GDI+ and Leptonica, at the cost of encoding the image.
                        processedImage.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                        // Does not matter for the next step, since ToArray copies the whole buffer
                        // whatever the position is.
                        memoryStream.Position = 0;
                        
                        using var pix = Pix.LoadFromMemory(memoryStream.ToArray());
                        
                        // Executa o OCR
                        string text;
                        lock (_engineLock)
                        {
                            using var page = _ocrEngine.Process(pix);
                            // Trim removes the trailing newlines Tesseract adds, so a page with
                            // only whitespace becomes empty here.
                            text = page.GetText().Trim();
                        }

                        if (string.IsNullOrWhiteSpace(text))
                        {
                            Console.WriteLine("⚠️ OCRService: Nenhum texto detectado na imagem");
                            return null;
                        }

                        // Limpa o texto extraído
                        var cleanedText = CleanExtractedText(text);
                        
                        Console.WriteLine($"✅ OCRService: Texto extraído com sucesso ({cleanedText.Length} caracteres)");
                        // Only the first 100 characters are logged; Math.Min prevents an
                        // out-of-range Substring on shorter text.
                        Console.WriteLine($"📝 OCRService: Preview: {cleanedText.Substring(0, Math.Min(100, cleanedText.Length))}...");
                        
                        OnTextExtracted?.Invoke(cleanedText);
                        return cleanedText;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"❌ OCRService: Erro durante extração: {ex.Message}");
                    // Rethrown so it surfaces through the awaiting public method, whose catch logs
                    // again, raises OnError and returns null.
                    throw;
                }
            });
        }

        /// <summary>
        /// Pré-processa a imagem para melhorar a qualidade do OCR
        /// </summary>
        private Bitmap PreprocessImage(Bitmap originalBitmap)
        {
            // Always returns a new bitmap that the caller must dispose, even when the redraw
            // fails.
            try
            {
                // Cria uma cópia para não modificar a original
                var processedBitmap = new Bitmap(originalBitmap.Width, originalBitmap.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                
                using (var graphics = Graphics.FromImage(processedBitmap))
                {
                    // Configurações de qualidade máxima
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                    // Fundo branco para melhor contraste
                    graphics.Clear(Color.White);
                    // Width and height are given explicitly so GDI+ does not rescale by the source
                    // DPI, keeping a 1:1 copy.
                    graphics.DrawImage(originalBitmap, 0, 0, originalBitmap.Width, originalBitmap.Height);
                }

                return processedBitmap;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"⚠️ OCRService: Erro no pré-processamento, usando imagem original: {ex.Message}");
                // Em caso de erro, retorna uma cópia da imagem original
                return new Bitmap(originalBitmap);
            }
        }

        /// <summary>
        /// Limpa o texto extraído pelo OCR
        /// </summary>
        private string CleanExtractedText(string rawText)
        {
            // Kept for direct calls; the only caller in this file already rejects whitespace-only
            // input.
            if (string.IsNullOrWhiteSpace(rawText))
                return string.Empty;

            // Remove linhas vazias excessivas e espaços desnecessários
            var lines = rawText.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var cleanedLines = new List<string>();

            foreach (var line in lines)
            {
                // Trim runs before the replacements, so a tab or '\r' at the end becomes a
                // trailing space that stays in the line.
                var cleanLine = line.Trim()
                    .Replace('\r', ' ')
                    .Replace('\t', ' ');

                // Remove espaços múltiplos
                while (cleanLine.Contains("  "))
                {
                    // Each pass halves a run of spaces, so a run of 8 becomes 4, then 2, then 1 in
                    // three passes.
                    cleanLine = cleanLine.Replace("  ", " ");
                }

                // Skips lines that held only tabs or carriage returns, so the result never has
                // blank lines.
                if (!string.IsNullOrWhiteSpace(cleanLine))
                {
                    cleanedLines.Add(cleanLine);
                }
            }

            // Junta as linhas com quebra de linha simples
            return string.Join("\n", cleanedLines);
        }

        /// <summary>
        /// Verifica se o OCR está funcionando
        /// </summary>
        public bool IsOCRAvailable()
        {
            return _ocrEngine != null;
        }

        /// <summary>
        /// Obtém a lista de idiomas disponíveis
        /// </summary>
        public List<string> GetAvailableLanguages()
        {
            // Returns an empty list, never null, when the folder is missing or cannot be read.
            var languages = new List<string>();

            try
            {
                var tessdataPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "OCRNotesTray",
                    "tessdata"
                );

                if (Directory.Exists(tessdataPath))
                {
                    var files = Directory.GetFiles(tessdataPath, "*.traineddata");
                    foreach (var file in files)
                    {
                        // The language code is the file name without ".traineddata", for example
                        // "por.traineddata" gives "por".
                        var lang = Path.GetFileNameWithoutExtension(file);
                        languages.Add(lang);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"⚠️ OCRService: Erro ao listar idiomas: {ex.Message}");
            }

            return languages;
        }

        /// <summary>
        /// Reinicializa o motor OCR (útil após downloads de idiomas)
        /// </summary>
        public void ReinitializeOCR()
        {
            try
            {
                // The old engine is disposed before a new one is built, so a failed
                // re-initialization leaves OCR unavailable instead of keeping the previous
                // languages.
                lock (_engineLock)
                {
                    _ocrEngine?.Dispose();
                    _ocrEngine = null;
                    // The configured languages are read again here, so changes to OCRLanguages
                    // take effect only after this call.
                    InitializeOCREngine();
                }
                Console.WriteLine("🔄 OCRService: Motor OCR reinicializado");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ OCRService: Erro ao reinicializar OCR: {ex.Message}");
                OnError?.Invoke("Erro ao reinicializar OCR", ex);
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // The engine is not set to null, so IsOCRAvailable still returns true after
                // disposal.
                _ocrEngine?.Dispose();
                _disposed = true;
                Console.WriteLine("🧹 OCRService: Recursos liberados");
            }
        }
    }
}

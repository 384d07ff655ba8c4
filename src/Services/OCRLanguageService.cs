/*
 * Manages Tesseract language data files named code.traineddata in a tessdata folder under the
 * user's application data. The downloadable list is a fixed catalogue of code and name pairs, and
 * each entry is flagged as installed when a file with that code is present. A download streams
 * from a base URL read from settings into a temporary .download file and reports whole-percent
 * progress through events. The real file is replaced only after the stream ends, so an interrupted
 * download leaves no partial traineddata file. Removal deletes the file by code, and one
 * HttpClient serves every download until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace OCRNotesTray.Services
{
    /// <summary>
    /// Idioma do Tesseract que pode ser baixado
    /// </summary>
    public class OCRLanguage
    {
        public string Name { get; set; } = "";
        public string Code { get; set; } = "";
        /// <summary>
        /// Size in bytes. Only the progress fallback reads it, and GetAvailableLanguagesAsync
        /// leaves it at 0.
        /// </summary>
        public long Size { get; set; }
        public bool IsInstalled { get; set; }
        /// <summary>
        /// For example, Code "por" gives "por.traineddata".
        /// </summary>
        public string FileName => $"{Code}.traineddata";
    }

    /// <summary>
    /// Lista, baixa e remove os arquivos de idioma do Tesseract na pasta tessdata do OCRService
    /// </summary>
    public class OCRLanguageService : IDisposable
    {
        // Códigos dos arquivos do repositório tessdata do Tesseract e seus nomes
        private static readonly (string Code, string Name)[] Catalogue =
        {
            ("afr", "Afrikaans"), ("amh", "Amharic"), ("ara", "Arabic"), ("asm", "Assamese"), ("aze", "Azerbaijani"),
            ("aze_cyrl", "Azerbaijani (Cyrillic)"), ("bel", "Belarusian"), ("ben", "Bengali"), ("bod", "Tibetan"),
            ("bos", "Bosnian"), ("bre", "Breton"), ("bul", "Bulgarian"), ("cat", "Catalan"), ("ceb", "Cebuano"),
            ("ces", "Czech"), ("chi_sim", "Chinese (Simplified)"), ("chi_tra", "Chinese (Traditional)"), ("chr", "Cherokee"),
            ("cos", "Corsican"), ("cym", "Welsh"), ("dan", "Danish"), ("deu", "German"), ("div", "Dhivehi"),
            ("dzo", "Dzongkha"), ("ell", "Greek"), ("eng", "English"), ("enm", "Middle English"), ("epo", "Esperanto"),
            ("equ", "Math / equations"), ("est", "Estonian"), ("eus", "Basque"), ("fao", "Faroese"), ("fas", "Persian"),
            ("fil", "Filipino"), ("fin", "Finnish"), ("fra", "French"), ("frk", "Fraktur"), ("frm", "Middle French"),
            ("fry", "Western Frisian"), ("gla", "Scottish Gaelic"), ("gle", "Irish"), ("glg", "Galician"),
            ("grc", "Ancient Greek"), ("guj", "Gujarati"), ("hat", "Haitian"), ("heb", "Hebrew"), ("hin", "Hindi"),
            ("hrv", "Croatian"), ("hun", "Hungarian"), ("hye", "Armenian"), ("iku", "Inuktitut"), ("ind", "Indonesian"),
            ("isl", "Icelandic"), ("ita", "Italian"), ("ita_old", "Italian (Old)"), ("jav", "Javanese"), ("jpn", "Japanese"),
            ("kan", "Kannada"), ("kat", "Georgian"), ("kat_old", "Georgian (Old)"), ("kaz", "Kazakh"), ("khm", "Khmer"),
            ("kir", "Kyrgyz"), ("kmr", "Kurmanji"), ("kor", "Korean"), ("lao", "Lao"), ("lat", "Latin"), ("lav", "Latvian"),
            ("lit", "Lithuanian"), ("ltz", "Luxembourgish"), ("mal", "Malayalam"), ("mar", "Marathi"), ("mkd", "Macedonian"),
            ("mlt", "Maltese"), ("mon", "Mongolian"), ("mri", "Maori"), ("msa", "Malay"), ("mya", "Burmese"),
            ("nep", "Nepali"), ("nld", "Dutch"), ("nor", "Norwegian"), ("oci", "Occitan"), ("ori", "Oriya"),
            ("osd", "Orientation and script detection"), ("pan", "Punjabi"), ("pol", "Polish"), ("por", "Portuguese"),
            ("pus", "Pashto"), ("que", "Quechua"), ("ron", "Romanian"), ("rus", "Russian"), ("san", "Sanskrit"),
            ("sin", "Sinhala"), ("slk", "Slovak"), ("slv", "Slovenian"), ("snd", "Sindhi"), ("spa", "Spanish"),
            ("spa_old", "Spanish (Old)"), ("sqi", "Albanian"), ("srp", "Serbian"), ("srp_latn", "Serbian (Latin)"),
            ("sun", "Sundanese"), ("swa", "Swahili"), ("swe", "Swedish"), ("syr", "Syriac"), ("tam", "Tamil"),
            ("tat", "Tatar"), ("tel", "Telugu"), ("tgk", "Tajik"), ("tha", "Thai"), ("tir", "Tigrinya"), ("ton", "Tongan"),
            ("tur", "Turkish"), ("uig", "Uyghur"), ("ukr", "Ukrainian"), ("urd", "Urdu"), ("uzb", "Uzbek"),
            ("uzb_cyrl", "Uzbek (Cyrillic)"), ("vie", "Vietnamese"), ("yid", "Yiddish"), ("yor", "Yoruba")
        };

        /// <summary>
        /// One client for all downloads made by this instance; Dispose releases it.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Stored without a trailing slash, so building a URL adds exactly one '/' before the file
        /// name.
        /// </summary>
        private readonly string _downloadUrl;
        /// <summary>
        /// Per-user folder: the application data folder, then OCRNotesTray, then tessdata.
        /// </summary>
        private readonly string _tessdataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OCRNotesTray", "tessdata");

        /// <summary>
        /// Progress passes the language code and a percent, completion passes the code, and error
        /// passes the code and the exception message.
        /// </summary>
        public event Action<string, int>? OnDownloadProgress;
        public event Action<string>? OnDownloadCompleted;
        public event Action<string, string>? OnDownloadError;

        public OCRLanguageService()
        {
            // The base URL is read from a newly constructed SettingsService, not from one passed
            // in.
            _downloadUrl = new SettingsService().Settings.OCRLanguagesDownloadUrl.TrimEnd('/');
        }

        /// <summary>
        /// Idiomas que podem ser baixados, marcados como instalados quando o arquivo já existe
        /// </summary>
        public Task<List<OCRLanguage>> GetAvailableLanguagesAsync()
        {
            // The returned task is already complete. Installed codes are read once and every
            // catalogue entry is checked against them, so files whose code is not in the catalogue
            // are never listed.
            var installed = GetInstalledLanguages();
            return Task.FromResult(Catalogue
                .Select(l => new OCRLanguage { Code = l.Code, Name = l.Name, IsInstalled = installed.Contains(l.Code) })
                .ToList());
        }

        /// <summary>
        /// Códigos dos arquivos *.traineddata presentes na pasta tessdata
        /// </summary>
        public List<string> GetInstalledLanguages()
        {
            // A missing folder means nothing is installed, rather than an exception.
            if (!Directory.Exists(_tessdataPath))
                return new List<string>();
            // Codes are file names without the extension, and Contains matches them
            // case-sensitively.
            return Directory.GetFiles(_tessdataPath, "*.traineddata")
                .Select(Path.GetFileNameWithoutExtension)
                .ToList();
        }

        /// <summary>
        /// Baixa {código}.traineddata para a pasta tessdata, informando o progresso
        /// </summary>
        public async Task<bool> DownloadLanguageAsync(OCRLanguage language)
        {
            var url = $"{_downloadUrl}/{language.FileName}";
            var targetPath = Path.Combine(_tessdataPath, language.FileName);
            // The body goes to a temporary file next to the target, so the real file changes only
            // once the whole body has arrived.
            var tempPath = targetPath + ".download";
            try
            {
                Console.WriteLine($"⬇️ OCRLanguageService: Baixando {url}");
                // Creates the folder on the first download and does nothing if it already exists.
                Directory.CreateDirectory(_tessdataPath);
                // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                // streamed rather than buffered in memory.
                using (var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    // Falls back to language.Size when there is no Content-Length; if both are 0,
                    // every progress report is 0.
                    var total = response.Content.Headers.ContentLength ?? language.Size;
                    using var source = await response.Content.ReadAsStreamAsync();
                    using var target = File.Create(tempPath);
                    var buffer = new byte[81920];
                    long received = 0;
                    int read, lastPercent = -1;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read);
                        received += read;
                        // Multiplies before dividing to keep integer precision. For example,
                        // 5,000,000 of 10,000,000 bytes gives 50.
                        var percent = total > 0 ? (int)(received * 100 / total) : 0;
                        // Reports only when the whole percent changes, not once per 80 KB chunk.
                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            OnDownloadProgress?.Invoke(language.Code, percent);
                        }
                    }
                }

                // File.Delete does nothing when the target is absent. Deleting an existing copy
                // lets File.Move, which here does not overwrite, succeed.
                File.Delete(targetPath);
                File.Move(tempPath, targetPath);
                // Marks the passed object, so a list the caller holds shows the install without
                // reloading.
                language.IsInstalled = true;
                Console.WriteLine($"✅ OCRLanguageService: {language.FileName} instalado");
                OnDownloadCompleted?.Invoke(language.Code);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ OCRLanguageService: Erro ao baixar {language.FileName}: {ex.Message}");
                // The partial temporary file is removed before the error event is raised.
                File.Delete(tempPath);
                OnDownloadError?.Invoke(language.Code, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Remove o arquivo do idioma da pasta tessdata
        /// </summary>
        public bool RemoveLanguage(string code)
        {
            // The code is placed directly into the path. The method returns false both for a
            // missing file and on any deletion error.
            var path = Path.Combine(_tessdataPath, $"{code}.traineddata");
            try
            {
                if (!File.Exists(path))
                    return false;
                File.Delete(path);
                Console.WriteLine($"🗑️ OCRLanguageService: {code}.traineddata removido");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ OCRLanguageService: Erro ao remover {code}: {ex.Message}");
                return false;
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}

/*
 * Holds one RSA key pair per instance and, once the partner's public key is set, derives a
 * symmetric key for AES-GCM encryption of strings. Public keys are exchanged as hex text through
 * GetPublicKey and SetPartnerPublicKey. That call must come before Encrypt or Decrypt, which throw
 * otherwise, and before VerifySignature, which returns false until then. SignMessage needs only
 * the instance's own key pair.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Math;

namespace OCRNotesTray.Security
{
    public class CryptoService
    {
        /// <summary>
        /// Generated in the constructor, so every instance has a new key pair and its public key
        /// must be sent again.
        /// </summary>
        private readonly AsymmetricCipherKeyPair _keyPair;
        /// <summary>
        /// _partnerPublicKey and _sharedSecret stay null until SetPartnerPublicKey runs. The
        /// 32-byte SHA-256 result in _sharedSecret is what AesGcm receives as its key.
        /// </summary>
        private RsaKeyParameters? _partnerPublicKey;
        private byte[]? _sharedSecret;

        public CryptoService()
        {
            _keyPair = GenerateKeyPair();
        }

        private AsymmetricCipherKeyPair GenerateKeyPair()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// Formats the key as the modulus and exponent in base 16 joined by a colon, the same text
        /// SetPartnerPublicKey parses on the other side.
        /// </summary>
        public string GetPublicKey()
        {
            var publicKey = (RsaKeyParameters)_keyPair.Public;
            var modulus = publicKey.Modulus.ToString(16);
            var exponent = publicKey.Exponent.ToString(16);
            return $"{modulus}:{exponent}";
        }

        public void SetPartnerPublicKey(string publicKeyString)
        {
            try
            {
                // Exactly one colon is required. Bad hex in either part, or any other failure
                // including the shared-secret step, is rethrown as a CryptographicException
                // wrapping the original.
                var parts = publicKeyString.Split(':');
                if (parts.Length != 2)
                    throw new ArgumentException("Formato de chave pública inválido");

                var modulus = new BigInteger(parts[0], 16);
                var exponent = new BigInteger(parts[1], 16);
                
                _partnerPublicKey = new RsaKeyParameters(false, modulus, exponent);
                
                // Gerar segredo compartilhado após trocar chaves
                GenerateSharedSecret();
            }
            catch (Exception ex)
            {
                throw new CryptographicException("Erro ao configurar chave pública do parceiro: " + ex.Message, ex);
            }
        }

        private void GenerateSharedSecret()
        {
            // Gerar segredo compartilhado usando hash combinado das chaves públicas
            var ourKey = GetPublicKey();
            var partnerKey = _partnerPublicKey?.Modulus.ToString(16) ?? "";
            
            // Log para debug
            Console.WriteLine("🔑 Gerando segredo compartilhado:");
            Console.WriteLine($"   - Nossa chave: {ourKey.Substring(0, Math.Min(50, ourKey.Length))}...");
            Console.WriteLine($"   - Chave parceiro: {partnerKey.Substring(0, Math.Min(50, partnerKey.Length))}...");
            
            using (var sha256 = SHA256.Create())
            {
                // The hash input is our full modulus:exponent string followed by only the
                // partner's hex modulus; its 32-byte SHA-256 digest becomes the AES key.
                var combined = Encoding.UTF8.GetBytes(ourKey + partnerKey);
                _sharedSecret = sha256.ComputeHash(combined);
            }
        }

        public string Encrypt(string plaintext)
        {
            if (_sharedSecret == null)
                throw new InvalidOperationException("Chave compartilhada não configurada");

            try
            {
                var plainBytes = Encoding.UTF8.GetBytes(plaintext);
                
                // Usar AES-GCM para criptografia autenticada
                using (var aesGcm = new AesGcm(_sharedSecret,16))
                {
                    // Gerar nonce de 12 bytes
                    var nonce = new byte[12];
                    // A fresh random 12-byte nonce is made on every call and placed in front of
                    // the ciphertext so Decrypt can read it back.
                    RandomNumberGenerator.Fill(nonce);
                    
                    var ciphertext = new byte[plainBytes.Length];
                    var tag = new byte[16];
                    
                    aesGcm.Encrypt(nonce, plainBytes, ciphertext, tag);
                    
                    // Combinar nonce + ciphertext + tag
                    var result = new byte[nonce.Length + ciphertext.Length + tag.Length];
                    Buffer.BlockCopy(nonce, 0, result, 0, nonce.Length);
                    Buffer.BlockCopy(ciphertext, 0, result, nonce.Length, ciphertext.Length);
                    Buffer.BlockCopy(tag, 0, result, nonce.Length + ciphertext.Length, tag.Length);
                    
                    // The output layout is nonce (12) + ciphertext (same length as the UTF-8
                    // plaintext) + tag (16). A 5-byte plaintext gives 33 bytes, encoded as 44
                    // Base64 characters.
                    return Convert.ToBase64String(result);
                }
            }
            catch (Exception ex)
            {
                throw new CryptographicException("Erro na encriptação: " + ex.Message, ex);
            }
        }

        public string Decrypt(string encryptedData)
        {
            if (_sharedSecret == null)
                throw new InvalidOperationException("Chave compartilhada não configurada");

            byte[]? combined = null;
            byte[]? nonce = null;
            byte[]? tag = null;
            byte[]? ciphertext = null;
            
            try
            {
                combined = Convert.FromBase64String(encryptedData);
                
                // 28 bytes is nonce plus tag with an empty ciphertext, so an encrypted empty
                // string is accepted.
                if (combined.Length < 28) // 12 (nonce) + 16 (tag) = mínimo
                    throw new ArgumentException("Dados criptografados inválidos");

                // Extrair componentes
                nonce = new byte[12];
                var remaining = new byte[combined.Length - 12];
                Buffer.BlockCopy(combined, 0, nonce, 0, 12);
                Buffer.BlockCopy(combined, 12, remaining, 0, remaining.Length);

                tag = new byte[16];
                // In the 33-byte example, remaining is 21 bytes, the ciphertext is its first 5 and
                // the tag its last 16.
                ciphertext = new byte[remaining.Length - 16];
                Buffer.BlockCopy(remaining, 0, ciphertext, 0, ciphertext.Length);
                Buffer.BlockCopy(remaining, ciphertext.Length, tag, 0, 16);

                // Descriptografar com AES-GCM
                using (var aesGcm = new AesGcm(_sharedSecret,16))
                {
                    var plainBytes = new byte[ciphertext.Length];
                    // A tag that does not match the key, nonce and ciphertext makes this throw,
                    // and the catch below rethrows it as a CryptographicException.
                    aesGcm.Decrypt(nonce, ciphertext, tag, plainBytes);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
            catch (Exception ex)
            {
                // Log debug information for troubleshooting
                Console.WriteLine($"🔍 Debug descriptografia:");
                // Logs how far the split got, as lengths and hex of whichever parts were
                // extracted, before rethrowing wrapped.
                Console.WriteLine($"   - Dados recebidos: {combined?.Length ?? 0} bytes");
                Console.WriteLine($"   - Nonce: {(nonce != null ? Convert.ToHexString(nonce) : "null")}");
                Console.WriteLine($"   - Tag: {(tag != null ? Convert.ToHexString(tag) : "null")}");
                Console.WriteLine($"   - Ciphertext: {ciphertext?.Length ?? 0} bytes");
                
                throw new CryptographicException("Erro na descriptografia: " + ex.Message, ex);
            }
        }

        public string SignMessage(string message)
        {
            try
            {
                var messageBytes = Encoding.UTF8.GetBytes(message);
                var privateKey = (RsaPrivateCrtKeyParameters)_keyPair.Private;
                
                // Signs with our private key using SHA-256 with RSA; the peer checks the result
                // against the key string from GetPublicKey.
                var signer = SignerUtilities.GetSigner("SHA256WithRSA");
                signer.Init(true, privateKey);
                signer.BlockUpdate(messageBytes, 0, messageBytes.Length);
                
                var signature = signer.GenerateSignature();
                return Convert.ToBase64String(signature);
            }
            catch (Exception ex)
            {
                throw new CryptographicException("Erro ao assinar mensagem: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns false rather than throwing when no partner key is set, the signature is not
        /// Base64, or verification fails.
        /// </summary>
        public bool VerifySignature(string message, string signature)
        {
            if (_partnerPublicKey == null)
                return false;

            try
            {
                var messageBytes = Encoding.UTF8.GetBytes(message);
                var signatureBytes = Convert.FromBase64String(signature);
                
                var verifier = SignerUtilities.GetSigner("SHA256WithRSA");
                verifier.Init(false, _partnerPublicKey);
                verifier.BlockUpdate(messageBytes, 0, messageBytes.Length);
                
                return verifier.VerifySignature(signatureBytes);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True only after SetPartnerPublicKey has set both the partner key and the shared secret.
        /// </summary>
        public bool IsReady => _sharedSecret != null && _partnerPublicKey != null;
    }
}

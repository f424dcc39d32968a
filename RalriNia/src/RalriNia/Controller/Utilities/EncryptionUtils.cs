using Shared.Services;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RalriNia.Controller.Utilities
{
    public class EncryptionUtils
    {
        /// <summary>
        /// The key is derived from this phrase together with the device UUID. Data encrypted with
        /// another phrase or on another device will not decrypt.
        /// </summary>
        private string DefaultKeyPhrase;

        public EncryptionUtils(string DefaultKeyPhrase)
        {
            this.DefaultKeyPhrase = DefaultKeyPhrase;
        }
        /// <summary>
        /// Generates an encryption key based on a default key phrase and the device's UUID.
        /// </summary>
        /// <returns>The generated encryption key.</returns>
        private byte[] GenerateEncryptionKey()
        {
            // No point in using the MAC address as a key salt when its easy to get it.
            // We want the UUID of the device ..
            string uuid = SettingsUtility.UUIDDevice;

            // If the UUID is null, the key depends on the phrase alone and is the same on every
            // machine.
            string keyPhraseWithMachineId = DefaultKeyPhrase + (uuid ?? string.Empty);
            using (var sha256 = SHA256.Create())
            {
                // SHA-256 gives 32 bytes, so AES runs with a 256-bit key.
                return sha256.ComputeHash(Encoding.UTF8.GetBytes(keyPhraseWithMachineId));
            }
        }

        /// <summary>
        /// Encrypts the given data (string)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string Encrypt(string data)
        {
            try {
                var machineSpecificKey = GenerateEncryptionKey();

                using (Aes aes = Aes.Create())
                {
                    aes.Key = machineSpecificKey;
                    // A fresh random IV is used for every call, so the same input encrypts
                    // differently each time.
                    aes.GenerateIV();
                    var iv = aes.IV;

                    using (var encryptor = aes.CreateEncryptor(aes.Key, iv))
                    using (var ms = new MemoryStream())
                    {
                        using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        using (var sw = new StreamWriter(cs))
                        {
                            sw.Write(data);
                        }

                        var encrypted = ms.ToArray();
                        // The output layout is the 16-byte IV followed by the ciphertext, then
                        // Base64. Decrypt relies on this exact layout.
                        var combined = iv.Concat(encrypted).ToArray();
                        return Convert.ToBase64String(combined);
                    }
                }
            }
            catch (Exception e) {
                LoggerService.LogError(e, "Error encrypting data");
                // Encryption failures are rethrown, unlike Decrypt, which returns an empty string.
                throw;
            }
        }


        /// <summary>
        /// Decrypts data encrypted by the Encrypt method above.
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <returns></returns>
        public string Decrypt(string encryptedData)
        {
            try
            {
                var machineSpecificKey = GenerateEncryptionKey();
                var combined = Convert.FromBase64String(encryptedData);
                // The first 16 bytes are the IV, matching the layout Encrypt writes.
                var iv = combined.Take(16).ToArray();
                var encrypted = combined.Skip(16).ToArray();

                using (Aes aes = Aes.Create())
                {
                    aes.Key = machineSpecificKey;
                    aes.IV = iv;

                    using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                    using (var ms = new MemoryStream(encrypted))
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    using (var sr = new StreamReader(cs))
                    {
                        // An empty string result is also what every failure returns, so callers
                        // cannot tell a failure from empty data.
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (CryptographicException)
            {
                // A problem occured -  It could be the license file of the user.
                // Return an empty string
                return "";
            }
            catch (Exception e)
            {
                LoggerService.LogError(e, "Error decrypting data");
                return "";
            }
        }


        /// <summary>
        /// Always "": its inputs are hidden strings whose decoding the sources don't hold, and none
        /// is written here, so the tariff names are not available.
        /// </summary>
        public string DecryptCamelliaBase64(string encryptedData)
        {
            return "";
        }

        /// <summary>
        /// Calculate the MD5 checksum of a string
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public string CalculateMD5(string input)
        {
            // A null or empty input returns an empty string rather than the MD5 of no bytes.
            if (string.IsNullOrEmpty(input)) return "";
            // Calculate.
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);

                var sb = new System.Text.StringBuilder();

                for (int i = 0; i < hash.Length; i++)
                {
                    // The result is 32 lowercase hex characters, two for each of the 16 hash
                    // bytes.
                    sb.Append(hash[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
}

/*
 * Encrypts text with AES-CBC under a key the caller supplies, usually the MD5 hash of a password
 * from getMD5Hash, and decrypts it again. encryptAES writes the random IV ahead of the ciphertext,
 * and decryptAES_raw splits it off again. decryptAES then reads the bytes as strict UTF-8, so a
 * wrong key usually surfaces as a CryptographicException rather than as garbled text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SecurityLib_AES
{
    /// <summary>
    /// AES (CBC) z kluczem MD5 hasla. Szyfrogram: losowy wektor IV (16 bajtow), potem dane
    /// dopelnione zerami do pelnego bloku.
    /// </summary>
    public static class CryptoUtils
    {
        private const int BLOCK = 16;

        public static byte[] getMD5Hash(string password)
        {
            using (MD5 md5 = MD5.Create())
            {
                // A null password hashes like an empty one, and the 16-byte MD5 digest makes this
                // an AES-128 key.
                return md5.ComputeHash(Encoding.UTF8.GetBytes(password ?? ""));
            }
        }

        public static byte[] encryptAES(string plainText, byte[] key)
        {
            using (Aes aes = createAes(key))
            {
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(plainText);
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, BLOCK);
                    using (ICryptoTransform enc = aes.CreateEncryptor())
                    {
                        // Zero padding rounds the data up to whole blocks: 5 bytes of text become
                        // one 16-byte block and 17 bytes become two, so the result is the 16-byte
                        // IV followed by whole blocks.
                        byte[] cipher = enc.TransformFinalBlock(data, 0, data.Length);
                        ms.Write(cipher, 0, cipher.Length);
                    }
                    return ms.ToArray();
                }
            }
        }

        /// <summary>tekst (jak z pliku: bez znacznika BOM) bez dopelnienia; zle haslo (bajty, ktore nie sa tekstem UTF-8) daje CryptographicException</summary>
        public static string decryptAES(byte[] cipher, byte[] key)
        {
            try
            {
                // The last argument lets a BOM at the start be detected and skipped. The throwing
                // UTF8Encoding raises DecoderFallbackException on invalid bytes instead of
                // substituting replacement characters.
                using (StreamReader reader = new StreamReader(new MemoryStream(decryptAES_raw(cipher, key)), new UTF8Encoding(false, true), true))
                {
                    // The trailing NULs are the zero padding, and text that itself ends in NUL
                    // characters loses them as well.
                    return reader.ReadToEnd().TrimEnd('\0');
                }
            }
            catch (DecoderFallbackException ex)
            {
                throw new CryptographicException("Decrypted data is not text: wrong key.", ex);
            }
        }

        /// <summary>odszyfrowane bajty razem z dopelnieniem (bajty zerowe); puste wejscie daje puste wyjscie</summary>
        public static byte[] decryptAES_raw(byte[] cipher, byte[] key)
        {
            if (cipher == null || cipher.Length == 0)
            {
                return new byte[0];
            }
            // The input must hold one IV block and at least one data block, in whole blocks only:
            // 32 or 48 bytes pass, while 16 or 40 bytes throw.
            if (cipher.Length < 2 * BLOCK || cipher.Length % BLOCK != 0)
            {
                throw new CryptographicException("Length of the data to decrypt is invalid.");
            }
            using (Aes aes = createAes(key))
            {
                byte[] iv = new byte[BLOCK];
                Array.Copy(cipher, iv, BLOCK);
                aes.IV = iv;
                using (ICryptoTransform dec = aes.CreateDecryptor())
                {
                    return dec.TransformFinalBlock(cipher, BLOCK, cipher.Length - BLOCK);
                }
            }
        }

        private static Aes createAes(byte[] key)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.Zeros;
            aes.Key = key;
            return aes;
        }
    }
}

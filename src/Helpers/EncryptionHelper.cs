/*
 * Reversibly encrypts strings with DES. It uses a key taken from the first eight characters of a
 * built-in constant and a fixed eight-byte IV, with results carried as base-64 text. Encrypt and
 * Decrypt are inverses. TryDecrypt turns any failure into null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using ExchangeCloudConnector.Exceptions;

namespace ExchangeCloudConnector.Helpers
{
    public class EncryptionHelper
    {
        private const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Rebuilt from the constant at the start of every Encrypt and Decrypt call.
        /// </summary>
        private static byte[] key = new byte[0];
        private static readonly byte[] IV = new byte[] 
                                                { 
                                                    0x12,0x34,0x56,0x78,
                                                    0x90,0xab,0xcd,0xef
                                                };

        /// <summary>
        /// Input must be base-64 produced by Encrypt. Bad base-64, wrong padding or any other
        /// failure is rethrown as an EncryptionException wrapping the original error.
        /// </summary>
        public string Decrypt(string stringToDecrypt)
        {
            try
            {
                // DES takes an 8-byte key and an 8-byte IV, so only the first eight characters of
                // the constant are used.
                key = System.Text.Encoding.UTF8.GetBytes(EncryptionKey.Substring(0, 8));
                var des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Convert.FromBase64String(stringToDecrypt);
                var ms = new MemoryStream();
                var cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock processes the final padded block. Without it, the last bytes
                // would be missing from the MemoryStream.
                cs.FlushFinalBlock();
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                return encoding.GetString(ms.ToArray());
            }
            catch (Exception e)
            {
                var message = string.Format("Unable to decrypt string: {0}", stringToDecrypt);
                throw new EncryptionException(message, e);
            }
        }

        /// <summary>
        /// The output is base-64 text of the ciphertext, so it can be stored in text settings and
        /// passed back to Decrypt.
        /// </summary>
        public string Encrypt(string stringToEncrypt)
        {
            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(EncryptionKey.Substring(0, 8));
                var des = new DESCryptoServiceProvider();
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(stringToEncrypt);
                var ms = new MemoryStream();
                var cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception e)
            {
                var message = string.Format("Unable to encrypt.");
                throw new EncryptionException(message, e);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the value cannot be decrypted.
        /// </summary>
        public string TryDecrypt(string stringToDecrypt)
        {
            try
            {
                return Decrypt(stringToDecrypt);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

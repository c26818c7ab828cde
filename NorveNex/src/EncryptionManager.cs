/*
 * Keeps one AES key for local data, stored as Base64 text in the platform's secure storage and
 * cached in memory, and uses it to encrypt and decrypt byte arrays. Encrypt and Decrypt both fetch
 * the key through GetEncryptionKey, so whichever runs first loads or creates it. The output is a
 * 16-byte IV followed by the ciphertext of the input's Base64 text, which is the layout Decrypt
 * expects.
 */
using System;
using NorveNex.Models.Logging.Serilog;
using Serilog;
using System.IO;
using System.Security.Cryptography;
using Xamarin.Essentials;

public static class EncryptionManager
{
    private static string ENCRYPTION_KEY_ALIAS = "EncryptionKey";
    private static byte[] _encryptionKey = null;
    private static readonly object _keyLock = new object();

    /// <summary>
    /// On first use this loads the stored key, or generates 32 random bytes (an AES-256 key) and
    /// saves them as Base64 so later launches reuse them. After that it returns the cached array
    /// without reading storage again.
    /// </summary>
    public static byte[] GetEncryptionKey()
    {
        lock (_keyLock)
        {
        if (_encryptionKey == null)
        {
            string encryptionKey = SecureStorage.GetAsync(ENCRYPTION_KEY_ALIAS).GetAwaiter().GetResult();
            if (encryptionKey != null)
            {
                _encryptionKey = Convert.FromBase64String(encryptionKey);
            }
            else 
            { 
                using (var rng = new RNGCryptoServiceProvider())
                {
                    var buff = new byte[32];
                    rng.GetBytes(buff);
                    var stringKey = Convert.ToBase64String(buff);
                    SecureStorage.SetAsync(ENCRYPTION_KEY_ALIAS, stringKey).GetAwaiter().GetResult();
                    _encryptionKey = buff;
                }
            }
        }
        return _encryptionKey;
        }
    }

    public static byte[] Encrypt(byte[] information)
    {
        if(information == null)
        {
            throw new ArgumentNullException("information cannot be null");
        }

        byte[] encrypted;
        // The Base64 text is what gets encrypted. For example, 10 input bytes become 16
        // characters, PKCS7 padding turns those into 32 ciphertext bytes, and adding the IV gives
        // a 48-byte result.
        var informationString = Convert.ToBase64String(information);

        // Create an Aes object with the stored key.
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = GetEncryptionKey();

            // Create an encryptor to perform the stream transform.
            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            // Create the streams used for encryption.
            using (MemoryStream msChiper = new MemoryStream())
            {
                msChiper.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                using (CryptoStream csEncrypt = new CryptoStream(msChiper, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        //Write all data to the stream.
                        swEncrypt.Write(informationString);
                    }
                    // The array is taken after the writer is disposed, which flushes the final
                    // padded block; ToArray still works on a closed MemoryStream.
                    encrypted = msChiper.ToArray();
                }
            }
        }
        return encrypted;
    }

    public static byte[] Decrypt(byte[] encrypted)
    {
        if (encrypted == null)
        {
            throw new ArgumentNullException("encrypted bytes cannot be null");
        }

        string plainData;

        // Create an Aes object with the stored key.
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = GetEncryptionKey();

            using (MemoryStream msDecrypt = new MemoryStream(encrypted))
            {
                // The first 16 bytes are the IV that Encrypt wrote ahead of the ciphertext.
                byte[] initialBytes = new byte[16];
                msDecrypt.Read(initialBytes, 0, initialBytes.Length);

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, initialBytes);
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        plainData = srDecrypt.ReadToEnd();
                    }
                }
            }
        }
        // Undoes the Base64 step of Encrypt to return the original bytes.
        return Convert.FromBase64String(plainData);
    }
}

/*
 * Provides two separate AES string ciphers. EncryptAsync and DecryptAsync derive a 16-byte key
 * from a passphrase with PBKDF2 and use the class's fixed IV, turning UTF-16 text into base64
 * ciphertext and back; they do not catch exceptions. EncryptToken and DecryptToken use fixed key
 * and IV strings with explicit 256-bit CBC and PKCS7 settings over ASCII text. They log any
 * exception and return an empty string instead. Output from one pair cannot be read by the other,
 * because the keys and text encodings differ.
 */
using System.Security.Cryptography;
using System.Text;

using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.Helpers;

public static class Encryptor
{
    /// <summary>
    /// Used by both EncryptAsync and DecryptAsync; decryption succeeds only with the same 16 bytes
    /// that were used to encrypt.
    /// </summary>
    private static byte[] IV = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 16, 17, 18, 19, 20, 21, 22 };

    /// <summary>
    /// Вывод ключа гаммирования из парольной фразы 
    /// </summary>
    /// <param name="password">Парольная фраза</param>
    /// <returns>Ключ гаммирования</returns>
    private static byte[] DeriveKeyFromPassword(string password)
    {
        // With an empty salt, the same passphrase always yields the same key, which DecryptAsync
        // needs in order to rebuild the key EncryptAsync used.
        var salt = Array.Empty<byte>();
        var pbkIterations = 1000; // Количество итераций
        // Assigning a 16-byte key to Aes.Key selects AES-128.
        var keyByteLength = 16; // Длина ключа в байтах 
        var hashAlgorithm = HashAlgorithmName.SHA384;
        // Вывод ключа 
        return Rfc2898DeriveBytes.Pbkdf2(Encoding.Unicode.GetBytes(password), salt, pbkIterations, hashAlgorithm, keyByteLength);
    }
    
    /// <summary>
    /// Зашифровать строку 
    /// </summary>
    /// <param name="clearText">Строка для шифрования</param>
    /// <param name="passphrase">Парольная фраза</param>
    /// <returns>Зашифрованный и закодированный в base64 массив</returns>
    public static async Task<string> EncryptAsync(string clearText, string passphrase)
    {
        using var aes = Aes.Create();
        // Aes.Create defaults to CBC mode with PKCS7 padding, so the output is a whole number of
        // 16-byte blocks; for example, a 5-character string is 10 UTF-16 bytes and encrypts to 16
        // bytes.
        aes.Key = DeriveKeyFromPassword(passphrase);
        aes.IV = IV;

        using var output = new MemoryStream();
        {
            using var cryptoStream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write);
            await cryptoStream.WriteAsync(Encoding.Unicode.GetBytes(clearText));
            // This writes the padded last block, and output.ToArray must come after it or that
            // block would be missing.
            await cryptoStream.FlushFinalBlockAsync();
            return Convert.ToBase64String(output.ToArray());
        }
    }
    
    /// <summary>
    /// Расшифровать строку 
    /// </summary>
    /// <param name="encrypted">Зашифрованный и закодированный в base64 массив</param>
    /// <param name="passphrase">Парольная фраза, которая была использована при шифровании</param>
    /// <returns>Расшифрованная строка</returns>
    public static async Task<string> DecryptAsync(string encrypted, string passphrase)
    {
        // Malformed base64 throws FormatException here, and a wrong passphrase can surface as a
        // CryptographicException from padding during the copy below.
        var cipherBytes = Convert.FromBase64String(encrypted);
        using var aes = Aes.Create();
        aes.Key = DeriveKeyFromPassword(passphrase);
        aes.IV = IV;

        using var input = new MemoryStream(cipherBytes);
        {
            using var cryptoStream = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read);
            using var output = new MemoryStream();
            {
                await cryptoStream.CopyToAsync(output);
                // Decodes as UTF-16 to mirror the encoding used in EncryptAsync.
                return Encoding.Unicode.GetString(output.ToArray());
            }
        }
    }

    public static string DecryptToken(string token)
    {
        try
        {
            // Any exception, such as bad base64 or bad padding, is logged and falls through to the
            // empty-string return below.
            return AES_decrypt(token, "KEY_PLACEHOLDER_0123456789ABCDEF", "IV_PLACEHOLDER16");
        }
        catch (Exception e)
        {
            EventsLogger.Error("Encryptor", e, "{57276AFD-0960-4DAF-A2AF-3354DD366802}");
        }

        return string.Empty;
    }

    public static string EncryptToken(string token)
    {
        try
        {
            return AES_encrypt(token, "KEY_PLACEHOLDER_0123456789ABCDEF", "IV_PLACEHOLDER16");
        }
        catch (Exception e)
        {
            EventsLogger.Error("Encryptor", e, "{FE1FDDA9-8DC8-4DA1-8C2D-C8E6B6478455}");
        }

        return string.Empty;
    }

    #region Token

    /// <summary>
    /// The key and IV strings are taken as UTF-8 bytes and must come to 32 and 16 bytes to match
    /// KeySize 256 and the 128-bit block; otherwise setting Key or IV throws, and the token methods
    /// log that.
    /// </summary>
    private static string AES_decrypt(string encrypted, string secretKey, string initVec)
    {
        var cipherBytes = Convert.FromBase64String(encrypted);
        
        using var cipher = Aes.Create();
        cipher.BlockSize = 128;
        cipher.KeySize = 256;
        cipher.Mode = CipherMode.CBC;
        cipher.Padding = PaddingMode.PKCS7;
        cipher.Key = Encoding.UTF8.GetBytes(secretKey);
        cipher.IV = Encoding.UTF8.GetBytes(initVec);
        
        using var cryptoTransform = cipher.CreateDecryptor(cipher.Key, cipher.IV);
        var plainText = cryptoTransform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
        cryptoTransform.Dispose();
        
        // Reads the bytes as ASCII to mirror AES_encrypt, so only ASCII text comes back unchanged.
        return Encoding.ASCII.GetString(plainText);
    }

    private static string AES_encrypt(string source, string secretKey, string initVec)
    {
        // ASCII encoding replaces every non-ASCII character with '?' before encryption.
        var cipherBytes = Encoding.ASCII.GetBytes(source);
        
        using var cipher = Aes.Create();
        cipher.BlockSize = 128;
        cipher.KeySize = 256;
        cipher.Mode = CipherMode.CBC;
        cipher.Padding = PaddingMode.PKCS7;
        cipher.Key = Encoding.UTF8.GetBytes(secretKey);
        cipher.IV = Encoding.UTF8.GetBytes(initVec);
        
        using var cryptoTransform = cipher.CreateEncryptor(cipher.Key, cipher.IV);
        // Encrypts the whole input in one call with PKCS7 padding; for example, a 20-byte token
        // becomes 32 bytes, which base64 turns into 44 characters.
        var plainText = cryptoTransform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
        cryptoTransform.Dispose();
        
        return Convert.ToBase64String(plainText);
    }
    #endregion
}

/*
 * Decrypts embedded values with one AES instance built on first use. Its key and IV come from RSA
 * public decryption of embedded byte arrays with the executing assembly's public key blob. The
 * four methods forward to extension methods on that instance that return bytes, a double, an int
 * or a string.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;

namespace Rennodex.Cryptography
{
    internal static class Decryptor
    {
        /// <summary>
        /// Lazy's default thread-safe mode builds the instance once, even when several threads make
        /// the first call at the same time.
        /// </summary>
        private static readonly Lazy<SymmetricAlgorithm> Aes = new Lazy<SymmetricAlgorithm>(() =>
        {
            // The RSA provider is disposed once the key and IV are read; only the AES instance is
            // kept.
            using (RSACryptoServiceProvider rsaKeys = new RSACryptoServiceProvider())
            {
                rsaKeys.ImportCspBlob(Assembly.GetExecutingAssembly().GetPublicKey());
                var aes = new AesCryptoServiceProvider
                {
                    Key = rsaKeys.PublicDecrypt(new byte[]{ /* ENCRYPTED_KEY_PLACEHOLDER */ }),
                    IV = rsaKeys.PublicDecrypt(new byte[]{ /* ENCRYPTED_IV_PLACEHOLDER */ })
                };
                return aes;
            }
        });

        internal static byte[] DecryptAsBytes(byte[] data) => Aes.Value.DecryptAsBytes(data);
        internal static double DecryptAsDouble(byte[] data) => Aes.Value.DecryptAsDouble(data);
        internal static int DecryptAsInteger(byte[] data) => Aes.Value.DecryptAsInteger(data);
        internal static string DecryptAsString(byte[] data) => Aes.Value.DecryptAsString(data);
    }
}

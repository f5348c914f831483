/*
 * Symmetric encryption helpers built on Rijndael, with a key and IV derived from a password by
 * Rfc2898DeriveBytes and a fixed salt. Each operation comes in key/IV, byte-array, base64-string
 * and file-to-file forms. Every password form re-derives the same 32-byte key and 16-byte IV, so
 * Decrypt with the same password reverses Encrypt with nothing stored beside the ciphertext.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityFramework.Utilities
{
    public class Encryption
    {
        /// <summary>
        /// One salt for every derivation, so a given password always yields the same key and IV.
        /// </summary>
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

        public static byte[] Encrypt(byte[] bytes, byte[] key, byte[] iv)
        {
            var ms = new MemoryStream();
            // Only Key and IV are set, so the algorithm's default block size, mode and padding
            // apply, and Decrypt relies on the same defaults.
            var alg = Rijndael.Create();
            alg.Key = key;
            alg.IV = iv;
            var cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(bytes, 0, bytes.Length);
            // Closing the CryptoStream flushes the final padded block into ms before ToArray reads
            // it.
            cs.Close();
            return ms.ToArray();
        }

        public static string Encrypt(string clearText, string password)
        {
            // Text is encoded as UTF-16 and the ciphertext is returned as base64; Decrypt(string,
            // string) undoes both in reverse order.
            var bytes = Encoding.Unicode.GetBytes(clearText);
            var pdb = new Rfc2898DeriveBytes(password, Salt);
            // GetBytes continues one derived stream: the first 32 bytes form the key and the next
            // 16 the IV, so the two calls must stay in this order.
            var data = Encrypt(bytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return System.Convert.ToBase64String(data);
        }

        public static byte[] Encrypt(byte[] bytes, string password)
        {
            var pdb = new Rfc2898DeriveBytes(password, Salt);
            return Encrypt(bytes, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        public static void Encrypt(string fileIn, string fileOut, string password)
        {
            using var fsIn = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
            using var fsCrypt = new FileStream(fileOut, FileMode.Create, FileAccess.Write);
            var pdb = new Rfc2898DeriveBytes(password, Salt);

            var alg = Rijndael.Create();
            alg.Key = pdb.GetBytes(32);
            alg.IV = pdb.GetBytes(16);

            var cs = new CryptoStream(fsCrypt, alg.CreateEncryptor(), CryptoStreamMode.Write);

            int bufferLen = 4096;
            var buffer = new byte[bufferLen];
            int read;

            // Reads 4096-byte chunks until Read returns 0; the last pass writes zero bytes and the
            // loop ends.
            do
            {
                read = fsIn.Read(buffer, 0, bufferLen);
                cs.Write(buffer, 0, read);
            }
            while (read != 0);

            cs.Close();
            fsIn.Close();
        }

        public static byte[] Decrypt(byte[] cipherData, byte[] key, byte[] iv)
        {
            var ms = new MemoryStream();
            var alg = Rijndael.Create();
            alg.Key = key;
            alg.IV = iv;
            var cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            return ms.ToArray();
        }

        public static string Decrypt(string cipherText, string password)
        {
            var cipherBytes = System.Convert.FromBase64String(cipherText);
            var pdb = new Rfc2898DeriveBytes(password, Salt);
            var decryptedData = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return Encoding.Unicode.GetString(decryptedData);
        }

        public static byte[] Decrypt(byte[] cipherData, string password)
        {
            var pdb = new Rfc2898DeriveBytes(password, Salt);
            return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        public static void Decrypt(string fileIn, string fileOut, string password)
        {
            using var fsCrypt = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
            using var fsOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write);
            var pdb = new Rfc2898DeriveBytes(password, Salt);

            var alg = Rijndael.Create();
            alg.Key = pdb.GetBytes(32);
            alg.IV = pdb.GetBytes(16);
            var cs = new CryptoStream(fsOut, alg.CreateDecryptor(), CryptoStreamMode.Write);

            int bufferLen = 4096;
            var buffer = new byte[bufferLen];
            int read;

            do
            {
                read = fsCrypt.Read(buffer, 0, bufferLen);
                cs.Write(buffer, 0, read);
            }
            while (read != 0);

            cs.Close();
            fsCrypt.Close();
        }
    }
}

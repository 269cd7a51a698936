using System;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.SupportAssist.Client.SecurityHelper
{
    /// <summary>
    /// Encrypts text that only this machine reads back.
    /// </summary>
    public interface IEncryptionDecryption
    {
        string Encrypt(string plainText);
        string Decrypt(string cipherText);
    }

    /// <summary>
    /// AES with a key derived from the machine name; each cipher text carries its own IV before the
    /// encrypted bytes, in base64.
    /// </summary>
    public class EncryptionDecryption : IEncryptionDecryption
    {
        private static byte[] MachineKey => SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));

        public string Encrypt(string plainText)
        {
            using Aes aes = Aes.Create();
            aes.Key = MachineKey;
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            byte[] result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return Convert.ToBase64String(result);
        }

        public string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using Aes aes = Aes.Create();
            aes.Key = MachineKey;
            int ivLength = aes.BlockSize / 8;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength)));
        }
    }
}

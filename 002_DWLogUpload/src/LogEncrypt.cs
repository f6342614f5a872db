using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DWLogUpload
{
    /// <summary>
    /// Encrypts a copied log in place, keeping its name: AES-256-CBC with the SHA-256 of the
    /// client's serial number as key; the random IV is written first.
    /// </summary>
    class LogEncrypt
    {
        public void EncryptFile(string path, ClientInfo info)
        {
            byte[] plain = File.ReadAllBytes(path);
            using (SHA256 sha = SHA256.Create())
            using (Aes aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(info.serialNumber));
                aes.GenerateIV();
                using (FileStream output = File.Create(path))
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    using (CryptoStream stream = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                    {
                        stream.Write(plain, 0, plain.Length);
                    }
                }
            }
        }
    }
}

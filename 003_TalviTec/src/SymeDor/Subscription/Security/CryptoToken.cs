/*
 * Encrypts and decrypts token strings with Windows DPAPI in current-user scope plus a fixed
 * entropy array, storing the ciphertext as URL-safe base64. Only the same Windows user account can
 * decrypt the result. Both directions catch every exception and return an empty string, so a
 * caller cannot tell a failure from an empty token.
 */
using TalviTec.SymeDor.Subscription.Common;
using System.Text;
using System.Windows.Forms;

namespace TalviTec.SymeDor.Subscription.Security
{
    /// <summary>
    /// トークンの暗号化用クラス
    /// </summary>
    static class CryptoToken
    {
        /// <summary>
        /// トークンを共通エントロピで暗号化する
        /// </summary>
        /// <param name="token">暗号化するトークン</param>
        /// <returns>暗号化されたトークン、失敗時は空文字列</returns>
        internal static string EncryptToken(string token)
        {
            string encryptedToken = null;

            try
            {
                // The token is converted to UTF-8 bytes before protection; a null token throws
                // inside the try and yields an empty string.
                encryptedToken = Utility.EncodeBase64URLSafe(System.Security.Cryptography.ProtectedData.Protect(
                    System.Text.Encoding.UTF8.GetBytes(token),
                    _entropy,
                    System.Security.Cryptography.DataProtectionScope.CurrentUser));
            }
            catch
            {
                encryptedToken = string.Empty;
            }

            return encryptedToken;
        }

        /// <summary>
        /// 暗号化されたトークンを復元する
        /// </summary>
        /// <param name="encryptedToken">暗号されたトークン</param>
        /// <returns>復元された平文のトークン</returns>
        internal static string DecryptToken(string encryptedToken)
        {
            string token = string.Empty;

            try
            {
                // Decryption succeeds only with the same entropy and user scope used in
                // EncryptToken.
                byte[] keyArray = System.Security.Cryptography.ProtectedData.Unprotect(
                    Utility.DecodeBase64URLSafe(encryptedToken),
                    _entropy,
                    System.Security.Cryptography.DataProtectionScope.CurrentUser);

                // The bytes are read back as UTF-8, matching the encoding EncryptToken used.
                token = System.Text.Encoding.UTF8.GetString(keyArray);
            }
            catch
            {
                token = string.Empty;
            }

            return token;
        }

        /// <summary>
        /// Both methods pass this same array, so changing it makes every stored token
        /// undecryptable.
        /// </summary>
        private static byte[] _entropy = new byte[] {
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00
        };
    }
}

/*
 * Signs and verifies JWS-style data. SignData turns header and payload into ASCII bytes and passes
 * them to MainMODULE.CalcSign together with fixed key material and mode value 2. CalcSign gives
 * back the signature text or a nonzero status, and any failure becomes null. VerifyData rebuilds
 * an RSA public key from a modulus and an exponent, then checks an SHA-256 signature over
 * "header.payload".
 */
using TalviTec.SymeDor.Subscription.Authorize;
using TalviTec.SymeDor.Subscription.Authorize.JWK;
using TalviTec.SymeDor.Subscription.Common;
using TalviTec.SUPKInterface;
using TalviTec.USB_DspResourceMgr;
using System;
using System.Security.Cryptography;
using System.Text;

namespace TalviTec.SymeDor.Subscription.Security
{
    /// <summary>
    /// 暗号化に関するユーティリティを提供する
    /// </summary>
    static class Cryptography
    {
        /// <summary>
        /// ヘッダーとペイロード情報を文字列として受け取り、署名を作成する
        /// </summary>
        /// <param name="header">ヘッダー情報</param>
        /// <param name="payload">ペイロード情報</param>
        /// <returns>JWSの署名データ。署名情報の作成に失敗するとnullを返す</returns>
        public static string SignData(string header, string payload)
        {
            // The resource initialization must report 0 before signing is tried; any other result
            // means no signature is produced.
            if (DispatchResouce.Initialize() != 0)
            {
                return null;
            }
            // header
            byte[] _header = Encoding.ASCII.GetBytes(header);
            // payload
            byte[] _payload = Encoding.ASCII.GetBytes(payload);
            // 秘密鍵
            byte[] _privateKey = Encoding.ASCII.GetBytes("<SIGNING_KEY_PLACEHOLDER>");
        
        // IVキー文字列
        byte[] _key = Encoding.ASCII.GetBytes("<IV_KEY_PLACEHOLDER>");
            int _argument = 2;
            string signature = null;

            // CalcSign returns nonzero when its one-time setup failed, when an input is too long
            // (300, 302 or 304), or when native signing fails; each of these becomes null here.
            if (MainMODULE.CalcSign(_header, _payload, _privateKey, _key, _argument, out signature) != 0)
            {
                return null;
            }
            return signature;
        }
        /// <summary>
        /// ヘッダーとペイロード情報を文字列として受け取り、署名を検証する
        /// </summary>
        /// <param name="header">ヘッダー情報</param>
        /// <param name="payload">ペイロード情報</param>
        /// <param name="signature">署名情報</param>
        /// <param name="keyInfo">公開鍵情報(モジュラス部、エクスポーネント部)</param>
        /// <returns>署名の検証が成功するとTrue、失敗するとFalse</returns>
        public static bool VerifyData(string header, string payload, byte[] signature, KeyInfo keyInfo)
        {
            int realSize = 0;
            int seek = 0;

            // A modulus whose length is not a multiple of 128 bytes is treated as having a leading
            // zero byte. For example, 257 bytes starting with 0x00 become 256 bytes copied from
            // offset 1.
            if (keyInfo.Modulus.Length % 128 != 0)
            {
                if (keyInfo.Modulus[0] == 0x00)
                {
                    realSize = keyInfo.Modulus.Length - 1;
                    seek = 1;
                }
            }
            else
            {
                realSize = keyInfo.Modulus.Length;
            }

            byte[] _x = new byte[realSize];
            Array.Copy(keyInfo.Modulus, seek, _x, 0, realSize);

            RSAParameters _parameters = new RSAParameters()
            {
                Modulus = _x,
                Exponent = keyInfo.Exponent,
            };

            using RSACryptoServiceProvider _rsa = new RSACryptoServiceProvider();
            _rsa.ImportParameters(_parameters);

            // The signed message is the UTF-8 bytes of header and payload joined by a dot, hashed
            // with SHA-256 during verification.
            var message = String.Format("{0}.{1}", header, payload);
            byte[] _s = Encoding.UTF8.GetBytes(message);

            return _rsa.VerifyData(_s, "SHA256", signature);
        }
    }
}

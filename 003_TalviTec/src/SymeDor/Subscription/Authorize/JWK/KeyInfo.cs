/*
 * Converts a JWK Set JSON document into an array of KeyInfo objects, one for each entry in its
 * keys array and in the same order. Each entry's type, algorithm, id and use are copied as text,
 * and its base64url-encoded modulus and exponent are decoded to bytes. TokenInfo.isValidToken
 * later filters these by use and id before verifying a signature.
 */
using TalviTec.SymeDor.Subscription.Common;
using System;
using System.Web.Script.Serialization;

namespace TalviTec.SymeDor.Subscription.Authorize.JWK
{
    /// <summary>
    /// JWKをパースするクラス
    /// </summary>
    internal class KeyInfo
    {
        /// <summary>
        /// タイプ
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// アルゴリズム
        /// </summary>
        public string Algorithm { get; private set; }

        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// 用途
        /// </summary>
        public string Use { get; private set; }

        /// <summary>
        /// モジュラス
        /// </summary>
        public byte[] Modulus { get; private set; }

        /// <summary>
        /// エクスポーネント
        /// </summary>
        public byte[] Exponent { get; private set; }

        /// <summary>
        /// json文字列からKeyInfo型配列へ変換
        /// </summary>
        /// <param name="json">JWKキー情報</param>
        /// <returns></returns>
        public static KeyInfo[] FromJsonString(string json)
        {
            // Stays null when the JSON deserializes to null, so callers get null rather than an
            // empty array.
            KeyInfo[] keyInfoArray = null;

            JavaScriptSerializer ser = new JavaScriptSerializer();
            JWKArray jwkArray = ser.Deserialize<JWKArray>(json);

            if (jwkArray != null)
            {
                keyInfoArray = new KeyInfo[jwkArray.keys.Length];

                for (int i = 0; i < jwkArray.keys.Length; i++)
                {
                    JWKData jwkData = jwkArray.keys[i];

                    KeyInfo keyInfo = new KeyInfo()
                    {
                        Type = jwkData.kty,
                        Algorithm = jwkData.alg,
                        Id = jwkData.kid,
                        Use = jwkData.use,
                        Modulus = Utility.DecodeBase64URLSafe(jwkData.n),
                        Exponent = Utility.DecodeBase64URLSafe(jwkData.e),
                    };

                    keyInfoArray[i] = keyInfo;
                }
            }

            return keyInfoArray;
        }
    }
}

using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace TalviTec.SymeDor.Subscription.Common
{
    /// <summary>
    /// ユーティリティ
    /// </summary>
    public static class Utility
    {
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Base64URL (パディングなし) にエンコードする
        /// </summary>
        public static string EncodeBase64URLSafe(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('/', '_').Replace('+', '-');
        }

        /// <summary>
        /// Base64URL をデコードする
        /// </summary>
        public static byte[] DecodeBase64URLSafe(string text)
        {
            string base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }

        /// <summary>
        /// UNIX エポック秒に変換する
        /// </summary>
        public static long ToEpochSec(DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - _epoch).TotalSeconds;
        }

        /// <summary>
        /// クエリを除いて同じ URI かどうかを判定する
        /// </summary>
        public static bool IsSameUriString(Uri uri1, Uri uri2)
        {
            if (uri1 == null || uri2 == null)
            {
                return false;
            }
            return string.Equals(uri1.GetLeftPart(UriPartial.Path), uri2.GetLeftPart(UriPartial.Path), StringComparison.Ordinal);
        }

        /// <summary>
        /// JWT の aud に使う URI 文字列を作る (エンドポイントのクエリを除いた URI)
        /// </summary>
        /// <param name="uri">エンドポイント</param>
        /// <param name="domain">サーバーのドメイン (エンドポイントがすでにそのドメインにあるため、aud には加えない)</param>
        public static string MakeUriString(Uri uri, string domain)
        {
            return uri.GetLeftPart(UriPartial.Path);
        }

        /// <summary>
        /// DataContract を JSON 文字列にする
        /// </summary>
        public static string ToJsonString(Type type, object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(type).WriteObject(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}

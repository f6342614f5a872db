using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace DWLogUpload
{
    /// <summary>
    /// HTTP calls to the log server.
    /// </summary>
    static class RequestUtil
    {
        private const int timeout = 1000 * 60 * 5;

        /// <summary>
        /// Posts the zip and the newest log's date as multipart/form-data (fields "date" and "file").
        /// Returns "" on success; a transport or HTTP error throws WebException.
        /// </summary>
        public static string SendRequestFile(string url, string lastLogDate, FileInfo zip)
        {
            string boundary = "----DWLogUpload" + Guid.NewGuid().ToString("N");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Timeout = timeout;
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            using (Stream body = request.GetRequestStream())
            {
                Write(body, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"date\"\r\n\r\n{1}\r\n", boundary, lastLogDate));
                Write(body, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: application/zip\r\n\r\n", boundary, zip.Name));
                using (FileStream file = zip.OpenRead())
                {
                    file.CopyTo(body);
                }
                Write(body, string.Format("\r\n--{0}--\r\n", boundary));
            }
            using (request.GetResponse())
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Posts a form and returns the response's body; an HTTP error throws WebException.
        /// </summary>
        internal static string PostForm(string url, IDictionary<string, string> form)
        {
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> pair in form)
            {
                pairs.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? string.Empty));
            }
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(url, string.Join("&", pairs));
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }
    }
}

/*
 * Gets the client's upload URL from the log server in two form POSTs, whose JSON replies are read
 * as dictionaries. getRegistrationKeyAndNext sends the id to /register and stores the returned key
 * and next in the registry; on a WebException it sleeps and retries. getUploadUrl sends id, key
 * and next to /uploadurl. On 401 or 403 it clears the stored pair and sets isReRegistration so the
 * caller registers again, and on any other failure it returns an empty string. Post reads
 * ServerUrl from the registry on every call.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;

namespace DWLogUpload
{
    /// <summary>
    /// Registration with the log server (ServerUrl in HKLM\Software\DRAVONOR\MPM3\Log):
    /// POST {ServerUrl}/register gives a key and "next" for the client;
    /// POST {ServerUrl}/uploadurl with them gives the upload URL, or 401/403 when the key is refused.
    /// </summary>
    class ClientRegistration
    {
        /// <summary>
        /// On final failure key and next stay empty; a reply without a "key" or "next" entry throws
        /// KeyNotFoundException, which is not caught here.
        /// </summary>
        public void getRegistrationKeyAndNext(string openId, out string key, out string next, out bool isReRegistration, bool isManual)
        {
            key = string.Empty;
            next = string.Empty;
            isReRegistration = false;
            // A scheduled run retries a failed registration; a manual one tries once.
            int retry = isManual ? 0 : LogUpload.initialAuthRetryIntervalCount;
            while (true)
            {
                try
                {
                    Dictionary<string, object> result = Post("/register", new Dictionary<string, string> { { "id", openId } });
                    key = result["key"] as string;
                    next = result["next"] as string;
                    Utils.WriteAuthKeyAndNextToReg(key, next);
                    return;
                }
                catch (WebException ex)
                {
                    LogModeConfig.GetInstance().m_log.Error("registration failed", ex);
                    // With a retry count of 3 the loop tries four times: retry goes 2, 1, 0, then
                    // -1 ends it, with three sleeps. A manual run starts at 0 and stops after one
                    // try.
                    if (--retry < 0)
                    {
                        return;
                    }
                    Thread.Sleep(LogUpload.initialAuthRetryIntervalTime);
                }
            }
        }

        public string getUploadUrl(string openId, string key, string next, out bool authRetryFlg, out bool isReRegistration, bool isManual)
        {
            authRetryFlg = false;
            isReRegistration = false;
            try
            {
                Dictionary<string, object> result = Post("/uploadurl", new Dictionary<string, string> { { "id", openId }, { "key", key }, { "next", next } });
                return result["url"] as string;
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                // Transport failures such as timeouts carry no response, so they take the else
                // branch and keep the stored key.
                if (response != null && (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden))
                {
                    // The stored key is refused: clear it so that the next pass registers anew.
                    LogModeConfig.GetInstance().m_log.Info("authkey is refused, registering again");
                    Utils.WriteAuthKeyAndNextToReg(null, null);
                    isReRegistration = true;
                }
                else
                {
                    LogModeConfig.GetInstance().m_log.Error("getting upload url failed", ex);
                }
                return string.Empty;
            }
        }

        private static Dictionary<string, object> Post(string path, Dictionary<string, string> form)
        {
            string serverUrl = Utils.GetStringValueFromReg(Utils.LogSubKey, "ServerUrl");
            // TrimEnd keeps a ServerUrl ending in '/' from producing a double slash before the
            // path.
            string json = RequestUtil.PostForm(serverUrl.TrimEnd('/') + path, form);
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
        }
    }
}

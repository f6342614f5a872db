/*
 * Reads the client's log-upload settings from the registry and works out which daily operation
 * logs are still waiting to be uploaded. The constructor loads four values, sets clientInfoStatus
 * only when all of them are usable, and then fills filenames from the log folder. An exception
 * anywhere leaves clientInfoStatus false, so callers should check that flag before using the other
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace DWLogUpload
{
    /// <summary>
    /// The client's upload settings, read from HKLM\Software\DRAVONOR\MPM3\Log.
    /// </summary>
    class ClientInfo
    {
        /// <summary>True when every value below was obtained.</summary>
        public bool clientInfoStatus;
        /// <summary>yyyyMMdd of the first day not yet uploaded.</summary>
        public int lastuploaddate;
        public string logFolderPath;
        /// <summary>Work folder; the zip is built in its parent.</summary>
        public string logFolderDWUploadPath;
        /// <summary>OperationLog-yyyyMMdd.log names from lastuploaddate up to yesterday.</summary>
        public List<string> filenames = new List<string>();
        public string serialNumber;

        public ClientInfo()
        {
            try
            {
                lastuploaddate = Utils.GetIntValueFromReg(Utils.LogSubKey, "lastuploaddate");
                logFolderPath = Utils.GetStringValueFromReg(Utils.LogSubKey, "LogFolderPath");
                logFolderDWUploadPath = Utils.GetStringValueFromReg(Utils.LogSubKey, "WorkFolderPath");
                serialNumber = Utils.GetStringValueFromReg(Utils.LogSubKey, "SerialNumber");
                // The log folder must exist, but the work folder is only checked for being
                // non-empty here. A lastuploaddate of -1 is treated as missing.
                clientInfoStatus = lastuploaddate != -1
                    && !string.IsNullOrEmpty(logFolderPath) && Directory.Exists(logFolderPath)
                    && !string.IsNullOrEmpty(logFolderDWUploadPath)
                    && !string.IsNullOrEmpty(serialNumber);
                if (clientInfoStatus)
                {
                    // Dates are compared as yyyyMMdd integers, which sort in the same order as the
                    // dates, because the year and month digits outweigh the day digits.
                    int today = Convert.ToInt32(DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                    // The GetFiles wildcard also matches names such as OperationLog-x.log, so this
                    // pattern keeps only names with exactly eight digits.
                    Regex pattern = new Regex("^OperationLog-([0-9]{8})\\.log$");
                    foreach (string path in Directory.GetFiles(logFolderPath, "OperationLog-*.log"))
                    {
                        string name = Path.GetFileName(path);
                        Match match = pattern.Match(name);
                        if (match.Success)
                        {
                            int date = Convert.ToInt32(match.Groups[1].Value);
                            // The range includes lastuploaddate and excludes today's file.
                            if (lastuploaddate <= date && date < today)
                            {
                                filenames.Add(name);
                            }
                        }
                    }
                    // The dates are fixed width, so an ordinal sort puts the names in date order.
                    // GetFiles does not guarantee any order.
                    filenames.Sort(StringComparer.Ordinal);
                }
            }
            catch (Exception)
            {
                // Names already added stay in filenames, so the list may be partly filled when the
                // status is false.
                clientInfoStatus = false;
            }
        }
    }
}

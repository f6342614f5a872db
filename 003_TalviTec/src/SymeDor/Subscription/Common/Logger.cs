/*
 * Appends timestamped lines to one per-user log file, filtered by LogMode from
 * AppConfigRegHandler: errors need LogMode 1 or more, traces 2 or more. One lock serializes
 * appends within the process. Every exception in writing is swallowed, so logging never throws to
 * its caller.
 */
using TalviTec.SymeDor.Subscription.Configuration;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace TalviTec.SymeDor.Subscription.Common
{
    /// <summary>
    /// ログ出力クラス
    /// LogMode (AppConfigRegHandler): 0 = なし, 1 = エラーのみ, 2 以上 = エラーとトレース。
    /// 出力先: %LOCALAPPDATA%\DRAVONOR\MPM3\Subscription\Subscription.log
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// トレースログを出力する
        /// </summary>
        public static void WriteTraceLog(string message)
        {
            write(2, "TRACE", message);
        }

        /// <summary>
        /// エラーログを出力する
        /// </summary>
        public static void WriteErrorLog(Exception ex, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0, AuthorizationError authError = AuthorizationError.Unexpected)
        {
            // The compiler fills memberName and lineNumber at each call site; ex is formatted with
            // its ToString, which gives its type, message and stack trace.
            write(1, "ERROR", string.Format("{0}({1}) : [authError={2}] {3}", memberName, lineNumber, authError, ex));
        }

        private static void write(int level, string kind, string message)
        {
            try
            {
                // For example, LogMode 1 writes errors (level 1) and skips traces (level 2);
                // LogMode 0 skips both.
                if (AppConfigRegHandler.Instance.LogMode < level)
                {
                    return;
                }
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DRAVONOR", "MPM3", "Subscription");
                lock (_lock)
                {
                    // The folder is created on each write, so logging resumes if the folder is
                    // deleted.
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "Subscription.log"),
                        string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] {2} {3}{4}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, kind, message, Environment.NewLine));
                }
            }
            catch
            {
            }
        }
    }
}

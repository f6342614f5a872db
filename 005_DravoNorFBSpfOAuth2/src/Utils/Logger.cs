using System;
using System.Diagnostics;

namespace DravoNor.FB.Spf.OAuth2.Utils {

    /// <summary>
    /// Writes to System.Diagnostics.Trace; never throws, as it is called from catch and finally blocks.
    /// </summary>
    public static class Logger {

        public static void Info(object sender, string message) {
            Write("INFO", sender, message);
        }

        public static void Error(object sender, string message) {
            Write("ERROR", sender, message);
        }

        private static void Write(string level, object sender, string message) {
            try {
                Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {sender?.GetType().Name}: {message}");
            }
            catch {
            }
        }
    }
}

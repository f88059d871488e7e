// Stand-in for Belrezo.Util.Logging.EventLogger (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace Belrezo.Util.Logging
{
    /// <summary>
    /// Writes errors to Trace and to a log file under the user's local application data folder.
    /// Called from catch blocks everywhere, so no call ever throws.
    /// </summary>
    public static class EventLogger
    {
        private static readonly object _sync = new object();
        private static string _logFile;

        /// <summary>
        /// Logs an exception with a message; the message is a format string when args are given.
        /// </summary>
        public static void LogException(Exception ex, string message, params object[] args)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(FormatMessage(message, args));
                if (ex != null)
                {
                    sb.AppendLine();
                    sb.Append(ex.ToString());
                }
                Write("ERROR", sb.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs an error message with an optional detail line.
        /// </summary>
        public static void LogError(string message, string detail = null)
        {
            try
            {
                string text = message ?? string.Empty;
                if (!string.IsNullOrEmpty(detail))
                {
                    text += Environment.NewLine + detail;
                }
                Write("ERROR", text);
            }
            catch
            {
            }
        }

        private static string FormatMessage(string message, object[] args)
        {
            if (message == null)
            {
                return string.Empty;
            }
            if (args == null || args.Length == 0)
            {
                return message;
            }
            try
            {
                return string.Format(CultureInfo.InvariantCulture, message, args);
            }
            catch (FormatException)
            {
                return message + " " + string.Join(", ", Array.ConvertAll(args, a => Convert.ToString(a, CultureInfo.InvariantCulture)));
            }
        }

        private static void Write(string level, string text)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, text);
            try
            {
                Trace.WriteLine(line);
            }
            catch
            {
            }

            try
            {
                lock (_sync)
                {
                    string file = GetLogFile();
                    if (file != null)
                    {
                        File.AppendAllText(file, line + Environment.NewLine, Encoding.UTF8);
                    }
                }
            }
            catch
            {
                // The log file is best effort only.
            }
        }

        private static string GetLogFile()
        {
            if (_logFile == null)
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(appData))
                {
                    appData = Path.GetTempPath();
                }
                Assembly entry = Assembly.GetEntryAssembly();
                string appName = (entry != null) ? entry.GetName().Name : "Application";
                string folder = Path.Combine(Path.Combine(appData, appName), "Logs");
                Directory.CreateDirectory(folder);
                _logFile = Path.Combine(folder, "error.log");
            }
            return _logFile;
        }
    }
}

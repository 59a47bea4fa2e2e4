/*
 * Keeps one shared Logger that writes LogMessage rows into LogDatabase. LaunchLogger has to run
 * first with the database path: it initializes the store, deletes old logs and writes a start
 * marker. LogInfo, LogWarning and LogError format their arguments, tag the text and pass it to a
 * private Log that drops entries below LogLevel and adds the rest under a lock. LogException and
 * LogFunction prefix the text with "file::member(line)" from GenerateSourcePath, which
 * NotificationCenter also uses.
 */
namespace NorriNo.Toolkit
{
    using System;
    using System.Runtime.CompilerServices;
    using NorriNo.Views;
    using Xamarin.Forms;
    using NorriNo.Database;
    using NorriNo.Database.Models;

    #region debug and logging

    public class Logger
    {
        public Logger() { }

        /// <summary>
        /// Declaration order sets the numeric ranking Info &lt; Warning &lt; Error, which the
        /// threshold check in Log compares against.
        /// </summary>
        public enum Level
        {
            Info,
            Warning,
            Error
        }

        /// <summary>
        /// Minimum level that gets stored. The default is Info, the lowest value, so every message
        /// is kept until this is raised.
        /// </summary>
        public Level LogLevel { get; set; }

        public static string lastBatteryUpdate { get; set; }

        /// <summary>
        /// Created once when the type initializes, so every static logging call goes through the
        /// same LogLevel and lock.
        /// </summary>
        static readonly Logger _instance = new Logger();

        public static Logger Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Serializes LogDatabase.Add calls made from different threads through Log.
        /// </summary>
        object _logLock = new object();

        /// <summary>
        /// Must be called with the database path before any message is logged, since every message
        /// ends in LogDatabase.Add.
        /// </summary>
        public static void LaunchLogger(string dbPath)
        {
            Instance.StartLogging(dbPath);
        }

        #region lifecycle

        /// <summary>
        /// Runs in this order so old logs are pruned right after the store opens and the start
        /// marker is the first new entry. This write does not check LogLevel.
        /// </summary>
        private void StartLogging(string dbPath)
        {
            LogDatabase.LogInitialize(dbPath);
            LogDatabase.DeleteOldLogs();
            LogDatabase.Add(new LogMessage
            {
                FunctionName = nameof(Log),
                Message = "-----Starting Log Services-----",
                CreatedDate = DateTimeOffset.UtcNow,
            });
        }

        /// <summary>
        /// string.Format runs only when arguments are supplied. For example, ("Took {0} ms", 12)
        /// gives "Took 12 ms", while a message with no args is stored unchanged.
        /// </summary>
        private void Log(Level level, string message, params object[] args)
        {
            var formattedMessage = (args == null || args.Length == 0) ? message : string.Format(message, args);

            // The two-argument call resolves to the overload with optional caller parameters, so
            // that overload stores the entry.
            Log(level, formattedMessage);
        }

        /// <summary>
        /// The compiler fills caller at the call site, so FunctionName holds the member of this
        /// class that called here, such as LogException. lineNumber is not stored.
        /// </summary>
        private void Log(Level level, string message, [CallerLineNumber]int lineNumber = 0, [CallerMemberName]string caller = null)
        {
            // With LogLevel set to Warning, for example, Info messages return here while Warning
            // and Error messages are stored.
            if (level < LogLevel)
                return; //Don't log lower level messages

            var logMessage = new LogMessage
            {
                FunctionName = caller,
                Message = message,
                CreatedDate = DateTimeOffset.UtcNow,
            };

            lock(_logLock)
            {
                LogDatabase.Add(logMessage);
            }
        }

        #endregion

        #region Debug message protocol

        /// <summary>
        /// Log the specific message with info level.
        /// </summary>
        public static void LogInfo(string message, params object[] args)
        {
            Instance.Log(Level.Info, message, args);
        }

        /// <summary>
        /// Log the specific message with warning level.
        /// </summary>
        public static void LogWarning(string message, params object[] args)
        {
            // The "[WARN]" tag is added before formatting, so placeholders in message still get
            // filled from args.
            Instance.Log(Level.Warning, $"[WARN]{message}", args);
        }

        /// <summary>
        /// Log the specific message with error level.
        /// </summary>
        public static void LogError(string message, params object[] args)
        {
            Instance.Log(Level.Error, $"[ERROR]{message}", args);
        }

        /// <summary>
        /// Log the error level message with specific exception.
        /// </summary>
        public static void LogException(Exception ex, [CallerFilePath] string filePath = null, [CallerMemberName]string caller = null, [CallerLineNumber]int linenumber = 0)
        {
            var message = GenerateSourcePath(filePath, caller, linenumber);
            // The exception text from ToString, including its stack trace, follows the source
            // prefix in a single Error entry.
            Instance.Log(Level.Error, $"{message} - {ex.ToString()}");
        }

        /// <summary>
        /// Records an Info entry naming the calling file, member and line, optionally followed by "
        /// - " and message.
        /// </summary>
        public static void LogFunction(string message = null, [CallerFilePath] string filePath = null, [CallerMemberName]string caller = null, [CallerLineNumber]int linenumber = 0)
        {
            var sourcePath = GenerateSourcePath(filePath, caller, linenumber);

            if (message != null)
                sourcePath += " - " + message;

            // The path is empty only when file path, caller and message are all null. In that case
            // nothing is logged.
            if(!string.IsNullOrEmpty(sourcePath))
                Instance.Log(Level.Info, sourcePath);
        }

        public static string GenerateSourcePath(string filePath, string caller, int linenumber)
        {
            string result = string.Empty;

            if (filePath != null)
            {
                // The match ignores case, so "xamarin/norrino" in a build path is trimmed too. If
                // the marker is absent, the full path is kept.
                var index = filePath.IndexOf("Xamarin/NorriNo", StringComparison.CurrentCultureIgnoreCase);
                if (index != -1)
                {
                    // Skips the 15-character marker "Xamarin/NorriNo" plus its trailing
                    // separator. For example, ".../Xamarin/NorriNo/Toolkit/Logger.cs" becomes
                    // "Toolkit/Logger.cs".
                    result += filePath.Substring(index + 16);
                }
                else
                {
                    result += filePath;
                }
            }

            if (caller != null)
            {
                result += string.Format("::{0}({1})", caller, linenumber);
            }

            return result;
        }
        #endregion
    }
    #endregion
}

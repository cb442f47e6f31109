/*
 * Static logging front over NLog: Debug and Info calls are gated by RightLog, Warn and Error calls
 * by RightErrorLog. Each call runs String.Format only when arguments are given. It prefixes the
 * text with the caller's "Type.Method()", found by walking the stack past CLogger, ClTrace and
 * CExceptionManager frames, and writes it to an NLog logger cached by name. Without a logger name,
 * the name comes from the program name. The Error overloads all end in one ErrorLog, which can
 * also copy the text to the Windows event log through ClTraceEvt. Exceptions raised while logging
 * are caught and discarded.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DaldaTor
{
    public class CLogger
    {
        /// <summary>
        /// Process-wide switch for Debug and Info output; Warn and Error follow _rightErrorLog
        /// instead. Both start true and are read on each call without locking.
        /// </summary>
        static bool _rightLog = true;
        public static bool RightLog
        {
            get { return CLogger._rightLog; }
            set { CLogger._rightLog = value; }
        }

        static bool _rightErrorLog = true;
        public static bool RightErrorLog
        {
            get { return CLogger._rightErrorLog; }
            set { CLogger._rightErrorLog = value; }
        }

        /// <summary>
        /// Writes one Info line per non-null argument listing its public properties, e.g. an object
        /// of type Cfg with Port=80 and Host=null gives "Cfg : Port=80, Host=, ". A getter that
        /// throws ends the whole call in the catch, so later arguments are not logged. No format
        /// arguments are passed on, so braces in values are written as they are.
        /// </summary>
        public static void Parameters(params object[] parameters)
        {
            try
            {
                if (parameters != null)
                {
                    foreach (var config in parameters)
                    {
                        if (config != null)
                        {
                            var _configType = config.GetType();
                            string text = _configType.Name + " : ";
                            foreach (var property in _configType.GetProperties())
                            {
                                text += property.Name + "=" + property.GetValue(config, null)?.ToString() + ", ";
                            }
                            CLogger.Info(text);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Logs an empty message, giving just the caller prefix; the extra Debug() and DebugLog
        /// frames are skipped because CLogger is in the stack-walk ignore list.
        /// </summary>
        public static void Debug()
        {
            CLogger.DebugLog("", "");
        }
        public static void Debug(string message, string[] args)
        {
            try
            {
                CLogger.DebugLog("", message, args);
            }
            catch { }
        }
        public static void Debug(string message, params object[] args)
        {
            try
            {
                if (CLogger.RightLog)
                {
                    var method = getCurrentMethod();
                    var logger = getCurrentLogger();
                    // With arguments, a bad format string throws FormatException, which the catch
                    // discards, so nothing is logged; without arguments the message is written
                    // verbatim.
                    string _message = (args != null && args.Length > 0) ? String.Format(message, args) : message;
                    logger.Debug(method + "|" + _message);
                }
            }
            catch { }
        }
        /// <summary>
        /// An empty or whitespace loggerName falls back to the logger named after the program.
        /// </summary>
        public static void DebugLog(string loggerName, string message, params string[] args)
        {
            try
            {
                if (CLogger.RightLog)
                {
                    var method = CLogger.getCurrentMethod();
                    var logger = CLogger.getCurrentLogger(loggerName);
                    string _message = (args != null && args.Length > 0) ? String.Format(message, args) : message;
                    logger.Debug(method + "|" + _message);
                }
            }
            catch { }
        }

        public static void Info()
        {
            CLogger.InfoLog("", "");
        }
        public static void Info(string message, string[] args)
        {
            try
            {
                CLogger.InfoLog("", message, args);
            }
            catch { }
        }
        public static void Info(string message, params object[] args)
        {
            try
            {
                if (CLogger.RightLog)
                {
                    var method = getCurrentMethod();
                    var logger = getCurrentLogger();
                    string _message = (args != null && args.Length > 0) ? String.Format(message, args) : message;
                    logger.Info(method + "|" + _message);
                }
            }
            catch { }
        }
        /// <summary>
        /// A levelMethod above zero logs a chain of callers instead of one; see getCurrentMethod.
        /// </summary>
        public static void Info(int levelMethod, string message, params object[] args)
        {
            try
            {
                if (CLogger.RightLog)
                {
                    var method = getCurrentMethod(levelMethod);
                    var logger = getCurrentLogger();
                    string _message = (args != null && args.Length > 0) ? String.Format(message, args) : message;
                    logger.Info(method + "|" + _message);
                }
            }
            catch
            {
            }
        }
        public static void InfoLog(string loggerName, string message, params string[] args)
        {
            try
            {
                if (CLogger.RightLog)
                {
                    var method = CLogger.getCurrentMethod();
                    var logger = CLogger.getCurrentLogger(loggerName);
                    string _message = (args != null && args.Length > 0) ? String.Format(message, args) : message;
                    logger.Info(method + "|" + _message);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gated by RightErrorLog, and the prefix is separated by " : " rather than "|".
        /// </summary>
        public static void Warn(string message, params object[] args)
        {
            try
            {
                if (CLogger.RightErrorLog)
                {
                    var method = getCurrentMethod();
                    var logger = getCurrentLogger();
                    string _message = (args != null && args.Length > 0) ? String.Format(message, args) : message;
                    logger.Warn(method + " : " + _message);
                }
            }
            catch { }
        }
        public static void WarnLog(string loggerName, string message, params string[] args)
        {
            try
            {
                if (CLogger.RightErrorLog)
                {
                    var method = getCurrentMethod();
                    var logger = getCurrentLogger(loggerName);
                    string _message = (args != null && args.Length > 0) ? String.Format(message, args) : message;
                    logger.Warn(method + " : " + _message);
                }
            }
            catch { }
        }

        public static void Error(Exception exception)
        {
            CLogger.ErrorLog(null, exception, null);
        }
        public static void Error(Exception exception, bool isEventLog)
        {
            CLogger.ErrorLog(null, exception, null, isEventLog);
        }
        public static void ErrorLog(string loggerName, Exception exception)
        {
            CLogger.ErrorLog(loggerName, exception, null);
        }
        public static void Error(string message, params string[] args)
        {
            CLogger.ErrorLog(null, null, message, args);
        }
        public static void ErrorLog(string loggerName, string message, params string[] args)
        {
            CLogger.ErrorLog(loggerName, null, message, args);
        }
        public static void Error(Exception exception, string message, params string[] args)
        {
            CLogger.ErrorLog(null, exception, message, args);
        }
        public static void ErrorLog(string loggerName, Exception exception, string message, params string[] args)
        {
            CLogger.ErrorLog(loggerName, exception, message, false, args);
        }
        /// <summary>
        /// Central error path. A null or empty loggerName uses the program-derived logger. The
        /// exception text goes after the formatted message on a new line, or stands alone if the
        /// message is empty. With isEventLog, the same text plus source and stack trace goes to
        /// ClTraceEvt at Error level. WriteEvt runs string.Format on it even with no arguments, so
        /// a brace in the text makes it log an ERROR line through ClTrace instead of writing an
        /// event.
        /// </summary>
        public static void ErrorLog(string loggerName, Exception exception, string message, bool isEventLog = false, params string[] args)
        {
            try
            {
                if (CLogger.RightErrorLog)
                {
                    var method = getCurrentMethod();
                    Logger _logger = null;
                    if (String.IsNullOrEmpty(loggerName))
                        _logger = getCurrentLogger();
                    else
                        _logger = getCurrentLogger(loggerName);
                    string _message = (args != null && args.Length > 0) ? String.Format(message, args) : message;
                    // Exception text is joined in after formatting, so its braces are kept as they are.
                    if (exception != null)
                        _message = String.IsNullOrEmpty(_message) ? GetExceptionMessage(exception) : _message + Environment.NewLine + GetExceptionMessage(exception);
                    _logger.Error(method + " : " + _message);

                    if (isEventLog)
                        ClTraceEvt.WriteEvt(method + " : " + _message + Environment.NewLine + exception?.Source + Environment.NewLine + exception?.StackTrace, EventLogEntryType.Error);
                }
            }
            catch { }
        }

        /// <summary>
        /// Joins the message, then only the first InnerException's message, then Source and
        /// StackTrace, each on its own labeled line and each skipped when empty; null gives an
        /// empty string.
        /// </summary>
        private static string GetExceptionMessage(Exception ex)
        {
            string errMessage = "";
            if (ex != null)
            {
                errMessage = ex.Message;
                if (ex.InnerException != null && !String.IsNullOrEmpty(ex.InnerException.Message))
                    errMessage += Environment.NewLine + "InnerException: " + ex.InnerException.Message;

                if (!String.IsNullOrEmpty(ex.Source))
                    errMessage += Environment.NewLine + "Source: " + ex.Source;

                if (!String.IsNullOrEmpty(ex.StackTrace))
                    errMessage += Environment.NewLine + "StackTrace: " + ex.StackTrace;
            }
            return errMessage;
        }

        /// <summary>
        /// Loggers cached by name, one entry per distinct name for the life of the process; access
        /// is serialized by locking on typeof(CLogger).
        /// </summary>
        private static Dictionary<string, Logger> _loggers = new Dictionary<string, Logger>();
        private static Logger getCurrentLogger()
        {
            // The same lock is taken again inside getCurrentLogger(string) on this thread, which
            // Monitor locks allow.
            lock (typeof(CLogger))
            {
                // Program name without ".exe". If it holds "SELDAREX_" plus letters or digits
                // followed by a hyphen, only the part before the hyphen is kept, e.g.
                // "SELDAREX_Ab1-x.exe" gives "SELDAREX_Ab1".
                string loggerName = AppDomain.CurrentDomain.FriendlyName;
                loggerName = loggerName.Replace(".exe", "");
                Match match = Regex.Match(loggerName, @"(SELDAREX_[a-zA-Z0-9]+)-");
                if (match != null && match.Groups.Count > 1 && match.Groups[1].Captures.Count > 0)
                    loggerName = match.Groups[1].Captures[0].Value;

                return getCurrentLogger(loggerName);
            }
        }
        private static Logger getCurrentLogger(string loggerName)
        {
            if (String.IsNullOrWhiteSpace(loggerName))
                return getCurrentLogger();

            lock (typeof(CLogger))
            {
                if (!_loggers.ContainsKey(loggerName))
                {
                    var logger = LogManager.GetLogger(loggerName);
                    _loggers.Add(loggerName, logger);
                }
                return _loggers[loggerName];
            }
        }
        /// <summary>
        /// Returns "Type.Method()" of the caller. Frame 0 is this method and frame 1 is the CLogger
        /// method calling it, so the walk starts at frame 2. With levelMethod 0 or less, it keeps
        /// going while the frame's type is in listIgnore, so wrappers such as Info() to InfoLog or
        /// ClTrace.WriteLine are passed over. With levelMethod n above zero, it reads exactly n+1
        /// frames from frame 2 and joins them with "|". For example, with n=1, A.Run calling
        /// Info(1, ...) from B.Main gives "A.Run()|B.Main()".
        /// </summary>
        private static string getCurrentMethod(int levelMethod = 0)
        {
            var listIgnore = new string[] { "CLogger", "ClTrace", "CExceptionManager" };
            StackFrame sf;
            MethodBase mb;
            int i = 2, j = i;
            string method = "";
            string lastMethod = "";
            do
            {
                sf = new StackFrame(i);
                mb = sf?.GetMethod();
                // An ignored frame leaves lastMethod unchanged, so in the chained form it repeats
                // the previous name.
                if (mb != null && !listIgnore.Contains(mb.DeclaringType.Name))
                    lastMethod = mb.DeclaringType.Name + "." + mb.Name + "()";

                if (levelMethod > 0)
                    method = String.IsNullOrEmpty(method) ? lastMethod : String.Join("|", method, lastMethod);
                else
                    method = lastMethod;

                i++;
            }
            while ((levelMethod <= 0 && listIgnore.Contains(sf.GetMethod().DeclaringType.Name)) || i < (j + levelMethod + 1));

            return method;
        }
    }
}

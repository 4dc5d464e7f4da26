/*
 * Routes log entries either to caller-installed delegates or to one log4net logger named after the
 * SystemCore namespace. Each level method first offers the entry to WriteExternalLog, and only
 * when no outer handler takes it does the message go to log4net, with exception text folded in by
 * GetException. Fatal, Error, Warning, Info and Debug use ILog's own methods. Emergency, Alert,
 * Critical, Severe, Notice, Trace and Verbose go through Write and WriteFormat and from there
 * through the ILogExt extensions. Each write returns true when a handler or log4net took the
 * entry, and false when the logger is missing or the message is empty.
 */
using System;
using System.Diagnostics;
using System.Reflection;

using SystemCore;

using log4net;
using log4net.Config;
using log4net.Repository;

using log4net.Core;

namespace SystemCore
{
    /// <summary>
    /// Lets ILog log at any log4net Level, since ILog itself only offers fixed-level methods. Both
    /// methods pass their own declaring type as the stack boundary so log4net can find the caller's
    /// location, and both catch their exceptions and report them through CLog.Error.
    /// </summary>
    internal static class ILogExt
    {
        public static void Write(this ILog log, log4net.Core.Level level, string message)
        {
            try
            {
                if (log != null && log.Logger != null)
                    log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, level, message, null);
            }
            catch (Exception e)
            {
                CLog.Error("Write log={0} failed by level={1}.", e, message, level);
            }
        }

        public static void WriteFormat(this ILog log, log4net.Core.Level level, string message, params object[] args)
        {
            try
            {
                // The level is checked first so String.Format is skipped for disabled levels; a
                // format string whose placeholders do not match args throws and ends in the catch
                // below.
                if (log != null && log.Logger != null && log.Logger.IsEnabledFor(level))
                {
                    string msg = String.Format(message, args);
                    log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, level, msg, null);
                }
            }
            catch (Exception e)
            {
                CLog.Error("Write log={0} failed by level={1}.", e, message, level, args);
            }
        }
    }

    public static class CLog
    {
        // A singleton of log4net.ILog object.
        private static ILog log = null;
        /// <summary>
        /// If GetLogger throws, log stays null, and from then on every method that reaches log4net
        /// returns false after the external handlers have had their turn.
        /// </summary>
        static CLog()
        {
            try
            {
                log = LogManager.GetLogger(typeof(CLog).Namespace);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handlers receive the level, the raw message, the exception and the raw args, all
        /// unformatted; the return value matters only for OnWriteOuterLog.
        /// </summary>
        public delegate bool OnWriteExternalLog(Level level, string message, Exception e, params object[] args);
        /// <summary>
        /// When set, this handler sees every entry first; returning true ends the write, and
        /// returning false lets log4net write it as well.
        /// </summary>
        public static OnWriteExternalLog OnWriteOuterLog { get; set; }
        /// <summary>
        /// Used only while OnWriteOuterLog is null; it is called in addition to log4net, and its
        /// return value is ignored.
        /// </summary>
        public static OnWriteExternalLog OnWriteAppendedLog { get; set; }

        public static Level Threshold
        {
            get
            {
                // Level.Off stands for no usable logger or repository.
                if (log == null || log.Logger == null || log.Logger.Repository == null)
                    return Level.Off;
                return log.Logger.Repository.Threshold;
            }
        }

        public static bool IsEnabledFor(log4net.Core.Level level)
        {
            if (log == null || log.Logger == null)
                return false;
            return log.Logger.IsEnabledFor(level);
        }

        /// <summary>
        /// Adds the exception type, message and stack trace under the message. For example, "Open
        /// failed" with an IOException whose message is "bad {x}" gives "Open failed\r\n   Catch
        /// System.IO.IOException: bad (x)\r\n", then the stack trace and a dot. Braces become
        /// parentheses because the result is later used as a format string. An exception without a
        /// stack trace, such as one never thrown, adds nothing.
        /// </summary>
        public static string GetException(string message, Exception e)
        {
            message = message ?? String.Empty;
            if (e == null || String.IsNullOrEmpty(e.StackTrace) || String.IsNullOrEmpty(e.Message))
                return message;
            return message + "\r\n"
                 + "   Catch " + e.GetType().ToString() + ": " + e.Message.Replace("{", "(").Replace("}", ")").Replace("\r\n", "\r\n   ") + "\r\n"
                 + e.StackTrace + ".";
        }

        /// <summary>
        /// Returns true only when an outer handler exists and reports that it handled the entry;
        /// the appended handler always leads to false, so the caller goes on to log4net.
        /// </summary>
        private static bool WriteExternalLog(Level level, string message, Exception e, params object[] args)
        {
            if (OnWriteOuterLog != null)
                return OnWriteOuterLog(level, message, e, args);
            //----------------------------------------
            if (OnWriteAppendedLog != null)
                OnWriteAppendedLog(level, message, e, args);
            return false;
        }

        #region Emergency, Fatal, Alert, Critical, Severe, Error, Warning, Notice, Info, Debug, Trace, Verbose.

        /// <summary>
        /// This group has no dedicated ILog method, so each call maps to Write or WriteFormat with
        /// an explicit level.
        /// </summary>
        public static bool Emergency(string message) // Append a log of emergency level.
        {
            return Write(Level.Emergency, message);
        }
        public static bool Emergency(string message, params object[] args) // Append a log of emergency level.
        {
            return WriteFormat(Level.Emergency, message, args);
        }

        public static bool Emergency(string message, Exception e) // Append a log of emergency level.
        {
            return Write(Level.Emergency, message, e);
        }
        public static bool Emergency(string message, Exception e, params object[] args) // Append a log of emergency level.
        {
            return WriteFormat(Level.Emergency, message, e, args);
        }

        public static bool Fatal(string message) // Append a log of fatal level.
        {
            // The cast picks the Exception overload; a plain null would be ambiguous with the
            // params overload.
            return Fatal(message, (Exception)null);
        }
        public static bool Fatal(string message, params object[] args) // Append a log of fatal level.
        {
            // Here null fills the Exception parameter, so the three-parameter overload runs with
            // no exception.
            return Fatal(message, null, args);
        }

        public static bool Fatal(string message, Exception e) // Append a log of fatal level.
        {
            if (WriteExternalLog(Level.Fatal, message, e, null))
                return true;
            //----------------------------------------
            if (log == null || String.IsNullOrEmpty(message))
                return false;
            log.Fatal(GetException(message, e));
            return true;
        }
        public static bool Fatal(string message, Exception e, params object[] args) // Append a log of fatal level.
        {
            if (WriteExternalLog(Level.Fatal, message, e, args))
                return true;
            //----------------------------------------
            if (log == null || String.IsNullOrEmpty(message))
                return false;
            //----------------------------------------
            log.FatalFormat(GetException(message, e), args);
            return true;
        }

        public static bool Alert(string message) // Append a log of alert level.
        {
            return Write(Level.Alert, message);
        }
        public static bool Alert(string message, params object[] args) // Append a log of alert level.
        {
            return WriteFormat(Level.Alert, message, args);
        }

        public static bool Alert(string message, Exception e) // Append a log of alert level.
        {
            return Write(Level.Alert, message, e);
        }
        public static bool Alert(string message, Exception e, params object[] args) // Append a log of alert level.
        {
            return WriteFormat(Level.Alert, message, e, args);
        }

        public static bool Critical(string message) // Append a log of critical level.
        {
            return Write(Level.Critical, message);
        }
        public static bool Critical(string message, params object[] args) // Append a log of critical level.
        {
            return WriteFormat(Level.Critical, message, args);
        }

        public static bool Critical(string message, Exception e) // Append a log of critical level.
        {
            return Write(Level.Critical, message, e);
        }
        public static bool Critical(string message, Exception e, params object[] args) // Append a log of critical level.
        {
            return WriteFormat(Level.Critical, message, e, args);
        }

        public static bool Severe(string message) // Append a log of severe level.
        {
            return Write(Level.Severe, message);
        }
        public static bool Severe(string message, params object[] args) // Append a log of severe level.
        {
            return WriteFormat(Level.Severe, message, args);
        }

        public static bool Severe(string message, Exception e) // Append a log of severe level.
        {
            return Write(Level.Severe, message, e);
        }
        public static bool Severe(string message, Exception e, params object[] args) // Append a log of severe level.
        {
            return WriteFormat(Level.Severe, message, e, args);
        }

        public static bool Error(string message) // Logging a simple error message.
        {
            return Error(message, (Exception)null);
        }
        public static bool Error(string message, params object[] args) // Append a log of error level.
        {
            return Error(message, null, args);
        }

        public static bool Error(string message, Exception e) // Append a log of error level.
        {
            if (WriteExternalLog(Level.Error, message, e, null))
                return true;
            //----------------------------------------
            if (log == null || String.IsNullOrEmpty(message))
                return false;
            log.Error(GetException(message, e));
            return true;
        }
        /// <summary>
        /// Calls such as Error(format, e, x, y) bind here rather than to the params-only overload.
        /// An exception given right after the format string is therefore not a format argument, and
        /// {0} means x.
        /// </summary>
        public static bool Error(string message, Exception e, params object[] args) // Append a log of error level.
        {
            if (WriteExternalLog(Level.Error, message, e, args))
                return true;
            //----------------------------------------
            if (log == null || String.IsNullOrEmpty(message))
                return false;
            // The combined text is the format string, so braces from the exception message must
            // already have been replaced by GetException.
            log.ErrorFormat(GetException(message, e), args);
            return true;
        }

        public static bool Warning(string message) // Logging a simple warning message.
        {
            return Warning(message, (Exception)null);
        }
        public static bool Warning(string message, params object[] args) // Append a log of warning level.
        {
            return Warning(message, null, args);
        }

        public static bool Warning(string message, Exception e) // Append a log of warning level.
        {
            if (WriteExternalLog(Level.Warn, message, e, null))
                return true;
            //----------------------------------------
            if (log == null || String.IsNullOrEmpty(message))
                return false;
            log.Warn(GetException(message, e));
            return true;
        }
        public static bool Warning(string message, Exception e, params object[] args) // Append a log of warning level.
        {
            if (WriteExternalLog(Level.Warn, message, e, args))
                return true;
            //----------------------------------------
            if (log == null || String.IsNullOrEmpty(message))
                return false;
            log.WarnFormat(GetException(message, e), args);
            return true;
        }

        public static bool Notice(string message) // Append a log of notice level.
        {
            return Write(Level.Notice, message);
        }
        public static bool Notice(string message, params object[] args) // Append a log of notice level.
        {
            return WriteFormat(Level.Notice, message, args);
        }

        public static bool Info(string message) // Logging common running messages.
        {
            if (WriteExternalLog(Level.Info, message, null, null))
                return true;
            //----------------------------------------
            if (log == null || String.IsNullOrEmpty(message))
                return false;
            // Info and Debug take no exception and send the message to log4net without
            // GetException.
            log.Info(message);
            return true;
        }
        public static bool Info(string message, params object[] args) // Logging common running messages.
        {
            if (WriteExternalLog(Level.Info, message, null, args))
                return true;
            //----------------------------------------
            if (log == null || String.IsNullOrEmpty(message))
                return false;
            log.InfoFormat(message, args);
            return true;
        }

        public static bool Debug(string message) // Logging a simple debug message.
        {
            if (WriteExternalLog(Level.Debug, message, null, null))
                return true;
            //----------------------------------------
            if (log == null || String.IsNullOrEmpty(message))
                return false;
            log.Debug(message);
            return true;
        }
        public static bool Debug(string message, params object[] args) // Logging a simple debug message.
        {
            if (WriteExternalLog(Level.Debug, message, null, args))
                return true;
            //----------------------------------------
            if (log == null || String.IsNullOrEmpty(message))
                return false;
            log.DebugFormat(message, args);
            return true;
        }

        public static bool Trace(string message) // Append a log of trace level.
        {
            return Write(Level.Trace, message);
        }
        public static bool Trace(string message, params object[] args) // Append a log of trace level.
        {
            return WriteFormat(Level.Trace, message, args);
        }

        public static bool Verbose(string message) // Append a log of verbose level.
        {
            return Write(Level.Verbose, message);
        }
        public static bool Verbose(string message, params object[] args) // Append a log of verbose level.
        {
            return WriteFormat(Level.Verbose, message, args);
        }
        #endregion

        public static bool Write(log4net.Core.Level level, string message)
        {
            return Write(level, message, null);
        }
        public static bool Write(log4net.Core.Level level, string message, Exception e)
        {
            if (WriteExternalLog(level, message, e, null))
                return true;
            //----------------------------------------
            if (log == null || String.IsNullOrEmpty(message))
                return false;
            // ILog has no Write member, so this is the ILogExt extension with the chosen level.
            log.Write(level, GetException(message, e));
            return true;
        }

        public static bool WriteFormat(log4net.Core.Level level, string message, params object[] args)
        {
            return WriteFormat(level, message, null, args);
        }
        public static bool WriteFormat(log4net.Core.Level level, string message, Exception e, params object[] args)
        {
            if (WriteExternalLog(level, message, e, args))
                return true;
            //----------------------------------------
            if (log == null || String.IsNullOrEmpty(message))
                return false;
            // Resolves to ILogExt.WriteFormat, which formats only when the level is enabled.
            log.WriteFormat(level, GetException(message, e), args);
            return true;
        }

        /// <summary>
        /// Hands the work to CFile.ClearFiles, whose parameters take the pattern before the day
        /// count.
        /// </summary>
        public static int ClearLogFiles(string directoryName, uint keepDays, string extension = "*.log")
        {
            return CFile.ClearFiles(directoryName, extension, keepDays);
        }

        #region Other Tools

        /// <summary>
        /// Skips skipFrames frames and reports whether the method in the next frame belongs to a
        /// module whose lowercased file name is systemcore.dll or systemwin.dll. A stack too short
        /// to have that frame returns false, and so does any exception.
        /// </summary>
        public static bool IsCustomSystemDll(int skipFrames = 4)
        {
            try
            {
                StackTrace stackTrace = new StackTrace(skipFrames);
                StackFrame stackFrame = stackTrace.GetFrame(0);
                if (stackFrame == null)
                    return false;
                string moduleName = stackFrame.GetMethod().Module.Name.ToLower();
                return (moduleName == "systemcore.dll" || moduleName == "systemwin.dll");
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}

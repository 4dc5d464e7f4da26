/*
 * Writes start and end log lines naming an assembly's module and version, together with the host's
 * MAC address, machine name and user name. The two private lookups turn any exception into an
 * empty string, so a failed lookup leaves a blank field instead of stopping the log line. Each
 * public method logs an error and returns false for a null type.
 */
using System;

namespace SystemCore
{
    public static class CVersion
    {
        static string GetMachineName()
        {
            try
            {
                return System.Environment.MachineName;
            }
            catch
            {
                return string.Empty;
            }
        }

        static string GetUserName()
        {
            try
            {
                return System.Environment.UserName;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static bool StartVersion(Type assemblyType, bool insertEmptyLine = false)
        {
            // The CRLF goes before the text of a start line, so a blank line separates it from
            // earlier output; EndVersion puts it after its text instead.
            string emptyLineLog = insertEmptyLine ? "\r\n" : string.Empty;
            if (assemblyType == null)
            {
                CLog.Error("{0}Invalid assemblyType for StartVersion().", emptyLineLog);
                return false;
            }

            CLog.Info(string.Format("{0}Start {1} V{2} in MAC={3}, Machine={4}, User={5}.", emptyLineLog, assemblyType.Module.Name, assemblyType.Assembly.GetName().Version.ToString(), CNetwork.GetMacAddress(false), GetMachineName(), GetUserName()));
            return true;
        }

        public static bool EndVersion(Type assemblyType, bool appendEmptyLine = false)
        {
            // The CRLF is added at the end here, so a blank line follows the end line.
            string emptyLineLog = appendEmptyLine ? "\r\n" : string.Empty;
            if (assemblyType == null)
            {
                CLog.Error("Invalid assemblyType for EndVersion().{0}", emptyLineLog);
                return false;
            }

            CLog.Info(string.Format("End {0} V{1} in MAC={2}, Machine={3}, User={4}.{5}", assemblyType.Module.Name, assemblyType.Assembly.GetName().Version.ToString(), CNetwork.GetMacAddress(false), GetMachineName(), GetUserName(), emptyLineLog));
            return true;
        }
    }
}

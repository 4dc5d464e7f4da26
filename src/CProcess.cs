using System;
using System.Diagnostics;

namespace SystemCore
{
    /// <summary>
    /// 行程相關小幫手。
    /// </summary>
    public static class CProcess
    {
        #region ExecuteShell

        /// <summary>
        /// 執行程序。
        /// </summary>
        /// <param name="fileName">指定要執行之檔案名稱或完整路徑。</param>
        /// <param name="arguments">指定要執行之參數。</param>
        /// <param name="result">傳回執行之結果。</param>
        /// <param name="redirectStandardInput">指定是否需重新導向輸入資訊。</param>
        /// <returns>傳回是否執行成功。</returns>
        public static bool ExecuteShell(string fileName, string arguments, out string result, bool redirectStandardInput = false)
        {
            try
            {
                var info = new ProcessStartInfo();
                // UseShellExecute must be false for output redirection to work, so fileName must
                // name an executable file and not a document to open by association.
                info.FileName = CFile.GetFullPath(fileName);
                info.Arguments = arguments;
                info.CreateNoWindow = true;
                info.RedirectStandardOutput = true;
                info.RedirectStandardInput = redirectStandardInput;
                info.UseShellExecute = false;

                using (var process = new Process())
                {
                    process.StartInfo = info;
                    process.Start();
                    // Nothing is written to a redirected input, so it is closed at once and the
                    // program reads its end instead of waiting for input.
                    if (redirectStandardInput)
                        process.StandardInput.Close();

                    // Output is read to its end before waiting. Waiting first could hang if the
                    // child fills the pipe buffer and blocks on writing. Standard error is not
                    // redirected and is not captured.
                    result = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }

                // The exit code is not checked. true only means the process started and its output
                // was read.
                return true;
            }
            catch (Exception e)
            {
                result = string.Empty;
                CLog.Error("Execute failed: {0} {1}.", e, fileName, arguments);
                return false;
            }
        }

        /// <summary>
        /// 執行程序。
        /// </summary>
        /// <param name="fileName">指定要執行之檔案名稱或完整路徑。</param>
        /// <param name="arguments">指定要執行之參數。</param>
        /// <param name="redirectStandardInput">指定是否需重新導向輸入資訊。</param>
        /// <returns>傳回執行之結果。</returns>
        public static string ExecuteShell(string fileName, string arguments = "", bool redirectStandardInput = false)
        {
            var result = string.Empty;
            // A failure becomes an empty string, so callers cannot tell a failed start from a
            // program that printed nothing.
            if (ExecuteShell(fileName, arguments, out result, redirectStandardInput))
            {
                return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// 終止工作行程。
        /// </summary>
        /// <param name="fileName">要執行工作之檔案名稱或完整路徑。</param>
        /// <returns>傳回是否成功執行。</returns>
        public static bool KillShell(string fileName)
        {
            try
            {
                // The comparison is made on lower-cased names, so matching ignores case. A process
                // name lacks the executable's ".exe" extension, so a file name with it matches too.
                fileName = CFile.GetFileName(fileName).ToLower();

                var processes = Process.GetProcesses();
                if (processes != null)
                {
                    foreach (var process in processes)
                    {
                        // Only the first process with a matching name is killed. Other copies keep
                        // running.
                        string processName = process.ProcessName.ToLower();
                        if (processName == fileName || processName + ".exe" == fileName)
                        {
                            process.Kill();
                            break;
                        }
                    }
                }

                // Finding no match still returns true. false only means an exception occurred,
                // such as being denied access to a process.
                return true;
            }
            catch (Exception e)
            {
                CLog.Error("Kill failed: {0}.", e, fileName);
                return false;
            }
        }

        #endregion ExecuteShell
    }
}

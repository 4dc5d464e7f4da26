using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace SystemCore
{
    // File and Directory 操作类.
    public static class CFile
    {
        // 检查指定的路径是不是根路径: 盘符路径 或 Linux根路径 或 网络共享路径.
        public static bool IsRootPath(string path)
        {
            // A null or empty path is never treated as rooted, so callers fall through to their
            // own empty-path handling.
            if (string.IsNullOrEmpty(path)) {
                return false;
            }
            // 检查是否含有盘符信息或Linux根路径标记.
            if (path.IndexOf(":\\") == 1 || path.IndexOf("/") == 0 || path.IndexOf("\\\\") == 0) {
                return true;
            }
            return false;
        }

        // 取当前应用程序的完整路径字符串.
        public static string GetFullApplicationPath()
        {
            try {
                // The entry assembly is the running program's own file; under Mono the process
                // module is the mono runtime instead.
                return System.Reflection.Assembly.GetEntryAssembly().Location;
            }
            catch (Exception ex) {
                // Failures are logged and turned into an empty string, so callers must test for
                // empty rather than catch.
                CLog.Error("Get full application path failed.", ex);
                return string.Empty;
            }
        }

        // 取当前应用程序的完整目录路径字符串.
        public static string GetFullApplicationDirectory()
        {
            try {
                // The result always ends with a separator, which lets GetFullPath append a
                // relative path directly without adding one.
                return CheckLastDirectorySeparatorChar(AppDomain.CurrentDomain.BaseDirectory);
            }
            catch (Exception ex) {
                CLog.Error("Get full application directory failed.", ex);
                return string.Empty;
            }
        }

        // 将指定的路径转为完整路径.
        public static string GetFullPath(string path)
        {
            // Every path-based method below goes through here, so an empty return from this method
            // is the shared failure signal.
            if (string.IsNullOrEmpty(path)) {
                CLog.Error("Invalid path for GetFullPath().");
                return string.Empty;
            }

            // by doing this you can ensure that the path sent to the Directory.Exists 
            // will not contain any invalid characters.
            try {
                string fullPath = string.Empty;
                if (IsRootPath(path)) {
                    fullPath = Path.GetFullPath(path);
                }
                else {
                    // The application directory already ends with a separator, so plain
                    // concatenation is enough. For example, "D:\App\" + "logs\a.log" becomes
                    // "D:\App\logs\a.log", and Path.GetFullPath then resolves any ".." segments.
                    fullPath = Path.GetFullPath(GetFullApplicationDirectory() + path);
                }
                return fullPath;
            }
            catch (Exception ex) {
                // An invalid character or malformed path makes Path.GetFullPath throw, and that
                // becomes an empty string here.
                CLog.Error("Get full path failed by {0}.", ex, path);
                return string.Empty;
            }
        }

        #region Path, DirectoryName, FileName 的检查方法: 取非法字符集, 检查.

        // 取一组非法的路径字符对.
        public static char[] GetInvalidPathChars()
        {
            return Path.GetInvalidPathChars();
        }

        // 取一组可见的非法的路径字符对.
        public static char[] GetVisibleInvalidPathChars()
        {
            // Keeps only printable ASCII from space through '~', so the list can be shown to a
            // user without control characters.
            return Path.GetInvalidPathChars().Where(c => (c >= ' ' && c <= '~')).ToArray();
        }

        // 检查目录或文件路径中是否含有非法字符，有则返回失败。
        public static bool CheckPath(string path)
        {
            if (string.IsNullOrEmpty(path)) {
                return false;
            }

            // 排查列表是 Path.GetInvalidPathChars()
            char[] invalidChars = Path.GetInvalidPathChars();
            // Keeps Intersect from throwing if the platform list were ever null. An empty list
            // accepts every path.
            if (invalidChars == null) {
                invalidChars = new char[0] { };
            }

            // 检查是否含有非法的路径和文件名字符.
            IEnumerable<char> intersectChars = path.Intersect(invalidChars);
            // Any single shared character rejects the whole path.
            if (intersectChars != null && intersectChars.Count() > 0) {
                return false;
            }
            return true;
        }

        // 取一组非法的文件名字符对.
        public static char[] GetInvalidFileNameChars()
        {
            return Path.GetInvalidFileNameChars();
        }

        // 取一组可见的非法的文件名字符对.
        public static char[] GetVisibleInvalidFileNameChars()
        {
            // Same printable-ASCII filter as GetVisibleInvalidPathChars, applied to the file-name
            // set.
            return Path.GetInvalidFileNameChars().Where(c => (c >= ' ' && c <= '~')).ToArray();
        }

        // 检查文件名称中是否含有非法字符，有则返回失败。
        public static bool CheckFileName(string path)
        {
            if (string.IsNullOrEmpty(path)) {
                return false;
            }

            // 排查列表是 Path.GetInvalidFileNameChars()
            char[] invalidChars = Path.GetInvalidFileNameChars();
            // Same null guard as CheckPath. An empty list would accept any name.
            if (invalidChars == null) {
                invalidChars = new char[0] { };
            }

            // 检查是否含有非法的路径和文件名字符.
            IEnumerable<char> intersectChars = path.Intersect(invalidChars);
            // File-name rules are stricter than path rules, so separators such as '\' and ':' fail
            // here.
            if (intersectChars != null && intersectChars.Count() > 0) {
                return false;
            }
            return true;
        }

        // 取一组非法的路径和文件名字符对.
        public static char[] GetInvalidPathAndFileNameChars()
        {
            // The union removes duplicates, so each character appears once even when it is in both
            // sets.
            char[] invalidPathChars = Path.GetInvalidPathChars();
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            // 两个集合求并集.
            return (invalidPathChars.Union(invalidFileNameChars)).ToArray();
        }

        // 取一组可见的非法的路径和文件名字符对.
        public static char[] GetVisibleInvalidPathAndFileNameChars()
        {
            // 取一组非法的路径和文件名字符对.
            return GetInvalidPathAndFileNameChars().Where(c => (c >= ' ' && c <= '~')).ToArray();
        }

        // 检查文件路径中是否含有非法字符，有则返回失败。
        public static bool CheckPathAndFileName(string path)
        {
            // Only the last segment gets the stricter file-name check. A path ending in a
            // separator has an empty file name and therefore fails.
            return CheckPath(path) && CheckFileName(GetFileName(path));
        }

        #endregion

        #region FileName 获取方法: 取名称, 取扩展名, 获取指定路径下的文件的最大文件名序号.

        // 取文件名称.
        public static string GetFileName(string path)
        {
            if (string.IsNullOrEmpty(path)) {
                return string.Empty;
            }

            try {
                // Returns an empty string when the path ends in a separator.
                return Path.GetFileName(path);
            }
            catch (Exception ex) {
                CLog.Error("Get file name failed by {0}.", ex, path);
                return string.Empty;
            }
        }

        // 取文件名称.
        public static string GetFileNameWithoutExtension(string path)
        {
            if (string.IsNullOrEmpty(path)) {
                return string.Empty;
            }

            try {
                // Only the last extension is removed, so "a.tar.gz" gives "a.tar".
                return Path.GetFileNameWithoutExtension(path);
            }
            catch (Exception ex) {
                CLog.Error("Get file name without extension failed by {0}.", ex, path);
                return string.Empty;
            }
        }

        // 取文件扩展名.
        public static string GetExtension(string path)
        {
            if (string.IsNullOrEmpty(path)) {
                return string.Empty;
            }

            try {
                // The result includes the leading dot, for example ".log", and is empty when there
                // is no extension.
                return Path.GetExtension(path);
            }
            catch (Exception ex) {
                CLog.Error("Get xtension failed by {0}.", ex, path);
                return string.Empty;
            }
        }

        // 获取指定路径下的文件的最大文件名序号.
        // 查找无效或目录下无文件时返回-1.
        public static int GetMaxFileNameIdInSameDirectory(string path, string matchPattern, string searchPattern = "")
        {
            // 取指定路径的目录部分.
            string directoryName = GetDirectoryName(path);
            // The directory comes from GetDirectoryName, so a relative path is resolved against
            // the application directory first.
            if (string.IsNullOrEmpty(directoryName)) {
                return -1;
            }

            // 获取相同目录下的文件列表，并按条件过滤名称序号.
            FileInfo[] arrFileInfo = GetFiles(directoryName, searchPattern);
            // 检查是否有文件集.
            if (arrFileInfo == null) {
                // 相同目录下不存在文件，返回-1.
                return -1;
            }

            // 最大文件名序号查找.
            int maxNameId = CRegex.GetMaxNameId(arrFileInfo.Select(fileInfo => fileInfo.Name),
                                                matchPattern, RegexOptions.IgnoreCase);
            return maxNameId;
        }

        #endregion

        #region FileName 操作方法: 取文件大小, 打开文件, 删除文件, 判断文件是否存在, 复制文件, 移动文件.

        // 取指定路径下的文件的长度.
        public static long GetFileLength(string path)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            // -1 marks an unresolved path, so a real empty file still reports 0.
            if (string.IsNullOrEmpty(path)) {
                return (-1);
            }

            try {
                FileInfo fileInfo = new FileInfo(path);
                // Length throws when the file does not exist or the path is a directory, and the
                // catch turns that into -1.
                return fileInfo.Length;
            }
            catch (Exception ex) {
                CLog.Error("Get file {0} length failed.", ex, path);
                return (-1);
            }
        }
        #endregion

        #region DirectoryName 的方法: 取目录操作, 取目录对象, 取子目录列表, 建立目录, 删除目录, 判断目录是否存在, 复制目录，移动目录.

        // Check the path is end with '\\'.
        public static string CheckLastDirectorySeparatorChar(string path)
        {
            if (string.IsNullOrEmpty(path)) {
                return string.Empty;
            }

            // Check path is end with Path.DirectorySeparatorChar.
            if (path[path.Length - 1] == Path.DirectorySeparatorChar) {
                return path;
            }
            return (path + Path.DirectorySeparatorChar);
        }

        // 取目录对象.
        public static DirectoryInfo GetDirectoryInfo(string path)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return null;
            }

            try {
                // Creating the object does not touch the disk. A missing directory only fails
                // later, when it is enumerated.
                return new DirectoryInfo(path);
            }
            catch (Exception ex) {
                CLog.Error("Get directory information failed from {0}.", ex, path);
                return null;
            }
        }

        // 取指定路径下的所有子目录列表，按条件过滤名称.
        public static DirectoryInfo[] GetDirectories(string path, string searchPattern = "")
        {
            // 取指定目录的目录对象.
            DirectoryInfo directoryInfo = GetDirectoryInfo(path);
            if (directoryInfo == null) {
                return null;
            }

            try {
                // 获取指定目录父目录下的指定的模式名称(考虑目录名中的特殊字符)的目录名.
                DirectoryInfo[] arrDirectoryInfo = null;
                // An empty pattern lists every subdirectory. Otherwise the pattern uses
                // file-system wildcards ('*', '?'), not regex.
                if (string.IsNullOrEmpty(searchPattern)) {
                    arrDirectoryInfo = directoryInfo.GetDirectories();
                }
                else {
                    arrDirectoryInfo = directoryInfo.GetDirectories(searchPattern);
                }

                // 检查数组是否有效.
                if (arrDirectoryInfo == null || arrDirectoryInfo.Length < 1) {
                    return null;
                }
                return arrDirectoryInfo;
            }
            catch (Exception ex) {
                CLog.Error("Get directories failed from {0}.", ex, path);
                return null;
            }
        }

        // 创建指定的子目录.
        public static DirectoryInfo CreateDirectory(string path)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetDirectoryName(path);
            if (string.IsNullOrEmpty(path)) {
                return null;
            }

            try {
                // 检查子目录是否存在.
                if (Directory.Exists(path)) {
                    // 取指定目录的目录对象.
                    return GetDirectoryInfo(path);
                }

                return Directory.CreateDirectory(path);
            }
            catch (Exception ex) {
                CLog.Error("Create directory failed: {0}.", ex, path);
                return null;
            }
        }

        // 删除指定的子目录: 强制递归删除含文件和目录信息.
        public static bool DeleteDirectory(string path)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetDirectoryName(path);
            if (string.IsNullOrEmpty(path)) {
                return false;
            }

            try {
                // 检查子目录是否存在.
                if (Directory.Exists(path)) {
                    // 递归删除所有文件和子目录.
                    Directory.Delete(path, true);
                }
                // A directory that does not exist still counts as success.
                return true;
            }
            catch (Exception ex) {
                CLog.Error("Delete directory failed: {0}.", ex, path);
                return false;
            }
        }

        // 检查指定的目录是否存在.
        public static bool ExistsDirectory(string path)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetDirectoryName(path);
            if (string.IsNullOrEmpty(path)) {
                return false;
            }

            try {
                return Directory.Exists(path);
            }
            catch (Exception ex) {
                CLog.Error("Not exist directory {0}.", ex, path);
                return false;
            }
        }

        // Copies a directory.
        public static bool CopyDirectory(string source, string target)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            source = GetFullPath(source);
            // The target always ends with a separator, which makes xcopy treat it as a directory
            // instead of asking whether it is a file.
            target = GetDirectoryName(target);
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target)) {
                return false;
            }

            // /E copies subfolders including empty ones, /Y overwrites without prompting, and /C
            // keeps going after errors. Both paths are quoted so spaces survive.
            string arguments = string.Format("\"{0}\" \"{1}\" /E /Y /C", source, target);
            // Success is judged only by ExecuteShell returning non-empty text, not by xcopy's exit
            // code. xcopy is the one in the system folder; under Mono that folder is empty, so the
            // name resolves beside the running program.
            return (!string.IsNullOrEmpty(CProcess.ExecuteShell(Path.Combine(Environment.SystemDirectory, "xcopy"), arguments, true)));
        }

        // 移动指定的子目录.
        public static bool MoveDirectory(string source, string target)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            source = GetFullPath(source);
            target = GetFullPath(target);
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target)) {
                return false;
            }

            try {
                // Directory.Move throws if the target already exists or is on another volume, and
                // the catch reports that as false.
                Directory.Move(source, target);
                return true;
            }
            catch (Exception ex) {
                CLog.Error("Move directory from {0} to {1} failed.", ex, source, target);
                return false;
            }
        }

        #endregion

        #region Directory 和 File 公共的方法: 取目录名, 取目录下的文件集.

        // 取文件的目录部分：即截去最后文件名.ext部分的目录部分, 长度不限.
        // 含盘符或是Linux/根开始的，为绝对路径，则直接返回该路径.
        // 否则为相对路径，加上应用程序根路径后返回.
        public static string GetDirectoryName(string path)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return string.Empty;
            }

            try {
                // When you call GetDirectoryName passing, e.g, the string: "C:\Windows",
                // it will return you "C:" while giving you the string "C:\Windows\" will get you "C:\Windows".
                // So a fictitious filename is appended to a path without extension.
                path += (string.IsNullOrEmpty(Path.GetExtension(path)) ? Path.DirectorySeparatorChar + "1.ext" : string.Empty);
                path = Path.GetDirectoryName(path);
            }
            catch (Exception ex) {
                CLog.Error("Get directory failed from {0}.", ex, path);
                return string.Empty;
            }

            // A root such as "C:\" yields null from Path.GetDirectoryName. That becomes an empty
            // string here, which callers treat as failure.
            return CheckLastDirectorySeparatorChar(path);
        }

        // Gets the list of files in a directory, filtered by searchPattern.
        public static FileInfo[] GetFiles(string path, string searchPattern = "")
        {
            // 取指定目录的目录对象.
            DirectoryInfo directoryInfo = GetDirectoryInfo(path);
            if (directoryInfo == null) {
                return null;
            }

            try {
                // Get files from directory: searchPattern no contains special characters: []^$.|?*+().
                FileInfo[] arrFileInfo = null;
                // An empty pattern lists all files in the top level only. Subfolders are never
                // searched.
                if (string.IsNullOrEmpty(searchPattern)) {
                    arrFileInfo = directoryInfo.GetFiles();
                }
                else {
                    arrFileInfo = directoryInfo.GetFiles(searchPattern);
                }

                // 检查数组是否有效.
                if (arrFileInfo == null || arrFileInfo.Length < 1) {
                    return null;
                }
                return arrFileInfo;
            }
            catch (Exception ex) {
                CLog.Error("Get files failed from {0}.", ex, path);
                return null;
            }
        }

        // 删除指定文件名称的文件.
        public static bool DeleteFile(string path)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return false;
            }

            try {
                // File.Delete does not throw for a missing file, so deleting something that is not
                // there returns true.
                File.Delete(path);
                return true;
            }
            catch (Exception ex) {
                CLog.Error("Delete file {0} failed.", ex, path);
                return false;
            }
        }

        // 检查指定的文件名称的文件是否存在.
        public static bool ExistsFile(string path)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return false;
            }

            try {
                // A directory path returns false here, because File.Exists only sees files.
                return File.Exists(path);
            }
            catch (Exception ex) {
                CLog.Error("Not exist file {0}.", ex, path);
                return false;
            }
        }

        // 复制指定的文件.
        public static bool CopyFile(string source, string target)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            source = GetFullPath(source);
            target = GetFullPath(target);
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target)) {
                return false;
            }

            try {
                // The overload without overwrite throws when the target exists, so an existing
                // target gives false.
                File.Copy(source, target);
                return true;
            }
            catch (Exception ex) {
                CLog.Error("Copy file from {0} to {1} failed.", ex, source, target);
                return false;
            }
        }

        // 移动指定的文件.
        public static bool MoveFile(string source, string target)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            source = GetFullPath(source);
            target = GetFullPath(target);
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target)) {
                return false;
            }

            try {
                // File.Move throws when the target already exists.
                File.Move(source, target);
                return true;
            }
            catch (Exception ex) {
                CLog.Error("Move file from {0} to {1} failed.", ex, source, target);
                return false;
            }
        }
        #endregion

        #region File 流操作的方法: 读/写静态类的String/Lines/Bytes方法, 追加静态类的String/Lines方法.

        // 打开一个文件, 将文件的所有行都读到一个文本字符串(string)中, 然后关闭该文件.
        public static string ReadAllText(string path, Encoding encoding = null)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return null;
            }

            try {
                // A missing file gives null, the same as a failure, while an existing empty file
                // gives an empty string.
                if (File.Exists(path) == false) {
                    return null;
                }

                // 系统会打开一个新的文件读取器, 一次处理一行, 并将内容都读放到一个文件流(FileStream)中.
                return encoding == null ? File.ReadAllText(path) : File.ReadAllText(path, encoding);
            }
            catch (Exception ex) {
                CLog.Error("Read all text failed from {0}.", ex, path);
                return null;
            }
        }

        /// <summary>
        /// 如果路径牵涉的文件存在, 则直接写入覆盖; 如果路径牵涉的文件不存在, 则先创建, 然后再写入.
        /// 写好后随即关闭该文件.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="contents">The string to write to the file.</param>
        /// <param name="encoding">Encoding to use.</param>
        /// <remarks>
        /// 系统会打开一个文件写入器, 写入当前要写入的字符串, 再关闭文件.
        /// If no encoding is given, UTF-8 without BOM is used.
        /// </remarks>
        public static bool WriteAllText(string path, string contents, Encoding encoding = null)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return false;
            }
            // Null is rejected, but an empty string is written, which truncates the file to zero
            // length.
            if (contents == null) {
                CLog.Error("Invalid contents by {0} for WriteAllText().", path);
                return false;
            }

            try {
                if (encoding == null) {
                    File.WriteAllText(path, contents);
                }
                else {
                    File.WriteAllText(path, contents, encoding);
                }
                return true;
            }
            catch (Exception ex) {
                // contents is known to be non-null here, so reading its length cannot throw inside
                // the catch.
                CLog.Error("Write all text(length={0}) failed to {1}.", ex, contents.Length, path);
                return false;
            }
        }

        // 打开一个文件, 将文件的所有行都读到一个字符串(string)数组中, 然后关闭该文件.
        public static string[] ReadAllLines(string path, Encoding encoding = null)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return null;
            }

            try {
                if (File.Exists(path) == false) {
                    return null;
                }

                // 系统会打开一个新的文件读取器, 一次处理一行, 并将内容都读放到一个文本行的字符串(string)数组中。
                return encoding == null ? File.ReadAllLines(path) : File.ReadAllLines(path, encoding);
            }
            catch (Exception ex) {
                CLog.Error("Read all lines failed from {0}.", ex, path);
                return null;
            }
        }

        /// <summary>
        /// 如果路径牵涉的文件存在, 则直接写入覆盖; 如果路径牵涉的文件不存在, 则先创建, 然后再写入.
        /// 写好后随即关闭该文件.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="contents">The string to write to the file.</param>
        /// <param name="encoding">Encoding to use.</param>
        /// <remarks>
        /// 系统会打开一个文件写入器, 写入当前要写入的字符串, 再关闭文件.
        /// If no encoding is given, UTF-8 without BOM is used.
        /// </remarks>
        public static bool WriteAllLines(string path, string[] contents, Encoding encoding = null)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return false;
            }
            if (contents == null) {
                CLog.Error("Invalid contents by {0} for WriteAllLines().", path);
                return false;
            }

            try {
                if (encoding == null) {
                    File.WriteAllLines(path, contents);
                }
                else {
                    File.WriteAllLines(path, contents, encoding);
                }

                return true;
            }
            catch (Exception ex) {
                CLog.Error("Write all lines(length={0}) failed to {1}.", ex, contents.Length, path);
                return false;
            }
        }

        // 打开一个文件, 将文件的所有行都读到一个字符串(string)列表中, 然后关闭该文件。
        public static IEnumerable<string> ReadLines(string path, Encoding encoding = null)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return null;
            }

            try {
                // The existence check is the only part that runs inside this try block.
                if (File.Exists(path) == false) {
                    return null;
                }

                // 系统将文件的所有行都读到一个字符串(string)列表中。
                return encoding == null ? File.ReadLines(path) : File.ReadLines(path, encoding);
            }
            catch (Exception ex) {
                CLog.Error("Read lines failed from {0}.", ex, path);
                return null;
            }
        }

        /// <summary>
        /// 如果路径牵涉的文件存在, 则直接写入覆盖; 如果路径牵涉的文件不存在, 则先创建, 然后再写入.
        /// 写好后随即关闭该文件.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="contents">The enumerable of strings to write to the file.</param>
        /// <param name="encoding">Encoding to use.</param>
        /// <remarks>
        /// 系统会打开一个文件写入器, 写入当前要写入的字符串, 再关闭文件.
        /// If no encoding is given, UTF-8 without BOM is used.
        /// </remarks>
        public static bool WriteLines(string path, IEnumerable<string> contents, Encoding encoding = null)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return false;
            }
            if (contents == null) {
                CLog.Error("Invalid contents by {0} for WriteLines().", path);
                return false;
            }

            try {
                if (encoding == null) {
                    File.WriteAllLines(path, contents);
                }
                else {
                    File.WriteAllLines(path, contents, encoding);
                }
                return true;
            }
            catch (Exception ex) {
                // Count() enumerates contents a second time. A one-shot sequence may report a
                // wrong count or fail here.
                CLog.Error("Write lines(length={0}) failed to {1}.", ex, contents.Count(), path);
                return false;
            }
        }

        /// <summary>
        /// Opens a binary file, reads the contents of the file into a byte array,
        /// and then closes the file.
        /// </summary>
        /// <param name="path">The file to open for reading.</param>
        /// <returns>A byte array containing the contents of the file.</returns>
        public static byte[] ReadAllBytes(string path)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return null;
            }

            try {
                if (File.Exists(path) == false) {
                    return null;
                }

                // 系统会打开一个新的文件读取器, 并将内容都读放到一个字节(byte)数组中.
                return File.ReadAllBytes(path);
            }
            catch (Exception ex) {
                CLog.Error("Read all bytes failed from {0}.", ex, path);
                return null;
            }
        }

        /// <summary>
        /// Creates a new file, writes the specified byte array to the file, and then closes the file.
        /// If the target file already exists, it is overwritten.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="contents">The bytes to write to the file.</param>
        public static bool WriteAllBytes(string path, byte[] contents)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return false;
            }
            // Null is rejected, but an empty array truncates the file to zero length.
            if (contents == null) {
                CLog.Error("Invalid contents by {0} for WriteAllBytes().", path);
                return false;
            }

            try {
                // 系统会打开一个文件写入器, 写入当前要写入的字节(byte)数组, 再关闭文件.
                File.WriteAllBytes(path, contents);
                return true;
            }
            catch (Exception ex) {
                CLog.Error("Write all bytes(length={0}) failed to {1}.", ex, contents.Length, path);
                return false;
            }
        }

        /// <summary>
        /// 如果路径牵涉的文件存在, 则直接追加; 如果路径牵涉的文件不存在, 则先创建, 然后再写入.
        /// 写好后随即关闭该文件.
        /// </summary>
        /// <param name="path">The file to append the specified string to.</param>
        /// <param name="contents">The string to append to the file.</param>
        /// <param name="encoding">Encoding to use.</param>
        /// <remarks>
        /// 系统会追加一个文件写入器, 写入当前要写入的字符串, 再关闭文件.
        /// If no encoding is given, UTF-8 without BOM is used.
        /// </remarks>
        public static bool AppendAllText(string path, string contents, Encoding encoding = null)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return false;
            }
            if (contents == null) {
                CLog.Error("Invalid contents by {0} for AppendAllText().", path);
                return false;
            }

            try {
                // 系统会打开一个文件写入器, 写入当前要写入的字符串, 再关闭文件.
                if (encoding == null) {
                    File.AppendAllText(path, contents);
                }
                else {
                    File.AppendAllText(path, contents, encoding);
                }

                return true;
            }
            catch (Exception ex) {
                CLog.Error("Append all text(length={0}) failed to {1}.", ex, contents.Length, path);
                return false;
            }
        }

        /// <summary>
        /// 如果路径牵涉的文件存在, 则直接追加; 如果路径牵涉的文件不存在, 则先创建, 然后再写入.
        /// 写好后随即关闭该文件.
        /// </summary>
        /// <param name="path">The file to append the specified string to.</param>
        /// <param name="contents">The enumerable of strings to append to the file.</param>
        /// <param name="encoding">Encoding to use.</param>
        /// <remarks>
        /// 系统会追加一个文件写入器, 写入当前要写入的字符串, 再关闭文件.
        /// If no encoding is given, UTF-8 without BOM is used.
        /// </remarks>
        public static bool AppendLines(string path, IEnumerable<string> contents, Encoding encoding = null)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            path = GetFullPath(path);
            if (string.IsNullOrEmpty(path)) {
                return false;
            }
            if (contents == null) {
                CLog.Error("Invalid contents by {0} for AppendLines().", path);
                return false;
            }

            try {
                // 系统会打开一个文件写入器, 写入当前要写入的字符串, 再关闭文件.
                if (encoding == null) {
                    // Each element is followed by a line break, so appending an empty sequence
                    // still creates the file if it is missing.
                    File.AppendAllLines(path, contents);
                }
                else {
                    File.AppendAllLines(path, contents, encoding);
                }
                return true;
            }
            catch (Exception ex) {
                // As in WriteLines, Count() enumerates contents again.
                CLog.Error("Append lines(length={0}) failed to {1}.", ex, contents.Count(), path);
                return false;
            }
        }

        #endregion

        // 清空指定文件夹下所有保留天数keepDays以前的".log|.xml|.txt"类文件, keepDays=0表示删除所有的文件.
        // 返回值为清除文件的个数, 如果指定的目录directory无效则返回-1.
        public static int ClearFiles(string directoryName, string extension, uint keepDays = 0)
        {
            // 将指定的路径转为当前应用程序的根路径和完整目录路径组合的完整路径.
            string fullPath = GetFullPath(directoryName);
            if (string.IsNullOrEmpty(fullPath)) {
                return (-1);
            }

            try {
                // 创建指定文件夹下所有保留天数keepDays以前的".log|.xml|.txt"类文件列表.
                DirectoryInfo directoryInfo = new DirectoryInfo(fullPath);
                // extension is used as a search pattern, so it must be something like "*.log", not
                // ".log". Only the top level is searched.
                FileInfo[] arrFileInfoForClear = directoryInfo.GetFiles(extension);
                if (arrFileInfoForClear == null || arrFileInfoForClear.Length < 1) {
                    // No file need to clear and return success.
                    return 0;
                }

                int count = 0;
                // keepDays is widened to long first, so 0 - keepDays is a plain negative number. For
                // example, keepDays = 7 gives a cutoff seven days before now.
                DateTime refTime = DateTime.Now.AddDays(unchecked(0 - (long)keepDays));
                foreach (FileInfo fileInfo in arrFileInfoForClear) {
                    // keepDays若为0则清空所有的文件, 否则依照最近写入时间LastWriteTime进行取舍.
                    if (keepDays < 1 || fileInfo.LastWriteTime < refTime) {
                        // A failed delete aborts the loop and the method returns -1, even though
                        // some files may already be gone.
                        File.Delete(fileInfo.FullName);
                        count++;
                        CLog.Verbose("Delete file: {0}.", fileInfo.FullName);
                    }
                }
                return count;
            }
            catch (Exception ex) {
                CLog.Error("Delete files failed in {0} by keepDays={1}.", ex, directoryName, keepDays);
                return (-1);
            }
        }
    }
}

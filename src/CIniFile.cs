/*
 * Reads and writes INI entries through the Win32 private-profile functions in Kernel32. Each
 * public method first rejects a null or empty file, section or key name. It then resolves the file
 * name through CFile.GetFullPath, and only after that calls the native function. Problems are
 * logged through CLog and turned into the caller's default value or false rather than thrown.
 * WriteInt goes through WriteString, and ReadInt parses that text back through
 * GetPrivateProfileInt.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using SystemCore;

namespace SystemCore
{
    /// <summary>
    /// Holds no state, so calls can come in any order. The imports give no CharSet, so the runtime
    /// marshals every string as ANSI and binds to the ANSI variants of the three functions.
    /// </summary>
    public static class CIniFile
    {
        //Kernel32.dll API::GetPrivateProfileInt() wrapper class.
        //获取ini文件中的integer型数据信息。
        [DllImport("Kernel32.dll", EntryPoint = "GetPrivateProfileInt")]
        private static extern int GetPrivateProfileInt(
            string sectionName, // 段落名
            string keyName, // 键名
            int    defaultValue, // 默认值
            string fileName // ini文件全路径名
            );

        //Kernel32.dll API::GetPrivateProfileString() wrapper class.
        //获取ini文件中的字符型数据信息。
        [DllImport("Kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        private static extern uint GetPrivateProfileString(
            string sectionName, // 段落名
            string keyName, // 键名
            string defaultValue, // 默认值
            StringBuilder value, // 接收返回值信息的StringBuilder对象
            uint maxLength, // 返回值的最大长度
            string fileName // ini文件全路径名
            );

        //Kernel32.dll API::WritePrivateProfileString() wrapper class.
        //向ini文件中写入整型或字符型数据信息。
        [DllImport("Kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        private static extern bool WritePrivateProfileString(
             string sectionName, // 段落名
             string keyName, // 键名
             string value, // 数据值
             string fileName // ini文件全路径名
             );

        //获取ini文件中的integer型数据信息。
        public static int ReadInt(String iniFileName, String sectionName, String keyName, int defaultValue = 0)
        {
            // All three names must be non-empty; otherwise the native call is skipped and
            // defaultValue is returned after logging.
            if (String.IsNullOrEmpty(iniFileName) || String.IsNullOrEmpty(sectionName) || String.IsNullOrEmpty(keyName))
            {
                CLog.Error("Invalid iniFileName={0}, sectionName={1}, keyName={2} when defaultValue={3} for ReadInt().",
                    iniFileName, sectionName, keyName, defaultValue);
                return defaultValue;
            }
            //----------------------------------------
            iniFileName = CFile.GetFullPath(iniFileName);
            // An empty resolved path also yields defaultValue, with no log entry written here.
            if (String.IsNullOrEmpty(iniFileName))
                return defaultValue;
            //----------------------------------------
            try
            {
                // The native call itself returns defaultValue when the section or key is absent,
                // so a missing entry looks the same to the caller as a rejected argument.
                return GetPrivateProfileInt(sectionName, keyName, defaultValue, iniFileName);
            }
            catch (Exception e)
            {
                // Because e is the second argument, the Exception overload of CLog.Error is chosen
                // and {0} refers to iniFileName, not to e.
                CLog.Error("Read {0} INI file failed and return defaultValue={1} by sectionName={2}, keyName={3}.",
                    e, iniFileName, defaultValue, sectionName, keyName);
                return defaultValue;
            }
        }

        //向ini文件中写入整型或字符型数据信息。
        public static bool WriteInt(String iniFileName, String sectionName, String keyName, int value)
        {
            // The integer is stored as its decimal text, e.g. 42 becomes "42", which ReadInt
            // parses back.
            return WriteString(iniFileName, sectionName, keyName, value.ToString());
        }

        //获取ini文件中的字符型数据信息。
        public static String ReadString(String iniFileName, String sectionName, String keyName, String defaultValue = "")
        {
            if (String.IsNullOrEmpty(iniFileName) || String.IsNullOrEmpty(sectionName) || String.IsNullOrEmpty(keyName))
            {
                CLog.Error("Invalid iniFileName={0}, sectionName={1}, keyName={2} when defaultValue={3} for ReadString().",
                    iniFileName, sectionName, keyName, defaultValue);
                return defaultValue;
            }
            //----------------------------------------
            iniFileName = CFile.GetFullPath(iniFileName);
            if (String.IsNullOrEmpty(iniFileName))
                return defaultValue;
            //----------------------------------------
            try
            {
                // Fixed capacity of 1024 characters, which is also passed as the buffer size;
                // longer values come back cut short by the native call.
                StringBuilder value = new StringBuilder(1024);
                // A null default is sent as an empty string, so a missing key reads as "" here,
                // while the earlier exits return defaultValue as given, possibly null. The count
                // returned by the native call is not used; the buffer content is the result.
                GetPrivateProfileString(sectionName, keyName, defaultValue ?? String.Empty, value, (uint)value.Capacity, iniFileName);
                return value.ToString();
            }
            catch (Exception e)
            {
                CLog.Error("Read {0} INI file failed and return defaultValue={1} by sectionName={2}, keyName={3}.",
                    e, iniFileName, defaultValue, sectionName, keyName);
                return defaultValue;
            }
        }

        //向ini文件中写入整型或字符型数据信息。
        public static bool WriteString(String iniFileName, String sectionName, String keyName, String value)
        {
            if (String.IsNullOrEmpty(iniFileName) || String.IsNullOrEmpty(sectionName) || String.IsNullOrEmpty(keyName))
            {
                CLog.Error("Invalid iniFileName={0}, sectionName={1}, keyName={2} when value={3} for WriteString().",
                    iniFileName, sectionName, keyName, value);
                return false;
            }
            //----------------------------------------
            iniFileName = CFile.GetFullPath(iniFileName);
            if (String.IsNullOrEmpty(iniFileName))
                return false;
            //----------------------------------------
            try
            {
                // value is not checked, so a null value is passed through, and the Win32 function
                // treats a null value as a request to delete the key.
                bool result = WritePrivateProfileString(sectionName, keyName, value, iniFileName);
                if (!result)
                    CLog.Error("Write {0} to INI file failed by iniFileName={1}, sectionName={2}, keyName={3}.",
                        value, iniFileName, sectionName, keyName);
                return result;
            }
            catch (Exception e)
            {
                // Here {0} is value and {1} the file name, since e binds to the Exception
                // parameter.
                CLog.Error("Write {0} to INI file failed by iniFileName={1}, sectionName={2}, keyName={3}.",
                    e, value, iniFileName, sectionName, keyName);
                return false;
            }
        }
    }

}

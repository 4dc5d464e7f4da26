using System;
using System.Configuration;

namespace SystemCore
{
    /// <summary>
    /// Defines the class for manage system settings.
    /// </summary>
    public static class CSettingsExt
    {
        #region Function
        /// <summary>
        /// Get the value of the specified key from settings.
        /// </summary>
        /// <typeparam name="TValue">The type of the value which is a structure defined in System.</typeparam>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <param name="convertTo">Input the delegate function to convert the string value to the value which has a specified type.</param>
        /// <returns>Return the value which has a specified type for the specified key of setting item or return the specified default value if failed.</returns>
        internal static TValue GetValue<TValue>(ApplicationSettingsBase settings, string key, TValue defaultValue, CSettings.ConvertTo<TValue> convertTo)
            where TValue : struct
        {
            if (settings == null)
            {
                CLog.Error("Invalid settings={0} when key={1}, defaultValue={2}, convertTo={3} for GetValue().", settings, key, defaultValue, convertTo);
                return defaultValue;
            }

            // A new CSettings is built on every call, so each read opens and parses the
            // configuration file again. Nothing is cached between calls.
            CSettings systemSettings = new CSettings();
            // The settings class's type supplies both the file, through its module name, and the
            // section name, through its full name. The load result is ignored; after a failed load
            // the read below fails its guard and returns the default.
            systemSettings.LoadSettings(settings.GetType());
            // The read comes straight from the file on disk, not from the values the
            // ApplicationSettingsBase instance holds in memory, so unsaved in-memory changes to
            // that instance are not seen.
            return systemSettings.GetValue(key, defaultValue, convertTo);
        }
        /// <summary>
        /// Set the string value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        private static bool SetString(ApplicationSettingsBase settings, string key, string value)
        {
            // Only null settings are checked here. Key checks and missing-section handling are
            // left to the CSettings methods below.
            if (settings == null)
            {
                CLog.Error("Invalid settings={0} when key={1}, value={2} for SetString().", settings, key, value);
                return false;
            }

            // This new instance keeps AutoAddKey and AutoSave at false. Writing a key the file
            // does not already contain therefore returns false and adds nothing.
            CSettings systemSettings = new CSettings();
            // The load result is not checked. If it fails, SetValue below fails its guard and
            // returns false.
            systemSettings.LoadSettings(settings.GetType());
            bool result = systemSettings.SetValue(key, value);
            // The save runs even when SetValue failed, and its own result is dropped. The returned
            // value only reports whether the in-memory edit succeeded.
            systemSettings.SaveSettings();
            // Reload has to come after the save so the settings instance drops its cached values
            // and picks up the file just written. In the other order it would reread the old
            // values.
            settings.Reload();
            return result;
        }

        /// <summary>
        /// Get the boolean value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the boolean value for the specified key of setting item or return the specified default value if failed.</returns>
        public static bool GetValue(this ApplicationSettingsBase settings, string key, bool defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToBoolean); }
        /// <summary>
        /// Set the boolean value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, bool value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the sbyte value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the sbyte value for the specified key of setting item or return the specified default value if failed.</returns>
        public static sbyte GetValue(this ApplicationSettingsBase settings, string key, sbyte defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToSByte); }
        /// <summary>
        /// Set the sbyte value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, sbyte value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the byte value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the byte value for the specified key of setting item or return the specified default value if failed.</returns>
        public static byte GetValue(this ApplicationSettingsBase settings, string key, byte defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToByte); }
        /// <summary>
        /// Set the byte value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, byte value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the char value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the char value for the specified key of setting item or return the specified default value if failed.</returns>
        public static char GetValue(this ApplicationSettingsBase settings, string key, char defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToChar); }
        /// <summary>
        /// Set the char value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, char value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the short value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the short value for the specified key of setting item or return the specified default value if failed.</returns>
        public static short GetValue(this ApplicationSettingsBase settings, string key, short defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToInt16); }
        /// <summary>
        /// Set the short value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, short value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the ushort value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the ushort value for the specified key of setting item or return the specified default value if failed.</returns>
        public static ushort GetValue(this ApplicationSettingsBase settings, string key, ushort defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToUInt16); }
        /// <summary>
        /// Set the ushort value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, ushort value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the int value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the int value for the specified key of setting item or return the specified default value if failed.</returns>
        public static int GetValue(this ApplicationSettingsBase settings, string key, int defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToInt32); }
        /// <summary>
        /// Set the int value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, int value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the uint value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the uint value for the specified key of setting item or return the specified default value if failed.</returns>
        public static uint GetValue(this ApplicationSettingsBase settings, string key, uint defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToUInt32); }
        /// <summary>
        /// Set the uint value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, uint value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the long value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the 8 bytes long value for the specified key of setting item or return the specified default value if failed.</returns>
        public static long GetValue(this ApplicationSettingsBase settings, string key, long defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToInt64); }
        /// <summary>
        /// Set the long value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, long value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the ulong value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the 8 bytes unsigned long value for the specified key of setting item or return the specified default value if failed.</returns>
        public static ulong GetValue(this ApplicationSettingsBase settings, string key, ulong defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToUInt64); }
        /// <summary>
        /// Set the ulong value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, ulong value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the DateTime value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the DateTime value for the specified key of setting item or return the specified default value if failed.</returns>
        public static DateTime GetValue(this ApplicationSettingsBase settings, string key, DateTime defaultValue) { return GetValue(settings, key, defaultValue, text => DateTime.Parse(text, null, System.Globalization.DateTimeStyles.RoundtripKind)); }
        /// <summary>
        /// Set the DateTime value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, DateTime value) { return SetString(settings, key, value.ToString("o")); }

        /// <summary>
        /// Get the decimal value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the decimal value for the specified key of setting item or return the specified default value if failed.</returns>
        public static decimal GetValue(this ApplicationSettingsBase settings, string key, decimal defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToDecimal); }
        /// <summary>
        /// Set the decimal value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, decimal value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the float value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the float value for the specified key of setting item or return the specified default value if failed.</returns>
        public static float GetValue(this ApplicationSettingsBase settings, string key, float defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToSingle); }
        /// <summary>
        /// Set the float value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, float value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the double value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the double value for the specified key of setting item or return the specified default value if failed.</returns>
        public static double GetValue(this ApplicationSettingsBase settings, string key, double defaultValue) { return GetValue(settings, key, defaultValue, Convert.ToDouble); }
        /// <summary>
        /// Set the double value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, double value) { return SetString(settings, key, value.ToString()); }

        /// <summary>
        /// Get the string value for the specified key from settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the string value for the specified key of setting item or return the specified default value if failed.</returns>
        public static string GetValue(this ApplicationSettingsBase settings, string key, string defaultValue = "")
        {
            // The string read has its own body because the generic helper only accepts value
            // types.
            if (settings == null)
            {
                CLog.Error("Invalid settings={0} when key={1}, defaultValue={2} for GetValue().", settings, key, defaultValue);
                return defaultValue;
            }

            // As in the typed reads, the file is reopened on every call.
            CSettings systemSettings = new CSettings();
            systemSettings.LoadSettings(settings.GetType());
            // This uses the untrimmed string read, so whitespace is kept and an empty element
            // gives "" rather than the default.
            return systemSettings.GetValue(key, defaultValue);
        }
        /// <summary>
        /// Set the string value for the specified key into settings.
        /// </summary>
        /// <param name="settings">The settings which will get value from.</param>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public static bool SetValue(this ApplicationSettingsBase settings, string key, string value) { return SetString(settings, key, value); }
        #endregion
    }
}

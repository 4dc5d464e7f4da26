using System;
using System.Xml;
using System.Configuration;

namespace SystemCore
{
    /// <summary>
    /// Defines the class for manage system settings.
    /// </summary>
    public class CSettings
    {
        #region Definition
        /// <summary>
        /// Defines the delegate to convert the value from string.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="value">Input a value for converting.</param>
        /// <returns>Return the converted value.</returns>
        internal delegate TValue ConvertTo<TValue>(string value);
        #endregion

        #region Property
        /// <summary>
        /// Gets or sets a value indicating whether the key will be added if the key does not exist.
        /// </summary>
        public bool AutoAddKey { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the updated value will be saved immediately.
        /// </summary>
        public bool AutoSave { get; set; }
        #endregion

        #region Variable
        /// <summary>
        /// Defines the type of the configuration which will be managed.
        /// </summary>
        private Type assemblyType;
        /// <summary>
        /// Defines the configuration which will be managed.
        /// </summary>
        private Configuration configuration;
        /// <summary>
        /// Defines the settings which will be managed.
        /// </summary>
        private ClientSettingsSection settings;
        #endregion

        #region Function
        /// <summary>
        /// Get the specified section from configuration.
        /// </summary>
        /// <param name="configuration">The configuration which will be processed.</param>
        /// <param name="sectionGroupName">The name of the group which saves the specified section.</param>
        /// <param name="sectionName">The name of the specified section.</param>
        /// <returns>Return the found section of configuration.</returns>
        private static ClientSettingsSection GetSection(Configuration configuration, string sectionGroupName, string sectionName)
        {
            // Any exception from opening the group or casting the section is logged and turns into
            // a null result, so callers only ever see null on failure.
            try
            {
                // Returns null when the group is absent, which the check below treats as "section
                // not found" rather than an error.
                ConfigurationSectionGroup configurationSectionGroup = configuration.GetSectionGroup(sectionGroupName);

                // The "as" cast also yields null when the section exists but is not a
                // ClientSettingsSection, so a section of another type counts as not found.
                if (configurationSectionGroup != null)
                    return configurationSectionGroup.Sections.Get(sectionName) as ClientSettingsSection;
            }
            catch (Exception ex)
            {
                // Logged only; falling through to the final return gives the caller null, the same
                // as a missing group.
                CLog.Error("Get {0} section failed from {1}.", ex, sectionName, sectionGroupName);
            }

            return null;
        }
        /// <summary>
        /// Load the specified section from the configuration of the location of the configuration assembly type.
        /// </summary>
        /// <param name="configAssemblyType">The configuration assembly type which will be processed.</param>
        /// <returns>Return a value indicating whether the specified section was loaded successfully.</returns>
        public bool LoadSettings(Type configAssemblyType)
        {
            // Stored before the null check, so a call with null also clears any type kept from an
            // earlier successful load, and every later guard that tests assemblyType then fails.
            assemblyType = configAssemblyType;
            if (assemblyType == null)
            {
                // A null type leaves configuration and settings as they were; only assemblyType
                // has been reset.
                CLog.Error("Invalid configAssemblyType for LoadSettings().");
                return false;
            }

            // Opening the file, reading the top-level section and the fallback lookups below all
            // have to succeed for the load to count; any thrown exception returns false straight
            // away.
            try
            {
                // OpenExeConfiguration takes the executable path and opens the matching ".config"
                // file next to it, so the module name decides which file is edited. If this call
                // throws, the configuration field keeps its previous value.
                configuration = ConfigurationManager.OpenExeConfiguration(CFile.GetFullPath(assemblyType.Module.Name));
                // Treated as a failed load so the section lookups below never run against a null
                // configuration.
                if (configuration == null)
                {
                    CLog.Error("Load {0} section failed from {1}.config.", assemblyType.FullName, assemblyType.Module.Name);
                    return false;
                }
                // First try: a section named by the type's full name at the top level of the file.
                // The "as" cast gives null for a section of another type, which lets the grouped
                // lookups below run.
                settings = configuration.GetSection(assemblyType.FullName) as ClientSettingsSection;
            }
            catch (Exception ex)
            {
                // The message has the same text as the non-exception failures, with the exception
                // passed in as well.
                CLog.Error("Load {0} section failed from {1}.config.", ex, assemblyType.FullName, assemblyType.Module.Name);
                return false;
            }
            // Second try: the same section name inside the "applicationSettings" group. It is used
            // only when the top-level lookup found nothing.
            if (settings == null)
                settings = GetSection(configuration, "applicationSettings", assemblyType.FullName);
            // Third try: the "userSettings" group. The first non-null match wins, so when a name
            // appears in several places the earlier one always hides the later ones.
            if (settings == null)
                settings = GetSection(configuration, "userSettings", assemblyType.FullName);
            // Success means a section was found. The configuration and settings fields now both
            // point into the same opened file, so edits through settings are written by
            // configuration.Save.
            if (settings != null)
                return true;

            // Reached only when all three lookups returned null. The configuration stays open and
            // assigned while settings stays null, so reads and writes fail their guards but
            // SaveSettings can still run.
            CLog.Error("Load {0} section failed from {1}.config.", assemblyType.FullName, assemblyType.Module.Name);
            return false;
        }
        /// <summary>
        /// Save the specified section to the configuration.
        /// </summary>
        /// <returns>Return a value indicating whether the specified section was saved successfully.</returns>
        public bool SaveSettings()
        {
            // Checks only the type and the configuration. The settings section is not needed,
            // because the save writes whatever the opened configuration holds.
            if (assemblyType == null || configuration == null)
            {
                CLog.Error("Invalid assemblyType={0}, configuration={1} for SaveSettings().", assemblyType, configuration);
                return false;
            }

            try
            {
                // Minimal mode writes only properties that differ from inherited values. Passing
                // true forces a write even when nothing is marked as changed, so every call
                // touches the file.
                configuration.Save(ConfigurationSaveMode.Minimal, true);
                return true;
            }
            catch (Exception ex)
            {
                // A save failure, such as a read-only or locked file, is logged and reported as
                // false. The edits stay in memory and a later call can save them again.
                CLog.Error("Save {0} section failed to {1}.config.", ex, assemblyType.FullName, assemblyType.Module.Name);
                return false;
            }
        }
        /// <summary>
        /// Check whether the specified key exists.
        /// </summary>
        /// <param name="key">The key of the setting item which will be checked.</param>
        /// <returns>Return a value indicating whether the specified key exists.</returns>
        public bool CheckKey(string key)
        {
            // Invalid arguments and a missing key both return false, so callers cannot tell "not
            // loaded" apart from "key absent" by the result alone.
            if (assemblyType == null || settings == null || string.IsNullOrEmpty(key))
            {
                // A null or empty key is rejected here, before it can reach the collection lookup.
                CLog.Error("Invalid assemblyType={0}, settings={1}, key={2} for CheckKey().", assemblyType, settings, key);
                return false;
            }

            try
            {
                // Get returns null for an unknown key, so a key is "present" exactly when an
                // element exists. Its value may still be empty.
                return settings.Settings.Get(key) != null;
            }
            catch (Exception ex)
            {
                // Logged and reported as absent, so a lookup that throws looks the same as a
                // missing key.
                CLog.Error("Get key failed by {0} from {1} section of {2}.config.", ex, key, assemblyType.FullName, assemblyType.Module.Name);
                return false;
            }
        }

        /// <summary>
        /// Get the string value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the string value for the specified key of setting item or return the specified default value if failed.</returns>
        private string GetString(string key, string defaultValue)
        {
            // The default is returned, not thrown, on every failure path. Callers must pick a
            // default they can tell apart from a real value if they need to know.
            if (assemblyType == null || settings == null || string.IsNullOrEmpty(key))
            {
                CLog.Error("Invalid assemblyType={0}, settings={1}, key={2} when defaultValue={3} for GetString().", assemblyType, settings, key, defaultValue);
                return defaultValue;
            }

            try
            {
                SettingElement settingElement = settings.Settings.Get(key);
                if (settingElement == null)
                {
                    // A missing key is logged as an error on every read. Frequent reads of an
                    // optional key will fill the log.
                    CLog.Error("Not exist key={0} and return defaultValue={1} in assemblyType={2}, settings={3}.", key, defaultValue, assemblyType, settings);
                    return defaultValue;
                }
                // Returned untrimmed, unlike the typed reads, so surrounding whitespace is kept.
                // An element that exists but is empty returns "" rather than the default.
                return settingElement.Value.ValueXml.InnerText;
            }
            catch (Exception ex)
            {
                // The message gives the default first and the key second, matching the
                // placeholders in the format string.
                CLog.Error("Get value failed and return defaultValue={0} by {1} from {2} section of {3}.config.", ex, defaultValue, key, assemblyType.FullName, assemblyType.Module.Name);
                return defaultValue;
            }
        }
        /// <summary>
        /// Set the string value of the specified setting item.
        /// </summary>
        /// <param name="item">The setting item which will set the value.</param>
        /// <param name="value">The item value which will be set.</param>
        private static void SetString(SettingElement item, string value)
        {
            // Null and "" are both written as a self-closing element, so a later string read gives
            // "" either way and a null can never be read back. The cast assumes ValueXml is an
            // XmlElement.
            if (string.IsNullOrEmpty(value))
                ((XmlElement)item.Value.ValueXml).IsEmpty = true;
            else item.Value.ValueXml.InnerText = value;
        }
        /// <summary>
        /// Set the string value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        private bool SetString(string key, string value)
        {
            // Same guard as the reads. A null value is allowed and is stored as an empty element
            // by the helper above.
            if (assemblyType == null || settings == null || string.IsNullOrEmpty(key))
            {
                CLog.Error("Invalid assemblyType={0}, settings={1}, key={2} when setting value={3} for SetString().", assemblyType, settings, key, value);
                return false;
            }

            try
            {
                SettingElement settingElement = settings.Settings.Get(key);
                if (settingElement == null)
                {
                    // With AutoAddKey off (its default), only keys already in the section can be
                    // written.
                    if (!AutoAddKey)
                    {
                        CLog.Error("Not exist key={0} in assemblyType={1}, settings={2} for setting value={3}.", key, assemblyType, settings, value);
                        return false;
                    }

                    // New keys are created as XML-serialized elements, and their value is set
                    // before the element joins the collection.
                    settingElement = new SettingElement(key, SettingsSerializeAs.Xml);
                    // A new element has no <value> node yet, so it gets an empty one to hold the text.
                    settingElement.Value.ValueXml = new XmlDocument().CreateElement("value");
                    SetString(settingElement, value);
                    // Add puts the element into the in-memory section. It reaches the file only
                    // when a save runs.
                    settings.Settings.Add(settingElement);
                }
                else SetString(settingElement, value);

                // With AutoSave on, the result is the save result, so a failed write reports false
                // even though the in-memory value changed. With it off, true means "changed in
                // memory only".
                return AutoSave ? SaveSettings() : true;
            }
            catch (Exception ex)
            {
                // The in-memory element may already have been changed or added when the exception
                // is thrown, so false does not promise that nothing changed.
                CLog.Error("Set {0} failed by {1} to {2} section of {3}.config.", ex, value, key, assemblyType.FullName, assemblyType.Module.Name);
                return false;
            }
        }

        /// <summary>
        /// Get the value of the specified key from settings.
        /// </summary>
        /// <typeparam name="TValue">The type of the value which is a structure defined in System.</typeparam>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <param name="convertTo">Input the delegate function to convert the string value as the value which has a specified type.</param>
        /// <returns>Return the value which has a specified type for the specified key of setting item or return the specified default value if failed.</returns>
        internal TValue GetValue<TValue>(string key, TValue defaultValue, ConvertTo<TValue> convertTo) where TValue : struct
        {
            // A null converter falls back to the default like the other invalid arguments. Note
            // that TValue is limited to value types.
            if (assemblyType == null || settings == null || string.IsNullOrEmpty(key) || convertTo == null)
            {
                CLog.Error("Invalid assemblyType={0}, settings={1}, key={2}, convertTo={3} when defaultValue={4} for GetValue().", assemblyType, settings, key, convertTo, defaultValue);
                return defaultValue;
            }

            // Declared outside the try so the catch can log the text that failed to convert. It is
            // still empty if the failure happened before the value was read.
            string strValue = string.Empty;
            try
            {
                SettingElement settingElement = settings.Settings.Get(key);
                if (settingElement == null)
                {
                    CLog.Error("Not exist key={0} and return defaultValue={1} in assemblyType={2}, settings={3}, convertTo={4}.", key, defaultValue, assemblyType, settings, convertTo);
                    return defaultValue;
                }

                // The value is trimmed before conversion, so " 42 " read as an int gives 42.
                // Because of the trim, a stored single space read as a char comes back as the
                // default, not ' '.
                strValue = settingElement.Value.ValueXml.InnerText.Trim();
                // A whitespace-only or empty element gives the default here, before the converter
                // is called. The converter therefore never sees an empty string from this path.
                if (string.IsNullOrEmpty(strValue))
                {
                    CLog.Error("Get invalid value and return defaultValue={0} by {1} from {2} section of {3}.config.", defaultValue, key, assemblyType.FullName, assemblyType.Module.Name);
                    return defaultValue;
                }

                // Conversion errors reach the catch. For example, "300" read as a byte overflows
                // and "abc" read as an int fails to parse; both give the default.
                return convertTo(strValue);
            }
            catch (Exception ex)
            {
                // Format and overflow errors are logged together with the text that failed.
                CLog.Error("Convert {0} failed and return defaultValue={1} by {2} from {3} section of {4}.config.", ex, strValue, defaultValue, key, assemblyType.FullName, assemblyType.Module.Name);
                return defaultValue;
            }
        }

        /// <summary>
        /// Get the boolean value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the boolean value for the specified key of setting item or return the specified default value if failed.</returns>
        public bool GetValue(string key, bool defaultValue) { return GetValue(key, defaultValue, Convert.ToBoolean); }
        /// <summary>
        /// Set the boolean value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, bool value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the sbyte value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the sbyte value for the specified key of setting item or return the specified default value if failed.</returns>
        public sbyte GetValue(string key, sbyte defaultValue) { return GetValue(key, defaultValue, Convert.ToSByte); }
        /// <summary>
        /// Set the sbyte value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, sbyte value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the byte value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the byte value for the specified key of setting item or return the specified default value if failed.</returns>
        public byte GetValue(string key, byte defaultValue) { return GetValue(key, defaultValue, Convert.ToByte); }
        /// <summary>
        /// Set the byte value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, byte value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the char value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the char value for the specified key of setting item or return the specified default value if failed.</returns>
        public char GetValue(string key, char defaultValue) { return GetValue(key, defaultValue, Convert.ToChar); }
        /// <summary>
        /// Set the char value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, char value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the short value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the short value for the specified key of setting item or return the specified default value if failed.</returns>
        public short GetValue(string key, short defaultValue) { return GetValue(key, defaultValue, Convert.ToInt16); }
        /// <summary>
        /// Set the short value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, short value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the ushort value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the ushort value for the specified key of setting item or return the specified default value if failed.</returns>
        public ushort GetValue(string key, ushort defaultValue) { return GetValue(key, defaultValue, Convert.ToUInt16); }
        /// <summary>
        /// Set the ushort value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, ushort value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the int value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the int value for the specified key of setting item or return the specified default value if failed.</returns>
        public int GetValue(string key, int defaultValue) { return GetValue(key, defaultValue, Convert.ToInt32); }
        /// <summary>
        /// Set the int value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, int value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the uint value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the uint value for the specified key of setting item or return the specified default value if failed.</returns>
        public uint GetValue(string key, uint defaultValue) { return GetValue(key, defaultValue, Convert.ToUInt32); }
        /// <summary>
        /// Set the uint value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, uint value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the long value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the 8 bytes long value for the specified key of setting item or return the specified default value if failed.</returns>
        public long GetValue(string key, long defaultValue) { return GetValue(key, defaultValue, Convert.ToInt64); }
        /// <summary>
        /// Set the long value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, long value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the ulong value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the 8 bytes unsigned long value for the specified key of setting item or return the specified default value if failed.</returns>
        public ulong GetValue(string key, ulong defaultValue) { return GetValue(key, defaultValue, Convert.ToUInt64); }
        /// <summary>
        /// Set the ulong value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, ulong value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the DateTime value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the DateTime value for the specified key of setting item or return the specified default value if failed.</returns>
        public DateTime GetValue(string key, DateTime defaultValue) { return GetValue(key, defaultValue, text => DateTime.Parse(text, null, System.Globalization.DateTimeStyles.RoundtripKind)); }
        /// <summary>
        /// Set the DateTime value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, DateTime value) { return SetString(key, value.ToString("o")); }

        /// <summary>
        /// Get the decimal value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the decimal value for the specified key of setting item or return the specified default value if failed.</returns>
        public decimal GetValue(string key, decimal defaultValue) { return GetValue(key, defaultValue, Convert.ToDecimal); }
        /// <summary>
        /// Set the decimal value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, decimal value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the float value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the float value for the specified key of setting item or return the specified default value if failed.</returns>
        public float GetValue(string key, float defaultValue) { return GetValue(key, defaultValue, Convert.ToSingle); }
        /// <summary>
        /// Set the float value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, float value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the double value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the double value for the specified key of setting item or return the specified default value if failed.</returns>
        public double GetValue(string key, double defaultValue) { return GetValue(key, defaultValue, Convert.ToDouble); }
        /// <summary>
        /// Set the double value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, double value) { return SetString(key, value.ToString()); }

        /// <summary>
        /// Get the string value for the specified key from settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will get value from settings.</param>
        /// <param name="defaultValue">Input a default value when failed.</param>
        /// <returns>Return the string value for the specified key of setting item or return the specified default value if failed.</returns>
        public string GetValue(string key, string defaultValue = "") { return GetString(key, defaultValue); }
        /// <summary>
        /// Set the string value for the specified key into settings.
        /// </summary>
        /// <param name="key">The key of the setting item which will be set the value.</param>
        /// <param name="value">The value which will be set to the specified key in settings.</param>
        /// <returns>Return a value indicating whether the setting item was set value successfully.</returns>
        public bool SetValue(string key, string value) { return SetString(key, value); }
        #endregion
    }
}

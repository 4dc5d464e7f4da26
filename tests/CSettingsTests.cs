/*
 * Tests CSettings, which loads the section of an ApplicationSettingsBase type from the test
 * assembly's .config. It reads values converted to the type of a given default, sets values and
 * writes them back. Writes stay in the instance until SaveSettings, unless AutoSave is set, and
 * other instances see them only after reloading. The extension methods on ApplicationSettingsBase
 * work on the same file. Any test may change the file, so its text is read once into original and
 * Dispose restores it after each test.
 */
using System;
using System.Configuration;
using System.IO;
using Xunit;

namespace SystemCore.Tests
{
    /// <summary>Test-owned settings classes; their sections are in the test assembly's .config.</summary>
    public sealed class AppSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// The default 0 differs from the file's 8080, so reading 8080 shows the value comes from
        /// the .config.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public int Port { get { return (int)this["Port"]; } }
    }

    public sealed class UserSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Likewise the empty default differs from the file's "first".
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
    }

    public class CSettingsTests : IDisposable
    {
        // The .config beside the running program, which the settings write; each test puts it back.
        private static readonly string configFile = CFile.GetFullPath("SystemCore.Tests.dll.config");
        /// <summary>
        /// Read once when the class is first used, before any test has written the file.
        /// </summary>
        private static readonly string original = File.ReadAllText(configFile);

        public void Dispose()
        {
            File.WriteAllText(configFile, original);
        }

        [Fact]
        public void LoadsTheSectionAndReadsTypedValues()
        {
            var settings = new CSettings();
            Assert.True(settings.LoadSettings(typeof(AppSettings)));
            Assert.True(settings.CheckKey("Port"));
            Assert.False(settings.CheckKey("Missing"));
            // The default's type picks the result type: 0 gives an int, 0L a long.
            Assert.Equal(8080, settings.GetValue("Port", 0));
            Assert.Equal(8080L, settings.GetValue("Port", 0L));
            // Without a default the raw string comes back, spaces kept.
            Assert.Equal(" Main window ", settings.GetValue("Title"));

            LogCapture.Take();
            // A missing key gives the default of either type.
            Assert.Equal(5, settings.GetValue("Missing", 5));
            Assert.Equal("none", settings.GetValue("Missing", "none"));
            // An empty value does not convert to double, so 1.5 comes back, while as a string it
            // is returned as empty.
            Assert.Equal(1.5, settings.GetValue("Empty", 1.5));
            Assert.Equal(string.Empty, settings.GetValue("Empty", "none"));
            Assert.Equal(2.5, settings.GetValue("Ratio", 2.5));
            Assert.Equal((byte)7, settings.GetValue("Small", (byte)7));
            // Ratio and Small give back their defaults, and so does a null key.
            Assert.Equal(3, settings.GetValue(null, 3));
            Assert.True(LogCapture.TookError());

            // The user section is found in its own group.
            Assert.True(settings.LoadSettings(typeof(UserSettings)));
            Assert.True(settings.GetValue("Enabled", false));
            // A type that is not a settings class fails to load and leaves no keys, so Enabled is
            // gone.
            Assert.False(settings.LoadSettings(typeof(CSettingsTests)));
            Assert.False(settings.CheckKey("Enabled"));
            Assert.False(settings.LoadSettings(null));
            // A fresh instance with nothing loaded cannot save.
            Assert.False(new CSettings().SaveSettings());
        }

        [Fact]
        public void SetsAndSavesValues()
        {
            var settings = new CSettings();
            Assert.True(settings.LoadSettings(typeof(AppSettings)));
            // Existing keys take new values, and a null Title is later read back as an empty
            // string.
            Assert.True(settings.SetValue("Port", 9090));
            Assert.True(settings.SetValue("Title", (string)null));
            // An unknown key is refused until AutoAddKey is set.
            Assert.False(settings.SetValue("Added", 1.25));
            settings.AutoAddKey = true;
            Assert.True(settings.SetValue("Added", 1.25));
            Assert.Equal(1.25, settings.GetValue("Added", 0.0));

            // Nothing reaches the file before a save.
            var other = new CSettings();
            // A separate instance reads the file, which still holds 8080.
            Assert.True(other.LoadSettings(typeof(AppSettings)));
            Assert.Equal(8080, other.GetValue("Port", 0));

            Assert.True(settings.SaveSettings());
            // Reloading after the save picks up all three changes.
            Assert.True(other.LoadSettings(typeof(AppSettings)));
            Assert.Equal(9090, other.GetValue("Port", 0));
            Assert.Equal(string.Empty, other.GetValue("Title", "x"));
            Assert.Equal(1.25, other.GetValue("Added", 0.0));

            // AutoSave writes each change at once.
            other.AutoSave = true;
            // With AutoSave the change is written at once, so a third instance sees 12 without a
            // save call.
            Assert.True(other.SetValue("Small", (byte)12));
            var third = new CSettings();
            Assert.True(third.LoadSettings(typeof(AppSettings)));
            Assert.Equal((byte)12, third.GetValue("Small", (byte)0));
        }

        [Fact]
        public void ExtensionMethodsGoThroughTheFile()
        {
            var user = new UserSettings();
            // Enabled is not a property of UserSettings, yet its file value is read, so these
            // calls go by the section in the file.
            Assert.Equal("first", user.GetValue("Name", "none"));
            Assert.True(user.GetValue("Enabled", false));
            Assert.True(user.SetValue("Name", "second"));
            Assert.True(user.SetValue("Enabled", false));
            Assert.Equal("second", user.GetValue("Name"));
            Assert.False(user.GetValue("Enabled", true));
            // The extension's CSettings adds no keys.
            Assert.False(user.SetValue("Missing", 1));
            Assert.Equal(4, user.GetValue("Missing", 4));

            var app = new AppSettings();
            Assert.Equal(8080, app.GetValue("Port", 0));
            // A null settings object gives the default on read and false on write.
            Assert.Equal(0, ((ApplicationSettingsBase)null).GetValue("Port", 0));
            Assert.False(((ApplicationSettingsBase)null).SetValue("Port", "1"));
        }
    }
}

/*
 * Tests settings persistence and the startup registry entry. The first test deletes the settings
 * file from Conf's isolated store and checks that InitConf writes the Settings defaults as JSON.
 * It then saves non-default values, clears Wnmp.SETTINGS and checks that InitConf loads them back.
 * The second test checks that the Run value is the quoted executable path and is gone after
 * RemoveStartup.
 */
using System.Web.Script.Serialization;
using Microsoft.Win32;
using Xunit;

namespace WNMPLight.Tests
{
    [Collection("Wnmp")]
    public class SettingsTests
    {
        [Fact]
        public void InitConfWritesDefaultsThenReadsSavedSettings()
        {
            // Deleting the file first forces InitConf onto its defaults path, whatever earlier
            // runs left behind.
            if (Conf.isoStore.FileExists(Conf.SETTINGFILE))
            {
                Conf.isoStore.DeleteFile(Conf.SETTINGFILE);
            }
            Conf.InitConf();
            Settings written = new JavaScriptSerializer().Deserialize<Settings>(Conf.ReadConf(Conf.SETTINGFILE));
            Assert.False(written.RunOnStartup);
            Assert.True(written.RunAllOnStartup);
            Assert.Equal(60, written.CheckInterval);
            Assert.False(written.AutoStartStopped);

            Conf.SaveSettings(new Settings { RunOnStartup = true, RunAllOnStartup = false, CheckInterval = 15, AutoStartStopped = true });
            // Clearing this means the checks below pass only if InitConf assigned a new object
            // read from the saved file.
            Wnmp.SETTINGS = null;
            Conf.InitConf();
            Assert.True(Wnmp.SETTINGS.RunOnStartup);
            Assert.False(Wnmp.SETTINGS.RunAllOnStartup);
            Assert.Equal(15, Wnmp.SETTINGS.CheckInterval);
            Assert.True(Wnmp.SETTINGS.AutoStartStopped);
        }

        [Fact]
        public void StartupRunValueIsSetAndRemoved()
        {
            Wnmp.AddToStartup();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Wnmp.RUNKEY))
            {
                Assert.Equal("\"" + Wnmp.EXE + "\"", key.GetValue("WNMPLight"));
            }
            Wnmp.RemoveStartup();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Wnmp.RUNKEY))
            {
                Assert.Null(key.GetValue("WNMPLight"));
            }
        }
    }
}

/*
 * Tests Install against a real MySQL server. The first test links the system mysqladmin into the
 * test layout and checks that a password with a quote and a trailing backslash works for login, is
 * stored and gets a desktop shortcut. The second points MYSQLADMIN at a missing file and checks
 * that Install throws and stores nothing.
 */
using System;
using System.IO;
using Xunit;

namespace WNMPLight.Tests
{
    [Collection("Wnmp")]
    public class InstallTests
    {
        [Fact]
        public void InstallSetsRootPasswordAndCreatesIcon()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Wnmp.MYSQLADMIN));
            Assert.Equal(0, Layout.Run("ln", "-sf /usr/bin/mysqladmin " + Wnmp.MYSQLADMIN));
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            Directory.CreateDirectory(desktop);
            string icon = Path.Combine(desktop, "WNMP Light.url");
            File.Delete(icon);
            // The quote and the trailing backslash exercise both escaping rules that Install
            // applies to the command line.
            string pass = Layout.UniqueName() + "\"a\\";

            Wnmp.Install(pass, true);

            // MYSQL_PWD gives the password to the mysql client with no command-line quoting, so a
            // failed login points at Install's quoting rather than this call.
            Environment.SetEnvironmentVariable("MYSQL_PWD", pass);
            Assert.Equal(0, Layout.Run("mysql", "--protocol=TCP -h 127.0.0.1 -u root -e \"SELECT 1\""));
            Environment.SetEnvironmentVariable("MYSQL_PWD", null);
            Assert.Equal(pass, Conf.ReadConf(Conf.ROOTP));
            Assert.True(Directory.Exists(Wnmp.WWWBASE));
            Assert.True(File.Exists(icon));
        }

        [Fact]
        public void InstallStoresNoPasswordWhenMysqladminFails()
        {
            string mysqladmin = Wnmp.MYSQLADMIN;
            Wnmp.MYSQLADMIN = Path.Combine(Path.GetDirectoryName(mysqladmin), "missing.exe");
            string pass = Layout.UniqueName();
            try
            {
                Assert.Throws<InvalidOperationException>(() => Wnmp.Install(pass, false));
                Assert.NotEqual(pass, Conf.ReadConf(Conf.ROOTP));
            }
            finally
            {
                // Restored so later tests in the shared collection use the linked mysqladmin
                // again.
                Wnmp.MYSQLADMIN = mysqladmin;
            }
        }
    }
}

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
            string pass = Layout.UniqueName();

            Wnmp.Install(pass, true);

            Assert.Equal(0, Layout.Run("mysql", "--protocol=TCP -h 127.0.0.1 -u root -p" + pass + " -e \"SELECT 1\""));
            Assert.Equal(pass, Conf.ReadConf(Conf.ROOTP));
            Assert.True(Directory.Exists(Wnmp.WWWBASE));
            Assert.True(File.Exists(icon));
        }
    }
}

/*
 * Checks AlphaNumeric's filtering and the files WriteSiteConf produces in the shared layout. With
 * PhpOn and WriteHosts, it checks the site folder, server block, FastCGI line, hosts entry and
 * saved project JSON. Without them, it checks for a block with no location section and an
 * unchanged hosts file.
 */
using System.IO;
using Xunit;

namespace WNMPLight.Tests
{
    [Collection("Wnmp")]
    public class ProjectTests
    {
        /// <summary>
        /// Reads the file back from the same conf/sites path that WriteSiteConf writes to.
        /// </summary>
        static string SiteConf(Project p)
        {
            return File.ReadAllText(Path.Combine(Wnmp.NGINX, "conf", "sites", p.Name + ".conf"));
        }

        [Fact]
        public void AlphaNumericKeepsOnlyLettersAndDigits()
        {
            Assert.Equal("Mysite20", Wnmp.AlphaNumeric(" My site-2.0!/"));
        }

        [Fact]
        public void WriteSiteConfWithPhpAndHosts()
        {
            Project p = new Project(Layout.UniqueName()) { PhpOn = true, WriteHosts = true };
            Wnmp.WriteSiteConf(p);
            Assert.True(Directory.Exists(p.Folder));
            string conf = SiteConf(p);
            Assert.Contains("server_name " + p.Name + ".localhost;", conf);
            // This matches only while p.Folder contains no backslashes, since WriteSiteConf turns
            // them into forward slashes.
            Assert.Contains("root \"" + p.Folder + "\";", conf);
            Assert.Contains("fastcgi_pass 127.0.0.1:9000;", conf);
            Assert.Contains("127.0.0.1 " + p.Name + ".localhost", File.ReadAllText(Wnmp.HOSTS));
            Assert.Contains("\"Name\":\"" + p.Name + "\"", Conf.ReadProject(p.Name));
        }

        [Fact]
        public void WriteSiteConfWithoutPhpOrHosts()
        {
            Project p = new Project(Layout.UniqueName());
            string hosts = File.ReadAllText(Wnmp.HOSTS);
            Wnmp.WriteSiteConf(p);
            string conf = SiteConf(p);
            Assert.Contains("server_name " + p.Name + ".localhost;", conf);
            Assert.DoesNotContain("location", conf);
            // With WriteHosts false, the hosts file must be exactly as it was before the call.
            Assert.Equal(hosts, File.ReadAllText(Wnmp.HOSTS));
        }
    }
}

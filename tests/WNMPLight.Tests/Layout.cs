/*
 * Supplies the shared test fixture, which moves Wnmp's file paths into a new temporary folder with
 * a seed hosts file. It also offers helpers to run a process and make unique names. The collection
 * definition makes xUnit create one Layout for all classes marked Collection("Wnmp"), and
 * disposing it deletes the folder after they finish.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WNMPLight.Tests
{
    // Points Wnmp's static paths at a temporary stack layout, shared by every test of the collection.
    public class Layout : IDisposable
    {
        /// <summary>
        /// The GUID gives each run its own folder, so runs never share files.
        /// </summary>
        public string Root = Path.Combine(Path.GetTempPath(), "wnmp-" + Guid.NewGuid().ToString("N"));

        public Layout()
        {
            Wnmp.NGINX = Path.Combine(Root, "nginx");
            Wnmp.MYSQLADMIN = Path.Combine(Root, "mysql", "bin", "mysqladmin.exe");
            Wnmp.WWWBASE = Path.Combine(Root, "www") + Path.DirectorySeparatorChar;
            Wnmp.LOGFILE = Path.Combine(Root, "wnmplight.log");
            Wnmp.HOSTS = Path.Combine(Root, "hosts");
            Directory.CreateDirectory(Root);
            // The seed line gives tests a known hosts content to compare before and after a call.
            File.WriteAllText(Wnmp.HOSTS, "127.0.0.1 localhost\n");
        }

        public static int Run(string exe, string args)
        {
            // Unlike Wnmp.Run, this returns the exit code itself and lets start failures throw.
            using (Process p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public static string UniqueName()
        {
            // A leading letter plus 12 hex digits passes through AlphaNumeric unchanged and forms
            // a valid host label.
            return "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition("Wnmp")]
    public class WnmpCollection : ICollectionFixture<Layout>
    {
    }
}

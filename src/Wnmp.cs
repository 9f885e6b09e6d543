/*
 * Holds the app's shared paths and settings, and the actions that use them: startup registry
 * entries, logging, nginx site files, first-time install and service starting. Every path is a
 * static field derived from the executable's folder, so reassigning one changes where each method
 * reads and writes. WriteSiteConf and Install run external tools through Run, which logs failures
 * to LOGFILE and reports success as exit code 0. StartServices logs each failing service and goes
 * on to the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace WNMPLight
{
    class Wnmp
    {
        public const double APP_VERSION = 1.0;
        public const string APP_NAME = "WNMPLight";
        public const string RUNKEY = @"Software\Microsoft\Windows\CurrentVersion\Run";
        public static readonly string[] SERVICES = { "nginx", "MySQL", "php" };
        /// <summary>
        /// This is shared mutable state that MainWindow reads on load and again on every timer
        /// tick.
        /// </summary>
        public static Settings SETTINGS = new Settings();
        public static string EXE = Assembly.GetExecutingAssembly().Location;
        public static string BASE = Path.GetDirectoryName(EXE);
        public static string NGINX = Path.Combine(BASE, "nginx");
        public static string MYSQLADMIN = Path.Combine(BASE, "mysql", "bin", "mysqladmin.exe");
        /// <summary>
        /// The trailing separator lets Project.Folder append a bare name directly.
        /// </summary>
        public static string WWWBASE = Path.Combine(BASE, "www") + Path.DirectorySeparatorChar;
        public static string LOGFILE = Path.Combine(BASE, "wnmplight.log");
        public static string HOSTS = Path.Combine(Environment.SystemDirectory, "drivers", "etc", "hosts");

        /// <summary>
        /// Keeps only the characters that char.IsLetterOrDigit accepts, e.g. " My site-2.0!/"
        /// becomes "Mysite20". Input made only of symbols gives an empty string.
        /// </summary>
        internal static string AlphaNumeric(string s)
        {
            StringBuilder b = new StringBuilder();
            foreach (char c in s)
            {
                if (char.IsLetterOrDigit(c))
                {
                    b.Append(c);
                }
            }
            return b.ToString();
        }

        internal static void Logit(string msg)
        {
            // Adds one timestamped line per call and creates the file if it is absent.
            File.AppendAllText(LOGFILE, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
        }

        internal static void AddToStartup()
        {
            // CreateSubKey opens the Run key or creates it if missing. The executable path is
            // quoted so that a folder containing spaces still launches.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RUNKEY))
            {
                key.SetValue(APP_NAME, "\"" + EXE + "\"");
            }
        }

        internal static void RemoveStartup()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RUNKEY))
            {
                // Passing false stops DeleteValue from throwing when the value is absent, so
                // calling this twice does not fail.
                key.DeleteValue(APP_NAME, false);
            }
        }

        /// <summary>
        /// Builds an nginx server block for the project and writes it as &lt;Name&gt;.conf under
        /// conf/sites. It then adds a hosts entry if WriteHosts is set, saves the project and
        /// reloads nginx. The site folder is created first so the root directive names an existing
        /// directory.
        /// </summary>
        internal static void WriteSiteConf(Project p)
        {
            Directory.CreateDirectory(p.Folder);
            StringBuilder b = new StringBuilder();
            b.AppendLine("server {");
            b.AppendLine("    listen 80;");
            b.AppendLine("    server_name " + p.Name + ".localhost;");
            // Backslashes from the Windows path become forward slashes for nginx, and the path is
            // quoted in case it contains spaces.
            b.AppendLine("    root \"" + p.Folder.Replace('\\', '/') + "\";");
            b.AppendLine("    index index.php index.html;");
            if (p.PhpOn)
            {
                b.AppendLine("    location ~ \\.php$ {");
                b.AppendLine("        fastcgi_pass 127.0.0.1:9000;");
                b.AppendLine("        fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;");
                b.AppendLine("        include fastcgi_params;");
                b.AppendLine("    }");
            }
            b.AppendLine("}");
            string sites = Path.Combine(NGINX, "conf", "sites");
            Directory.CreateDirectory(sites);
            File.WriteAllText(Path.Combine(sites, p.Name + ".conf"), b.ToString());
            if (p.WriteHosts)
            {
                // An entry is appended on every call, with a newline on each side so it never
                // joins a last line that lacks one.
                File.AppendAllText(HOSTS, Environment.NewLine + "127.0.0.1 " + p.Name + ".localhost" + Environment.NewLine);
            }
            Conf.SaveProject(p);
            // Run logs a non-zero exit of the reload to LOGFILE.
            Run(Path.Combine(NGINX, "nginx.exe"), "-s reload");
        }

        /// <summary>
        /// Sets the MySQL root password through mysqladmin before storing it. A failed command
        /// throws, so nothing is stored. The optional desktop icon is an internet shortcut file
        /// that points at the executable.
        /// </summary>
        internal static void Install(string dbpass, bool createicon)
        {
            Directory.CreateDirectory(WWWBASE);
            // Quoted by the command line's rules: backslashes before a quote or the end are doubled, quotes escaped
            string quoted = Regex.Replace(Regex.Replace(dbpass, @"(\\*)$", "$1$1"), @"(\\*)""", @"$1$1\""");
            if (!Run(MYSQLADMIN, "-u root password \"" + quoted + "\""))
            {
                throw new InvalidOperationException("Could not set the MySQL root password, see " + LOGFILE);
            }
            // This is reached only after mysqladmin exited with code 0.
            Conf.WriteConf(Conf.ROOTP, dbpass);
            if (createicon)
            {
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                File.WriteAllLines(Path.Combine(desktop, "WNMP Light.url"), new string[] { "[InternetShortcut]", "URL=file:///" + EXE.Replace('\\', '/'), "IconFile=" + EXE, "IconIndex=0" });
            }
        }

        /// <summary>
        /// Starts each listed service whose status is Stopped; a service in any other state is left
        /// as it is.
        /// </summary>
        internal static void StartServices()
        {
            foreach (string name in SERVICES)
            {
                try
                {
                    using (ServiceController sc = new ServiceController(name))
                    {
                        if (sc.Status == ServiceControllerStatus.Stopped)
                        {
                            sc.Start();
                        }
                    }
                }
                catch (InvalidOperationException e)
                {
                    // A missing service or a failed start raises InvalidOperationException, which
                    // is logged so the remaining services are still tried.
                    Logit(name + ": " + e.Message);
                }
            }
        }

        /// <summary>
        /// Runs a tool hidden in its own folder and waits for it to finish. Returns true only for
        /// exit code 0, and logs non-zero codes and Win32Exception start failures (e.g. a missing
        /// file) instead of throwing.
        /// </summary>
        static bool Run(string exe, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(exe, args);
            // The tool's own folder is its working directory, so it can find files relative to
            // itself.
            info.WorkingDirectory = Path.GetDirectoryName(exe);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            try
            {
                using (Process p = Process.Start(info))
                {
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                    {
                        Logit(exe + " exited with " + p.ExitCode);
                    }
                    return p.ExitCode == 0;
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                Logit(exe + ": " + e.Message);
                return false;
            }
        }
    }
}

/*
 * Persists the app's settings and project records as JSON text in a per-user, per-assembly
 * isolated store, and queries a remote update endpoint. InitConf loads the settings file into
 * Wnmp.SETTINGS, or on first run writes a default Settings there. SaveSettings and SaveProject
 * serialize with JavaScriptSerializer and write through WriteConf; GetConf and ReadProject read
 * back from the same store. Project files live under the projects folder, which SaveProject
 * creates before writing. CheckUpdatesOnline and ReadServerUpdate return null instead of throwing
 * for the exception types they catch.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Windows.Media.Animation;
using System.ServiceProcess;
using System.Windows.Threading;
using System.Security.Principal;
using System.Reflection;
using System.Net.Http;
using System.Windows.Forms;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;

namespace WNMPLight
{
    class Conf
    {
        public const string SETTINGFILE = "settings";
        public const string ROOTP = "rootp";
        public const string PROJECTSFOLDER = "projects";
        /// <summary>
        /// Every read and write below goes through this one store, so all files sit in the same
        /// user-and-assembly scope.
        /// </summary>
        public static IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
        /// <summary>
        /// Reads the store's non-public root directory field by reflection to get its on-disk path;
        /// the null-conditional operators yield null if that field is not found.
        /// </summary>
        public static string StorageRoot = isoStore.GetType().GetField("m_RootDir", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(isoStore)?.ToString();
        public static string MinimizeNotification = "minimized";
        /// <summary>
        /// A single HttpClient instance is reused for every update check.
        /// </summary>
        static readonly HttpClient client = new HttpClient();
        public static string UpdateServer = "https://203.0.113.10/wnmpAPI/";

        internal static void InitConf()
        {
            if (isoStore.FileExists(SETTINGFILE))
            {
                Wnmp.SETTINGS = GetConf();
            }
            else
            {
                // First run: there is no settings file yet, so defaults are created and persisted,
                // and later GetConf calls find a file.
                JavaScriptSerializer JSerializer = new JavaScriptSerializer();
                Wnmp.SETTINGS = new Settings();
                Conf.WriteConf(SETTINGFILE, JSerializer.Serialize(Wnmp.SETTINGS));
            }
        }

        internal static void WriteConf(string file, string value)
        {
            // FileMode.Create truncates an existing file, so each write replaces the whole content
            // rather than appending to it.
            using (var stream = new IsolatedStorageFileStream(file, FileMode.Create, isoStore))
            {
                using (var writer = new StreamWriter(stream))
                {
                    // WriteLine adds a trailing newline; ReadConf and ReadProject trim it away
                    // when reading back.
                    writer.WriteLine(value);
                    Console.WriteLine("You have written to the file.");
                }
            }
        }

        internal static string ReadConf(string file)
        {
            // A missing file gives null rather than an exception, so callers such as GetConf must
            // be ready for null.
            if (!isoStore.FileExists(file))
            {
                return null;
            }
            using (var stream = new IsolatedStorageFileStream(file, FileMode.Open, isoStore))
            {
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd().Trim();
                }
            }
        }

        internal static void CreateMainFolder()
        {
            if (!isoStore.DirectoryExists(PROJECTSFOLDER))
            {
                isoStore.CreateDirectory(PROJECTSFOLDER);
            }
        }

        internal static void SaveProject(Project p)
        {
            CreateMainFolder();
            // The project name becomes the file name, so saving another project with the same name
            // overwrites it. For example, a project named blog is stored at projects/blog.
            Conf.WriteConf(PROJECTSFOLDER + "/" + p.Name, SerializeProject(p));
        }

        internal static string ReadProject(string name)
        {
            string file = PROJECTSFOLDER + "/" + name;
            if (isoStore.FileExists(file))
            {
                using (var stream = new IsolatedStorageFileStream(file, FileMode.Open, isoStore))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd().Trim();
                    }
                }
            }
            return null;

        }

        internal static string SerializeProject(Project p)
        {
            JavaScriptSerializer JSerializer = new JavaScriptSerializer();
            return JSerializer.Serialize(p);
        }

        internal static void SaveSettings(Settings s)
        {
            JavaScriptSerializer JSerializer = new JavaScriptSerializer();
            Conf.WriteConf(SETTINGFILE, JSerializer.Serialize(s));
        }

        internal static Settings GetConf()
        {
            JavaScriptSerializer JSerializer = new JavaScriptSerializer();
            // Depends on InitConf having created the settings file; without it ReadConf yields
            // null and that null is what reaches the deserializer.
            return JSerializer.Deserialize<Settings>(ReadConf(SETTINGFILE));
        }

        internal static object DeserializeVal(string val)
        {
            JavaScriptSerializer JSerializer = new JavaScriptSerializer();
            // DeserializeObject returns loosely typed data (dictionaries, arrays or primitives)
            // for callers that have no target type.
            return JSerializer.DeserializeObject(val);
        }

        public static async Task<string> CheckUpdatesOnline()
        {
            try
            {
                // The running app version and the machine name are sent as form fields; the raw
                // response body is returned for ReadServerUpdate to parse.
                var values = new Dictionary<string, string>
                {
                    { "APP_VERSION", Wnmp.APP_VERSION.ToString() },
                    { "PC_NAME", Environment.MachineName }
                };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(UpdateServer, content);

                return await response.Content.ReadAsStringAsync();

            }
            catch (ArgumentException)
            {
                // Each caught exception type maps to null, so callers treat null as no update
                // information; any other exception still propagates.
                return null;
            }
            catch (System.Net.Http.HttpRequestException)
            {
                return null;
            }
            catch (System.Net.WebException) {
                return null;
            }
        }

        public static ServerUpdate ReadServerUpdate(string response)
        {
            try
            {
                JavaScriptSerializer JSerializer = new JavaScriptSerializer();
                // An ArgumentException from deserialization is logged and turned into null instead
                // of reaching the caller.
                return JSerializer.Deserialize<ServerUpdate>(response);
            }
            catch (ArgumentException e)
            {
                Wnmp.Logit(e.Message);
                return null;
            }
        }
    }
}

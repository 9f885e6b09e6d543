/*
 * Code-behind for the manager window: it lists the site folders under Wnmp.WWWBASE, creates new
 * projects and edits the stored settings. The folder list is built on a background thread, with
 * each entry handed to the UI through the dispatcher. Project creation runs Wnmp.WriteSiteConf as
 * a task, then refreshes that list and points the toolbar buttons at the new project. Settings are
 * shown from Wnmp.SETTINGS when the window loads; on save they are written through Conf and
 * reloaded with Conf.InitConf.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Security.Principal;
using System.Reflection;
using System.Threading;
using System.Runtime.Serialization.Json;

namespace WNMPLight
{
    public partial class Manager : Window
    {
        /// <summary>
        /// Bound to the list control and then cleared and refilled in place on each refresh, so the
        /// binding keeps pointing at the same collection.
        /// </summary>
        private ObservableCollection<ProductCategory> list;
        /// <summary>
        /// The handlers currently attached to the toolbar buttons, kept so CreationDone can detach
        /// them before attaching new ones.
        /// </summary>
        private RoutedEventHandler homeClick;
        private RoutedEventHandler folderClick;
        public Manager()
        {
            InitializeComponent();
            list = new ObservableCollection<ProductCategory>();
            this.Focus();
            UpdateHistory();
        }

        private void UpdateHistory()
        {
            // Runs off the UI thread so enumerating directories does not block the window.
            Thread bgloader = new Thread(new ThreadStart(delegate() {
                Thread.CurrentThread.IsBackground = true;
                string[] dirs = Directory.GetDirectories(Wnmp.WWWBASE, "*", SearchOption.TopDirectoryOnly);
                int i = 0;
                foreach (string d in dirs)
                {
                    ProductCategory pr = new ProductCategory
                    {
                        Id = i,
                        CategoryName = new DirectoryInfo(d).Name,
                        Path = d
                    };
                    // The bound control must receive collection changes on the UI thread, so each
                    // add goes through the dispatcher. Invoke waits for the action, so i still
                    // holds this entry's index when it runs. Clearing only at index 0 keeps the
                    // old entries visible until the first new one arrives; when there are no
                    // folders, the list is not cleared at all.
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        if (i == 0)
                        {
                            list.Clear();
                        }
                        list.Add(pr);
                    }));
                    i++;
                }

                // ItemsSource belongs to a UI control, so it is assigned through the window's
                // dispatcher.
                this.Dispatcher.BeginInvoke((Action)(() => {
                    Tab1lstProductCategories.ItemsSource = list;
                }), null);

            }));
            bgloader.Start();
        }

        /// <summary>
        /// When the process lacks the Administrator role, it relaunches the same executable with
        /// the runas verb, which brings up the elevation prompt, and then exits this process. If
        /// the user declines, Process.Start throws Win32Exception, which goes to the caller while
        /// this process keeps running. When the process is already elevated, nothing happens.
        /// </summary>
        public static void RunAsAdmin()
        {
            var id = WindowsIdentity.GetCurrent();
            var p = new WindowsPrincipal(id);

            if (!p.IsInRole(WindowsBuiltInRole.Administrator))
            {

                string exe = Assembly.GetExecutingAssembly().Location;

                var processInfo = new ProcessStartInfo();
                processInfo.Verb = "runas";
                processInfo.FileName = exe;

                try
                {
                    Process.Start(processInfo);
                    Environment.Exit(0);
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    throw;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        private void BtnCreateProject_Click(object sender, RoutedEventArgs e)
        {
            string name = TxtProjectName.Text.Trim();
            name = Wnmp.AlphaNumeric(name);
            // The empty check runs after filtering, so input that filters down to nothing is
            // rejected too.
            if (string.IsNullOrEmpty(name))
            {
                System.Windows.MessageBox.Show("Project Name Empty", "WNMP Light", MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }
            bool changehosts = CheckHosts.IsChecked.Value;
            bool phpon = CheckPhp.IsChecked.Value;
            Project pj = new Project(name);
            pj.PhpOn = phpon;
            pj.WriteHosts = changehosts;
            // Refuses to go on when a folder with the filtered name already exists under WWWBASE.
            if (Directory.Exists(Wnmp.WWWBASE + pj.Name))
            {
                System.Windows.MessageBox.Show("Folder " + pj.Name + " already exists", "WNMP Light", MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }
           

                (sender as Button).IsEnabled = false;
                // The toolbar stays hidden while the task runs; CreationDone shows it again.
                pgLoading.Visibility = Visibility.Visible;
                ToolBarProject.Visibility = Visibility.Hidden;

                TaskScheduler uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                Task.Factory
                .StartNew(() =>
                {
                    Wnmp.WriteSiteConf(pj);
                })
                .ContinueWith(t =>
                {
                    // Even after a failure, the controls are restored, the toolbar is pointed at
                    // this project and the folder list is rebuilt.
                    if (t.IsFaulted)
                    {
                        System.Windows.MessageBox.Show(t.Exception.InnerException.Message, "WNMP Light", MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                    CreationDone(pj);
                    UpdateHistory();
                }, uiScheduler);
        }

        private void CreationDone(Project pr)
        {
            BtnCreateProject.IsEnabled = true;
            pgLoading.Visibility = Visibility.Hidden;
            ToolBarProject.Visibility = Visibility.Visible;
            // Detaching the previous handlers first keeps each button bound to the latest project
            // only; otherwise one click would open every earlier project too.
            if (homeClick != null)
            {
                BtnToolbarHome.Click -= homeClick;
            }
            if (folderClick != null)
            {
                BtnToolbarFolder.Click -= folderClick;
            }
            homeClick = delegate(object sender, RoutedEventArgs args)
            {
                Process.Start(pr.Url);
            };
            folderClick = delegate(object sender, RoutedEventArgs args)
            {
                Process.Start(pr.Folder);
            };
            BtnToolbarHome.Click += homeClick;
            BtnToolbarFolder.Click += folderClick;
        }

        private void BtnProjectName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rebuilt on each keystroke from the raw text box content, which the create handler
            // first filters through Wnmp.AlphaNumeric and this preview does not.
            Project p = new Project(TxtProjectName.Text);
            StringBuilder b = new StringBuilder();
            b.AppendLine(">> Project URL :");
            b.AppendLine(p.Url);
            b.AppendLine(">> Project Folder :");
            b.AppendLine(p.Folder);
            TextInfo.Text = b.ToString();
        }

        private void BtnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            Settings settings = new Settings();
            settings.RunOnStartup = SettingRunOnStartup.IsChecked.Value;
            settings.RunAllOnStartup = SettingRunAllOnStartup.IsChecked.Value;
            int interval;
            // Rejects non-numeric, zero or negative values before anything is saved or the startup
            // entry is changed. For example, 30 is accepted, while 0 or abc shows the message and
            // returns.
            if (!int.TryParse(TxtSettingCheckInterval.Text, out interval) || interval <= 0)
            {
                System.Windows.MessageBox.Show("Check interval must be a whole number of seconds", "WNMP Light", MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }
            settings.CheckInterval = interval;
            settings.AutoStartStopped = SettingAutoStartStopped.IsChecked.Value;
            // The startup registration is set to match the checkbox on every save.
            if (SettingRunOnStartup.IsChecked == true)
            {
                Wnmp.AddToStartup();
            }
            else
            {
                Wnmp.RemoveStartup();
            }
            Conf.SaveSettings(settings);
            Storyboard sb = (this.FindResource("sbHideAnimation") as Storyboard);
            sb.Begin(lblError);
            // Reloads the file just written into Wnmp.SETTINGS so the rest of the app sees the new
            // values.
            Conf.InitConf();
        }

        private void BtnDefaultSettings_Click(object sender, RoutedEventArgs e)
        {
            // A fresh Settings supplies the defaults; only the controls change, and nothing is
            // saved until the user saves.
            Settings settings = new Settings();
            SettingRunOnStartup.IsChecked = settings.RunOnStartup;
            SettingRunAllOnStartup.IsChecked = settings.RunAllOnStartup;
            TxtSettingCheckInterval.Text = settings.CheckInterval.ToString();
            SettingAutoStartStopped.IsChecked = settings.AutoStartStopped;
        }
        public void LoadSettings()
        {
            this.SettingRunOnStartup.IsChecked = Wnmp.SETTINGS.RunOnStartup;
            this.SettingRunAllOnStartup.IsChecked = Wnmp.SETTINGS.RunAllOnStartup;
            this.TxtSettingCheckInterval.Text = Wnmp.SETTINGS.CheckInterval.ToString();
            this.SettingAutoStartStopped.IsChecked = Wnmp.SETTINGS.AutoStartStopped;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSettings();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MainWindow.mg = null;
        }

        private void EditCategory(object sender, RoutedEventArgs e)
        {
            Button s = (sender as Button);
            ProductCategory c = s.CommandParameter as ProductCategory;

            // The clicked button's Name picks the action: folder opens the directory through the
            // shell, and url opens the site address in the browser.
            if (s.Name == "folder")
            {
               
                Process.Start(
                    new ProcessStartInfo()
                    {
                          FileName = c.Path,
                          UseShellExecute = true,
                          Verb = "open"
                    }
                               

                    );
            }

            if (s.Name == "url")
            {
                Process.Start("http://"+c.CategoryName+".localhost");
            }

        }
    }

    /// <summary>
    /// One row in the folder list: Id is the enumeration index, CategoryName is the folder's name
    /// and Path is its full path.
    /// </summary>
    public class ProductCategory
    {
        public int Id { get; set; }
        public string CategoryName { get; set; }
        public string Path { get; set; }
    }
}

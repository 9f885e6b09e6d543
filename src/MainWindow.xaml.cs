/*
 * Drives startup from the main window. On load it calls Manager.RunAsAdmin, prepares the
 * configuration and web root, and shows the Installer dialog when no root password is stored,
 * shutting down if that dialog is not confirmed. It then starts the services if RunAllOnStartup is
 * set, arms a timer that starts stopped services, and compares the online update answer with
 * APP_VERSION. The Manager button reuses the Manager window kept in the static field.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace WNMPLight
{
    public partial class MainWindow : Window
    {
        public static Manager mg;

        public MainWindow()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Manager.RunAsAdmin();
            Conf.InitConf();
            Directory.CreateDirectory(Wnmp.WWWBASE);
            // A null stored root password is taken to mean the app is not installed yet, so
            // services are never touched until Installer returns true.
            if (Conf.ReadConf(Conf.ROOTP) == null)
            {
                Installer installer = new Installer();
                installer.Owner = this;
                if (installer.ShowDialog() != true)
                {
                    Application.Current.Shutdown();
                    return;
                }
            }
            if (Wnmp.SETTINGS.RunAllOnStartup)
            {
                Wnmp.StartServices();
            }
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(Wnmp.SETTINGS.CheckInterval);
            timer.Tick += delegate
            {
                if (Wnmp.SETTINGS.AutoStartStopped)
                {
                    Wnmp.StartServices();
                }
                // CheckInterval is applied again after each tick, so a changed setting takes
                // effect from the next interval without restarting the timer.
                timer.Interval = TimeSpan.FromSeconds(Wnmp.SETTINGS.CheckInterval);
            };
            timer.Start();
            // This runs after the timer has started, so a slow update check does not hold up
            // service checks. A message appears only for a parsed answer whose Version is higher,
            // e.g. 2.5 against 1.0.
            ServerUpdate update = Conf.ReadServerUpdate(await Conf.CheckUpdatesOnline());
            if (update != null && update.Version > Wnmp.APP_VERSION)
            {
                MessageBox.Show("WNMP Light " + update.Version + " is available: " + update.Url, "WNMP Light", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void BtnManager_Click(object sender, RoutedEventArgs e)
        {
            if (mg == null)
            {
                mg = new Manager();
                mg.Show();
            }
            else
            {
                mg.Activate();
            }
        }
    }
}

using System.IO;
using System.Windows;

namespace WNMPLight
{
    public partial class MainWindow : Window
    {
        public static Manager mg;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Manager.RunAsAdmin();
            Conf.InitConf();
            Directory.CreateDirectory(Wnmp.WWWBASE);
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

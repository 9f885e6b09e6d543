/*
 * Code-behind for the install dialog: it collects a database root password and an icon option,
 * runs Wnmp.Install on a worker task, and reports the outcome on the UI thread. A blank password
 * stops before any work starts. A failure shows the exception message and re-enables the button,
 * while success closes the dialog with DialogResult true.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ServiceProcess;
using System.Windows.Threading;
using System.Threading.Tasks;

namespace WNMPLight
{
    public partial class Installer
    {
        public Installer()
        {
            InitializeComponent();
        }

        private void BtnInstall_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            pgInstall.Visibility = System.Windows.Visibility.Visible;
            // Trimmed, so a password made only of spaces counts as empty.
            string dbpass = TxtMysqlPass.Text.Trim();
            bool createicon = CheckCreateIcon.IsChecked.Value;

            if (string.IsNullOrEmpty(dbpass))
            {
                LblErr.Foreground = System.Windows.Media.Brushes.Red;
                LblErr.Content = "Please provide a password for root user";
                pgInstall.Visibility = System.Windows.Visibility.Hidden;
                return;
            }
            LblErr.Content = "";
            // Disabled so a second click cannot start another install while this one runs.
            BtnInstall.IsEnabled = false;
            // Captured here on the UI thread so the continuation below can safely touch the
            // dialog's controls.
            TaskScheduler uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            Task.Factory
            .StartNew(() =>
            {
                Wnmp.Install(dbpass, createicon);
            })
            .ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    LblErr.Foreground = System.Windows.Media.Brushes.Red;
                    // The task wraps the thrown exception in an AggregateException; the inner
                    // exception carries the readable message.
                    LblErr.Content = t.Exception.InnerException.Message;
                    pgInstall.Visibility = System.Windows.Visibility.Hidden;
                    BtnInstall.IsEnabled = true;
                    return;
                }
                InstallDone();
            }, uiScheduler);
        }

        private void InstallDone()
        {
            // Setting DialogResult closes a window shown with ShowDialog and returns true to its
            // caller.
            this.DialogResult = true;
            pgInstall.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}

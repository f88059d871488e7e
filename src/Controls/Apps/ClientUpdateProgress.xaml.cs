/*
 * Code-behind for a client-update progress view whose DataContext is a ClientUpdateDownloader: the
 * cancel button asks the downloader to stop and swaps the progress grid for a status line, and a
 * hyperlink opens its target through the shell.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Windows.Documents;

using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.Apps
{
    public partial class ClientUpdateProgress : DownloadedAppViewBase
    {
        public ClientUpdateProgress()
            : base()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ClientUpdateDownloader _updater = this.DataContext as ClientUpdateDownloader;

            // The view switches right after the request, without waiting for the cancellation to
            // finish.
            _updater.CancelRequest();
            gridMain.Visibility = Visibility.Collapsed;
            spStatus.Visibility = Visibility.Visible;
            tbDLTitle.Text = "Cancelling Update, ";
        }

        private void hlDownloadClient_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Hyperlink hyperlink = (Hyperlink)sender;
            string navigateUri = hyperlink.NavigateUri.ToString();

            Process.Start(new ProcessStartInfo(navigateUri));
            // Marking the event handled stops it from being routed any further.
            e.Handled = true;
        }
    }
}

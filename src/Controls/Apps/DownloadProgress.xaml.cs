using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;


using Belrezo.Common.Objects;
using Belrezo.AvenueClient.Controls.SignUp;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AuthClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.Apps
{
    /// <summary>
    /// Interaction logic for DownloadProgress.xaml
    /// </summary>
    public partial class DownloadProgress : DownloadedAppViewBase
    {     
        public DownloadProgress()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Once the user has cancelled the download action, delete the .appk and remove all
        /// DownloadInfo data.
        /// </summary>
        private void FileDownloadCancelled(object sender, ContentRequestEventArgs e)
        {
            // Sender must be the FileDownloader. Removal is marshalled onto the UI thread at
            // Background priority.
            this.Dispatcher.BeginInvoke(new Action(delegate            
            {
                FileDownloader downloader = sender as FileDownloader;

                // Remove the download info from the downloads listing
                if (ContentManager.Download_Remove(downloader.DownloadInfo, true))
                {
                    // The download is dropped from CurrentApp only when Download_Remove succeeds.
                    // OnAppRemoved is raised either way.
                    CurrentApp.RemoveDownload(downloader.DownloadInfo.ProductId);
                }

                // Let the main window know that we've removed this control
                OnAppRemoved(new AppClickEventArgs(downloader.DownloadInfo));                
            }), DispatcherPriority.Background);


        }

        /// <summary>
        /// The paused state is saved to the queue before the transfer is stopped. DownloadInfo
        /// stays in place, so btnResume_Click can restart this same downloader.
        /// </summary>
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            FileDownloader downloader = this.DataContext as FileDownloader;

            // Change the download state to paused
            downloader.DownloadInfo.AppState = ApplicationState.Resumeable_Paused;

            // Update the downloadinfo in the progress.dat to indicate it is paused
            ContentManager.DownloadQueue_Update(downloader.DownloadInfo);

            // Cancel the file transfer request to stop transferring content
            downloader.CancelRequest();            
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            FileDownloader downloader = this.DataContext as FileDownloader;

            // Launch the application right away
            CurrentApp.BeginApplicationInstall(downloader.DownloadInfo);            
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            FileDownloader downloader = this.DataContext as FileDownloader;


            // Only an explicit true proceeds; a closed dialog or a refusal leaves the download
            // untouched.
            bool? dialogResult = this.ShowMessageConfirmDialog("Delete Download",
                                                               "Are you sure you want to cancel the download for: '" +
                                                               downloader.DownloadInfo.Name + "'?  This application will be removed completely from your system.");

            // If the user confirmed the action...
            if (dialogResult.HasValue && dialogResult == true)
            {
                tbDownloadStatus.Text = "Cancelling download";     
                pbProduct.IsIndeterminate = true;     


                // If we're not currently transferring the file, remove the file
                if (!downloader.IsTransferringFile)
                {
                    // Remove it through the dispatcher
                    this.Dispatcher.BeginInvoke(new Action(delegate                        
                    {
                        // Remove the download info from the downloads listing
                        if (ContentManager.Download_Remove(downloader.DownloadInfo, true))
                        {
                            CurrentApp.RemoveDownload(downloader.DownloadInfo.ProductId);
                        }

                        // Let the main window know that we've removed this control
                        OnAppRemoved(new AppClickEventArgs(downloader.DownloadInfo));
                        
                    }));
                }
                else
                {
                    // We are transferring the file so cancel the download and, when finished
                    // remove the .appk file

                    downloader.FileDownloadCancelled += new FileDownloader.FileDownloadCancelledEventHandler(FileDownloadCancelled);
                    // The handler is attached before cancelling, so the cancelled event cannot
                    // fire unobserved. Removal then waits until the downloader reports that it has
                    // stopped.
                    downloader.CancelRequest();
                }
            }
        }

        private void btnResume_Click(object sender, RoutedEventArgs e)
        {

            FileDownloader downloader = this.DataContext as FileDownloader;
            // Resume does nothing when the control is not bound to a FileDownloader.
            if (downloader == null)
                return;

            // Begin queueing the download
            downloader.DownloadInfo.AppState = ApplicationState.Resumeable_Queued;
            // Update / Insert the info into the progress.dat if it doesn't exists...
            ContentManager.DownloadQueue_InsertOrUpdate(downloader.DownloadInfo);

            // Only the Queued state is persisted. The Downloading state set here stays in memory.
            downloader.DownloadInfo.AppState = ApplicationState.Resumeable_Downloading;
            downloader.RestartDownload = false;
            downloader.DoWorkAsync();

        }

        /// <summary>
        /// Viewing the license needs the credentials again. ShowDialog blocks until
        /// PerformLoginCheck or PerformLoginCheckCancelled closes the popup.
        /// </summary>
        private void hlViewLicense_Click(object sender, RoutedEventArgs e)
        {
            // Show a login form for this user
            UserLoginCheck userLoginCheck = new UserLoginCheck();            
            userLoginCheck.Title = "Validate Login";
            userLoginCheck.Login += new UserLoginCheck.LoginEventHandler(PerformLoginCheck);
            userLoginCheck.LoginCancelled += new UserLoginCheck.LoginCancelledEventHandler(PerformLoginCheckCancelled);

            // Show the login form in a popup frame
            PopupFrame frame = new PopupFrame("License Validation", userLoginCheck, Window.GetWindow(this));
            frame.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            frame.ShowDialog();
        }

        private void PerformLoginCheck(object sender, UserLoginCheckEventArgs e)
        {
            FileDownloader downloader = this.DataContext as FileDownloader;

			// Close the dialog
			UserLoginCheck uc = sender as UserLoginCheck;
			// The popup is closed before the server call, so it is gone whatever the result.
			Window w = Window.GetWindow(uc);
			if (w != null)
				w.Close();

            List<LicenseKey> keys;
            

			// Any false return is reported as a bad user name or password. Only the first returned
			// key is shown.
			if (CurrentApp.ProxyClient.Products_GetLicenseKeys(e.UserName, e.Password, downloader.DownloadInfo.ProductId, out keys))
			{
                if (keys != null && keys.Count > 0)
                {
					tbViewLicense.Visibility = Visibility.Collapsed;
					spLicense.Visibility = Visibility.Visible;
                    tbLicense.Text = "License: " + keys[0].ProductKey;
					// Text carries a "License: " prefix, so DataContext holds the bare key for
					// copying.
					tbLicense.DataContext = keys[0].ProductKey;
                }
                else
                {
                    // With no keys, the link stays visible so the user can try again.
                    tbViewLicense.Visibility = Visibility.Visible;
                    spLicense.Visibility = Visibility.Collapsed;
                }
			}
            else
            {
                ShowMessageDialog("License Key Error",
                                  "Failed to retrieve your license key.  A bad user name/password combination was entered.");                               
            }
            
        }

        private void PerformLoginCheckCancelled(object sender, EventArgs e)
        {
            UserLoginCheck uc = sender as UserLoginCheck;
            Window w = Window.GetWindow(uc);
            if (w != null)
                w.Close();
        }

        private void hlCopyLicense_Click(object sender, RoutedEventArgs e)
        {
            // Text stays empty until a key has been shown. The clipboard receives the key without
            // the prefix.
            if (string.IsNullOrEmpty(tbLicense.Text))
                return;

            Clipboard.SetDataObject(tbLicense.DataContext as string);
        }

        private void hlProduct_Click(object sender, RoutedEventArgs e)
        {
            // Get the filedownload instance that is bound to this usercontrol
            FileDownloader downloader = this.DataContext as FileDownloader;
            OnAppClick(new AppClickEventArgs(downloader.DownloadInfo));
        }


    }
}

/*
 * Downloads a client update and hands it to the installer while showing progress in a window. The
 * constructor builds a download for the product's first version, targets an update.exe in a
 * ClientUpdate folder under the configured download directory, and wires the downloader's
 * cancelled and complete events. StartDownload begins the download and then blocks in ShowDialog.
 * The event handlers close the window: after a cancellation, after a failed download, or once the
 * installer reports that it is running. Each handler marshals onto the window's dispatcher before
 * it touches UI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.Controls.Utils;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.Common.Objects;
using Belrezo.Util.Logging;
using System.IO;

namespace Belrezo.AvenueClient.Controls.Apps
{
    /// <summary>
    /// Interaction logic for ClientUpdateViewer.xaml
    /// </summary>
    public partial class ClientUpdateViewer : AVWindowBase
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor and used as the progress control's DataContext, so
        /// progress bindings read straight from this object.
        /// </summary>
        private ClientUpdateDownloader _clientDownloader;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the client downloader being used to process downloads for this update.
        /// </summary>
        public ClientUpdateDownloader ClientDownloader
        {
            get { return _clientDownloader; }
        }
        
        #endregion

        #region Constructors

        public ClientUpdateViewer(Product updateProduct)
        {
            this.InitializeComponent();

            // Only the first entry of the product's Versions collection is downloaded.
            ClientDownload clientDownload = new ClientDownload(updateProduct, updateProduct.Versions[0]);
            string updatesDir = System.IO.Path.Combine(CurrentApp.ClientSettings.DownloadDirectory, "ClientUpdate");
            // The folder must exist before the downloader writes into it; CreateDirectory also
            // creates any missing parent folders.
            if (!Directory.Exists(updatesDir))
            {
                Directory.CreateDirectory(updatesDir);
            }

            clientDownload.DownloadPath = System.IO.Path.Combine(CurrentApp.ClientSettings.DownloadDirectory, "ClientUpdate\\update.exe");
            // Stays None while downloading; it is switched to UpdatingClient only after a
            // successful download, before the installer is created.
            clientDownload.AppState = ApplicationState.None;

            _clientDownloader = new ClientUpdateDownloader(clientDownload);
            _clientDownloader.FileDownloadCancelled += new ClientUpdateDownloader.FileDownloadCancelledEventHandler(ClientDownloader_FileDownloadCancelled);
            _clientDownloader.FileDownloadComplete += new ClientUpdateDownloader.FileDownloadCompleteEventHandler(ClientDownloader_FileDownloadComplete);

            this.clientUpdateProgress.DataContext = _clientDownloader;
        }

        #endregion

        #region Events

        private void ClientDownloader_FileDownloadCancelled(object sender, AuthClient.EventHandlers.ContentRequestEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(delegate()
            {
                this.ShowMessageDialog("Update Cancelled", "The Avenue Client updates will resume the next time you startup your application.");

                this.Close();                    
            }));
        }

        /// <summary>
        /// The download starts before ShowDialog so that it runs while the modal loop shows
        /// progress. ShowDialog returns only when a handler calls Close. If DoWorkAsync throws, the
        /// error is logged, a dialog explains it, and the window is never shown.
        /// </summary>
        public void StartDownload()
        {
            try
            {
                this._clientDownloader.DoWorkAsync();
            }
            catch(Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to download updates.");
                this.ShowMessageDialog("Update Error", "An unexpected error occurred when trying to update Avenue Client.  Please restart the program and if the problem continues, contact support.");
                return;
            }

            this.ShowDialog();
        }

        private void ClientDownloader_FileDownloadComplete(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(delegate()
            {
                try
                {
                    // The status is read only after completion, and it alone decides whether the
                    // installer runs or the window closes with an error.
                    FileDownloaderStatus downloadStatus = this._clientDownloader.OutDownloadStatus;
                    switch (downloadStatus)
                    {
                        case FileDownloaderStatus.REQUEST_CANCELDOWNLOAD:
                            //Ignore, we initiated this so we already know about it.
                            break;
                        case FileDownloaderStatus.SUCCESS:
                            //Startup installer to complete the setup
                            this._clientDownloader.DownloadInfo.AppState = ApplicationState.UpdatingClient;
                            // The installer gets the same DownloadInfo object, so it sees the
                            // downloaded path and the UpdatingClient state set just above. The
                            // window stays open until the installer raises InstallInProgress.
                            ClientUpdateInstaller updateInstaller = new ClientUpdateInstaller(this._clientDownloader.DownloadInfo);
                            updateInstaller.InstallInProgress += new ClientUpdateInstaller.InstallInProgressEventHandler(Installer_InstallInProgress);
                            updateInstaller.DoWorkAsync();
                            break;
                        default:
                            // Covers every status other than cancel and success.
                            this.ShowMessageDialog("Download Error", "The update for Avenue Client failed to download.  You will need to restart the program for the update to complete.");
                            //Close and return to the browser.
                            this.Close();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged before the user is told to restart. This catch does
                    // not close the window.
                    EventLogger.LogException(ex, "An error occurred while trying to complete client updates download.");
                    //Tell the user they need to restart the program.
                    this.ShowMessageDialog("Update Error", "An unexpected error occurred while trying to update Avenue Client.  You will need to restart the program for the update to complete.  If the problem continues, contact support.");
                }
            }));
        }

        /// <summary>
        /// Closing here ends the ShowDialog call in StartDownload once installation is under way.
        /// </summary>
        private void Installer_InstallInProgress(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(delegate()
            {
                this.Close();
            }));
        }

        #endregion
    }
}

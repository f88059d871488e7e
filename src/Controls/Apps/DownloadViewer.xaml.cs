/*
 * Shows the application's current downloads as a list of FileDownloader items and lets the user
 * pause, resume or cancel all of them at once. LoadDownloads fills the list from
 * CurrentApp.DownloadUIList. It adds each item through a low-priority dispatcher callback tagged
 * with a session counter, so a later reload discards callbacks still queued from an earlier one.
 * Items leave the list when CurrentApp reports a finished install, when a child view raises
 * AppRemoved, or when Cancel All clears everything. AppClick from child views is passed on to this
 * control's own AppClick subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Controls.Spinners;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Apps
{
    /// <summary>
    /// Summary description for DownloadViewer.
    /// </summary>
    public partial class DownloadViewer : Base.AVPageBase
    {
        public delegate void AppClickEventHandler(object sender, AppClickEventArgs e);
        /// <summary>
        /// Raised through OnAppClick when a child download view asks to open product details.
        /// </summary>
        public event AppClickEventHandler AppClick;

        /// <summary>
        /// Reload counter: each LoadDownloads call with downloads increments it, and queued add
        /// callbacks compare their captured copy against it to drop themselves when stale.
        /// </summary>
        private int _sessionId = 0;

        /// <summary>
        /// Subscribes to CurrentApp.InstallComplete so a download whose install finishes is taken
        /// out of this list.
        /// </summary>
        public DownloadViewer()
        {
            // Required to initialize variables
            InitializeComponent();

            // Hook App events.
            CurrentApp.InstallComplete += new App.InstallCompleteEventHandler(App_InstallComplete);
        }

        /// <summary>
        /// Removes at most one downloader, the first whose AppId equals the installed app's AppId.
        /// </summary>
        private void App_InstallComplete(object sender, AppClickEventArgs e)
        {
            // Remove the item from the download panel.
            if (icDownloads.Items != null && icDownloads.Items.Count > 0)
            {
                foreach (FileDownloader fd in icDownloads.Items)
                {
                    if (fd.DownloadInfo.AppId == e.App.AppId)
                    {
                        icDownloads.Items.Remove(fd);
                        // Leaving the loop right after Remove stops the foreach from advancing
                        // over the changed Items collection, which would throw.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Always returns true. With no downloads it hides the list and shows the empty message;
        /// otherwise it clears the list and queues one add per download.
        /// </summary>
        public bool LoadDownloads()
        {
            if (CurrentApp.DownloadUIList.Count > 0)
            {
                loaderStatus.Hide();

                icDownloads.Visibility = Visibility.Visible;

                // clear existing session
                _sessionId++;

                // The list is cleared at once but refilled only as the queued callbacks run, so it
                // can be briefly empty or partly filled.
                icDownloads.Items.Clear();
                foreach (FileDownloader d in CurrentApp.DownloadUIList)
                {
                    FileDownloader copy = d;
                    // The session value is captured now because the lambda would otherwise read
                    // the field when it runs. Example: a first load sets the session to 1 and
                    // queues three adds; a second load before they run sets it to 2, so those
                    // three see 1 != 2 and add nothing.
                    int sId = _sessionId;
                    // Background priority lets rendering and input run between the individual
                    // adds.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // make sure we're still in the same session by the time this call runs
                        if (sId == _sessionId)
                            icDownloads.Items.Add(copy);
                    }), DispatcherPriority.Background);
                }
            }
            else
            {
                icDownloads.Visibility = Visibility.Collapsed;
                loaderStatus.Show("No downloads in progress.", false);
            }

            return true;
        }

        #region Events
        /// <summary>
        /// Items in Downloaded or Downloading state get CancelRequest and are marked
        /// DownloadPaused; items in any other state are left alone.
        /// </summary>
        private void btnPauseAll_Click(object sender, RoutedEventArgs e)
        {
            // loop through and cancel downloads with status = inprogress
            foreach (FileDownloader d in icDownloads.Items)
            {
                switch (d.DownloadInfo.AppState)
                {
                    case ApplicationState.Downloaded:
                    case ApplicationState.Downloading:
                        // cancel running download
                        d.CancelRequest();
                        d.DownloadInfo.AppState = ApplicationState.DownloadPaused;
                        break;
                }
            }
        }

        /// <summary>
        /// Any dialog result other than true, including null, aborts. For each item it cancels a
        /// running download, deletes the stored record through ContentManager and drops it from
        /// CurrentApp's list, then resets the view to the same empty state LoadDownloads shows.
        /// </summary>
        private void btnCancelAll_Click(object sender, RoutedEventArgs e)
        {
            // Warn user
            if (ShowMessageConfirmDialog("Cancel All Downloads?", "Are you sure that you want to cancel all downloads?") != true)
                return;

            // loop through and cancel downloads with status = inprogress
            foreach (FileDownloader d in icDownloads.Items)
            {
                // Clear the download cancel it (if in progress)
                ApplicationState state = d.DownloadInfo.AppState;
                // Only Downloading items are cancelled here, whereas Pause All also cancels
                // Downloaded ones.
                if (state == ApplicationState.Downloading)
                {
                    // cancel running download
                    d.CancelRequest();
                    d.DownloadInfo.AppState = ApplicationState.DownloadPaused;
                }

                // remove download from database
                ContentManager.Download_Remove(d.DownloadInfo, true);
                CurrentApp.RemoveDownload(d.DownloadInfo.ProductId);
            }

            icDownloads.Items.Clear();
            icDownloads.Visibility = Visibility.Collapsed;
            loaderStatus.Show("No downloads in progress.", false);
        }

        /// <summary>
        /// Paused or failed items are started again with RestartDownload set to false before
        /// DoWorkAsync, and are marked Downloading after the start call.
        /// </summary>
        private void btnResumeAll_Click(object sender, RoutedEventArgs e)
        {
            // loop through and resume paused or failed downloads
            foreach (FileDownloader d in icDownloads.Items)
            {
                switch (d.DownloadInfo.AppState)
                {
                    case ApplicationState.DownloadPaused:
                    case ApplicationState.DownloadFailed:
                        // resume download
                        d.RestartDownload = false;
                        d.DoWorkAsync();
                        d.DownloadInfo.AppState = ApplicationState.Downloading;
                        break;
                }
            }
        }

        /// <summary>
        /// Removes the first item whose DownloadInfo equals e.App by ==, and returns at once so the
        /// loop never reads indexes shifted by the removal.
        /// </summary>
        private void dpView_AppRemoved(object sender, AppClickEventArgs e)
        {
            for (int i = 0; i < icDownloads.Items.Count; i++)
            {
                FileDownloader fd = icDownloads.Items[i] as FileDownloader;
                if (fd.DownloadInfo == e.App)
                {
                    icDownloads.Items.Remove(fd);
                    return; ;
                }
            }
        }

        private void dpView_AppClick(object sender, AppClickEventArgs e)
        {
            //Go to product details
            OnAppClick(sender, e);
        }
        #endregion

        #region Custom Events
        /// <summary>
        /// Raises AppClick with the original sender, so subscribers see the child view that was
        /// clicked.
        /// </summary>
        protected virtual void OnAppClick(object sender, AppClickEventArgs e)
        {
            if (AppClick != null)
            {
                AppClick(sender, e);
            }
        }
        #endregion
    }
}

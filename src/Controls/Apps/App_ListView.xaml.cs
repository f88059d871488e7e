/*
 * Shows one downloaded app, bound as a ClientDownload DataContext, as a list row whose spinner,
 * buttons and context menu follow the app's state. CheckDataContextUpdates is the central refresh
 * and runs on Loaded, on DataContextChanged and after an install completes. It finds the matching
 * installer in CurrentApp.InstallList and the matching downloader in CurrentApp.DownloadUIList by
 * ProductId, then sets the UI for the current AppState. It also subscribes this view to those
 * objects' progress and completion events, removing each handler before adding it. The event
 * handlers post their work to the Dispatcher at Background priority before touching controls or
 * the bound item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Apps
{
    public partial class App_ListView : DownloadedAppViewBase
    {
        /// <summary>
        /// Hands the base class the spinner control; this view has no info panel, so GetSPInfo
        /// returns null.
        /// </summary>
        public override Utils.SpinnerProgress GetProgressBar()
        {
            return pbProgress;
        }

        public override System.Windows.Controls.StackPanel GetSPInfo()
        {
            return null;
        }

        public App_ListView()
        {
            InitializeComponent();
            // Loaded and Unloaded work as a pair: Unloaded detaches the InstallList handler and
            // Loaded reattaches it through CheckDataContextUpdates, so a view removed from the
            // tree and added back stays subscribed once.
            this.Loaded += (s, args) => CheckDataContextUpdates();
            this.Unloaded += (s, args) => CurrentApp.InstallList.CollectionChanged -= InstallList_CollectionChanged;
        }

        private void btnItem_Click(object sender, RoutedEventArgs e)
        {
            OnAppClick(new AppClickEventArgs(this.DataContext as ClientDownload));
        }

        private void CtxMenuApp_Click(object sender, RoutedEventArgs e)
        {
            HandleContextMenu(this, new AppContextMenuClickEventArgs(sender as MenuItem, this.DataContext as ClientDownload));
        }

        /// <summary>
        /// This is a preview (tunnelling) event, so the base class sees the press before child
        /// controls can handle it.
        /// </summary>
        private void bView_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnAppMouseLeftButtonDown(new AppClickEventArgs(this.DataContext as ClientDownload));
        }

        /// <summary>
        /// Detaches from the previous item's downloader first. The progress and completion handlers
        /// do not check which product raised them, so otherwise they would keep updating this view
        /// for the old item.
        /// </summary>
        private void DownloadedAppViewBase_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ClientDownload oldItem = e.OldValue as ClientDownload;
            if (oldItem != null)
            {
                var oldFd = CurrentApp.DownloadUIList.FirstOrDefault(curr => curr.DownloadInfo.ProductId == oldItem.ProductId);
                if (oldFd != null)
                {
                    oldFd.FileDownloadProgressChanged -= FileDownloadProgressChanged;
                    oldFd.FileDownloadComplete -= fd_FileDownloadComplete;
                }
            }

            CheckDataContextUpdates();
        }

        private void CheckDataContextUpdates()
        {
            ClientDownload curItem = this.DataContext as ClientDownload;
            if (curItem == null)
            {
                return;
            }

            // Removing before adding keeps a single subscription even though this method runs
            // repeatedly; removing a handler that is not attached does nothing.
            CurrentApp.InstallList.CollectionChanged -= InstallList_CollectionChanged;
            CurrentApp.InstallList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(InstallList_CollectionChanged);
            
            var pI = CurrentApp.InstallList.FirstOrDefault(i => i.DownloadInfo.ProductId == curItem.ProductId);

            if (pI != null)
            {
                // An active installer's state overrides the stored state, so an item in the middle
                // of an install renders as installing.
                curItem.AppState = pI.DownloadInfo.AppState;
            }

            // A null SelectedFolderId drops the remove-from-folder item and Guid.Empty drops the
            // add-to-favourites item; any other folder id keeps both.
            if (!curItem.SelectedFolderId.HasValue)
            {
                ctxMenuApp.Items.Remove(miRemoveFromFolder);
            }
            else if (curItem.SelectedFolderId == Guid.Empty)
            {
                ctxMenuApp.Items.Remove(miAddToFav);
            }

            // A ProductId of 0 is labelled the same way as an unmanaged app.
            if (curItem.IsUnmanaged || curItem.ProductId == 0)
            {
                miUninstall.Header = "Unmanage This App";
            }
            else
            {
                miUninstall.Header = "Uninstall This App";
            }

            if (curItem.RequiresLicense)
            {
                miViewLicenseKey.Visibility = Visibility.Visible;
            }
            else
            {
                miViewLicenseKey.Visibility = Visibility.Collapsed;
            }

            // Sets a baseline before the switch: Run is disabled and the button reads Launch. Only
            // the default branch enables Run again, and only InstallPending relabels the button.
            btnRun.IsEnabled = false;
            btnLaunch.Content = "Launch";

            switch (curItem.AppState)
            {
                case ApplicationState.Pending:
                case ApplicationState.Downloading:
                case ApplicationState.Paused:
                    // Download states show real progress only when a downloader for this product
                    // exists; otherwise the spinner keeps whatever it showed before.
                    var fd = CurrentApp.DownloadUIList.FirstOrDefault(curr => curr.DownloadInfo.ProductId == curItem.ProductId);

                    if (fd != null)
                    {
                        pbProgress.ProgressBar.IsIndeterminate = false;
                        pbProgress.ProgressBar.Minimum = 0;
                        // Progress is a fraction from 0 to 1, so the tooltip multiplies it by 100:
                        // a Progress of 0.25 gives "25% complete".
                        pbProgress.ProgressBar.Maximum = 1;
                        pbProgress.ProgressBar.Value = fd.Progress;
                        pbProgress.ProgressBar.ToolTip = fd.Progress * 100 + "% complete";

                        // Detaching and then attaching means repeated refreshes never double the
                        // handlers on the same downloader.
                        fd.FileDownloadProgressChanged -= FileDownloadProgressChanged;
                        fd.FileDownloadComplete -= fd_FileDownloadComplete;

                        fd.FileDownloadProgressChanged += new FileDownloader.FileDownloadProgressChangedEventHandler(FileDownloadProgressChanged);
                        fd.FileDownloadComplete += new FileDownloader.FileDownloadCompleteEventHandler(fd_FileDownloadComplete);

                        pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                        pbProgress.Visibility = System.Windows.Visibility.Visible;

                        if (curItem.AppState == ApplicationState.Paused)
                        {
                            pbProgress.SpinnerText = "DOWNLOAD PAUSED";

                            // Hidden rather than Collapsed keeps the bar's layout space while the
                            // paused text is shown.
                            pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Hidden;
                        }
                        else
                        {
                            pbProgress.SpinnerText = "Downloading...";

                            //should show progressbar
                            pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    break;

                case ApplicationState.Installing:
                case ApplicationState.InstallDownloaded:
                case ApplicationState.Extracting:
                    // With no matching installer, these three states leave the view as it was.
                    if (pI != null)
                    {
                        pbProgress.ProgressBar.IsIndeterminate = true;

                        pbProgress.SpinnerText = "INSTALLING";
                        pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                        pI.ProductInstallComplete -= pi_ProductInstallComplete;
                        pI.ProductInstallComplete += new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                        pbProgress.Visibility = System.Windows.Visibility.Visible;

                        // The whole view is disabled while installing. The completion handler
                        // reruns this method, so the branch for the resulting state can enable it
                        // again.
                        this.IsEnabled = false;
                    }
                    break;

                // Downloaded but not yet installed: Run and Launch are relabelled Install, and the
                // installer, if one is queued, is watched for completion.
                case ApplicationState.InstallPending:
                    miRun.Header = "Install";

                    btnLaunch.Content = "Install";

                    pbProgress.ProgressBar.IsIndeterminate = true;
                    pbProgress.SpinnerText = "CLICK TO INSTALL";
                    pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                    pbProgress.Visibility = System.Windows.Visibility.Visible;

                    pI = CurrentApp.InstallList.FirstOrDefault(i => i.DownloadInfo.ProductId == curItem.ProductId);
                    if (pI != null)
                    {
                        pI.ProductInstallComplete -= new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                        pI.ProductInstallComplete += new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                    }

                    this.IsEnabled = true;
                    break;

                // The failure states hide the bar but keep the message visible and leave the view
                // enabled.
                case ApplicationState.InstallFailed:
                    pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Hidden;

                    pbProgress.SpinnerText = "INSTALL FAILED";
                    pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                    pbProgress.Visibility = System.Windows.Visibility.Visible;
                    this.IsEnabled = true;
                    break;

                case ApplicationState.DownloadFailed:
                    pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Hidden;

                    pbProgress.SpinnerText = "DOWNLOAD FAILED";
                    pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                    pbProgress.Visibility = System.Windows.Visibility.Visible;
                    this.IsEnabled = true;
                    break;

                // Uninstalling disables the view and leaves the bar's own visibility and mode as
                // earlier code set them.
                case ApplicationState.Uninstalling:

                    pbProgress.SpinnerText = "Uninstalling";
                    pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                    pbProgress.Visibility = System.Windows.Visibility.Visible;
                    this.IsEnabled = false;
                    break;

                // Any state not listed above hides the spinner; this is the only branch that
                // enables Run and resets the menu label to Run.
                default:
                    pbProgress.Visibility = System.Windows.Visibility.Collapsed;
                    miRun.Header = "Run";
                    btnRun.IsEnabled = true;
                    this.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Fires when the shared install list changes. If an installer for this item now exists, it
        /// is hooked for completion and the spinner text switches to INSTALLING; the rest of the UI
        /// waits for the refresh that follows completion.
        /// </summary>
        void InstallList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ClientDownload curItem = this.DataContext as ClientDownload;
            if (curItem == null)
            {
                return;
            }

            var pI = CurrentApp.InstallList.FirstOrDefault(i => i.DownloadInfo.ProductId == curItem.ProductId);
            if (pI != null)
            {
                pI.ProductInstallComplete += new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                pbProgress.SpinnerText = "INSTALLING";
            }
        }

        /// <summary>
        /// Ignores installers for another product, which matters once the view has been rebound.
        /// Otherwise it copies the installer's DownloadInfo into the bound item with SetData and
        /// reruns the full refresh.
        /// </summary>
        void pi_ProductInstallComplete(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => 
            {
                ProductInstaller pI = sender as ProductInstaller;
                if (pI == null)
                {
                    return;
                }

                ClientDownload curItem = this.DataContext as ClientDownload;
                if (curItem == null || curItem.ProductId != pI.DownloadInfo.ProductId)
                {
                    return;
                }
                
                //update object
                curItem.SetData(pI.DownloadInfo);

                CheckDataContextUpdates();
            }));
        }
        
        /// <summary>
        /// Each progress report forces the downloading look back on, since a paused or
        /// indeterminate state may have changed it; the guards skip writes that would change
        /// nothing.
        /// </summary>
        void FileDownloadProgressChanged(object sender, Util.Streaming.ProgressChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                FileDownloader fd = sender as FileDownloader;
                if (fd == null)
                {
                    return;
                }

                if (pbProgress.ProgressBar.Visibility != System.Windows.Visibility.Visible)
                {
                    pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Visible;
                }

                if (pbProgress.SpinnerText != "Downloading...")
                {
                    pbProgress.SpinnerText = "Downloading...";
                }

                if (pbProgress.ProgressBar.IsIndeterminate)
                {
                    pbProgress.ProgressBar.IsIndeterminate = false;
                }

                pbProgress.ProgressBar.Value = fd.Progress;
                // P0 formats the fraction as a whole percentage in the current culture, so 0.42
                // shows as 42 percent.
                pbProgress.ProgressBar.ToolTip = fd.Progress.ToString("P0");
            }));
        }

        /// <summary>
        /// Chooses how to end the download display from the downloader's OutDownloadStatus.
        /// </summary>
        void fd_FileDownloadComplete(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                FileDownloader fd = sender as FileDownloader;
                if (fd == null)
                {
                    return;
                }

                ClientDownload curItem = this.DataContext as ClientDownload;
                if (curItem == null)
                {
                    return;
                }

                switch (fd.OutDownloadStatus)
                {
                    case FileDownloaderStatus.SUCCESS:
                        // The guard avoids writing InstallPending to the download queue twice; the
                        // spinner text then depends on whether AutoInstall is on.
                        if (curItem.AppState != ApplicationState.InstallPending)
                        {
                            curItem.AppState = ApplicationState.InstallPending;
                            ContentManager.DownloadQueue_Update(curItem);
                        }

                        pbProgress.ProgressBar.IsIndeterminate = true;
                        pbProgress.SpinnerText = CurrentApp.ClientSettings.AutoInstall == true ? "INSTALLING" : "CLICK TO INSTALL";
                        pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                        pbProgress.Visibility = System.Windows.Visibility.Visible;
                        this.IsEnabled = true;

                        break;
                    // A cancel status while the item is Paused is shown as a pause and returns
                    // before anything is removed.
                    case FileDownloaderStatus.REQUEST_CANCELDOWNLOAD:
                        
                        if (curItem.AppState == ApplicationState.Paused)
                        {
                            pbProgress.SpinnerText = "DOWNLOAD PAUSED";
                            pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                            pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Hidden;

                            return;
                        }

                        // The app is dropped from CurrentApp only when ContentManager reports that
                        // the removal succeeded, but OnAppRemoved is raised either way.
                        if (ContentManager.Download_Remove(curItem, true))
                        {
                            CurrentApp.RemoveDownload(curItem.ProductId);
                        }

                        OnAppRemoved(new AppClickEventArgs(curItem));

                        break;
                    // Any other status counts as a failure, and the failed state is written back
                    // to the download queue.
                    default:
                        curItem.AppState = ApplicationState.DownloadFailed;
                        ContentManager.DownloadQueue_Update(curItem);
                        
                        pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Hidden;
                        pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                        pbProgress.SpinnerText = "DOWNLOAD FAILED";

                        break;
                }
            }));
        }
    }
}

/*
 * A cover-flow tile for one downloaded app, bound through DataContext to a ClientDownload, that
 * shows the app's download or install state on a spinner progress control and adjusts its context
 * menu to match. CheckDataContextUpdates does the refresh and runs on Loaded, on every DataContext
 * change and after an install completes. It finds the app's FileDownloader in
 * CurrentApp.DownloadUIList and its ProductInstaller in CurrentApp.InstallList by ProductId, and
 * subscribes to their events. Those event handlers marshal onto the control's Dispatcher at
 * Background priority before touching any element. Most subscriptions detach with -= before +=, so
 * repeated refreshes leave a single handler in place.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.Controls.Utils;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;
using System.Collections.Specialized;
using Belrezo.Util.Streaming;

namespace Belrezo.AvenueClient.Controls.Apps
{
    
    /// <summary>
    /// Interaction logic for App_CoverFlowView.xaml
    /// </summary>
    public partial class App_CoverFlowView : DownloadedAppViewBase, IAppView
    {

        /// <summary>
        /// Stored directly in the tbProd text block, with no backing field.
        /// </summary>
        public string ProductTitle
        {
            get { return tbProd.Text; }
            set { tbProd.Text = value; }
        }

        /// <summary>
        /// Kept as the product image's tooltip, so the getter reads back whatever was last assigned
        /// there.
        /// </summary>
        public string ProductDescription
        {
            get { return (string)imgProd.ToolTip; }
            set { imgProd.ToolTip = value; }
        }

        public override SpinnerProgress GetProgressBar()
        {
            return this.pbProgress;
        }

        /// <summary>
        /// This view has no info panel, so callers get null.
        /// </summary>
        public override System.Windows.Controls.StackPanel GetSPInfo()
        {
            return null;
        }

        #region Constructor(s)
        /// <summary>
        /// Constructor
        /// </summary>
        public App_CoverFlowView()
        {
            InitializeComponent();
            // Refreshing on Loaded covers a tile that received its DataContext before it was
            // loaded.
            this.Loaded += (s, args) => CheckDataContextUpdates();
            // Detaches from the application-wide InstallList, so that collection stops calling
            // back into an unloaded tile.
            this.Unloaded += (s, args) => CurrentApp.InstallList.CollectionChanged -= new NotifyCollectionChangedEventHandler(InstallList_CollectionChanged);
        }
        #endregion

        /// <summary>
        /// Handles the Click event of the btnItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnItem_Click(object sender, RoutedEventArgs e)
        {
            // If DataContext is not a ClientDownload, the event args carry null.
            OnAppClick(new AppClickEventArgs(DataContext as ClientDownload));
        }
        
        private void CtxMenuApp_Click(object sender, RoutedEventArgs e)
        {
            // The handler receives both the clicked MenuItem and the bound app, so one method
            // serves every menu entry.
            HandleContextMenu(this, new AppContextMenuClickEventArgs(sender as MenuItem, DataContext as ClientDownload));
        }

        private void bView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A Preview event, so it runs before child elements handle the press.
            OnAppMouseLeftButtonDown(new AppClickEventArgs(DataContext as ClientDownload));
        }

        /// <summary>
        /// Unhooks from the previous app's downloader before refreshing; otherwise that download's
        /// progress would keep driving this tile.
        /// </summary>
        private void DownloadedAppViewBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ClientDownload oldItem = e.OldValue as ClientDownload;
            if (oldItem != null)
            {
                var oldFd = CurrentApp.DownloadUIList.FirstOrDefault(curr => curr.DownloadInfo.ProductId == oldItem.ProductId);
                if (oldFd != null)
                {
                    oldFd.FileDownloadProgressChanged -= new FileDownloader.FileDownloadProgressChangedEventHandler(FileDownloadProgressChanged);
                    oldFd.FileDownloadComplete -= new FileDownloader.FileDownloadCompleteEventHandler(fd_FileDownloadComplete);
                }
            }
            CheckDataContextUpdates();
        }
        
        /// <summary>
        /// Returns early when DataContext is not a ClientDownload. It then rebuilds menu entries
        /// and spinner state from the app's AppState, after copying in the state held by a matching
        /// installer.
        /// </summary>
        private void CheckDataContextUpdates()
        {
            var dl = DataContext as ClientDownload;
            if (dl == null)
            {
                return;
            }
            // Removing before adding keeps exactly one InstallList subscription, however often
            // this runs.
            CurrentApp.InstallList.CollectionChanged -= new NotifyCollectionChangedEventHandler(InstallList_CollectionChanged);
            CurrentApp.InstallList.CollectionChanged += new NotifyCollectionChangedEventHandler(InstallList_CollectionChanged);
            var pi = CurrentApp.InstallList.FirstOrDefault(i => i.DownloadInfo.ProductId == dl.ProductId);
            if (pi != null)
            {
                // An entry in the install list overrides the bound item's own AppState.
                dl.AppState = pi.DownloadInfo.AppState;
            }
            // Items removed in this branch or the next are not re-added by later calls on the same
            // control.
            if (!dl.SelectedFolderId.HasValue)
            {
                ctxMenuApp.Items.Remove(miRemoveFromFolder);
            }
            else if (dl.SelectedFolderId == Guid.Empty)
            {
                ctxMenuApp.Items.Remove(miAddToFav);
            }
            // A ProductId of 0 is treated the same as an unmanaged app.
            if (dl.IsUnmanaged || dl.ProductId == 0)
            {
                miUninstall.Header = "Unmanage This App";
            }
            else
            {
                miUninstall.Header = "Uninstall This App";
            }
            if (dl.RequiresLicense)
            {
                miViewLicenseKey.Visibility = Visibility.Visible;
            }
            else
            {
                miViewLicenseKey.Visibility = Visibility.Collapsed;
            }
            switch (dl.AppState)
            {
                // These three states change the tile only when a downloader exists for the
                // product; otherwise the spinner keeps its previous look.
                case ApplicationState.Downloading:
                case ApplicationState.None:
                case ApplicationState.PausedDownloading:
                    {
                        var fd = CurrentApp.DownloadUIList.FirstOrDefault(curr => curr.DownloadInfo.ProductId == dl.ProductId);
                        if (fd != null)
                        {
                            // We need to show the progress bar and make sure it's updated.
                            pbProgress.ProgressBar.IsIndeterminate = false;
                            pbProgress.ProgressBar.Minimum = 0;
                            pbProgress.ProgressBar.Maximum = 1;
                            // Progress is a fraction from 0 to 1, so a Progress of 0.5 gives value
                            // 0.5 and the tooltip "50% complete".
                            pbProgress.ProgressBar.Value = fd.Progress;
                            pbProgress.ProgressBar.ToolTip = (fd.Progress * 100).ToString() + "% complete";
                            // Detaching first prevents duplicate handlers, which would update the
                            // bar twice per tick.
                            fd.FileDownloadProgressChanged -= new FileDownloader.FileDownloadProgressChangedEventHandler(FileDownloadProgressChanged);
                            fd.FileDownloadComplete -= new FileDownloader.FileDownloadCompleteEventHandler(fd_FileDownloadComplete);
                            fd.FileDownloadProgressChanged += new FileDownloader.FileDownloadProgressChangedEventHandler(FileDownloadProgressChanged);
                            fd.FileDownloadComplete += new FileDownloader.FileDownloadCompleteEventHandler(fd_FileDownloadComplete);

                            pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                            pbProgress.Visibility = Visibility.Visible;
                            // While paused, only the text shows and the bar is hidden.
                            if (dl.AppState == ApplicationState.PausedDownloading)
                            {
                                pbProgress.SpinnerText = "DOWNLOAD PAUSED";
                                this.pbProgress.ProgressBar.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                pbProgress.SpinnerText = "Downloading...";
                                this.pbProgress.ProgressBar.Visibility = Visibility.Visible;
                            }
                            break;
                        }
                        break;
                    }
                // These states show INSTALLING only if an installer is queued, and the tile is
                // disabled while it runs.
                case ApplicationState.ManualInstallNeeded:
                case ApplicationState.OnExclusionList:
                case ApplicationState.NotInstalled:
                    if (pi != null)
                    {
                        pbProgress.ProgressBar.IsIndeterminate = true;
                        pbProgress.SpinnerText = "INSTALLING";
                        pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                        pi.ProductInstallComplete -= new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                        pi.ProductInstallComplete += new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                        pbProgress.Visibility = Visibility.Visible;
                        this.IsEnabled = false;
                    }
                    break;
                case ApplicationState.ReadyToInstall:
                    miRun.Header = "Install";
                    pbProgress.ProgressBar.IsIndeterminate = true;
                    pbProgress.SpinnerText = "CLICK TO INSTALL";
                    pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                    pbProgress.Visibility = Visibility.Visible;
                    // Repeats the earlier lookup, then subscribes so that completion refreshes
                    // this tile.
                    pi = CurrentApp.InstallList.FirstOrDefault(i => i.DownloadInfo.ProductId == dl.ProductId);
                    if (pi != null)
                    {
                        pi.ProductInstallComplete -= new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                        pi.ProductInstallComplete += new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                    }
                    this.IsEnabled = true;
                    break;
                // The failure states hide the bar, show a message and leave the tile enabled.
                case ApplicationState.InstallFailed:
                    pbProgress.ProgressBar.Visibility = Visibility.Collapsed;
                    pbProgress.SpinnerText = "INSTALL FAILED";
                    pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                    pbProgress.Visibility = Visibility.Visible;
                    this.IsEnabled = true;
                    break;
                case ApplicationState.DownloadFailed:
                    pbProgress.ProgressBar.Visibility = Visibility.Collapsed;
                    pbProgress.SpinnerText = "DOWNLOAD FAILED";
                    pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                    pbProgress.Visibility = Visibility.Visible;
                    this.IsEnabled = true;
                    break;
                // Disabled while uninstalling, and the spinner is shown only if pbProgress exists.
                case ApplicationState.MarkedForUninstall:
                    if (pbProgress != null)
                    {
                        this.pbProgress.SpinnerText = "Uninstalling";
                        pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                        pbProgress.Visibility = Visibility.Visible;
                    }
                    this.IsEnabled = false;
                    break;
                // Any other state counts as installed: the spinner is hidden and the menu offers
                // Run.
                default:
                    pbProgress.Visibility = Visibility.Collapsed;
                    miRun.Header = "Run";
                    this.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// When the install list changes and now holds this product, the tile subscribes to its
        /// completion and shows INSTALLING.
        /// </summary>
        private void InstallList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var dl = DataContext as ClientDownload;
            if (dl == null)
            {
                return;
            }
            var pi = CurrentApp.InstallList.FirstOrDefault(i => i.DownloadInfo.ProductId == dl.ProductId);
            if (pi != null)
            {
                pi.ProductInstallComplete += new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                pbProgress.SpinnerText = "INSTALLING";
            }
        }

        /// <summary>
        /// Marshals to the UI thread, then ignores the event if the tile is now bound to another
        /// product. Otherwise it copies the installer's DownloadInfo into the bound item and
        /// refreshes.
        /// </summary>
        private void pi_ProductInstallComplete(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var pi = sender as ProductInstaller;
                if (pi == null)
                {
                    return;
                }
                var dl = DataContext as ClientDownload;
                // DataContext may have changed between subscribing and this callback running.
                if (dl == null || dl.ProductId != pi.DownloadInfo.ProductId)
                {
                    return;
                }
                dl.SetData(pi.DownloadInfo);
                CheckDataContextUpdates();
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        /// <summary>
        /// Each tick forces the bar visible, determinate and labelled "Downloading...", which
        /// undoes a paused or indeterminate look left by an earlier state.
        /// </summary>
        private void FileDownloadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var fd = sender as FileDownloader;
                if (fd == null)
                {
                    return;
                }
                // Each check avoids rewriting a property that already has the wanted value on
                // every tick.
                if (this.pbProgress.ProgressBar.Visibility != Visibility.Visible)
                {
                    this.pbProgress.ProgressBar.Visibility = Visibility.Visible;
                }
                if (this.pbProgress.SpinnerText != "Downloading...")
                {
                    pbProgress.SpinnerText = "Downloading...";
                }
                if (this.pbProgress.ProgressBar.IsIndeterminate)
                {
                    this.pbProgress.ProgressBar.IsIndeterminate = false;
                }
                this.pbProgress.ProgressBar.Value = fd.Progress;
                // "P0" gives a whole-number percentage in the current culture's format.
                pbProgress.ProgressBar.ToolTip = fd.Progress.ToString("P0");

            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        /// <summary>
        /// Decides the tile's next state from the downloader's OutDownloadStatus once the download
        /// ends.
        /// </summary>
        private void fd_FileDownloadComplete(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var fd = sender as FileDownloader;
                if (fd == null)
                {
                    return;
                }
                var dl = DataContext as ClientDownload;
                if (dl == null)
                {
                    return;
                }
                switch (fd.OutDownloadStatus)
                {
                    case FileDownloaderStatus.SUCCESS:
                        {
                            // The download queue is updated only when the state actually changes.
                            if (dl.AppState != ApplicationState.ReadyToInstall)
                            {
                                dl.AppState = ApplicationState.ReadyToInstall;
                                ContentManager.DownloadQueue_Update(dl);
                            }
                            this.pbProgress.ProgressBar.IsIndeterminate = true;
                            // The text depends on the AutoInstall client setting.
                            this.pbProgress.SpinnerText = CurrentApp.ClientSettings.AutoInstall ? "INSTALLING" : "CLICK TO INSTALL";
                            pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                            this.pbProgress.Visibility = Visibility.Visible;
                            this.IsEnabled = true;
                            break;
                        }
                    // A cancel while paused is treated as the pause itself. Any other cancel
                    // removes the download, drops it from CurrentApp only if ContentManager
                    // removed it, and raises AppRemoved in either case.
                    case FileDownloaderStatus.REQUEST_CANCELDOWNLOAD:
                        {
                            if (dl.AppState == ApplicationState.PausedDownloading)
                            {                                
                                pbProgress.SpinnerText = "DOWNLOAD PAUSED";
                                pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                                this.pbProgress.ProgressBar.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                if (ContentManager.Download_Remove(dl, true))
                                {
                                    CurrentApp.RemoveDownload(dl.ProductId);
                                }
                                OnAppRemoved(new AppClickEventArgs(dl));
                            }
                            break;
                        }
                    
                    // Every other status, including ERROR_DOWNLOADREQUESTFAILED through default,
                    // marks the app DownloadFailed and saves that to the queue.
                    case FileDownloaderStatus.ERROR_CONTENTDOWNLOADFAILED:
                    case FileDownloaderStatus.ERROR_UNKNOWN:
                    default:
                        {
                            // FAIL!
                            dl.AppState = ApplicationState.DownloadFailed;
                            ContentManager.DownloadQueue_Update(dl);
                            this.pbProgress.ProgressBar.Visibility = Visibility.Collapsed;
                            pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                            pbProgress.SpinnerText = "DOWNLOAD FAILED";                                                        
                            break;
                        }
                }
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }
    }
}

/*
 * Shows one downloaded app as an icon tile whose spinner, info panel and context menu follow the
 * state of the ClientDownload bound as its data context. CheckDataContextUpdates does the work: it
 * runs on load, on a data context change and after an install completes. It matches the item by
 * ProductId against CurrentApp.DownloadUIList and CurrentApp.InstallList, and hooks the matching
 * FileDownloader and ProductInstaller events. Those handlers queue their work through
 * Dispatcher.BeginInvoke at Background priority before touching controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belrezo.AvenueClient.Base;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Util.Streaming;
using Belrezo.AvenueClient.AppServices;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;

namespace Belrezo.AvenueClient.Controls.Apps
{
    public partial class App_IconView : DownloadedAppViewBase, IAppView
    {       
        /// <summary>
        /// Base class accessors, answered with the spinner and the info panel declared in this
        /// view's markup.
        /// </summary>
        public override Controls.Utils.SpinnerProgress GetProgressBar()
        {
            return this.pbProgress;
        }
        public override StackPanel GetSPInfo()
        {
            return this.spInfo;
        }
        public App_IconView()
        {
            InitializeComponent();            
            // Every load refreshes the tile and hooks InstallList again, because Unloaded drops
            // that subscription and a view can be loaded more than once.
            this.Loaded += (s, args) => CheckDataContextUpdates();
            // Removing a newly created delegate works because delegates compare equal by target
            // and method; every unsubscribe in this class relies on that.
            this.Unloaded += (s, args) => CurrentApp.InstallList.CollectionChanged -= new NotifyCollectionChangedEventHandler(InstallList_CollectionChanged);
        }

        /// <summary>
        /// This handler and the next two pass DataContext through as, so a context that is not a
        /// ClientDownload arrives in the event args as null.
        /// </summary>
        private void btnItem_Click(object sender, RoutedEventArgs e)
        {
            OnAppClick(new AppClickEventArgs(this.DataContext as ClientDownload));
        }

        private void CtxMenuApp_Click(object sender, RoutedEventArgs e)
        {
            HandleContextMenu(this, new AppContextMenuClickEventArgs(sender as MenuItem, this.DataContext as ClientDownload));
        }

        private void bView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnAppMouseLeftButtonDown(new AppClickEventArgs(this.DataContext as ClientDownload));
        }

        private void DownloadedAppViewBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches from the previous item's downloader first, so a view rebound to another app
            // stops getting that app's progress. Installer handlers are not removed here;
            // pi_ProductInstallComplete ignores installers for other products instead.
            ClientDownload oldItem = e.OldValue as ClientDownload;
            if (oldItem != null)
            {
                FileDownloader oldFd = CurrentApp.DownloadUIList.FirstOrDefault(curr => curr.DownloadInfo.ProductId == oldItem.ProductId);
                if (oldFd != null)
                {
                    oldFd.FileDownloadProgressChanged -= new FileDownloader.FileDownloadProgressChangedEventHandler(FileDownloadProgressChanged);
                    oldFd.FileDownloadComplete -= new FileDownloader.FileDownloadCompleteEventHandler(fd_FileDownloadComplete);
                }
            }
            CheckDataContextUpdates();
        }

        private void InstallList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs for any change to the shared install list. It acts only when an installer for
            // this view's product is present: it hooks that installer's completion and shows
            // INSTALLING at once.
            ClientDownload cd = this.DataContext as ClientDownload;
            if (cd == null)
                return;

            ProductInstaller pi = CurrentApp.InstallList.FirstOrDefault(i => i.DownloadInfo.ProductId == cd.ProductId);
            if (pi != null)
            {
                pi.ProductInstallComplete += new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                this.pbProgress.SpinnerText = "INSTALLING";
            }
        }

        private void pi_ProductInstallComplete(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    ProductInstaller pi = sender as ProductInstaller;
                    if (pi == null)
                        return;

                    ClientDownload cd = this.DataContext as ClientDownload;
                    // The view may have been rebound since the handler was attached, so an
                    // installer for a different product is ignored.
                    if (cd == null || cd.ProductId != pi.DownloadInfo.ProductId)
                        return;
                    // Copies the installer's DownloadInfo into the bound item, so the refresh that
                    // follows picks up the new AppState.
                    cd.SetData(pi.DownloadInfo);

                    CheckDataContextUpdates();
                }),
                DispatcherPriority.Background);
        }

        /// <summary>
        /// Brings the icon, menu and spinner in line with the bound download's current state. It
        /// runs when the data context changes, when the view is loaded, and again after an install completes. It returns at
        /// once when the data context is not a ClientDownload.
        /// </summary>
        private void CheckDataContextUpdates()
        {
            ClientDownload cd = this.DataContext as ClientDownload;
            if (cd == null)
                return;

            // Removing and then adding keeps exactly one CollectionChanged subscription, since
            // this method runs on Loaded, on DataContextChanged and after each install.
            CurrentApp.InstallList.CollectionChanged -= new NotifyCollectionChangedEventHandler(InstallList_CollectionChanged);
            CurrentApp.InstallList.CollectionChanged += new NotifyCollectionChangedEventHandler(InstallList_CollectionChanged);

            ProductInstaller pi = CurrentApp.InstallList.FirstOrDefault(i => i.DownloadInfo.ProductId == cd.ProductId);
            // When an installer for this product is in the list, its AppState replaces the bound
            // item's own state before the tile is drawn.
            if (pi != null)
                cd.AppState = pi.DownloadInfo.AppState;

            // Menu entries are removed from the menu, not collapsed, and nothing in this class
            // adds them back, so a removal lasts for the life of this view.
            if (cd.SelectedFolderId == null)
                this.ctxMenuApp.Items.Remove(this.miRemoveFromFolder);

            // A selected folder id equal to Guid.Empty removes the add-to-favourites entry.
            if (cd.SelectedFolderId != null && cd.SelectedFolderId == Guid.Empty)
                this.ctxMenuApp.Items.Remove(this.miAddToFav);
            else if (cd.SelectedFolderId != null && cd.SelectedFolderId == Guid.Empty)
                this.ctxMenuApp.Items.Remove(this.miAddToFav);

            // Unmanaged items and items with ProductId 0 get the Unmanage label; for example,
            // ProductId 0 with IsUnmanaged false still shows "Unmanage This App".
            if (cd.IsUnmanaged || cd.ProductId == 0)
                this.miUninstall.Header = "Unmanage This App";
            else
                this.miUninstall.Header = "Uninstall This App";

            if (cd.RequiresLicense)            
                this.miViewLicenseKey.Visibility = Visibility.Visible;
            else
                this.miViewLicenseKey.Visibility = Visibility.Collapsed;

            // Each branch sets only some properties, and anything a branch leaves alone keeps its
            // value from the previous refresh; for example, the download branch never touches
            // IsEnabled.
            switch (cd.AppState)
            {
                case ApplicationState.DOWNLOADING:
                case ApplicationState.WAITING:
                case ApplicationState.PAUSED:
                    {
                        FileDownloader fd = CurrentApp.DownloadUIList.FirstOrDefault(curr => curr.DownloadInfo.ProductId == cd.ProductId);
                        // With no downloader listed for the product, the download states change
                        // nothing on the tile.
                        if (fd != null)
                        {
                            this.pbProgress.ProgressBar.IsIndeterminate = false;
                            this.pbProgress.ProgressBar.Minimum = 0;
                            // Progress is read as a fraction: with Maximum at 1, a Progress of 0.5
                            // fills half the bar.
                            this.pbProgress.ProgressBar.Maximum = 1;
                            this.pbProgress.ProgressBar.Value = fd.Progress;
                            this.pbProgress.ProgressBar.ToolTip = (fd.Progress * 100).ToString() + "% complete";

                            // The same remove-then-add pairing as for InstallList, so repeated
                            // refreshes do not deliver each progress event more than once.
                            fd.FileDownloadProgressChanged -= new FileDownloader.FileDownloadProgressChangedEventHandler(FileDownloadProgressChanged);
                            fd.FileDownloadComplete -= new FileDownloader.FileDownloadCompleteEventHandler(fd_FileDownloadComplete);
                            fd.FileDownloadProgressChanged += new FileDownloader.FileDownloadProgressChangedEventHandler(FileDownloadProgressChanged);
                            fd.FileDownloadComplete += new FileDownloader.FileDownloadCompleteEventHandler(fd_FileDownloadComplete);

                            this.pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                            this.pbProgress.Visibility = System.Windows.Visibility.Visible;
                            this.spInfo.Visibility = System.Windows.Visibility.Collapsed;

                            // PAUSED keeps the spinner text but hides the bar; WAITING is drawn
                            // the same as DOWNLOADING.
                            if (cd.AppState == ApplicationState.PAUSED)
                            {
                                this.pbProgress.SpinnerText = "DOWNLOAD PAUSED";
                                this.pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                this.pbProgress.SpinnerText = "Downloading...";
                                this.pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                    break;
                case ApplicationState.INSTALLING:
                case ApplicationState.PREINSTALL:
                case ApplicationState.POSTINSTALL:
                    {
                        // Without an installer in the list, these states leave the tile unchanged.
                        if (pi != null)
                        {
                            this.pbProgress.ProgressBar.IsIndeterminate = true;
                            this.pbProgress.SpinnerText = "INSTALLING";
                            this.pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                            pi.ProductInstallComplete -= new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                            pi.ProductInstallComplete += new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                            this.pbProgress.Visibility = System.Windows.Visibility.Visible;                            
                            this.spInfo.Visibility = System.Windows.Visibility.Collapsed;
                            // The tile stays disabled until a later refresh reaches a branch that
                            // enables it; pi_ProductInstallComplete triggers that refresh.
                            this.IsEnabled = false;
                        }
                    }
                    break;
                case ApplicationState.DOWNLOADED:
                    {
                        // DOWNLOADED relabels the run entry to Install, and the default branch
                        // sets it back to Run.
                        miRun.Header = "Install";
                        this.pbProgress.ProgressBar.IsIndeterminate = true;
                        this.pbProgress.SpinnerText = "CLICK TO INSTALL";
                        this.pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;

                        this.pbProgress.Visibility = System.Windows.Visibility.Visible;
                        this.spInfo.Visibility = System.Windows.Visibility.Collapsed;

                        // If an installer already exists, its completion is hooked so the tile
                        // refreshes when the install ends.
                        pi = CurrentApp.InstallList.FirstOrDefault(i => i.DownloadInfo.ProductId == cd.ProductId);
                        if (pi != null)
                        {
                            pi.ProductInstallComplete -= new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                            pi.ProductInstallComplete += new ProductInstaller.ProductInstallCompleteEventHandler(pi_ProductInstallComplete);
                        }
                        this.IsEnabled = true;
                    }
                    break;
                case ApplicationState.INSTALL_FAIL:
                    {
                        // Both failure states hide the bar, show the message and leave the tile
                        // enabled, so its menu stays usable.
                        this.pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
                        this.pbProgress.SpinnerText = "INSTALL FAILED";
                        this.pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;

                        this.pbProgress.Visibility = System.Windows.Visibility.Visible;
                        this.spInfo.Visibility = System.Windows.Visibility.Collapsed;
                        this.IsEnabled = true;
                    }
                    break;
                case ApplicationState.DOWNLOAD_FAIL:
                    {
                        this.pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
                        this.pbProgress.SpinnerText = "DOWNLOAD FAILED";
                        this.pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;

                        this.pbProgress.Visibility = System.Windows.Visibility.Visible;
                        this.spInfo.Visibility = System.Windows.Visibility.Collapsed;
                        this.IsEnabled = true;
                    }
                    break;
                case ApplicationState.UNINSTALLING:
                    {
                        if (this.pbProgress != null)
                        {
                            this.pbProgress.SpinnerText = "Uninstalling";
                            this.pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                            this.pbProgress.Visibility = System.Windows.Visibility.Visible;
                        }

                        // Disabled while uninstalling; only a later refresh into the DOWNLOADED
                        // branch, a failure branch or the default branch sets IsEnabled back to
                        // true.
                        IsEnabled = false;
                    }
                    break;
                default:
                    // Any state not named above hides the spinner, shows the info panel, restores
                    // the Run label and enables the tile.
                    this.pbProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.spInfo.Visibility = System.Windows.Visibility.Visible;
                    miRun.Header = "Run";
                    this.IsEnabled = true;
                    break;
            }
        }

        private void FileDownloadProgressChanged(object sender, Belrezo.Util.Streaming.ProgressChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    FileDownloader fd = sender as FileDownloader;
                    if (fd == null)
                        return;

                    // Each value is compared before it is set, so a tile that showed DOWNLOAD
                    // PAUSED returns to a visible, determinate Downloading display as soon as
                    // progress resumes.
                    if (this.pbProgress.ProgressBar.Visibility != System.Windows.Visibility.Visible)
                        this.pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Visible;
                    if (this.pbProgress.SpinnerText != "Downloading...")
                        this.pbProgress.SpinnerText = "Downloading...";
                    if (this.pbProgress.ProgressBar.IsIndeterminate)
                        this.pbProgress.ProgressBar.IsIndeterminate = false;
                    this.pbProgress.ProgressBar.Value = fd.Progress;
                    // P0 formats the fraction as a whole-number percentage, for example 0.5 as
                    // fifty percent in the current culture's style.
                    this.pbProgress.ProgressBar.ToolTip = fd.Progress.ToString("P0");
                }),
                DispatcherPriority.Background);
        }
        private void fd_FileDownloadComplete(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    FileDownloader fd = sender as FileDownloader;
                    if (fd == null)
                        return;

                    ClientDownload cd = this.DataContext as ClientDownload;
                    if (cd == null)
                        return;

                    switch (fd.OutDownloadStatus)
                    {
                        case FileDownloaderStatus.SUCCESS:
                            {
                                // The state is written and saved through DownloadQueue_Update only
                                // when it changes, so a second completion for the same item does
                                // not save again.
                                if (cd.AppState != ApplicationState.DOWNLOADED)
                                {
                                    cd.AppState = ApplicationState.DOWNLOADED;
                                    ContentManager.DownloadQueue_Update(cd);
                                }
                                this.pbProgress.ProgressBar.IsIndeterminate = true;

                                // With AutoInstall on, the text reads INSTALLING at once;
                                // InstallList_CollectionChanged hooks the installer when it
                                // appears in the list.
                                if (CurrentApp.ClientSettings.AutoInstall)
                                    this.pbProgress.SpinnerText = "INSTALLING";
                                else
                                    this.pbProgress.SpinnerText = "CLICK TO INSTALL";

                                this.pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;

                                this.pbProgress.Visibility = System.Windows.Visibility.Visible;
                                this.spInfo.Visibility = System.Windows.Visibility.Collapsed;
                                this.IsEnabled = true;
                            }
                            break;
                        case FileDownloaderStatus.REQUEST_CANCELDOWNLOAD:
                            {
                                // A cancel request while the item is PAUSED counts as a pause, so
                                // the tile only shows the paused text.
                                if (cd.AppState == ApplicationState.PAUSED)// thus, just pausing...
                                {
                                    this.pbProgress.SpinnerText = "DOWNLOAD PAUSED";
                                    this.pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                                    this.pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    // Otherwise the download is being dropped. CurrentApp forgets
                                    // it only if Download_Remove returns true, but OnAppRemoved is
                                    // raised either way.
                                    if (ContentManager.Download_Remove(cd, true))
                                    {
                                        CurrentApp.RemoveDownload(cd.ProductId);
                                    }
                                    OnAppRemoved(new AppClickEventArgs(cd));
                                }
                            }
                            break;
                        // The listed errors and any other status count as a failed download, saved
                        // as DOWNLOAD_FAIL.
                        case FileDownloaderStatus.ERROR_UNKNOWN:
                        case FileDownloaderStatus.ERROR_CONTENTDOWNLOADFAILED:
                        default:
                            {
                                cd.AppState = ApplicationState.DOWNLOAD_FAIL;
                                ContentManager.DownloadQueue_Update(cd);

                                this.pbProgress.ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
                                this.pbProgress.SpinnerTextVisibility = System.Windows.Visibility.Visible;
                                this.pbProgress.SpinnerText = "DOWNLOAD FAILED";
                            }
                            break;
                    }
                }),
                DispatcherPriority.Background);
        }
    }
}

/*
 * Provides a base WPF control for an installed app tile bound to a ClientDownload: it turns
 * context-menu commands into events, favorites changes, a license-key login flow and an
 * asynchronous uninstall. Subclasses supply the spinner and the info panel through GetProgressBar
 * and GetSPInfo; both default to null, so every UI step checks for null and skips. An uninstall
 * runs in this order: HandleContextMenu confirms and stores the download as AVENUE_UNINSTALLING,
 * OnUninstallBegin locks the tile, and a ProductUninstaller then reports progress, completion or
 * failure through events. Completion and failure both end in OnUninstallEnd, which re-enables the
 * tile, and the Dispatcher carries UI work from those callbacks back to the control's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Management;

using Microsoft.Win32;

using Belrezo.AvenueClient.AppServices;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.Controls.SignUp;
using Belrezo.AvenueClient.Controls.Utils;
using Belrezo.AvenueClient.Controls.Apps;
using Belrezo.AvenueClient.Controls.Marketplace;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.MasterTemplates;

namespace Belrezo.AvenueClient.Base
{
    public class DownloadedAppViewBase : AVUserControlBase, IAppView
    {
        public delegate void AppClickEventHandler(object sender, AppClickEventArgs e);
        public event AppClickEventHandler AppClick;

        public delegate void AppRemovedFromFolderEventHandler(object sender, AppClickEventArgs e);
        /// <summary>
        /// Raised for both the RemoveFavorite and Folder_Remove menu commands with the same
        /// arguments, so handlers cannot tell the two apart.
        /// </summary>
        public event AppRemovedFromFolderEventHandler AppRemovedFromFolder;

        public delegate void AppRemovedEventHandler(object sender, AppClickEventArgs e);
        public event AppRemovedEventHandler AppRemoved;

        public delegate void UpdateCompleteEventHandler(object sender, ClientUpdateEventArgs e);
        public event UpdateCompleteEventHandler UpdateComplete;

        public delegate void AppMouseLeftButtonDownEventHandler(object sender, AppClickEventArgs e);
        public event AppMouseLeftButtonDownEventHandler AppMouseLeftButtonDown;

        public delegate void UninstallBeginEventHandler(object sender, AppClickEventArgs e);
        /// <summary>
        /// Raised synchronously by OnUninstallBegin on the caller's thread, after the UI lock has
        /// been queued but before it runs.
        /// </summary>
        public event UninstallBeginEventHandler UninstallBegin;

        public delegate void UninstallProgressEventHandler(object sender, ProgressEventArgs e);
        /// <summary>
        /// Forwarded with the ProductUninstaller as sender, unlike the other events here, which
        /// pass this control.
        /// </summary>
        public event UninstallProgressEventHandler UninstallProgress;

        public delegate void UninstallEndEventHandler(object sender, AppClickEventArgs e);
        /// <summary>
        /// Raised after the completion path and the failure path alike, whatever the outcome.
        /// </summary>
        public event UninstallEndEventHandler UninstallEnd;

        public delegate void InstallRemovedEventHandler(object sender, AppClickEventArgs e);
        /// <summary>
        /// Raised only after the local install record has been deleted.
        /// </summary>
        public event InstallRemovedEventHandler InstallRemoved;

        /// <summary>
        /// Overridden by subclasses to return their spinner; the default null turns every spinner
        /// update in this class into a no-op.
        /// </summary>
        public virtual SpinnerProgress GetProgressBar() { return null; }
        /// <summary>
        /// Overridden to return the panel that holds the product info, which the uninstall hides
        /// and then shows again; null skips those steps.
        /// </summary>
        public virtual StackPanel GetSPInfo() { return null; }

        /// <summary>
        /// Initializes a new instance of the DownloadedAppViewBase class.
        /// </summary>
        public DownloadedAppViewBase()
        {
            // Subscribing here makes a tile that is bound, or rebound, to a download whose stored
            // state is still AVENUE_UNINSTALLING come up with the spinner showing and disabled.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(DownloadedAppViewBase_DataContextChanged);
        }

        void DownloadedAppViewBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // if app is being uninstalled, show progress and remove interactivity
            ClientDownload download = this.DataContext as ClientDownload;
            // A DataContext that is null or is not a ClientDownload leaves the control as it is.
            if (download != null)
            {
                if (download.AppState == ApplicationState.AVENUE_UNINSTALLING)
                {
                    SpinnerProgress pgbar = GetProgressBar();
                    if (pgbar != null)
                    {
                        pgbar.SpinnerText = "Uninstalling";
                        pgbar.SpinnerTextVisibility = Visibility.Visible;
                        pgbar.Visibility = Visibility.Visible;
                    }

                    // Disabling the control blocks its mouse input, so no second Run or Uninstall
                    // can be started from this tile while the uninstall is pending.
                    this.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Like the other On* raisers, it skips raising when no handler is attached and passes this
        /// control as sender.
        /// </summary>
        protected virtual void OnAppClick(AppClickEventArgs e)
        {
            if (AppClick != null)
            {
                AppClick(this, e);
            }
        }

        protected virtual void OnAppRemovedFromFolder(AppClickEventArgs e)
        {
            if (AppRemovedFromFolder != null)
            {
                AppRemovedFromFolder(this, e);
            }
        }

        protected virtual void OnAppRemoved(AppClickEventArgs e)
        {
            if (AppRemoved != null)
            {
                AppRemoved(this, e);
            }
        }

        protected virtual void OnUpdateComplete(ClientUpdateEventArgs e)
        {
            if (UpdateComplete != null)
            {
                UpdateComplete(this, e);
            }
        }

        protected virtual void OnAppMouseLeftButtonDown(AppClickEventArgs e)
        {
            if (AppMouseLeftButtonDown != null)
            {
                AppMouseLeftButtonDown(this, e);
            }
        }

        protected virtual void OnUninstallBegin(AppClickEventArgs e)
        {
            // BeginInvoke queues the UI changes and returns at once, so the UninstallBegin
            // handlers below run before the spinner appears, and the method can be called from any
            // thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // show progress bar
                SpinnerProgress pgbar = GetProgressBar();
                if (pgbar != null)
                {
                    pgbar.SpinnerText = "Uninstalling";
                    pgbar.SpinnerTextVisibility = Visibility.Visible;
                    // The bar stays indeterminate until the first progress report gives it a real
                    // range.
                    pgbar.ProgressBar.IsIndeterminate = true;
                    pgbar.Visibility = Visibility.Visible;
                }

                // hide product info
                StackPanel sp = GetSPInfo();
                if (sp != null)
                {
                    sp.Visibility = Visibility.Collapsed;
                }

                this.IsEnabled = false;
            }));

            if (UninstallBegin != null)
            {
                UninstallBegin(this, e);
            }
        }

        protected virtual void OnUninstallEnd(AppClickEventArgs e)
        {
            // It is queued asynchronously like OnUninstallBegin, so the UninstallEnd handlers
            // below run before the tile is re-enabled.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // hide progress bar
                    SpinnerProgress pgbar = GetProgressBar();
                    if (pgbar != null)
                    {
                        pgbar.SpinnerText = "Uninstall Complete!";
                        pgbar.Visibility = Visibility.Collapsed;
                    }

                    // show product info
                    this.IsEnabled = true;
                    StackPanel sp = GetSPInfo();
                    if (sp != null)
                    {
                        sp.Visibility = Visibility.Visible;
                    }
                }));

            if (UninstallEnd != null)
            {
                UninstallEnd(this, e);
            }
        }

        protected virtual void OnInstallRemoved(AppClickEventArgs e)
        {
            if (InstallRemoved != null)
            {
                InstallRemoved(this, e);
            }
        }

        /// <summary>
        /// Dispatches on the string stored as the clicked menu item's DataContext; unknown or
        /// non-string values fall to default and do nothing. The app comes from the event args, not
        /// from this control's DataContext.
        /// </summary>
        protected void HandleContextMenu(object sender, AppContextMenuClickEventArgs e)
        {
            string appContextCmd = e.MenuItem.DataContext as string;
            ClientDownload app = e.Download;

            switch (appContextCmd)
            {
                case "Run":
                    OnAppClick(new AppClickEventArgs(app));
                    break;
                case "AddFavorite":
                    // Success gives a notification in the main window and failure a modal error
                    // dialog; no event is raised in either case.
                    if (ContentManager.Folders_AddAppToFavorites(app.AppId) == true)
                    {
                        CurrentApp.Notify_Main("My Favorites", String.Format("'{0}' has been added to your favorites folder.", app.Name));
                    }
                    else
                    {
                        ShowMessageDialog("My Favorites Error", "An error occurred while trying to add the application to your favorites folder.  Please try again, and if the problem continues, contact support.");
                    }
                    break;
                case "RemoveFavorite":
                    OnAppRemovedFromFolder(new AppClickEventArgs(app));
                    break;
                case "Uninstall":
                    bool? dr;
                    // Unmanaged apps get different dialog wording only; after confirmation both go
                    // down the same uninstall path.
                    if (app.IsUnmanaged == true)
                    {
                        dr = ShowMessageConfirmDialog("Unmanage this App?", "Are you sure you want to unmanage: " + app.Name + "?");
                    }
                    else
                    {
                        dr = ShowMessageConfirmDialog("Perform Uninstall?", "Are you sure you want to uninstall: " + app.Name + "?");
                    }

                    // Only an explicit true goes ahead; null or false leaves the app untouched.
                    if (dr != null && dr == true)
                    {
                        AppClickEventArgs ev = new AppClickEventArgs(app);

                        // progress bar setup
                        app.AppState = ApplicationState.AVENUE_UNINSTALLING;
                        // The state is stored before the uninstall starts, so any tile bound to
                        // this download later also comes up as uninstalling (see the
                        // DataContextChanged handler).
                        ContentManager.Installs_InsertOrUpdate(app);

                        OnUninstallBegin(ev);

                        // signal uninstall to begin
                        ProductUninstaller uninstaller = new ProductUninstaller(app);
                        // The handlers are attached before DoWorkAsync starts, so no early report
                        // from the uninstaller is missed.
                        uninstaller.ProductUninstallProgress += ProductUninstallProgress;
                        uninstaller.ProductUninstallComplete += ProductUninstallComplete;
                        uninstaller.ProductUninstallFailed += ProductUninstallFailed;
                        uninstaller.DoWorkAsync();
                    }
                    break;
                case "Folder_Remove":
                    OnAppRemovedFromFolder(new AppClickEventArgs(app));
                    break;
                case "LicenseKey":
                    // The keys are fetched and shown once the user confirms the login
                    // (PerformLoginCheck).
                    UserLoginCheck login = new UserLoginCheck();
                    login.Title = "Validate Login";
                    // Both outcomes close the popup: PerformLoginCheck then fetches the keys,
                    // while PerformLoginCheckCancelled only closes it.
                    login.Login += new UserLoginCheck.LoginEventHandler(PerformLoginCheck);
                    login.LoginCancelled += new UserLoginCheck.LoginCancelledEventHandler(PerformLoginCheckCancelled);
                    PopupFrame loginFrame = new PopupFrame("License Validation", login, Window.GetWindow(this));
                    loginFrame.SizeToContent = SizeToContent.WidthAndHeight;
                    // ShowDialog blocks here until one of the login handlers closes the popup.
                    loginFrame.ShowDialog();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the app's keys, which RetrieveAndInsertLicenseKeys has just stored locally.
        /// </summary>
        protected void ShowLicenseKeys(List<EndUserLicenseKey> lks)
        {
            // The viewer takes this control's download and loads its keys itself through
            // LoadLicenseKeys.
            LicenseViewer lv = new LicenseViewer(this.DataContext as ClientDownload);
            PopupFrame frame = new PopupFrame("License Keys", lv, Window.GetWindow(this));
            lv.LoadLicenseKeys();

            frame.SizeToContent = SizeToContent.WidthAndHeight;
            // The minimum size is a fraction of the primary screen; for example, a 1920x1080
            // screen gives at least 480 wide and 540 tall, and SizeToContent can make it larger.
            frame.MinHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 2;
            frame.MinWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / 4;
            frame.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            frame.ShowDialog();
        }

        /// <summary>
        /// Fetches the keys for the bound download's product from the server, stores each one
        /// locally, then reads back the local keys for that product; the keys are shown only if
        /// that read returns at least one.
        /// </summary>
        protected void RetrieveAndInsertLicenseKeys(string userName, string password)
        {
            ClientDownload downloadInfo = this.DataContext as ClientDownload;
            List<LicenseKey> licenseKeys = null;
            List<EndUserLicenseKey> reducedLicenseKeys = new List<EndUserLicenseKey>();

            try
            {
                CurrentApp.ProxyClient.Products_GetLicenseKeys(userName, password, downloadInfo.ProductId, out licenseKeys);

                // A null result skips the store loop, but the local read below still runs, so keys
                // saved earlier can still be shown.
                if (licenseKeys != null)
                {
                    foreach (LicenseKey key in licenseKeys)
                    {
                        ContentManager.EndUserLicenseKey_InsertOrUpdate(key);
                    }
                }

                // retrieve Avenue License Keys
                ContentManager.EndUserLicenseKey_Get(downloadInfo.ProductId, out reducedLicenseKeys);
            }
            catch (Exception)
            {
            }


            // After an exception the list keeps its last assigned value, which starts out empty,
            // so the viewer opens only when at least one key is known.
            if (reducedLicenseKeys != null && reducedLicenseKeys.Count > 0)
            {
                ShowLicenseKeys(reducedLicenseKeys);
            }
        }

        /// <summary>
        /// The bar update is queued to the UI thread, while UninstallProgress handlers run
        /// synchronously on the thread that raised the report. Example: UpperBound 10 and Current 4
        /// show the bar 40% full.
        /// </summary>
        private void ProductUninstallProgress(object sender, ProgressEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SpinnerProgress pgbar = GetProgressBar();
                if (pgbar != null)
                {
                    pgbar.ProgressBar.IsIndeterminate = false;
                    pgbar.ProgressBar.Maximum = e.UpperBound;
                    pgbar.ProgressBar.Value = e.Current;
                    pgbar.SpinnerText = "Performing Uninstall...";
                }
            }));

            if (UninstallProgress != null)
            {
                UninstallProgress(sender, e);
            }
        }

        /// <summary>
        /// On success the local install record is deleted and InstallRemoved is raised; otherwise
        /// the app is stored as UNINSTALLED and the uninstaller's error message is shown. Invoke
        /// blocks this thread until the dialog is dismissed, so OnUninstallEnd runs after it.
        /// </summary>
        private void ProductUninstallComplete(object sender, EventArgs e)
        {
            ProductUninstaller uninstaller = sender as ProductUninstaller;
            AppClickEventArgs ev = new AppClickEventArgs(uninstaller.DownloadInfo);

            if (uninstaller.OutSuccess == true)
            {
                // remove application from list
                ContentManager.Installs_Delete(ev.App.AppId);
                OnInstallRemoved(ev);
            }
            else
            {
                ev.App.AppState = ApplicationState.UNINSTALLED;
                ContentManager.Installs_InsertOrUpdate(ev.App);

                this.Dispatcher.Invoke(new Action(() =>
                {
                    ShowMessageDialog("Application Uninstall Error", uninstaller.OutErrorMsg);
                }));
            }

            // signal end
            OnUninstallEnd(ev);
        }

        private void ProductUninstallFailed(object sender, EventArgs e)
        {
            // asyncworker thread
            ProductUninstaller uninstaller = sender as ProductUninstaller;
            AppClickEventArgs ev = new AppClickEventArgs(uninstaller.DownloadInfo);

            // The state is reset before the user is asked anything, so declining leaves the app
            // listed but no longer marked as uninstalling.
            ev.App.AppState = ApplicationState.UNINSTALLED;
            ContentManager.Installs_InsertOrUpdate(ev.App);

            this.Dispatcher.Invoke(new Action(() =>
            {
                bool? dr = ShowMessageConfirmDialog("Application Uninstall Failed", "The application you attempted to uninstall failed because the application is either already uninstalled or has been moved.  Would you still like to remove this application from Avenue?");

                // InstallRemoved is raised only if the user confirms and the local delete
                // succeeds.
                if (dr != null && dr == true)
                {
                    if (ContentManager.Installs_Delete(uninstaller.DownloadInfo.AppId) == false)
                    {
                        ShowMessageDialog("Application Uninstall Failed", "The application could not be removed from Avenue due to an unexpected error.  Please try uninstalling the applicatino again, and if the problem continues, please contact support.");
                        // This exits only the dispatched lambda; OnUninstallEnd below still runs.
                        return;
                    }

                    // remove application from list
                    OnInstallRemoved(ev);
                }
            }));

            // signal end
            OnUninstallEnd(ev);
        }

        private void PerformLoginCheck(object sender, UserLoginCheckEventArgs e)
        {
            UserLoginCheck login = sender as UserLoginCheck;

            // The login popup is closed first, so it is gone before the key viewer opens as a new
            // dialog.
            Window cur = Window.GetWindow(login);
            if (cur != null)
            {
                cur.Close();
            }

            RetrieveAndInsertLicenseKeys(e.UserName, e.Password);
        }

        private void PerformLoginCheckCancelled(object sender, EventArgs e)
        {
            UserLoginCheck login = sender as UserLoginCheck;

            // Closing the hosting popup lets ShowDialog in HandleContextMenu return, and no keys
            // are fetched.
            Window cur = Window.GetWindow(login);
            if (cur != null)
            {
                cur.Close();
            }
        }
    }
}

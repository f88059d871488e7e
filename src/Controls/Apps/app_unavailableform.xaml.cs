/*
 * Lets the user deal with an installed application record whose program could not be found, in one
 * of three ways: delete the record, pick the executable by hand, or run an asynchronous scan that
 * locates it and then launches it. Every handler reads and updates the same ClientDownload, so it
 * must be set through the constructor or the Download property before any button is used.
 * _fileScanner doubles as the "scan running" marker. The scan-start handler sets it, the scan's
 * completion handler clears it, and the cancel button only acts while it is set. ShowLoader swaps
 * between the main grid and the progress grid as the scan starts and ends.
 */
using System.Windows;
using Belrezo.AvenueClient.AppServices;
using Microsoft.Win32;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using System;
using Belrezo.Common.Collections;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Apps
{
    /// <summary>
    /// Interaction logic for App_UnavailableForm.xaml
    /// </summary>
    public partial class App_UnavailableForm : AVPageBase
    {
        /// <summary>
        /// The record every handler works on; its AppId is used for deletion and its InstallPath
        /// and ExeFileName are rewritten on relocation.
        /// </summary>
        private ClientDownload _download;
        /// <summary>
        /// Non-null only between starting a scan and its completion handler's finally block, which
        /// blocks a second concurrent scan.
        /// </summary>
        private AppAutoScanner _fileScanner;


        public delegate void AppRemovedEventHandler(object sender, AppClickEventArgs e);
        /// <summary>
        /// Raised only after a successful delete, with the removed download in the event args, so
        /// listeners can drop it from their own views.
        /// </summary>
        public event AppRemovedEventHandler ClientDownloadRemoved;




        #region Properties - Download        
        public ClientDownload Download
        {
            get { return _download; }
            set { _download = value; }
        }        
        #endregion
        
        /// <summary>
        /// Leaves _download null; Download must be assigned before any button handler runs or they
        /// will dereference null.
        /// </summary>
        public App_UnavailableForm()
        {
            InitializeComponent();            
        }
        public App_UnavailableForm(ClientDownload d)
        {
            InitializeComponent();            
            this._download = d;
        }

        /// <summary>
        /// The window is closed whether or not the delete succeeded; only the event depends on
        /// success.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (!ContentManager.Installs_Delete(this._download.AppId))
            {
                ShowMessageDialog("Application Removal Error", "The installed application failed removal or was already removed.  Please refresh the window, and if the installed application has not been removed, try to remove the application again.  If the problem continues, please contact support.");
            }
            else
            {
                OnClientDownloadRemoved(new AppClickEventArgs(this._download));
            }
            Window.GetWindow(this).Close();

        }

        /// <summary>
        /// If the user cancels the dialog nothing is changed and the window stays open.
        /// </summary>
        private void btnMove_Click(object sender, RoutedEventArgs e)
        {                       
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Multiselect = false;
            dlg.Filter = "Executable Files (*.exe)|*.exe|All Files|*.*";
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                //set installpath equal to the directory of the selected exe
                this._download.InstallPath = dlg.FileName.Substring(0, dlg.FileName.LastIndexOf(@"\"));
                // For a selection of C:\Games\Foo\foo.exe, InstallPath becomes C:\Games\Foo (the
                // text before the last backslash) and ExeFileName becomes foo.exe, since
                // SafeFileName carries no directory.
                this._download.ExeFileName = dlg.SafeFileName;
                //update install to new location
                if (!ContentManager.Installs_InsertOrUpdate(this._download))
                {
                    ShowMessageDialog("Application Update Error", "The system failed to update the install path of the selected file.  Please try updating the install path of the file again, and if the problem continues, please contact support.");
                }
                // Closes even when the save failed, after the error dialog has been dismissed.
                Window.GetWindow(this).Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
        protected virtual void OnClientDownloadRemoved(AppClickEventArgs e)
        {
            // With no subscribers the event is null, so raising is a no-op.
            if (ClientDownloadRemoved != null)
                ClientDownloadRemoved(this, e);
        }

        private void btnAutoScan_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks while a scan is already running.
            if (this._fileScanner != null) return;
            
            try
            {
                this.ShowLoader(true);
                // The scanner searches by executable file name only, so ExeFileName must already
                // hold a value.
                this._fileScanner = new AppAutoScanner(this._download.ExeFileName);
                this._fileScanner.AppScanComplete += new AppAutoScanner.AppScanCompleteEventHandler(Scanner_AppScanComplete);
                this._fileScanner.DoWorkAsync();
            } 
            catch (Exception)
            {
                this.ShowLoader(false);
                ShowMessageDialog("Application Search Error", "An unexpected error occurred while trying to auto-search for your application.  Please try running the search again, and if the problem continues, contact support.");

            }
        }
        /// <summary>
        /// Only AppNotFound and Success are acted on; any other status falls through silently to
        /// the finally block. On Success the found path is saved (the save result is not checked),
        /// the app is launched, and the window closes. The finally block always clears the scanner
        /// and restores the main grid, so a new scan can start.
        /// </summary>
        private void Scanner_AppScanComplete(object sender, EventArgs e)
        {
            try
            {
                AppAutoScanner searcher = sender as AppAutoScanner;
                if (searcher == null)
                    return;

                switch (searcher.OutStatus)
                {
                    case ApplicationRunError.AppNotFound:
                        ShowMessageDialog("Application Not Found", "We were unable to find your application.  It has likely been deleted from your system.  You can either remove this application from management in Avenue or attempt finding the application yourself by clicking 'Find it myself'.");
                        break;
                    case ApplicationRunError.Success:
                        this._download.InstallPath = searcher.OutFilePath;
                        ContentManager.Installs_InsertOrUpdate(this._download);
                        if (ClientUtils.RunApp(this._download) != ApplicationRunError.Success)
                            ShowMessageDialog("Application Launch Error", "An unexpected error occurred while trying to launch the application.  Please re-launch this application and if the problem continues, contact support.");
                        

                        Window.GetWindow(this).Close();
                        
                        break;
                }
            }
            catch (Exception)
            {
                ShowMessageDialog("Application Search Error", "An unexpected error occurred while trying to auto-search for your application.  Please try running the search again, and if the problem continues, contact support.");
            }
            finally
            {   
                this._fileScanner = null;
                this.ShowLoader(false);
            }
        }
        private void btnCancelScan_Click(object sender, RoutedEventArgs e)
        {
            // Copies the field so the null check and the cancel call use the same instance.
            AppAutoScanner searcher = this._fileScanner;
            if (searcher != null)
            {
                // The button stays disabled and the text stays as "Cancelling..." until
                // ShowLoader(true) resets both at the next scan start.
                this.btnCancelScan.IsEnabled = false;
                this.spinnerProg.SpinnerText = "Cancelling Search...";
                searcher.CancelRequest();
            }
        }
        /// <summary>
        /// Showing resets the spinner text and re-enables cancel, undoing what btnCancelScan_Click
        /// changed. Hiding only swaps the grids back.
        /// </summary>
        private void ShowLoader(bool bShowLoader)
        {
            if (bShowLoader)
            {
                this.gridLoader.Visibility = Visibility.Visible;
                this.gridMain.Visibility = Visibility.Collapsed;
                this.spinnerProg.SpinnerText = "Searching...";
                this.btnCancelScan.IsEnabled = true;
                return;
            }
            this.gridLoader.Visibility = Visibility.Collapsed;
            this.gridMain.Visibility = Visibility.Visible;
        }


    }
}

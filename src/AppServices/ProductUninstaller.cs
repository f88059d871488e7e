/*
 * Removes an installed application described by a ClientDownload and relays the removal's
 * progress, completion and failure as this object's own events. DoWork builds a fresh
 * ContentManager, wires its three uninstall events to private handlers and starts the removal;
 * DoWorkAsync runs the same DoWork on a BackgroundWorker. The handlers set the inherited
 * OutSuccess and OutErrorMsg before they raise ProductUninstallComplete or ProductUninstallFailed,
 * so listeners can read the outcome from the sender. The worker's own completion only releases the
 * worker and raises nothing.
 */
using System;
using System.ComponentModel;
using Belrezo.Common.Objects;
using System.Management;
using System.Windows;
using System.Windows.Threading;
using Belrezo.Common;
using System.Windows.Interop;

namespace Belrezo.AvenueClient.AppServices
{
    public class ProductUninstaller : AVClientInfo
    {
        #region Private Fields

        private BackgroundWorker _worker;
        /// <summary>
        /// The download record passed to the uninstall call; it is set in the constructor and can
        /// be replaced through DownloadInfo before DoWork runs.
        /// </summary>
        private ClientDownload _downloadInfo;

        #endregion

        #region Public Properties

        public ClientDownload DownloadInfo
        {
            get { return _downloadInfo; }
            set { _downloadInfo = value; }
        }

        #endregion

        #region Events

        public event ProductUninstallProgressEventHandler ProductUninstallProgress;
        public event ProductUninstallCompleteEventHandler ProductUninstallComplete;
        public event ProductUninstallFailedEventHandler ProductUninstallFailed;

        #endregion

        #region Constructors

        public ProductUninstaller(ClientDownload dl)
            : base()
        {
            _downloadInfo = dl;
        }

        #endregion

        #region Public Methods

        public void DoWorkAsync()
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        public void DoWork()
        {
            // The subscriptions are made before Installs_UninstallApp starts, so events raised
            // during that call reach the handlers below.
            ContentManager cMan = new ContentManager();
            cMan.ContentUninstallProgress += new ContentManager.UninstallProgressEventHandler(ContentUninstallProgress);
            cMan.ContentUninstallComplete += new ContentManager.UninstallCompleteEventHandler(ContentUninstallComplete);
            cMan.ContentUninstallFailed += new ContentManager.UninstallFailedEventHandler(ContentUninstallFailed);
            cMan.Installs_UninstallApp(_downloadInfo);
        }

        /// <summary>
        /// The ProgressEventHandler of the uninstaller
        /// </summary>
        /// <param name="sender">obj</param>
        /// <param name="e">ProgressEventArgs</param>
        private void ContentUninstallProgress(object sender, ProgressEventArgs e)
        {
            // Forwards the manager's own sender rather than this object, so progress listeners do
            // not receive the ProductUninstaller as sender.
            if (this.ProductUninstallProgress != null)
            {
                this.ProductUninstallProgress(sender, e);
            }
        }

        /// <summary>
        /// The CompleteEventHandler of the uninstaller
        /// </summary>
        /// <param name="sender">obj</param>
        /// <param name="e">CompletedEventArgs</param>
        private void ContentUninstallComplete(object sender, CompletedEventArgs e)
        {
            // A null argument counts as success; otherwise only ManagementStatus.NoError does, and
            // any other status sets the failure message. Either way the completion event fires, so
            // ProductUninstallComplete listeners must check OutSuccess.
            if (e == null || e.Status == ManagementStatus.NoError)
            {
                this.OutSuccess = true;
            }
            else
            {
                this.OutSuccess = false;
                this.OutErrorMsg = "The installed application failed removal or was already removed.  Please refresh the window, and if the installed application has not been removed, try to remove the application again.  If the problem continues, please contact support.";
            }
            this.OnProductUninstallComplete(EventArgs.Empty);
        }

        /// <summary>
        /// EventHandler for when a product fails to uninstall correctly.
        /// </summary>
        /// <param name="sender">obj</param>
        /// <param name="e">EventArgs</param>
        private void ContentUninstallFailed(object sender, EventArgs e)
        {
            // Sets the same failure state as a completion with an error status, but raises
            // ProductUninstallFailed instead and passes the manager's event arguments through
            // unchanged.
            this.OutSuccess = false;
            this.OutErrorMsg = "The installed application failed removal or was already removed.  Please refresh the window, and if the installed application has not been removed, try to remove the application again.  If the problem continues, please contact support.";
            this.OnProductUninstallFailed(e);
        }

        #endregion

        #region Event Handlers

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only releases the worker; the outcome is reported by the ContentManager handlers
            // above, on whatever thread ContentManager raises its events.
            _worker.Dispose();
            _worker = null;
        }

        protected virtual void OnProductUninstallProgress(ProgressEventArgs e)
        {
            if (ProductUninstallProgress != null)
            {
                ProductUninstallProgress(this, e);
            }
        }

        protected virtual void OnProductUninstallComplete(EventArgs e)
        {
            if (ProductUninstallComplete != null)
            {
                ProductUninstallComplete(this, e);
            }
        }

        protected virtual void OnProductUninstallFailed(EventArgs e)
        {
            if (ProductUninstallFailed != null)
            {
                ProductUninstallFailed(this, e);
            }
        }

        #region Event Handler Types

        public delegate void ProductUninstallProgressEventHandler(object sender, ProgressEventArgs e);
        public delegate void ProductUninstallCompleteEventHandler(object sender, EventArgs e);
        /// <summary>
        /// The Delegate for the ProductUninstallFailed event
        /// </summary>
        public delegate void ProductUninstallFailedEventHandler(object sender, EventArgs e);

        #endregion

        #endregion
    }


}

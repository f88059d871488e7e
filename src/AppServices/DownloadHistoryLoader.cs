using System;
using System.Collections.Generic;
using System.ComponentModel;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Loads the user's download history for DownloadParams and exposes the list and the total
    /// count once loading ends.
    /// </summary>
    public class DownloadHistoryLoader : AVClientInfo
    {
        /// <summary>
        /// Occurs when the downloaded applications for the given parameters have completed loading.
        /// </summary>
        public event AppLoadCompleteEventHandler AppLoadComplete;

        private BackgroundWorker _worker;
        private Category _currentCategory;
        private DownloadedAppParameter _downloadParams;
        private bool _bindPager;
        private List<DownloadedApp> _outDownloads;
        private long _outTotalDownloadCount;

        /// <summary>
        /// Gets or sets the current category.
        /// </summary>
        public Category CurrentCategory
        {
            get { return _currentCategory; }
            set { _currentCategory = value; }
        }

        /// <summary>
        /// Gets or sets the downloads parameters.
        /// </summary>
        public DownloadedAppParameter DownloadParams
        {
            get { return _downloadParams; }
            set { _downloadParams = value; }
        }

        /// <summary>
        /// Gets or sets a value which indicates whether or not to rebind the pager.
        /// </summary>
        public bool BindPager
        {
            get { return _bindPager; }
            set { _bindPager = value; }
        }

        /// <summary>
        /// Gets the dowloaded applications.
        /// </summary>
        public List<DownloadedApp> OutDownloads
        {
            get { return _outDownloads; }
        }

        /// <summary>
        /// Gets the number of dowloaded applications.
        /// </summary>
        public long OutTotalDownloadCount
        {
            get { return _outTotalDownloadCount; }
        }

        /// <summary>
        /// OutDownloads stays null until a load has run, so readers must check for null.
        /// </summary>
        public DownloadHistoryLoader()
        {
            _currentCategory = new Category();
            _downloadParams = new DownloadedAppParameter();
            _outTotalDownloadCount = 0;
            _outDownloads = null;
        }

        /// <summary>
        /// Starts a blocking loading downloads operation using the current thread.
        /// </summary>
        public void DoWork()
        {
            // Results are written straight into the backing fields through out parameters.
            // OutErrorMsg has to be a field, not a property, for this to compile.
            this.OutSuccess = AVClientManager.LoadMyDownloads(_downloadParams, Proxy, out _outDownloads, out _outTotalDownloadCount, out OutErrorMsg);
        }

        /// <summary>
        /// Starts an async load downloads operation using a background thread.
        /// </summary>
        public void DoWorkAsync()
        {
            // A new worker is created on each call, and DoWork runs on a thread-pool thread.
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.DoWork();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Listeners should read OutDownloads and OutTotalDownloadCount here, after the worker
            // has written them. The event is raised on the caller's synchronization context if it
            // had one.
            if (e.Error != null)
            {
                this.OutSuccess = false;
                OutErrorMsg = e.Error.Message;
                _outDownloads = null;
                _outTotalDownloadCount = 0;
            }
            OnAppLoadComplete(EventArgs.Empty);
            _worker.Dispose();
            _worker = null;
        }

        protected virtual void OnAppLoadComplete(EventArgs e)
        {
            if (AppLoadComplete != null)
            {
                AppLoadComplete(this, e);
            }
        }

        /// <summary>
        /// Represents the method that will handle a <see cref="DownloadHistoryLoader.AppLoadComplete"/> event.
        /// </summary>
        public delegate void AppLoadCompleteEventHandler(object sender, EventArgs e);
    }
}

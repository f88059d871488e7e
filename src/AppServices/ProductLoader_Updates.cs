/*
 * Loads the product updates that match ProductParams, with their total count, through
 * AVClientManager.LoadProducts_Updates. It runs either on the calling thread through DoWork or on
 * a BackgroundWorker through DoWorkAsync. Callers set ProductParams, subscribe to
 * ProductLoadComplete and start the load. Once the event fires they read OutUpdates,
 * OutTotalUpdateCount and the inherited OutSuccess and OutErrorMsg. The inherited
 * CancellationPending flag skips both the load and the completion event.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// ProductLoader_Updates loads the list of product updates available for download,
    /// filtered by the values in "ProductParams".
    /// </summary>
    public class ProductLoader_Updates : AVClientInfo
    {
        private BackgroundWorker _worker;
        private Category _currentCategory;
        private ProductUpdateParameter _productParams;
        private bool _bindPager;
        private List<FileUpdateDownloader> _outUpdates;
        private long _outTotalUpdateCount;

        #region "EVENTS"

        /// <summary>
        /// Fired when the product updates have been loaded
        /// </summary>
        public event ProductLoadCompleteEventHandler ProductLoadComplete;

        #endregion
        #region "Properties"

        public Category CurrentCategory
        {
            get { return _currentCategory; }
            set { _currentCategory = value; }
        }

        public ProductUpdateParameter ProductParams
        {
            get { return _productParams; }
            set { _productParams = value; }
        }

        public bool BindPager
        {
            get { return _bindPager; }
            set { _bindPager = value; }
        }

        public List<FileUpdateDownloader> OutUpdates
        {
            get { return _outUpdates; }
        }

        /// <summary>
        /// Specifies the total number of product updates available for download
        /// </summary>
        public long OutTotalUpdateCount
        {
            get { return _outTotalUpdateCount; }
        }

        #endregion
        #region "Constructor Logic"

        /// <summary>
        /// The parameter and category objects start non-null, while OutUpdates stays null until a
        /// load completes.
        /// </summary>
        public ProductLoader_Updates()
            : base()
        {
            _currentCategory = new Category();
            _productParams = new ProductUpdateParameter();
            _outTotalUpdateCount = 0;
            _outUpdates = null;
        }
        #endregion

        #region "Worker Methods"

        void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }

        /// <summary>
        /// Raises the event before disposing the worker; clearing _worker lets the next DoWorkAsync
        /// build a fresh one.
        /// </summary>
        void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnProductLoadComplete(System.EventArgs.Empty);

            _worker.Dispose();
            _worker = null;
        }

        /// <summary>
        /// A cancel requested while the load ran suppresses the event, so no subscriber is told
        /// that the load finished.
        /// </summary>
        protected virtual void OnProductLoadComplete(System.EventArgs e)
        {
            if (this.CancellationPending) 
            {
                return;
            }

            if (ProductLoadComplete != null)
            {
                ProductLoadComplete(this, e);
            }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Resets CancellationPending so that a cancel from an earlier run does not stop this one;
        /// BackgroundWorker raises the completion handler on the caller's synchronization context,
        /// such as the WPF UI thread.
        /// </summary>
        public void DoWorkAsync()
        {
            this.CancellationPending = false;
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Loads the list of product updates based on the values in "ProductParams" class property
        /// </summary>
        public void DoWork()
        {
            // A load cancelled before it starts leaves the earlier results untouched.
            if (this.CancellationPending)
            {
                return;
            }

            // Out arguments are assigned whenever the call returns, so even an unsuccessful load
            // replaces the list and the count; OutSuccess reports the outcome.
            OutSuccess = AVClientManager.LoadProducts_Updates(_productParams, Proxy, out _outUpdates, out _outTotalUpdateCount, out OutErrorMsg);           
        }

        #endregion
        
        #region "DELEGATES"

        public delegate void ProductLoadCompleteEventHandler(object sender, System.EventArgs e);

        #endregion
    }
}

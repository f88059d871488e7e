using Belrezo.AuthClient;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Loads products matching ProductParams on a background thread. Results go to the Out fields,
    /// and ProductLoadComplete fires unless cancelled.
    /// </summary>
    public class ProductLoader : AVClientInfo
    {
        public delegate void ProductLoadCompleteEventHandler(object sender, EventArgs e);
        public event ProductLoadCompleteEventHandler ProductLoadComplete;

        private BackgroundWorker _worker;
        
        /// <summary>
        /// The input category that will be queried
        /// against
        /// </summary>
        private Category _currentCategory;
        public Category CurrentCategory
        {
            get { return _currentCategory; }
            set { _currentCategory = value; }
        }

        /// <summary>
        /// The input search parameters that will
        /// be searched against.
        /// </summary>
        private ProductParameter _productParams;
        public ProductParameter ProductParams
        {
            get { return _productParams; }
            set { _productParams = value; }
        }

        /// <summary>
        /// Whether or not the product pager
        /// should be bound after the call is made
        /// </summary>
        private bool _bindPager;
        public bool BindPager
        {
            get { return _bindPager; }
            set { _bindPager = value; }
        }

        /// <summary>
        /// The resulting list of
        /// products from the server
        /// </summary>
        private List<Product> _outProducts;
        /// <summary>
        /// Null until a load has run; afterwards it holds whatever the server call returned.
        /// </summary>
        public List<Product> OutProducts
        {
            get { return _outProducts; }
        }

        /// <summary>
        /// Number of products overall that it
        /// found that matched the query.
        /// </summary>
        private long _outTotalProductCount;
        public long OutTotalProductCount
        {
            get { return _outTotalProductCount; }
        }

        public ProductLoader()
            : base()
        {
            _currentCategory = new Category();
            _productParams = new ProductParameter();
            _outTotalProductCount = 0;
            _outProducts = null;
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.DoWork();
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that called RunWorkerAsync when it has a
        /// synchronization context, so handlers started from the UI thread may touch the UI.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.OnProductLoadComplete(EventArgs.Empty);

            // The worker is released after listeners run; each DoWorkAsync call creates a fresh
            // one.
            BackgroundWorker finished = (BackgroundWorker)sender;
            finished.Dispose();
            if (_worker == finished)
            {
                _worker = null;
            }
        }

        protected virtual void OnProductLoadComplete(EventArgs e)
        {
            // A cancelled load still finishes its server call, but listeners are not told.
            if (this.CancellationPending)
            {
                return;
            }

            if (this.ProductLoadComplete != null)
            {
                this.ProductLoadComplete(this, e);
            }
        }

        /// <summary>
        /// Async call that gets all products
        /// back from the server.
        /// </summary>
        public void DoWorkAsync()
        {
            // Reset first so a CancelRequest from an earlier load does not suppress this one.
            this.CancellationPending = false;

            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        public void DoWork()
        {
            // Cancellation is only checked before the call; once LoadProducts starts it runs to
            // completion.
            if (this.CancellationPending)
            {
                return;
            }

            // Also callable synchronously. OutSuccess, OutErrorMsg, the product list and the total
            // count are all overwritten by this call.
            OutSuccess = Belrezo.AvenueClient.AppServices.AVClientManager.LoadProducts(_productParams, this.Proxy, out _outProducts, out _outTotalProductCount, out OutErrorMsg);
        }
    }
}

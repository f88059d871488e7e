/*
 * Loads the products on the user's wish list, with their total count, through
 * AVClientManager.WishList_Load, using WishListParams and the inherited Proxy. DoWorkAsync runs
 * DoWork on a BackgroundWorker and raises WishListLoadComplete when it finishes, and DoWork can
 * also be called directly on the current thread. Results are read from OutProducts,
 * OutTotalProductCount and the inherited OutSuccess and OutErrorMsg after the load. Unlike the
 * update loader, this class neither checks nor resets a cancellation flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;

using Belrezo.Common.Objects;
using Belrezo.Common.Search;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// WishListLoader loads the list of Product objects on the user's wish list.
    /// </summary>
    internal class WishListLoader : AVClientInfo
    {
        private BackgroundWorker _worker;
        private WishListParameter _wishlistParams;
        private bool _bindPager;
        private List<Product> _outProducts;
        private long _outTotalProductCount;

        #region "EVENTS"

        /// <summary>
        /// Fired when the wish list has been loaded
        /// </summary>
        public event WishListLoadCompleteEventHandler WishListLoadComplete;

        #endregion
        #region "Properties"

        public List<Product> OutProducts
        {
            get { return _outProducts; }
        }

        public long OutTotalProductCount
        {
            get { return _outTotalProductCount;  }
        }

        public WishListParameter WishListParams
        {
            get { return _wishlistParams; }
            set { _wishlistParams = value; }
        }

        public bool BindPager
        {
            get { return _bindPager; }
            set { _bindPager = value; }
        }

        #endregion
        #region "Constructor Logic"

        /// <summary>
        /// OutProducts starts as an empty list rather than null, so callers can enumerate it before
        /// any load; the first load replaces this list instead of filling it.
        /// </summary>
        public WishListLoader()
            : base()
        {
            _outTotalProductCount = 0;
            _outProducts = new List<Product>();
            _wishlistParams = new WishListParameter();
        }
        #endregion

        #region "Worker Methods"

        void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }

        /// <summary>
        /// The event is raised before the worker is disposed, and clearing _worker lets a later
        /// DoWorkAsync start over.
        /// </summary>
        void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnWishListLoadComplete(EventArgs.Empty);

            _worker.Dispose();
            _worker = null; ;
        }

        protected virtual void OnWishListLoadComplete(EventArgs e)
        {
            if (WishListLoadComplete != null)
            {
                WishListLoadComplete(this, e);
            }
        }

        #endregion
        #region "Methods"

        public void DoWorkAsync()
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        public void DoWork()
        {
            // The out arguments are assigned whenever the call returns, replacing both the product
            // list and the count.
            OutSuccess = AVClientManager.WishList_Load(Proxy, _wishlistParams, out _outProducts, out _outTotalProductCount, out OutErrorMsg);
        }

        #endregion
        #region "DELEGATES"

        public delegate void WishListLoadCompleteEventHandler(object sender, EventArgs e);

        #endregion
    }
}

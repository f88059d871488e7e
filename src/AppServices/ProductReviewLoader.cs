/*
 * Runs a product review query in the background and reports when it is done. A caller fills
 * ProductReviewParams, may set BindPager, and calls DoWorkAsync. A BackgroundWorker then runs
 * DoWork, which passes the parameters and the inherited Proxy to
 * AVClientManager.LoadProductReviews and stores the reviews, total count, success flag and error
 * message. On completion ProductReviewLoadComplete fires, unless cancellation is pending, and the
 * caller then reads the Out properties. DoWork can also be called directly for a synchronous load.
 */
using System;
using System.Collections.Generic;
using Belrezo.Common.Search;
using Belrezo.Common.Objects;
using System.ComponentModel;

namespace Belrezo.AvenueClient.AppServices
{
    public class ProductReviewLoader : AVClientInfo
    {
        #region Public Events

        public delegate void ProductReviewLoadCompleteEventHandler(object sender, EventArgs e);
        public event ProductReviewLoadCompleteEventHandler ProductReviewLoadComplete;

        #endregion Public Events

        #region Private Member Variables

        private BackgroundWorker _worker;
        
        private ProductReviewParameter _productReviewParams;
        private bool _bindPager;

        /// <summary>
        /// Stays null, and the total below stays 0, until a load has filled them through the out
        /// parameters in DoWork.
        /// </summary>
        private List<ProductReview> _outProductReviews;
        private long _outTotalProductReviewCount;

        #endregion

        #region Public Properties

        public ProductReviewParameter ProductReviewParams
        {
            get
            {
                return _productReviewParams;
            }
            set
            {
                _productReviewParams = value;
            }
        }

        public bool BindPager
        {
            get
            {
                return _bindPager;
            }
            set
            {
                _bindPager = value;
            }
        }

        public List<ProductReview> OutProductReviews
        {
            get
            {
                return _outProductReviews;
            }
        }

        public long OutTotalProductReviewCount
        {
            get
            {
                return _outTotalProductReviewCount;
            }
        }

        #endregion  Public Properties

        #region Constructor

        public ProductReviewLoader()
        {
            // Starts non-null so callers can set individual parameter fields without creating the
            // object first.
            _productReviewParams = new ProductReviewParameter();

            _outTotalProductReviewCount = 0;
            _outProductReviews = null;
        }

        #endregion Constructors

        #region Worker Thread Methods

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnProductReviewLoadComplete(EventArgs.Empty);

            ((BackgroundWorker)sender).Dispose();
            // Clears the field only if no later DoWorkAsync call has replaced it, so a late
            // completion of an earlier run cannot drop the reference to a run still in progress.
            if (_worker == sender) _worker = null;
        }

        #endregion Worker Thread Methods

        #region Event Firing

        protected virtual void OnProductReviewLoadComplete(EventArgs e)
        {
            // A pending cancellation suppresses the event even though the results may already be
            // filled; the worker is still disposed afterwards by the completion handler.
            if (CancellationPending)
            {
                return;
            }

            if (ProductReviewLoadComplete != null)
            {
                ProductReviewLoadComplete(this, e);
            }
        }

        #endregion Event Firing

        #region Public Methods

        public void DoWorkAsync()
        {
            // Reset here so that a loader cancelled earlier can be started again.
            CancellationPending = false;

            _worker = new BackgroundWorker();
            _worker.DoWork += Worker_DoWork;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _worker.RunWorkerAsync();
        }

        public void DoWork()
        {
            if (CancellationPending)
            {
                return;
            }

            // When started through DoWorkAsync these out values are written on the worker thread,
            // so the Out properties should be read only after ProductReviewLoadComplete.
            OutSuccess = AVClientManager.LoadProductReviews(_productReviewParams, Proxy,
                                        out _outProductReviews, out _outTotalProductReviewCount,
                                        out OutErrorMsg);
        }

        #endregion Public Methods

    }
}

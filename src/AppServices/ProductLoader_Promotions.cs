using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Belrezo.AuthClient;
using Belrezo.Common;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;
using Belrezo.Util.Logging;
using Belrezo.Util.Extensions;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Loads promotions on a BackgroundWorker and raises ProductLoadComplete when done. Read
    /// OutPromotions, OutTotalPromotionCount, OutSuccess and OutErrorMsg after that event, not
    /// while the worker runs.
    /// </summary>
    public class ProductLoader_Promotions : AVClientInfo
    {
        #region Fields

        private BackgroundWorker _worker;
        /// <summary>
        /// Occurs when the product loader has finished gathering the product data.
        /// </summary>
        public event ProductLoadCompleteEventHandler ProductLoadComplete = delegate { };
        /// <summary>
        /// Occurs when the product loader has finished gathering the product data.
        /// </summary>
        public delegate void ProductLoadCompleteEventHandler(object sender, EventArgs e);

        private PromotionParameter _promotionParams;

        private bool _bindPager;

        private List<Promotion> _outPromotions;
        private long _outTotalProductCount;
                
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the product loader params.
        /// </summary>
        public PromotionParameter PromotionParams
        {
            get { return this._promotionParams; }
            set { this._promotionParams = value; }
        }

        /// <summary>
        /// Gets or sets whether the pager should be bound.
        /// </summary>
        public bool BindPager
        {
            get { return _bindPager; }
            set { _bindPager = value; }
        }

        /// <summary>
        /// Gets the result list of promotions.
        /// </summary>
        public List<Promotion> OutPromotions
        {
            get { return this._outPromotions; }
        }
        /// <summary>
        /// Gets the total count of promotions.
        /// </summary>
        public long OutTotalPromotionCount
        {
            get { return this._outTotalProductCount; }
        }

        #endregion

        #region Constructors

        public ProductLoader_Promotions()
        {
            this._promotionParams = new PromotionParameter();

            this._outTotalProductCount = 0;
            // Stays null until a load has run, so readers must allow for null before the first
            // completion or after a cancelled run.
            this._outPromotions = null;
        }
        
        #endregion

        #region Events

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.DoWork();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The event is raised before the worker is released. When started from the WPF UI
            // thread, BackgroundWorker raises this completion on that thread, so handlers can
            // touch controls.
            this.OnProductLoadComplete(EventArgs.Empty);
            this._worker.Dispose();
            this._worker = null;
        }

        /// <summary>
        /// Called when the product data load has completed.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnProductLoadComplete(EventArgs e)
        {
            // A cancelled load raises no completion event, so listeners get no signal at all for
            // it.
            if (this.CancellationPending == true) return;

            if (this.ProductLoadComplete != null)
            {
                this.ProductLoadComplete(this, e);
            }
        }

        #endregion

        #region Methods

        public void DoWorkAsync()
        {
            // Reset so a cancel left over from an earlier run does not stop this one.
            this.CancellationPending = false;

            //Setup the background processing for the data retrieval
            this._worker = new BackgroundWorker();

            this._worker.DoWork += new DoWorkEventHandler(this.Worker_DoWork);
            this._worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.Worker_RunWorkerCompleted);

            //Begin getting the promotion list
            this._worker.RunWorkerAsync();
        }

        /// <summary>
        /// Handles process of loading the promotions before returning the
        /// list of promotions.
        /// </summary>
        public void DoWork()
        {
            // Cancellation is checked only here. Once the server call starts it runs to the end
            // and its results are still stored.
            if (this.CancellationPending == true) return;

            // The out arguments write straight into the fields read by the properties, so those
            // values change on the worker thread.
            this.OutSuccess = AVClientManager.LoadProducts_Promotions(this._promotionParams, this.Proxy, out this._outPromotions, out this._outTotalProductCount, out this.OutErrorMsg);
        }

        #endregion
    }

}

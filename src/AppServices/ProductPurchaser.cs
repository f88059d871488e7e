using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.ComponentModel;
using Belrezo.Common.Objects;
using System.Windows;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Sends a purchase on a BackgroundWorker, raising ProductPurchaseStart before and
    /// ProductPurchaseComplete after. A successful purchase that is not a pre-purchase also removes
    /// the bought items from the cart and wish list.
    /// </summary>
    public class ProductPurchaser : AVClientInfo
    {
        #region Fields

        //out params
        private PurchaseResponse _purchaseResponse;
        
        private BackgroundWorker _worker;
        /// <summary>
        /// Occurs when the product purchase is starting.
        /// </summary>
        public event ProductPurchaseStartEventHandler ProductPurchaseStart = delegate { };
        public delegate void ProductPurchaseStartEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Occurs when the product purchase has completed.
        /// </summary>
        public event ProductPurchaseCompleteEventHandler ProductPurchaseComplete = delegate { };
        public delegate void ProductPurchaseCompleteEventHandler(object sender, EventArgs e);

        #endregion

        #region Properties

        private PurchaseRequest _purchaseRequest;
        public PurchaseRequest PurchaseRequest
        {
            get
            {
                // Created on first read, so callers can fill in a request without assigning one.
                // DoWork reads the field, not this property, so a request that was never read or
                // set is still null there.
                if (this._purchaseRequest == null)
                {
                    this._purchaseRequest = new PurchaseRequest();
                }
                return this._purchaseRequest;
            }
            set { this._purchaseRequest = value; }
        }
        public PurchaseResponse PurchaseResponse
        {
            get
            {
                return this._purchaseResponse;
            }
        }

        #endregion

        #region Constructors

        public ProductPurchaser()
        {
        }
        
        #endregion

        #region Events

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a pool thread, so the start event is marshalled to the UI dispatcher
            // so its handlers can update controls. Invoke blocks until they return, so the
            // purchase never begins before the start handlers finish.
            Application.Current.Dispatcher.Invoke(new Action(delegate()
            {
                this.OnProductPurchaseStart(EventArgs.Empty);
            }));

            this.DoWork();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised before the worker is released. When started from the UI thread, this
            // completion runs on that thread.
            this.OnProductPurchaseComplete(EventArgs.Empty);
            this._worker.Dispose();
            this._worker = null;
        }

        /// <summary>
        /// Called when the product purchase is starting.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnProductPurchaseStart(EventArgs e)
        {
            if (this.CancellationPending == true) return;

            if (this.ProductPurchaseStart != null)
            {
                this.ProductPurchaseStart(this, e);
            }
        }

        /// <summary>
        /// Called when the product purchase has completed.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnProductPurchaseComplete(EventArgs e)
        {
            if (this.CancellationPending == true) return;

            if (this.ProductPurchaseComplete != null)
            {
                this.ProductPurchaseComplete(this, e);
            }
        }

        #endregion

        #region Methods

        public void DoWorkAsync()
        {
            this.CancellationPending = false;

            //Setup the background processing for the purchase
            this._worker = new BackgroundWorker();

            this._worker.DoWork += new DoWorkEventHandler(this.Worker_DoWork);
            this._worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.Worker_RunWorkerCompleted);

            //Begin the purchase
            this._worker.RunWorkerAsync();
        }

        /// <summary>
        /// Handles the purchase of the requested products and then removes the purchased
        /// products from the shopping cart and the wish list.
        /// </summary>
        public void DoWork()
        {
            // Once the server call below starts, cancelling no longer stops it, but it still
            // suppresses the completion event.
            if (this.CancellationPending == true) return;

            // Check that purchase information was provided.
            if (this._purchaseRequest == null)
            {
                this.OutSuccess = false;
                this.OutErrorMsg = "Purchase Error: No purchase information was provided for purchase.";
                return;
            }


            this.OutSuccess = AVClientManager.Products_Purchase(this.Proxy, this._purchaseRequest, out this._purchaseResponse, out this.OutErrorMsg);
            // Pre-purchases leave the cart and wish list untouched. Only a completed real purchase
            // removes items.
            if (this.OutSuccess == true && this._purchaseRequest.IsPrePurchase == false)
            {
                //Remove purchased items from cart, or we will get another prompt when leaving.
                try
                {
                    //Remove all purchased items from the cart
                    ContentManager.ShoppingCart_Remove(this._purchaseRequest.RequestedProducts);
                    // Gifts are removed from the cart, but only products are removed from the wish
                    // list below.
                    ContentManager.ShoppingCart_Remove(this._purchaseRequest.RequestedGifts);                                                
                    
                    //Remove all purchased items from the user's wish list
                    string msg;
                    List<Belrezo.Common.Objects.Product> productsToRemove = new List<Belrezo.Common.Objects.Product>();
                    // Each ProductPurchaseRequest is added as a Product for the wish list call.
                    foreach (ProductPurchaseRequest req in this._purchaseRequest.RequestedProducts)
                    {
                        productsToRemove.Add(req);
                    }
                    // The message from this call is discarded. Whether it or the cart removal
                    // fails or throws, OutSuccess stays true because the purchase itself
                    // succeeded.
                    AVClientManager.WishLists_RemoveProducts(productsToRemove, this.Proxy, out msg);
                }
                catch
                {
                    //We dont' add a user message, because that
                    //wasn't committed to the repository, thus it shouldn't really matter
                    //in the user's eyes.
                }
            }
        }


        #endregion

    }
}

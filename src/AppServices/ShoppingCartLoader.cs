/*
 * Loads the shopping cart and the gift cart, looks up full product details for their items and
 * returns filled-in purchase requests and gifts. DoWork reads both carts from ContentManager,
 * builds one product filter from their product IDs and loads the matching products in a single
 * query. It then copies product data onto each cart item, while gift-card items (product ID 0) get
 * fixed display data instead. Results are left in OutProducts, OutGifts, OutTotalProductCount and
 * the inherited OutSuccess and OutErrorMsg; DoWorkAsync runs DoWork on a BackgroundWorker and
 * raises ShoppingCartLoadComplete when it ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Belrezo.Common.Objects;
using System.Windows;
using Belrezo.Common;
using Belrezo.AvenueClient;
using Sis = Belrezo.Common.Search;

namespace Belrezo.AvenueClient.AppServices
{
    class ShoppingCartLoader : AVClientInfo
    {
        #region Private Fields

        /// <summary>
        /// Non-null while a worker exists; DoWorkAsync checks it so a second load does not start
        /// while one is running.
        /// </summary>
        private BackgroundWorker _worker;

        /// <summary>
        /// Created once in the constructor and cleared at the start of each DoWork, so the list
        /// instance handed out by OutProducts stays the same across loads; _outGifts works the same
        /// way.
        /// </summary>
        private List<ProductPurchaseRequest> _outProducts;
        private List<Gift> _outGifts;
        private long _outTotalProductCount;

        #endregion

        #region Events

        public event ShoppingCartLoadCompleteEventHandler ShoppingCartLoadComplete;

        #endregion

        #region Public Methods

        public List<ProductPurchaseRequest> OutProducts
        {
            get { return _outProducts; }
        }

        public List<Gift> OutGifts
        {
            get { return _outGifts; }
        }

        public long OutTotalProductCount
        {
            get { return _outTotalProductCount; }
        }

        #endregion

        #region Constructor

        public ShoppingCartLoader()
            : base()
        {
            _outTotalProductCount = 0;
            _outProducts = new List<ProductPurchaseRequest>();
            _outGifts = new List<Gift>();
        }

        #endregion

        #region Public Methods

        public void DoWorkAsync()
        {
            // A call made while a load is running is ignored rather than queued, and the caller
            // still receives the running load's completion event.
            if (_worker != null && _worker.IsBusy)
            {
                return;
            }

            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        public void DoWork()
        {
            // Clearing first means that after a failed load the lists hold only items from this
            // run, possibly none, and never the previous load's items.
            _outProducts.Clear();
            _outGifts.Clear();

            List<ProductPurchaseRequest> cart = null;

            if (!ContentManager.ShoppingCart_Get(out cart))
            {
                OutErrorMsg = "Unable to retrieve shopping cart items.";
                OutSuccess = false;

                return;
            }

            List<Gift> giftCart = null;
            List<ProductPurchaseRequest> giftItems = null;

            if (!ContentManager.ShoppingCart_GetGifts(out giftCart, out giftItems))
            {
                OutErrorMsg = "Unable to retrieve shopping cart items.";
                OutSuccess = false;

                return;
            }

            /*
             * Iterate through shopping cart list and build product filter.
             */

            Sis.ProductParameter productParams = new Sis.ProductParameter();
            productParams.Sort.Add(Sis.ProductSort.RelevanceAscending);

            // The cart's items and the separately returned gift items both add their product IDs
            // to one filter, so a single LoadProducts call covers both; gift-card items add ID 0
            // as well.
            cart.ForEach(delegate(ProductPurchaseRequest paramVal)
            {
                productParams.FilterProducts.Add(paramVal.ProductId);
            });
            giftItems.ForEach(delegate(ProductPurchaseRequest paramVal)
            {
                productParams.FilterProducts.Add(paramVal.ProductId);
            });

            // With no IDs at all, both lists were empty, so the load reports success with empty
            // result lists and makes no query.
            if (productParams.FilterProducts.Count <= 0) {
                OutSuccess = true;

                return;
            }

            List<Product> products;

            // The query also sets OutTotalProductCount and OutErrorMsg directly through out
            // arguments; on failure the carts are left unprocessed.
            OutSuccess = AVClientManager.LoadProducts(productParams, Proxy, out products, out this._outTotalProductCount, out OutErrorMsg);

            if (!OutSuccess) {

                return;
            }

            /*
             * Transfer items from our loaded products list into new 
             * ProductPurchaseRequest objects.
             */

            Dictionary<ulong, Product> productDict = new Dictionary<ulong, Product>();

            // Indexes the loaded products by ID and keeps the first one when the result repeats an
            // ID, so Add never throws on a duplicate and each cart item can be matched by lookup.
            foreach (Product p in products)
            {
                if (!productDict.ContainsKey(p.ProductId))
                {
                    productDict.Add(p.ProductId, p);
                }
            }

            foreach (ProductPurchaseRequest cartItem in cart)
            {
                // Product ID 0 marks a gift card, which has no loaded product. Its display fields
                // come from fixed values and its retail price is its GiftAmount; for example, a
                // GiftAmount of 25 gives a RetailPrice of 25.
                if (cartItem.ProductId == 0)
                {
                    cartItem.ProductId = 0;
                    cartItem.ProductTypeId = Belrezo.Common.Collections.ProductType.GiftCard;
                    cartItem.DateAvailable = DateTime.MinValue;
                    cartItem.DateCreated = DateTime.MinValue;
                    cartItem.DateDownloadable = DateTime.MinValue;
                    cartItem.Description = "You can easily gift other users a set amount of money to spend in the Avenue store.  Your recipient can redeem the gift for a download any time.  We're always open!";
                    cartItem.Name = "Avenue Gift Card";
                    cartItem.OwnerTeamId = 1;
                    cartItem.OwnerTeamName = "Belrezo";
                    cartItem.Price.RetailPrice = (decimal)cartItem.GiftAmount;
                    cartItem.IconPathSmall = cartItem.IconPathLarge = "/Images/avenue_giftcard.png";
                }
                else
                {
                    Product product;

                    // A cart product the query did not return fails the whole load, leaving
                    // _outProducts with only the items processed before it.
                    if (!productDict.TryGetValue(cartItem.ProductId, out product))
                    {
                        OutErrorMsg = "Unable to retrieve shopping cart items.";
                        OutSuccess = false;

                        return;
                    }

                    cartItem.SetData(product, true, true, true);
                }

                // Each returned item is tagged with this machine's ID from the client hardware
                // settings.
                cartItem.ForMachineId = ((App)Application.Current).ClientHardwareSettings.MachineId;
                _outProducts.Add(cartItem);
            }

            foreach (Gift giftCartGift in giftCart)
            {
                // Gift items are resolved the same way as cart items, in place inside each Gift. A
                // gift is added to _outGifts only after all its items resolve, so a failure
                // partway through leaves that gift out.
                foreach (ProductPurchaseRequest cartItem in giftCartGift.GiftItems)
                {
                    if (cartItem.ProductId == 0)
                    {
                        cartItem.ProductId = 0;
                        cartItem.ProductTypeId = Belrezo.Common.Collections.ProductType.GiftCard;
                        cartItem.DateAvailable = DateTime.MinValue;
                        cartItem.DateCreated = DateTime.MinValue;
                        cartItem.DateDownloadable = DateTime.MinValue;
                        cartItem.Description = "You can easily gift other users a set amount of money to spend in the Avenue store.  Your recipient can redeem the gift for a download any time.  We're always open!";
                        cartItem.Name = "Avenue Gift Card";
                        cartItem.OwnerTeamId = 1;
                        cartItem.OwnerTeamName = "Belrezo";
                        cartItem.Price.RetailPrice = (decimal)cartItem.GiftAmount;
                        cartItem.IconPathSmall = cartItem.IconPathLarge = "/Images/avenue_giftcard.png";
                    }
                    else
                    {
                        Product product;

                        if (!productDict.TryGetValue(cartItem.ProductId, out product))
                        {
                            OutErrorMsg = "Unable to retrieve shopping cart items.";
                            OutSuccess = false;

                            return;
                        }

                        cartItem.SetData(product, true, true, true);
                    }

                    cartItem.ForMachineId = ((App)Application.Current).ClientHardwareSettings.MachineId;
                }

                _outGifts.Add(giftCartGift);
            }
        }

        #endregion

        #region Event Handlers

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The event is raised before the worker is disposed; BackgroundWorker already reports
            // not busy by this point, so a listener may start a new load from here.
            OnShoppingCartLoadComplete(EventArgs.Empty);

            BackgroundWorker worker = (BackgroundWorker)sender;
            worker.Dispose();
            // Clears the field only if it still points at the finished worker, so a worker started
            // by a listener during the event keeps its reference.
            if (_worker == worker)
            {
                _worker = null;
            }
        }

        protected virtual void OnShoppingCartLoadComplete(EventArgs e)
        {
            if (ShoppingCartLoadComplete != null)
            {
                ShoppingCartLoadComplete(this, e);
            }
        }

        #region Event Handler Types

        public delegate void ShoppingCartLoadCompleteEventHandler(object sender, EventArgs e);

        #endregion

        #endregion
    }
}

/*
 * Shows the user's wish list one page at a time. A loader object fetches a page asynchronously,
 * and its completion handler refills both the Products collection and the visible item list.
 * UpdateTotals then recomputes the price summary from Products. Paging, removing one or all items,
 * emailing the list and buying an item are all handled here, and the control raises events for
 * item selection and for going back to the store. Products and icListView.Items are kept in step
 * by hand, and _sessionId stops items from an older page load being added after a newer one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using Belrezo.Common.Objects;

using Belrezo.AvenueClient.EventHandlers;

using Telerik.Windows.Controls;
using Belrezo.AvenueClient.MasterTemplates;

using Belrezo.AvenueClient.AppServices;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// WishList.xaml
    /// </summary>
    public partial class WishList : AvenueClient.Base.AVPageBase
    {
        #region Events
        /// <summary>
        /// Raised with the clicked item's arguments so a host can act on that product.
        /// </summary>
        public delegate void WishListItemSelectedHandler(object sender, ProductClickEventArgs e);
        public event WishListItemSelectedHandler WishListItemSelected;

        public delegate void NavigateToStoreHandler(object sender, EventArgs e);
        public event NavigateToStoreHandler NavigateToStore;
        #endregion

        #region Class Variables
        /// <summary>
        /// Incremented on each successful page load. Queued item additions compare against it, so
        /// those from an earlier load are dropped.
        /// </summary>
        private int _sessionId = 0;
        #endregion

        #region INotifyPropertyChanged Properties
        /// <summary>
        /// Gets or sets the products.
        /// </summary>
        /// <value>
        /// The products.
        /// </value>
        public ObservableCollection<Belrezo.Common.Objects.Product> Products
        {
            get
            {
                // Created on demand, so after null is assigned through the setter the next read
                // returns a fresh empty collection.
                if (this._products == null)
                {
                    this._products = new ObservableCollection<Belrezo.Common.Objects.Product>();
                }

                return this._products;
            }
            set
            {
                this._products = value;
            }
        }
        private ObservableCollection<Belrezo.Common.Objects.Product> _products = null;

        /// <summary>
        /// Gets or sets the items per page.
        /// </summary>
        /// <value>
        /// The items per page.
        /// </value>
        public int ItemsPerPage
        {
            get
            {
                // Both paging properties read and write the data pager directly; nothing is stored
                // on this control.
                return this.dpMain.PageSize;
            }
            set
            {
                this.dpMain.PageSize = value;
            }
        }
        /// <summary>
        /// Gets or sets the index of the selected page.
        /// </summary>
        /// <value>
        /// The index of the selected page.
        /// </value>
        public int SelectedPageIndex
        {
            get
            {
                return this.dpMain.PageIndex;
            }
            set
            {
                this.dpMain.PageIndex = value;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="WishList"/> class.
        /// </summary>
        public WishList()
        {
            this.InitializeComponent();

            //Initialize
            this._products = new ObservableCollection<Belrezo.Common.Objects.Product>();
        }



        #region Helper Methods
        /// <summary>
        /// Shows the spinner.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <param name="showSpinner">if set to <c>true</c> [show spinner].</param>
        public void ShowSpinner(string msg, bool showSpinner)
        {
            // Showing the loader hides the item list, and HideSpinner does the reverse, so only
            // one of them is visible at a time.
            this.loaderStatus.Show(msg, showSpinner);
            this.icListView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hides the spinner.
        /// </summary>
        public void HideSpinner()
        {
            this.loaderStatus.Hide();
            this.icListView.Visibility = Visibility.Visible;
        }



        /// <summary>
        /// Loads the wish list items.
        /// </summary>
        /// <returns></returns>
        public bool LoadWishListItems()
        {
            // Starts at page index 0 and lets the result set the pager's item count.
            return LoadWishListItems(0, true);
        }

        /// <summary>
        /// Loads the wish list items.
        /// </summary>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="rebindPager">if set to <c>true</c> [rebind pager].</param>
        /// <returns></returns>
        public bool LoadWishListItems(int pageIndex, bool rebindPager)
        {
            // Returns true as soon as the request has started, not when the items arrive. It
            // returns false only if setting up the loader throws, in which case the error text
            // replaces the list.
            try
            {
                this.ShowSpinner("Loading wish list...", true);
                this.svMain.ScrollToTop();


                WishListLoader wishListLoader = new WishListLoader();
                wishListLoader.Proxy = CurrentApp.ProxyClient;
                // BindPager travels with the loader so the completion handler knows whether to
                // reset the pager's item count. Page changes pass false and keep the count from
                // the earlier load.
                wishListLoader.BindPager = rebindPager;
                wishListLoader.WishListParams.PageNumber = pageIndex;
                wishListLoader.WishListLoadComplete += new WishListLoader.WishListLoadCompleteEventHandler(LoadWishListItems_Complete);
                wishListLoader.DoWorkAsync();
            }
            catch
            {
                this.ShowSpinner("An error occurred while trying to retrieve wish list items.  Please try loading this page again, and if the problem continues, contact support.", false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the wish list items_ complete.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public void LoadWishListItems_Complete(object sender, EventArgs e)
        {
            try
            {
                WishListLoader wishLoader = sender as WishListLoader;
                // A failed request shows the loader's own error message and returns inside the
                // try, so UpdateTotals is skipped on this path.
                if (!wishLoader.OutSuccess)
                {
                    this.ShowSpinner(wishLoader.OutErrorMsg, false);
                    return;
                }


                //Bind
                if (wishLoader.BindPager)
                {
                    this.dpMain.ItemCount = (int)wishLoader.OutTotalProductCount;
                }

                //Break carrier between views so no collision
                this.Products.Clear();
                this.icListView.Items.Clear();
                // Bumping the id invalidates additions still queued from the previous load.
                // Example: page 1 queues 20 items with id 1. If page 2 completes before they run,
                // the id becomes 2, and the leftover page-1 actions see 1 != 2 and add nothing.
                this._sessionId++;

                foreach (Product p in wishLoader.OutProducts)
                {
                    // Products is filled at once, so counts and totals are right immediately. Each
                    // visible item is added later by a dispatcher call at Background priority.
                    this.Products.Add(p);

                    // Copies are taken on each pass, so every queued action keeps its own product
                    // and the session id that was current when it was queued.
                    Product copy = p;//copy local reference
                    int sId = this._sessionId;//copy local reference
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (sId == this._sessionId)//avoid collision when repeatedly paging
                        {
                            this.icListView.Items.Add(copy);
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }

                // The empty message is chosen from Products, not from the visible list, which may
                // still be filling.
                if (this.Products.Count > 0)
                {
                    this.HideSpinner();
                }
                else
                {
                    this.ShowSpinner("No apps found.", false);
                }
            }
            catch
            {
                this.ShowSpinner("An error occurred while trying to retrieve wish list items.  Please try loading this page again, and if the problem continues, contact support.", false);
            }

            // Also runs after the catch, so the totals always match whatever Products holds, even
            // after an exception.
            UpdateTotals();
        }
        #endregion






        #region Component Methods
        private void dpMain_PageIndexChanged(object sender, Telerik.Windows.Controls.PageIndexChangedEventArgs e)
        {
            // The new page index is passed straight through, and false keeps the pager's total
            // count.
            LoadWishListItems(e.NewPageIndex, false);
        }

        private void WishListView_ItemRemoved(object sender, EventHandlers.WishListItemEventArgs e)
        {
            // On success the item is removed from both collections, because they are separate. The
            // empty message appears once the last item goes.
            if (!e.Failed)
            {
                this.Products.Remove(e.Product);
                this.icListView.Items.Remove(e.Product);

                if (this.Products.Count <= 0)
                {
                    this.ShowSpinner("No apps found.", false);
                }
                else
                {
                    this.HideSpinner();
                }
            }
            else
            {
                ShowMessageDialog("Wish List Error", "An unexpected error occurred while trying to remove {0} from your shopping cart.  Please try removing the item again, and if the problem continues, contact support.");
            }

            UpdateTotals();
        }


        /// <summary>
        /// Updates the totals.
        /// </summary>
        private void UpdateTotals()
        {
            // Tax is always shown as zero, and the total equals the subtotal of current prices.
            // Example: prices 1.99 and 3.00 give a subtotal and total of 4.99, formatted as
            // currency for the current culture.
            double subTotal = 0.0;

            foreach (Product product in this.Products)
            {
                subTotal += product.CurrentPrice;
            }

            this.tbTax.Text = string.Format("{0:C}", 0);
            this.tbSubTotal.Text = string.Format("{0:C}", subTotal);
            this.tbTotal.Text = string.Format("{0:C}", subTotal);
            // The count and the email button reflect only the items on the current page, as held
            // in Products.
            this.tbCount.Text = string.Format("WISHLIST ({0})", this.Products.Count);
            this.btnEmail.IsEnabled = this.Products.Count > 0;
        }

        private void btnContinueShopping_Click(object sender, RoutedEventArgs e)
        {
            OnNavigateToStore();
        }

        private void WishListItemView_ProductClick(object sender, ProductClickEventArgs e)
        {
            OnWishListItemSelected(e);
        }

        #region Event Raisers
        /// <summary>
        /// Raises the WishList_Item_Selected event.
        /// </summary>
        protected virtual void OnWishListItemSelected(ProductClickEventArgs e)
        {
            // Raised only when a handler is subscribed; otherwise the selection is ignored.
            if (this.WishListItemSelected != null)
                this.WishListItemSelected(this, e);
        }

        protected virtual void OnNavigateToStore()
        {
            if (this.NavigateToStore != null)
                this.NavigateToStore(this, EventArgs.Empty);
        }
        #endregion
        #endregion

        private void lnkRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            bool? removeAll = ShowMessageConfirmDialog("Remove All Products?", "Are you sure you want to remove all products from your wish list?");
            // A null dialog result counts as no.
            if (removeAll.HasValue && removeAll.Value)
            {
                string outErrorMsg;
                // If the server call fails, the method returns with both lists and the totals
                // unchanged.
                if (!AVClientManager.WishLists_RemoveAll(CurrentApp.ProxyClient, out outErrorMsg))
                    return;

                this.Products.Clear();
                this.icListView.Items.Clear();

                UpdateTotals();
            }
        }

        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            WishList_Email email = new WishList_Email();

            // The popup is owned by the window hosting this page and is sized to fit the email
            // form.
            PopupFrame popup = new PopupFrame("Email WishList", email, Window.GetWindow(this));
            popup.SizeToContent = SizeToContent.WidthAndHeight;
            popup.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            popup.Show();
        }

        private void WishListItemView_GetItNow(object sender, ProductClickEventArgs e)
        {
            Product product = e.Product;
            if (product == null)
                return;

            // The purchase request carries the product and this machine's id. The start and
            // complete handlers only show and hide the spinner around the purchase.
            ProductPurchaseRequest req = new ProductPurchaseRequest(product, CurrentApp.ClientHardwareSettings.MachineId);
            CurrentApp.PerformPurchase(req, true, true, new ProductPurchaser.ProductPurchaseStartEventHandler(ProductPurchaseStart), new ProductPurchaser.ProductPurchaseCompleteEventHandler(ProductPurchaseComplete));
        }

        private void ProductPurchaseStart(object sender, EventArgs e)
        {
            this.ShowSpinner("Please wait while we process your transaction...", true);
        }
        private void ProductPurchaseComplete(object sender, EventArgs e)
        {
            this.HideSpinner();
        }
    }
}

/*
 * Shows one wish list entry whose DataContext is the Product it displays. Its buttons either raise
 * the base class product events, or confirm with the user and then call AVClientManager to remove
 * the product. After a removal attempt it raises WishListItemRemoved, so the owning list can
 * react. The Add to Cart path removes the product from the wish list only after the cart add
 * succeeds. Changing the DataContext relabels the purchase button according to the product's
 * price.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.AppServices;
using Belrezo.Common;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// Interaction logic for WishListItemView.xaml
    /// </summary>
    public partial class WishListItemView: ProductViewBase
    {
        #region Delegates
        public delegate void WishListItemRemovedHandler(object sender, WishListItemEventArgs e);
        #endregion //Delegates

        #region Events
        /// <summary>
        /// Raised after each removal attempt; the event arguments carry the product and a flag that
        /// is true when the removal call returned false.
        /// </summary>
        public event WishListItemRemovedHandler WishListItemRemoved;
        
        protected virtual void OnWishListItemRemoved(WishListItemEventArgs e)
        {
            if (WishListItemRemoved != null)
            {
                WishListItemRemoved(this, e);
            }
        }
        #endregion //Events

        #region Properties
        /// <summary>
        /// Our item for display
        /// </summary>
        public new Product Product
        {
            get
            {
                // Returns null when the DataContext is not a Product, so callers must check the
                // result.
                return this.DataContext as Product;
            }
            set
            {
                // Setting this raises DataContextChanged, which updates the purchase button label.
                this.DataContext = value;
            }
        }
        #endregion //Properties

        /// <summary>
        /// Constructor
        /// </summary>
        public WishListItemView()
        {
            // Builds the XAML controls, including tbGetNow, which the DataContextChanged handler
            // writes to.
            InitializeComponent();
        }

        #region Event Handlers
        private void btnGet_Click(object sender, RoutedEventArgs e)
        {
            // Hands the product to the GetItNow subscriber, which performs the actual purchase or
            // download.
            OnGetItNow(new ProductClickEventArgs(this.DataContext as Product));
        }

        private void btnMoreInfo_Click(object sender, RoutedEventArgs e)
        {
            Product prod = this.DataContext as Product;
            // A missing product shows an error dialog, and no event is raised.
            if (prod == null)
            {
                this.ShowMessageDialog("Error Loading Product", "There was an error loading this product, please try again later.");
                return;
            }

            OnProductClick(new ProductClickEventArgs(prod));
        }

        private void btnRemoveWishlist_Click(object sender, RoutedEventArgs e)
        {
            var prod = this.DataContext as Product;
            bool? res = this.ShowMessageConfirmDialog("Remove From List?", "Are you sure you want to remove " + prod.Name + " from your wish list?");

            // The dialog result is nullable; a null result, as when the dialog is dismissed,
            // counts as a refusal.
            if (res.HasValue && res.Value == true)
            {
                string errMsg = string.Empty;
                bool retval = AVClientManager.WishLists_RemoveProduct(prod, CurrentApp.ProxyClient, out errMsg);
                // The flag is inverted, so a successful removal (retval true) is reported as
                // false.
                OnWishListItemRemoved(new WishListItemEventArgs(prod, !retval));
            }
        }

        private void btnAddCart_Click(object sender, RoutedEventArgs e)
        {
            var prod = this.DataContext as Product;
            bool? res = this.ShowMessageConfirmDialog("Add to Shopping Cart?", "Are you sure you want to add " + prod.Name + " to your shopping cart?");

            if (res.HasValue && res.Value == true)
            {
                string errMsg = string.Empty;
                // The cart request is tied to this machine through the MachineId from the client
                // hardware settings.
                bool retval = base.CurrentApp.AddShoppingCartItem(new ProductPurchaseRequest(prod, CurrentApp.ClientHardwareSettings.MachineId));

                // remove from wish list
                if (retval == true)
                {
                    // If the cart add fails, the product stays on the wish list and no removal
                    // event is raised.
                    bool removed = AVClientManager.WishLists_RemoveProduct(prod, CurrentApp.ProxyClient, out errMsg);
                    OnWishListItemRemoved(new WishListItemEventArgs(prod, !removed));
                }
            }
        }

        private void ProductViewBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var prod = e.NewValue as Product;
            if (prod == null)
                return;

            // A price of zero or less shows "GET " and any positive price shows "BUY "; for
            // example, 0 gives GET and 4.99 gives BUY.
            if (prod.CurrentPrice <= 0)
                tbGetNow.Text = "GET ";
            else
                tbGetNow.Text = "BUY ";
        }
        #endregion //Event Handlers
    }
}

/*
 * Shows one shopping cart entry whose data context is a ProductPurchaseRequest, and turns its
 * buttons into events for the hosting view. More-info raises the base class product-click event.
 * Remove asks for confirmation, calls ContentManager.ShoppingCart_Remove, then raises
 * ShoppingCartItemRemoved. Send-gift raises ShoppingCartItemGifted and leaves the purchase to
 * listeners. When the data context changes, CurrentApp's compatibility check decides whether the
 * incompatibility image is shown with an explanatory tooltip or collapsed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.AppServices;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// Interaction logic for ShoppingCartItemView.xaml
    /// </summary>
    public partial class ShoppingCartItemView : ProductViewBase
    {
        #region Data
        public delegate void ShoppingCartItemRemovedHandler(object sender, ShoppingCartItemEventArgs e);
        public delegate void ShoppingCartItemGiftedHandler(object sender, ShoppingCartItemEventArgs e);
        /// <summary>
        /// Raised after a confirmed removal attempt; the second event argument is true when
        /// ContentManager reported that the removal failed.
        /// </summary>
        public event ShoppingCartItemRemovedHandler ShoppingCartItemRemoved;
        public event ShoppingCartItemGiftedHandler ShoppingCartItemGifted;
        #endregion

        #region Constructor
        public ShoppingCartItemView()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Typed view of DataContext: the getter yields null for any context that is not a
        /// ProductPurchaseRequest, and the setter replaces the context directly.
        /// </summary>
        public ProductPurchaseRequest Product
        {
            get { return this.DataContext as ProductPurchaseRequest; }
            set { this.DataContext = value; }
        }
        #endregion

        #region Event Handlers
        private void btnMoreInfo_Click(object sender, RoutedEventArgs e)
        {
            ProductPurchaseRequest purchReq = this.DataContext as ProductPurchaseRequest;
            // The as-cast yields null both for a missing context and for one of another type, so
            // both cases end at this dialog.
            if (purchReq == null)
            {
                ShowMessageDialog("Error Loading Product",
                    "There was an error loading this product, please try again later.");
                return;
            }

            // Otherwise, send an event to display the product...
            this.OnProductClick(new ProductClickEventArgs(purchReq));
        }

        private void btnRemoveCart_Click(object sender, RoutedEventArgs e)
        {
            ProductPurchaseRequest purchReq = this.DataContext as ProductPurchaseRequest;

            // Make sure the user wants to remove this app...
            Boolean? result = this.ShowMessageConfirmDialog("Remove From Cart?",
                "Are you sure you want to remove " + purchReq.Name + " from your cart?");

            // Only an explicit true from the dialog counts as confirmation; null and false both
            // leave the cart untouched and raise no event.
            if (result != null && (bool)result)
            {
                bool bSuccess = ContentManager.ShoppingCart_Remove(purchReq);

                // Send our event...
                this.OnShoppingCartItemRemoved(new ShoppingCartItemEventArgs(purchReq, !bSuccess));
            }
        }
        #endregion

        protected virtual void OnShoppingCartItemRemoved(ShoppingCartItemEventArgs e)
        {
            if (this.ShoppingCartItemRemoved != null)
                this.ShoppingCartItemRemoved(this, e);
        }

        protected virtual void OnShoppingCartItemGifted(ShoppingCartItemEventArgs e)
        {
            if (this.ShoppingCartItemGifted != null)
                this.ShoppingCartItemGifted(this, e);
        }

        private void ShoppingCartItemControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Check for compatibility...
            // Set our view image if its not compatible...
            Product newVal = e.NewValue as Product;
            // A null or non-Product context returns early and leaves the image in whatever state
            // it already had.
            if (newVal == null)
                return;

            if (!CurrentApp.CheckCompatibility(newVal))
            {
                this.imgIncompatible.Visibility = Visibility.Visible;
                this.imgIncompatible.ToolTip = CurrentApp.IncompatibilityString(newVal);
            }
            else
                this.imgIncompatible.Visibility = Visibility.Collapsed;
        }

        private void btnSendGift_Click(object sender, RoutedEventArgs e)
        {
            ProductPurchaseRequest purchReq = this.DataContext as ProductPurchaseRequest;

            // Otherwise, send an event to purchase this gift...
            this.OnShoppingCartItemGifted(new ShoppingCartItemEventArgs(purchReq, false));
        }
    }
}

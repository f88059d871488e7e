/*
 * Lists purchase requests in a list box and lets the user continue or cancel the purchase.
 * LoadProducts supplies the list, and the list box's ItemsSource is the only place it is kept.
 * Each button raises its own event and then closes the window that hosts the control, so
 * subscribers run while that window is still open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// Interaction logic for PurchaseProductRemoval.xaml
    /// </summary>
    public partial class PurchaseProductRemoval : AVPageBase
    {
        #region Events

        public delegate void ContinuePurchaseEventHandler(object sender, ProductPurchaseEventArgs e);

        public event ContinuePurchaseEventHandler ContinuePurchase;

        public delegate void CancelPurchaseEventHandler(object sender, EventArgs e);

        public event CancelPurchaseEventHandler CancelPurchase;

        #endregion

        public PurchaseProductRemoval()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The list is bound as given; btnContinue_Click later reads this same list back from
        /// ItemsSource.
        /// </summary>
        public void LoadProducts(List<ProductPurchaseRequest> unavailableProducts)
        {
            lbProducts.ItemsSource = unavailableProducts;
        }

        /// <summary>
        /// With no subscribers the call does nothing.
        /// </summary>
        protected virtual void OnContinuePurchase(ProductPurchaseEventArgs e)
        {
            if (ContinuePurchase != null)
            {
                ContinuePurchase(this, e);
            }
        }

        protected virtual void OnCancelPurchase(EventArgs e)
        {
            if (CancelPurchase != null)
            {
                CancelPurchase(this, e);
            }
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            // The cast with "as" yields null in the event args if ItemsSource holds anything other
            // than a List<ProductPurchaseRequest>.
            OnContinuePurchase(new ProductPurchaseEventArgs(lbProducts.ItemsSource as List<ProductPurchaseRequest>));
            Window.GetWindow(this).Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancelPurchase(EventArgs.Empty);
            Window.GetWindow(this).Close();
        }
    }
}

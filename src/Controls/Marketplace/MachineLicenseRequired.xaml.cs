using System;
using System.Collections.Generic;
using System.Windows;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// Tells the user that the products need a licence for this computer and offers to buy one
    /// (PurchaseRequested) or to go on with the download (Continue). Shown in a PopupFrame, which
    /// it closes before raising either event; both are raised with this control as sender.
    /// </summary>
    public partial class MachineLicenseRequired : Base.AVPageBase
    {
        private List<Product> _products = new List<Product>();

        public delegate void PurchaseRequestedEventHandler(object sender, ProductPurchaseEventArgs e);
        public event PurchaseRequestedEventHandler PurchaseRequested;

        public delegate void ContinueEventHandler(object sender, EventArgs e);
        public event ContinueEventHandler Continue;

        public List<Product> Products
        {
            get { return _products; }
        }

        public MachineLicenseRequired()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the given products; a null list shows none.
        /// </summary>
        public void LoadProducts(List<Product> products)
        {
            _products = products ?? new List<Product>();
            icProducts.ItemsSource = _products;
        }

        private void btnPurchase_Click(object sender, RoutedEventArgs e)
        {
            // One purchase request per product, each for this machine.
            List<ProductPurchaseRequest> requests = new List<ProductPurchaseRequest>();
            foreach (Product p in _products)
            {
                requests.Add(new ProductPurchaseRequest(p, CurrentApp.ClientHardwareSettings.MachineId));
            }

            CloseWindow();
            OnPurchaseRequested(new ProductPurchaseEventArgs(requests));
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
            OnContinue(EventArgs.Empty);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void CloseWindow()
        {
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                win.Close();
            }
        }

        protected virtual void OnPurchaseRequested(ProductPurchaseEventArgs e)
        {
            if (PurchaseRequested != null)
            {
                PurchaseRequested(this, e);
            }
        }

        protected virtual void OnContinue(EventArgs e)
        {
            if (Continue != null)
            {
                Continue(this, e);
            }
        }
    }
}

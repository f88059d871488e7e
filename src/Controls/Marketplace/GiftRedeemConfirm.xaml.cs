using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.Controls.SignUp;
using Belrezo.Common.Objects;
using System.Linq;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class GiftRedeemConfirm : AVPageBase
    {
        private Gift _gift = null;

        public GiftRedeemConfirm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// _gift is stored even when null, so Download All then returns without queueing.
        /// </summary>
        public void Load(Gift g)
        {
            _gift = g;

            if (g == null || g.GiftItems == null)
            {
                this.tbGiftMessage.Text = "[unset]";
                this.lbGifts.ItemsSource = null;
                return;
            }

            // NOTE: this button gets enabled for gifts that have been unclaimed from the Instant MP.
            // The button is disabled for normal gifts.
            var firstRetailPackItem = _gift.GiftItems.FirstOrDefault(gi => gi.ProductId != 0);
            // An empty item list also enables the button, since FirstOrDefault returns null.
            this.btnDownloadAll.IsEnabled = (firstRetailPackItem == null);

            this.tbGiftMessage.Text = _gift.GiftMessage;
            // The message is hidden when the gift has no message.
            this.tbGiftMessage.Visibility = (string.IsNullOrEmpty(this.tbGiftMessage.Text)) ? Visibility.Collapsed : Visibility.Visible;
            this.lbGifts.ItemsSource = _gift.GiftItems;
        }

        #region Events

        /// <summary>
        /// The button's DataContext is the gift item from the template. Non-purchase items, updated
        /// versions, and items without versions are ignored. Otherwise the first version is queued.
        /// </summary>
        private void btnDownloadItem_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            ProductPurchaseRequest currentProduct = btn.DataContext as ProductPurchaseRequest;
            if (currentProduct == null)
            {
                return;
            }

            if (currentProduct.ProductTypeId == Belrezo.Common.Collections.ProductType.UpdatedVersion)
            {
                return;
            }

            if (currentProduct.Versions == null || currentProduct.Versions.Count <= 0)
            {
                return;
            }

            CurrentApp.QueueDownload(currentProduct, currentProduct.Versions[0]);
        } // end btnDownloadItem_Click method

        private void btnDownloadAll_Click(object sender, RoutedEventArgs e)
        {
            if (_gift == null || _gift.GiftItems == null || _gift.GiftItems.Count <= 0)
            {
                return;
            }

            foreach (var item in _gift.GiftItems)
            {
                // perform these checks to prevent queueing items which should actually be unclaimed DDC items...
                // Hijacking the use of this form since any unclaimed Instant Market Place gifts should
                // display a button to download... but the form needs an actual close button.
                if (item.ProductId == 0)
                {
                    continue;
                }

                if (item.Versions == null || item.Versions.Count <= 0)
                {
                    return;
                }

                CurrentApp.QueueDownload(item, item.Versions[0]);
            }

            // Requires this page to be hosted in a window.
            Window.GetWindow(this).Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        #endregion Events

    }
}

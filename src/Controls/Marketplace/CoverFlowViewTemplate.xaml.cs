/*
 * Shows one product as a cover-flow tile. When its data context changes to a Product, it picks the
 * price label and the incompatibility icon. A click on the item is passed on as a product-click
 * event carrying that same Product.
 */
using System.Windows;
using System.Windows.Controls;

using Belrezo.Common.Objects;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// CoverFlowViewTemplate.xaml
    /// </summary>
    public partial class CoverFlowViewTemplate : AvenueClient.Base.ProductViewBase
    {


        /// <summary>
        /// Initializes a new instance of the <see cref="CoverFlowViewTemplate" /> class.
        /// </summary>
        public CoverFlowViewTemplate()
        {
            InitializeComponent();
        }



        #region Component Events

        private void btnItem_Click(object sender, RoutedEventArgs e)
        {
            // DataContext is cast with as, so a context that is not a Product sends null in the
            // event args.
            OnProductClick(new ProductClickEventArgs(this.DataContext as Product));
        }

        private void ProductViewBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // oldProduct holds the newly assigned context. A null or non-Product value returns
            // early and leaves the tile's current texts as they are.
            Product oldProduct = e.NewValue as Product;
            if (oldProduct == null)
                return;

            ClientDownload download;
            // The download record is fetched only when the product has none and is then stored on
            // the product. Later rebinds of the same Product reuse it instead of asking
            // ContentManager again.
            if (oldProduct.ClientDownload == null)
            {
                download = oldProduct.ClientDownload = ContentManager.Downloads_Get(oldProduct.ProductId);
            }
            else
                download = oldProduct.ClientDownload;

            // The incompatibility icon is updated only for products not yet purchased. A purchased
            // product keeps whatever icon visibility the tile already had.
            if (oldProduct.HasPurchased)
            {
                this.tbPriceString.Text = "PURCHASED";
            }
            else
            {
                if (oldProduct.CurrentPrice <= 0)
                    this.tbPriceString.Text = "FREE";
                else
                    this.tbPriceString.Text = oldProduct.PriceString;


                //Show incompatibility indicator
                this.imgIncompatible.Visibility = oldProduct.ShowIncompatibilityIcon ? Visibility.Visible : Visibility.Collapsed;
                this.imgIncompatible.ToolTip = oldProduct.IncompatibleString;
            }

            // This check runs last, so a Validated download shows INSTALLED in place of PURCHASED,
            // FREE or the price.
            if (download != null && download.AppState == ApplicationState.Validated)
            {
                this.tbPriceString.Text = "INSTALLED";
            }
        }
        #endregion
    }
}

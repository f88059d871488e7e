/*
 * Code-behind for a marketplace product card whose Product lives in DataContext. Each button
 * handler wraps that product in ProductClickEventArgs for a matching On... method, or passes it to
 * CurrentApp for the cart and wishlist. When DataContext changes, the card looks up the product's
 * download record in ContentManager. It then shows either purchase buttons, or a status label with
 * install, launch and redownload buttons for products already owned or downloaded.
 */
namespace Belrezo.AvenueClient.Controls.Marketplace
{
    using System.Windows;
    using Belrezo.Common.Objects;

    public partial class ProductView
    {
        public ProductView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Typed view over DataContext; because it uses as, the getter returns null rather than
        /// throwing when the context is not a Product.
        /// </summary>
        public Product Product
        {
            get { return this.DataContext as Product; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Like every click handler here, this reads the product from DataContext at click time, so
        /// a non-Product context yields event args carrying null.
        /// </summary>
        private void btnGet_Click(object sender, RoutedEventArgs e)
        {
            this.OnGetItNow(new Belrezo.AvenueClient.EventHandlers.ProductClickEventArgs(this.DataContext as Product));
        }

        private void btnMoreInfo_Click(object sender, RoutedEventArgs e)
        {
            this.OnProductClick(new Belrezo.AvenueClient.EventHandlers.ProductClickEventArgs(this.DataContext as Product));
        }

        private void btnAddCart_Click(object sender, RoutedEventArgs e)
        {
            // Cart entries tie the product to this machine's MachineId, while wishlist entries
            // take the bare product.
            var purchaseRequest = new ProductPurchaseRequest(this.DataContext as Product, CurrentApp.ClientHardwareSettings.MachineId);
            CurrentApp.AddShoppingCartItem(purchaseRequest);
        }

        private void btnAddWishlist_Click(object sender, RoutedEventArgs e)
        {
            CurrentApp.AddWishlistItem(this.DataContext as Product);
        }

        private void btnRedownload_Click(object sender, RoutedEventArgs e)
        {
            this.OnRedownloadApplication(new Belrezo.AvenueClient.EventHandlers.ProductClickEventArgs(this.DataContext as Product));
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            this.OnInstallApplication(new Belrezo.AvenueClient.EventHandlers.ProductClickEventArgs(this.DataContext as Product));
        }

        private void btnLaunch_Click(object sender, RoutedEventArgs e)
        {
            this.OnLaunchApplication(new Belrezo.AvenueClient.EventHandlers.ProductClickEventArgs(this.DataContext as Product));
        }

        private void btnAddAsGift_Click(object sender, RoutedEventArgs e)
        {
            this.OnAddAsGift(new Belrezo.AvenueClient.EventHandlers.ProductClickEventArgs(this.DataContext as Product));
        }

        /// <summary>
        /// Recomputes the card's label text, enabled flags and visibility for each new product; a
        /// null or non-Product value returns early and leaves the previous product's display
        /// untouched. The main button reads "GET " for a CurrentPrice of 0 or below and "BUY "
        /// otherwise, e.g. 0 gives GET and 9.99 gives BUY.
        /// </summary>
        private void ProductViewControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var product = e.NewValue as Product;
            if (product == null)
            {
                return;
            }

            // Text
            this.tbGetNow.Text = product.CurrentPrice <= 0 ? "GET " : "BUY ";

            // For Actions
            this.btnGet.IsEnabled = true;
            // The flags are reset to true because an earlier product with no versions may have
            // disabled them below; without this, later products would inherit disabled buttons.
            this.btnAddCart.IsEnabled = true;
            this.btnAddWishlist.IsEnabled = true;
            this.btnRedownload.IsEnabled = true;
            var download = Belrezo.AvenueClient.AppServices.ContentManager.Downloads_Get(product.ProductId);
            // && binds tighter than ||, so this means (a download exists and is not Uninstalled)
            // or the product is purchased. For example, an Uninstalled download falls to the
            // purchase branch for an unpurchased product but lands here for a purchased one.
            if (download != null && download.AppState != ApplicationState.Uninstalled || product.HasPurchased)
            {
                this.btnGet.Visibility = Visibility.Collapsed;
                this.btnAddCart.Visibility = Visibility.Collapsed;
                // Hidden keeps the wishlist button's layout space, while Collapsed removes the
                // other two from layout.
                this.btnAddWishlist.Visibility = Visibility.Hidden;
                this.lblInstalled.Visibility = Visibility.Visible;

                // A purchased product with no download record returns here, before the switch
                // dereferences download.
                if (product.HasPurchased && download == null)
                {
                    this.btnLaunch.Visibility = Visibility.Hidden;
                    this.btnInstall.Visibility = Visibility.Hidden;
                    this.lblInstalled.Content = "PURCHASED";
                    return;
                }

                // Download is non-null by now, because the null case either failed the condition
                // above or returned early. A state not listed below keeps the install, launch and
                // redownload visibility left by the previous product.
                switch (download.AppState)
                {
                    case ApplicationState.Installed:
                        {
                            this.lblInstalled.Content = "INSTALLED";
                            this.btnLaunch.Visibility = Visibility.Visible;
                            this.btnInstall.Visibility = Visibility.Hidden;
                            this.btnRedownload.Visibility = Visibility.Visible;
                            break;
                        }

                    case ApplicationState.Downloaded:
                    case ApplicationState.Installable:
                        {
                            this.lblInstalled.Content = "DOWNLOADED";
                            this.btnInstall.Visibility = Visibility.Visible;
                            this.btnLaunch.Visibility = Visibility.Hidden;
                            this.btnRedownload.Visibility = Visibility.Visible;
                            break;
                        }

                    case ApplicationState.Installing:
                    case ApplicationState.InstallQueued:
                        {
                            this.lblInstalled.Content = "INSTALLING";
                            this.btnInstall.Visibility = Visibility.Hidden;
                            this.btnLaunch.Visibility = Visibility.Hidden;
                            this.btnRedownload.Visibility = Visibility.Visible;

                            break;
                        }

                    case ApplicationState.DownloadQueued:
                    case ApplicationState.Downloading:
                    case ApplicationState.DownloadPaused:
                        {
                            this.lblInstalled.Content = "DOWNLOADING";
                            this.btnInstall.Visibility = Visibility.Hidden;
                            this.btnLaunch.Visibility = Visibility.Hidden;
                            this.btnRedownload.Visibility = Visibility.Visible;
                            break;
                        }

                    case ApplicationState.Purchased:
                        {
                            this.lblInstalled.Content = "PURCHASED";
                            this.btnInstall.Visibility = Visibility.Hidden;
                            this.btnLaunch.Visibility = Visibility.Hidden;
                            this.btnRedownload.Visibility = Visibility.Visible;
                            break;
                        }

                    case ApplicationState.Uninstalled:
                        {
                            this.lblInstalled.Content = "PURCHASED";
                            this.btnInstall.Visibility = Visibility.Hidden;
                            this.btnLaunch.Visibility = Visibility.Hidden;
                            this.btnRedownload.Visibility = Visibility.Visible;
                            break;
                        }
                }
            }
            else // Different state, allow for purchase 
            {
                // Every owned-state control is hidden, so nothing from a previously shown owned
                // product lingers.
                this.lblInstalled.Visibility = Visibility.Hidden;
                this.btnInstall.Visibility = Visibility.Hidden;
                this.btnLaunch.Visibility = Visibility.Hidden;
                this.btnRedownload.Visibility = Visibility.Hidden;
                this.btnGet.Visibility = Visibility.Visible;
                this.btnAddCart.Visibility = Visibility.Visible;
                this.btnAddWishlist.Visibility = Visibility.Visible;

                // With no versions, the purchase buttons stay visible but disabled.
                if (product.Versions.Count <= 0)
                {
                    this.btnGet.IsEnabled = false;
                    this.btnAddCart.IsEnabled = false;
                    this.btnAddWishlist.IsEnabled = false;
                    this.btnRedownload.IsEnabled = false;
                }
            }
        }
    }
}

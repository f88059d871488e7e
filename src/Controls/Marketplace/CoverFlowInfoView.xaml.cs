/*
 * Code-behind for a marketplace product panel that switches its buttons and labels to match the
 * bound Product's purchase and download state. When the DataContext changes,
 * dataContextChange_Event reads the Product and its ClientDownload, then sets visibility, text and
 * rsbLaunch.Tag on the named controls. The click and mouse-up handlers wrap the current
 * DataContext in a ProductClickEventArgs and pass it to the matching On... method of
 * ProductViewBase. rsbLaunch_Click depends on the Tag string that dataContextChange_Event last
 * wrote, so the label on that button and the action it triggers stay in step.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Belrezo.Common;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.Base;
namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class CoverFlowInfoView : ProductViewBase
    {
        #region Structures
        ClientDownload _download;
        #endregion

        #region Constructor
        public CoverFlowInfoView()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Plain storage for _download; setting it does not rerun dataContextChange_Event or change
        /// any control, because the view reads its state from the Product's own ClientDownload.
        /// </summary>
        public ClientDownload Download
        {
            get { return _download; }
            set { _download = value; }
        }
        #endregion

        #region Event Handler
        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            // The as cast yields null when the DataContext is not a Product, so the event args may
            // carry a null product.
            OnProductClick(new ProductClickEventArgs(this.DataContext as Product));
        }
        private void btnLaunch_Click(object sender, RoutedEventArgs e)
        {
            OnLaunchApplication(new ProductClickEventArgs(this.DataContext as Product));
        }
        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            OnInstallApplication(new ProductClickEventArgs(this.DataContext as Product));
        }

        #endregion

        /// <summary>
        /// Matches the DataContextChanged signature and reads the new Product from e.NewValue, not
        /// from this.DataContext.
        /// </summary>
        private void dataContextChange_Event(object sender, DependencyPropertyChangedEventArgs e)
        {
            Product curProduct = e.NewValue as Product;

            // A null or non-Product value leaves every control as the previous product left it.
            if (curProduct == null)
                return;

            ClientDownload downloadItem = curProduct.ClientDownload;

            // The price text is set only when there is no download record. For example, a
            // CurrentPrice of 0 shows "FREE", while 4.99 shows the product's PriceString.
            if (downloadItem == null)
            {
                if (curProduct.CurrentPrice <= 0)
                {
                    rsbGet.Content = "FREE";
                }
                else
                {
                    rsbGet.Content = curProduct.PriceString;
                }
            }

            // This branch shows the owned layout: there is a download record whose state is
            // anything but Licensed, or the product is marked purchased. A download in the
            // Licensed state that is not purchased falls to the else branch and shows the get/buy
            // controls.
            if ((downloadItem != null && downloadItem.AppState != ApplicationState.Licensed) || curProduct.HasPurchased)
            {
                rsbGet.Visibility = Visibility.Collapsed;
                lblInstalled.Visibility = Visibility.Visible;
                rsbLaunch.Visibility = Visibility.Visible;

                // REDOWNLOAD is written before the switch, so any AppState without a case below
                // keeps it as both label and Tag.
                rsbLaunch.Content = "REDOWNLOAD";
                rsbLaunch.Tag = "REDOWNLOAD";
                // A purchase with no download record has no AppState to switch on, so only the
                // PURCHASED label and the REDOWNLOAD button are shown, and the method returns
                // before the switch.
                if (curProduct.HasPurchased && downloadItem == null)
                {
                    btnLaunch.Visibility = Visibility.Collapsed;
                    btnInstall.Visibility = Visibility.Collapsed;
                    lblInstalled.Content = "PURCHASED";
                    return;
                }

                // downloadItem is non-null here: the null-and-purchased case returned above, and
                // null without a purchase never enters this branch.
                switch (downloadItem.AppState)
                {
                    // Only the Installed state sets the Tag to LAUNCH, so rsbLaunch_Click starts
                    // the application only for an installed download.
                    case ApplicationState.Installed:
                        {

                            lblInstalled.Content = "INSTALLED";
                            btnLaunch.Visibility = Visibility.Visible;
                            btnInstall.Visibility = Visibility.Collapsed;
                            btnRedownload.Visibility = Visibility.Visible;
                            rsbLaunch.Content = "LAUNCH";
                            rsbLaunch.Tag = "LAUNCH";
                        }
                        break;
                    // Installing and InstallFailed both offer INSTALL, which rsbLaunch_Click
                    // routes to OnInstallApplication.
                    case ApplicationState.Installing:
                    case ApplicationState.InstallFailed:
                        {
                            btnLaunch.Visibility = Visibility.Collapsed;
                            btnInstall.Visibility = Visibility.Visible;
                            btnRedownload.Visibility = Visibility.Visible;
                            lblInstalled.Content = "DOWNLOADED";
                            rsbLaunch.Content = "INSTALL";
                            rsbLaunch.Tag = "INSTALL";
                        }
                        break;
                    case ApplicationState.Launched:
                    case ApplicationState.Launching:

                        {
                            lblInstalled.Content = "INSTALLING";
                            btnLaunch.Visibility = Visibility.Collapsed;
                            btnInstall.Visibility = Visibility.Collapsed;
                            btnRedownload.Visibility = Visibility.Visible;
                            rsbLaunch.Content = "REDOWNLOAD";
                            rsbLaunch.Tag = "REDOWNLOAD";

                        }
                        break;
                    case ApplicationState.NotInstalled:
                    case ApplicationState.Downloading:
                    case ApplicationState.DownloadFailed:
                        {
                            lblInstalled.Content = "DOWNLOADING";
                            btnLaunch.Visibility = Visibility.Collapsed;
                            btnInstall.Visibility = Visibility.Collapsed;
                            btnRedownload.Visibility = Visibility.Visible;
                            rsbLaunch.Content = "REDOWNLOAD";
                            rsbLaunch.Tag = "REDOWNLOAD";
                        }
                        break;
                    case ApplicationState.Purchased:
                        {
                            lblInstalled.Content = "PURCHASED";
                            btnRedownload.Visibility = Visibility.Visible;
                            rsbLaunch.Content = "REDOWNLOAD";
                            rsbLaunch.Tag = "REDOWNLOAD";
                            btnInstall.Visibility = Visibility.Collapsed;
                            btnLaunch.Visibility = Visibility.Collapsed;
                        }
                        break;
                    // Reached only when HasPurchased is true, since Licensed alone fails the
                    // branch condition above.
                    case ApplicationState.Licensed:
                        {
                            lblInstalled.Content = "PURCHASED";
                            btnRedownload.Visibility = Visibility.Visible;
                            rsbLaunch.Content = "REDOWNLOAD";
                            rsbLaunch.Tag = "REDOWNLOAD";
                            btnInstall.Visibility = Visibility.Collapsed;
                            btnLaunch.Visibility = Visibility.Collapsed;
                        }
                        break;
                }

            }
            else
            {
                lblInstalled.Visibility = Visibility.Collapsed;
                rsbLaunch.Visibility = Visibility.Collapsed;
                rsbGet.Visibility = Visibility.Visible;

                // A product with no versions hides liGet, so there is nothing to acquire. One or
                // more versions shows it.
                if (curProduct.Versions.Count <= 0)

                    liGet.Visibility = Visibility.Collapsed;
                else
                    liGet.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Acts on the Tag set in dataContextChange_Event, not on the button's visible text. A null
        /// or unknown Tag, or a non-Product DataContext, does nothing.
        /// </summary>
        private void rsbLaunch_Click(object sender, RoutedEventArgs e)
        {
            Product curProduct = this.DataContext as Product;
            if (curProduct != null)
            {
                switch (rsbLaunch.Tag as string)
                {
                    case "LAUNCH":
                        OnLaunchApplication(new ProductClickEventArgs(this.DataContext as Product));
                        break;
                    case "INSTALL":
                        OnInstallApplication(new ProductClickEventArgs(this.DataContext as Product));
                        break;
                    case "REDOWNLOAD":
                        OnRedownloadApplication(new ProductClickEventArgs(this.DataContext as Product));
                        break;
                }
            }
        }

        /// <summary>
        /// The mouse-up handlers below follow the same pattern as the click handlers. Each one
        /// forwards the current DataContext, or null, to its base-class action.
        /// </summary>
        private void btnGetNow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnGetItNow(new ProductClickEventArgs(this.DataContext as Product));
        }

        private void btnAddCart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnAddToCart(new ProductClickEventArgs(this.DataContext as Product));
        }

        private void btnAddWishList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnAddToWishlist(new ProductClickEventArgs(this.DataContext as Product));
        }

        private void btnLaunch_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnLaunchApplication(new ProductClickEventArgs(this.DataContext as Product));
        }

        private void btnInstall_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnInstallApplication(new ProductClickEventArgs(this.DataContext as Product));
        }

        /// <summary>
        /// Calls redownload directly, whatever the current AppState is, while rsbLaunch reaches it
        /// only through the REDOWNLOAD Tag.
        /// </summary>
        private void btnRedownload_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnRedownloadApplication(new ProductClickEventArgs(this.DataContext as Product));
        }

        private void btnAddAsGift_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnAddAsGift(new ProductClickEventArgs(this.DataContext as Product));
        }
    }
}

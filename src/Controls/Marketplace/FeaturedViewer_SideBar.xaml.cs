/*
 * Loads one promotion in the background and shows its title with banners for up to its first two
 * products, each on a clickable button. LoadPromotions stores the parameter, shows a loading
 * message and starts ProductLoader_Promotions. Its completion handler then shows the banners, an
 * empty message or an error. The stored parameter is reused by the reload link to retry the same
 * request. Clicking a banner opens an http or https link for external-URL products, or raises
 * ProductSelected for the others.
 */
using System;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Management;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Controls.Utils;
using Belrezo.AvenueClient.Base;
using Comm = Belrezo.Common;
using Belrezo.Common.Objects;
using Belrezo.Common.Collections;
using Belrezo.Common.Search;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class FeaturedViewer_SideBar : AVUserControlBase
    {
        #region Events
        public delegate void ProductSelectedEventHandler(object sender, ProductClickEventArgs e);
        public event ProductSelectedEventHandler ProductSelected;
        #endregion

        /// <summary>
        /// Read by hlReload_Click so a retry asks for the same promotions as the last
        /// LoadPromotions call.
        /// </summary>
        private PromotionParameter _currentPromotionParam;

        public FeaturedViewer_SideBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The message is always shown; bShowSpinner true means loading and hides the reload link,
        /// false means a failure or empty result and shows it so the user can retry.
        /// </summary>
        public void ShowSpinner(string msg, bool bShowSpinner)
        {
            tbLoading.Visibility = System.Windows.Visibility.Visible;
            tbLoading.Text = msg;
            if (bShowSpinner)
            {
                tbReload.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                tbReload.Visibility = System.Windows.Visibility.Visible;
            }
            // Hidden rather than Collapsed keeps the content's layout space while the message is
            // up.
            spContent.Visibility = System.Windows.Visibility.Hidden;
        }

        public void SetError()
        {
            this.ShowSpinner("Oops...We could not load the requested promotions.", false);
        }

        public void HideSpinner()
        {
            tbLoading.Visibility = System.Windows.Visibility.Collapsed;
            tbReload.Visibility = System.Windows.Visibility.Collapsed;
            spContent.Visibility = System.Windows.Visibility.Visible;
        }

        public bool LoadPromotions(PromotionParameter p)
        {
            // Stored before the null check, so a null call also clears it and a later reload
            // returns false too.
            _currentPromotionParam = p;
            if (_currentPromotionParam == null)
            {
                return false;
            }

            // Catches only failures while setting up and starting the loader; results of the
            // background work reach PromotionsProductLoad_Complete instead.
            try
            {
                this.ShowSpinner("Loading Promotions...", true);
                tbTitle.Text = "Loading...";
                ProductLoader_Promotions ppw = new ProductLoader_Promotions();
                ppw.Proxy = CurrentApp.ProxyClient;
                ppw.PromotionParams = p;
                // Subscribed before DoWorkAsync starts so the completion cannot be missed.
                ppw.ProductLoadComplete += PromotionsProductLoad_Complete;
                ppw.DoWorkAsync();
            }
            catch (Exception)
            {
                SetError();
                return false;
            }

            // True only means the load was started, not that promotions arrived.
            return true;
        }

        private void PromotionsProductLoad_Complete(object sender, EventArgs e)
        {
            try
            {
                // A sender of another type would make ppw null and the next line throw, which the
                // catch below shows as the error message.
                ProductLoader_Promotions ppw = sender as ProductLoader_Promotions;
                if (!ppw.OutSuccess)
                {
                    SetError();
                    return;
                }

                // Only the first promotion is shown; any others are ignored.
                if (ppw.OutPromotions.Count > 0)
                {
                    this.HideSpinner();
                    Promotion p = ppw.OutPromotions[0];
                    tbTitle.Text = p.PromotionTitle;
                    // Both banners are cleared first so nothing from an earlier load remains: a
                    // promotion with one product leaves the second image empty and its button with
                    // a null DataContext, which btnPromo_Click ignores.
                    imgPromo.Source = null;
                    btnPromoImage.DataContext = null;
                    imgPromo2.Source = null;
                    btnPromoImage2.DataContext = null;
                    if (p.ProductList != null && p.ProductList.Count > 0)
                    {
                        // A null banner path makes the Uri constructor throw, which ends in the
                        // error message.
                        ImageAsyncHelper.SetSourceUri(imgPromo, new Uri(p.ProductList[0].BannerPathLarge, UriKind.RelativeOrAbsolute));
                        btnPromoImage.DataContext = p.ProductList[0];
                        if (p.ProductList.Count > 1)
                        {
                            ImageAsyncHelper.SetSourceUri(imgPromo2, new Uri(p.ProductList[1].BannerPathLarge, UriKind.RelativeOrAbsolute));
                            btnPromoImage2.DataContext = p.ProductList[1];
                        }
                    }
                }
                else
                {
                    // Passing false shows the reload link beside the empty-result message.
                    this.ShowSpinner("No Apps Found", false);
                }
            }
            catch (Exception)
            {
                SetError();
            }
        }

        private void btnPromo_Click(object sender, RoutedEventArgs e)
        {
            // Null when the clicked banner had no product, for example the second banner of a
            // one-product promotion.
            PromotionalProduct p = ((sender as Button).DataContext as PromotionalProduct);
            if (p == null)
            {
                return;
            }

            Comm.Collections.PromotionalProductType pType = p.PromotionalProductTypeId;

            if (pType == Comm.Collections.PromotionalProductType.ExternalUrl)
            {
                Uri externalUri;
                // Only absolute http or https URLs are opened; any other scheme or an unparsable
                // string is ignored without notice.
                if (Uri.TryCreate(p.URL, UriKind.Absolute, out externalUri)
                    && (externalUri.Scheme == Uri.UriSchemeHttp || externalUri.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(externalUri.AbsoluteUri);
                }
                // Returns whether or not the link was opened, so external-URL products never raise
                // ProductSelected.
                return;
            }

            this.OnProductSelected(new ProductClickEventArgs(p));
        }

        protected virtual void OnProductSelected(ProductClickEventArgs e)
        {
            if (ProductSelected != null)
            {
                // Unlike the home page, the sender here is this control rather than the clicked
                // button.
                ProductSelected(this, e);
            }
        }

        private void hlReload_Click(object sender, RoutedEventArgs e)
        {
            // Retries with the stored parameter; if it is null, LoadPromotions returns false and
            // nothing changes.
            LoadPromotions(_currentPromotionParam);
        }
    }
}

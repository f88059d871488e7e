/*
 * Shows a promotion's products one page at a time, with the page size taken from the control's
 * width, and lets the user cycle pages with next and previous buttons or the pager. Setting
 * Promotion either shows the message panel or hands off to Inner_LoadPromotion.
 * Inner_LoadPromotion either rebinds the pager, which can raise PageIndexChanged and call back in,
 * or fills icImages with the current page's products. Clicking a product either opens its web link
 * or raises ProductSelected. The retry link raises LoadPromotion so the host can reload the data.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Belrezo.AvenueClient.Base;
using Belrezo.Common;
using Belrezo.Common.Objects;
using Belrezo.Common.Collections;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Util.Logging;
using Telerik.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class FeaturedViewer_Small : AVUserControlBase
    {
        public delegate void ProductSelectedEventHandler(object sender, ProductClickEventArgs e);
        public event ProductSelectedEventHandler ProductSelected;

        /// <summary>
        /// Width of one product tile; the SizeChanged handler divides the usable width by it to
        /// decide how many products fit on a page.
        /// </summary>
        private const int IMAGE_WIDTH = 172;
        private const int IMAGE_HEIGHT = 122;

        public FeaturedViewer_Small()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty PromotionProperty =
            DependencyProperty.Register("Promotion", typeof(Promotion), typeof(FeaturedViewer_Small));

        public Promotion Promotion
        {
            get { return (Promotion)GetValue(PromotionProperty); }
            // The loading logic lives in the CLR setter, so it runs when code assigns Promotion; a
            // binding or a direct SetValue call does not pass through here.
            set
            {
                SetValue(PromotionProperty, value);
                icImages.Items.Clear();
                if (value == null || value.ProductList == null || value.ProductList.Count <= 0)
                {
                    this.ShowSpinner("No Apps Found", true);
                    return;
                }

                tbTitle.Text = value.PromotionTitle;
                // Passing true forces the pager to be rebound, even when the new list has the same
                // count as the old one.
                Inner_LoadPromotion(value, 0, true);
            }
        }

        public delegate void LoadPromotionEventHandler(object sender, PromotionEventArgs e);
        public event LoadPromotionEventHandler LoadPromotion;

        /// <summary>
        /// Page index of the last transition that was started; -1 means none yet, so the first
        /// navigation always animates.
        /// </summary>
        private int _prevIndex = -1;

        /// <summary>
        /// Incremented for each page fill. Queued item adds compare against it, so adds left over
        /// from an older fill are dropped.
        /// </summary>
        private int _sessionId = 0;

        public void SetError()
        {
            this.ShowSpinner("Oops...we could not load the requested apps.", true);
        }

        /// <summary>
        /// Hides the product content and shows the message; the retry link appears only when
        /// bShowRetyLink is true.
        /// </summary>
        public void ShowSpinner(string msg, bool bShowRetyLink)
        {
            spError.Visibility = Visibility.Visible;
            trFeatureContent.Visibility = Visibility.Collapsed;
            tbRetry.Visibility = (bShowRetyLink ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            tbError.Text = msg;
        }

        public void HideSpinner()
        {
            spError.Visibility = Visibility.Collapsed;
            trFeatureContent.Visibility = Visibility.Visible;
        }

        private void Inner_LoadPromotion(Promotion p, int pageIndex)
        {
            Inner_LoadPromotion(p, pageIndex, false);
        }

        private void Inner_LoadPromotion(Promotion p, int pageIndex, bool rebindPager)
        {
            if (p == null || p.ProductList == null || p.ProductList.Count <= 0)
            {
                this.ShowSpinner("No Apps Found", true);
                return;
            }

            HideSpinner();
            // Rebinds when the item count differs or a rebind is requested. Otherwise the current
            // pager page is filled.
            if (dpApps.ItemCount != p.ProductList.Count || rebindPager)
            {
                //Reset the pager when the list actually changes.
                dpApps.ItemCount = 0;
                // Keeps the page size at least 1 so the start and stop arithmetic below always
                // advances.
                if (dpApps.PageSize < 1)
                    dpApps.PageSize = 1;

                dpApps.ItemCount = p.ProductList.Count;
                // A changed index raises PageIndexChanged, whose handler calls back here to fill
                // the page. An unchanged index raises no event, so the method recurses directly.
                // The count now matches, so that call fills the page at the pager's own index.
                if (dpApps.PageIndex != pageIndex)
                    dpApps.PageIndex = pageIndex;
                else
                    Inner_LoadPromotion(p, 0);
            }
            else
            {
                icImages.Items.Clear();
                // The range comes from the pager, not from pageIndex. For example, with 10
                // products and page size 3, page 3 gives start 9 and stop min(12, 10) = 10.
                int start = dpApps.PageIndex * dpApps.PageSize;
                int stop = Math.Min(start + dpApps.PageSize, p.ProductList.Count);

                _sessionId++;

                for (var i = start; i < stop; i++)
                {
                    Product curr = p.ProductList[i];

                    // Each queued add captures the session that was current when it was scheduled.
                    int sId = _sessionId;
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new System.Action(() =>
                        {
                            // Runs later at background priority and adds the item only if no newer
                            // fill has started since it was queued.
                            if (sId == _sessionId)
                                icImages.Items.Add(curr);
                        })
                        );
                }
            }
        }

        private void lnkRetry_Click(object sender, RoutedEventArgs e)
        {
            // Asks the host to reload the current promotion; this control does not fetch data
            // itself.
            this.OnLoadPromotion(new PromotionEventArgs(this.Promotion));
        }

        protected virtual void OnLoadPromotion(PromotionEventArgs e)
        {
            if (LoadPromotion != null)
                LoadPromotion(this, e);
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border b = sender as Border;
                PromotionalProduct pp = b.DataContext as PromotionalProduct;
                // A click on an item whose data context is not a PromotionalProduct does nothing.
                if (pp == null)
                {
                    return;
                }

                switch (pp.PromotionalProductTypeId)
                {
                    case PromotionalProductType.WebURL:
                        Uri webUri;
                        // Only absolute http or https URLs are opened, through the system's
                        // default handler. Any other URL is ignored.
                        if (Uri.TryCreate(pp.URL, UriKind.Absolute, out webUri)
                            && (webUri.Scheme == Uri.UriSchemeHttp || webUri.Scheme == Uri.UriSchemeHttps))
                        {
                            System.Diagnostics.Process.Start(webUri.AbsoluteUri);
                        }
                        break;
                    default:
                        this.OnProductSelected(new ProductClickEventArgs(pp));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure while handling the click is logged and swallowed, so it does not
                // reach the UI.
                EventLogger.LogException(ex,
                    "An error occurred while trying to run through a featured promotion.");
            }
            
        }

        private void AVUserControlBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int oldInnerSize = dpApps.PageSize;
            if (e.NewSize.IsEmpty)
                dpApps.PageSize = 1;
            else
                dpApps.PageSize = (int)((e.NewSize.Width - 48) / IMAGE_WIDTH);
            if (dpApps.PageSize < 1)
                dpApps.PageSize = 1;

            if (oldInnerSize != dpApps.PageSize)
            {
                // Keeps the first visible product roughly in view. For example, old size 4 on page
                // 2 starts at item 8; with new size 3, index 8 / 3 = 2.
                int index = (oldInnerSize * dpApps.PageIndex) / dpApps.PageSize;
                if (this.Promotion != null)
                    Inner_LoadPromotion(this.Promotion, index, true);
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (dpApps.ItemCount <= 0)
                return;

            if (dpApps.PageIndex < 0)
            {               
                dpApps.PageIndex = 0;
            }
            else
            {
                // Wraps from the last page back to 0. For example, with 3 pages, index 2 becomes
                // 0.
                dpApps.PageIndex = (dpApps.PageIndex + 1) % dpApps.PageCount;
            }

            // Animates only when the page actually changed, and never starts a second transition
            // while one is running.
            if (_prevIndex != dpApps.PageIndex)
            {
                _prevIndex = dpApps.PageIndex;
                if (!trFeatureContent.IsTransitioning)
                    trFeatureContent.BeginTransition();
            }

            // If the pager also raises PageIndexChanged for this change, that handler fills the
            // page too. The session counter then keeps only the items of the latest fill.
            Inner_LoadPromotion(this.Promotion, dpApps.PageIndex);
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (dpApps.ItemCount <= 0)
                return;

            if (dpApps.PageIndex < 0)
            {
                dpApps.PageIndex = 0;
            }
            else
            {
                if (dpApps.PageIndex == 0)
                {
                    // Going back from the first page wraps to the last page.
                    dpApps.PageIndex = dpApps.PageCount - 1;
                }
                else
                {
                    dpApps.PageIndex--;
                }
            }

            if (_prevIndex != dpApps.PageIndex)
            {
                _prevIndex = dpApps.PageIndex;
                if (!trFeatureContent.IsTransitioning)
                    trFeatureContent.BeginTransition();
            }

            Inner_LoadPromotion(this.Promotion, dpApps.PageIndex);
        }

        private void btnSeeAll_Click(object sender, RoutedEventArgs e)
        {
            return;
        }

        private void dpApps_PageIndexChanged(object sender, Telerik.Windows.Controls.PageIndexChangedEventArgs e)
        {
            // There is nothing to page through until a promotion with a product list is set.
            if (this.Promotion == null || this.Promotion.ProductList == null)
                return;

            if (e.NewPageIndex < 0 || e.NewPageIndex >= this.Promotion.ProductList.Count)
                return;

            if (_prevIndex != dpApps.PageIndex)
            {
                _prevIndex = dpApps.PageIndex;
                if (!trFeatureContent.IsTransitioning)
                    trFeatureContent.BeginTransition();
            }

            Inner_LoadPromotion(this.Promotion, dpApps.PageIndex);
        }

        private void btnPromo_Click(object sender, RoutedEventArgs e)
        {
            return;
        }

        private void OnProductSelected(ProductClickEventArgs e)
        {
            // Raised for clicked promotional products that are not web links.
            if (ProductSelected != null)
                ProductSelected(this, e);
        }
    }
}

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Collections;
using Belrezo.Common.Objects;
using Telerik.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// Interaction logic for FeaturedViewer_Icons.xaml
    /// </summary>
    public partial class FeaturedViewer_Icons : AVUserControlBase
    {
        #region Constants

        /// <summary>
        /// width of the image to be displayed in pixels
        /// </summary>
        private const int IMAGE_WIDTH = 210;

        /// <summary>
        /// height of the image to be displayed in pixels
        /// </summary>
        private const int IMAGE_HEIGHT = 134;

        #endregion

        #region Class Member Variables

        // we use a session ID to keep track of when we start a new Promotion/Page load
        // so we don't overwrite (and thus jumble) the images we're loading from a separate thread
        private int _sessionId;
        /// <summary>
        /// -1 means no page has been shown yet, so the first real page change always starts a
        /// transition.
        /// </summary>
        private int _prevIndex = -1;

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty PromotionProperty =
            DependencyProperty.Register("Promotion", typeof (Promotion), typeof (FeaturedViewer_Icons));

        #endregion

        #region EVENTS

        public delegate void ProductSelectedEventHandler(object sender, ProductClickEventArgs e);

        public event ProductSelectedEventHandler ProductSelected;

        public delegate void LoadPromotionEventHandler(object sender, PromotionEventArgs e);

        public event LoadPromotionEventHandler LoadPromotion;

        #endregion

        #region Properties

        public Promotion Promotion
        {
            get { return (Promotion) GetValue(PromotionProperty); }
            // This logic runs only through the CLR setter; a binding or a direct SetValue updates
            // the property without reloading.
            set
            {
                SetValue(PromotionProperty, value);

                // Cleared first so stale icons never remain under the "No Apps Found" message.
                icImages.Items.Clear();
                if (value == null || value.ProductList == null || value.ProductList.Count <= 0)
                {
                    ShowSpinner("No Apps Found", true);
                    return;
                }

                tbTitle.Text = value.PromotionTitle;
                Inner_LoadPromotion(value, 0, true);
            }
        }

        #endregion

        #region Constructors

        public FeaturedViewer_Icons()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handling Methods

        private void lnkRetry_Click(object sender, RoutedEventArgs e)
        {
            OnLoadPromotion(new PromotionEventArgs(Promotion));
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var prd = (sender as Border).DataContext as PromotionalProduct;
                if (prd == null)
                    return;

                PromotionalProductType t = prd.PromotionalProductTypeId;
                // ScoutVideo items open their URL in the browser; every other type is raised as
                // ProductSelected.
                switch (t)
                {
                    case PromotionalProductType.ScoutVideo:
                        OpenPromotionUrl(prd.URL);
                        break;
                    default:
                        OnProductSelected(new ProductClickEventArgs(prd));
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// When the UserControl gets larger or smaller (user resized window) - reset the 
        /// PageSize of the Pagination control, increasing or decreasing the number of 
        /// items to display appropriately.  Also, maintain the "feel" (like if we're on page 10
        /// or 5 or whatever, and the window changes size such that we can show less items
        /// per page, we reset the page to show whatever is near where we used to be
        /// </summary>
        private void AVUserControlBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Two rows of 210 px icons per page: a 700 px width gives (700 - 48) / 210 = 3
            // columns, so 6 items. Widths under 258 px give 0 columns, hence the minimum of 2
            // below.
            int oldPageSize = dpApps.PageSize;

            // the "48" here is the margin/padding for the control in which the items are displayed
            dpApps.PageSize = e.NewSize.IsEmpty
                                  ? 2
                                  : (((int) ((e.NewSize.Width - 48)/(double) IMAGE_WIDTH))*2);
            if (dpApps.PageSize < 2)
            {
                dpApps.PageSize = 2;
            }

            // Keeps the first visible item on screen: page 4 of size 6 starts at item 24, and with
            // size 8 it becomes 24 / 8 = page 3, covering items 24-31.
            if (oldPageSize != dpApps.PageSize)
            {
                // we've changed the resolution, we have fewer/more items to display - 
                // compute new page index:
                int newPageIndex = (oldPageSize*dpApps.PageIndex)/dpApps.PageSize;
                if (Promotion != null)
                {
                    Inner_LoadPromotion(Promotion, newPageIndex, true);
                }
            }
        }

        /// <summary>
        /// handles the user pressing the "next" button to scroll thru multiple pages 
        /// of images to display
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (dpApps.ItemCount <= 0)
            {
                return;
            }

            if (dpApps.PageIndex < 0)
            {
                dpApps.PageIndex = 0;
            }
            else
            {
                // Wraps from the last page to the first, e.g. with 3 pages index 2 goes to 0.
                dpApps.PageIndex = (dpApps.PageIndex + 1)%dpApps.PageCount;
            }

            // Starts the transition only on a real page change and never while one is running.
            // _prevIndex keeps this handler and dpApps_PageIndexChanged from both starting it for
            // one change.
            if (_prevIndex != dpApps.PageIndex)
            {
                _prevIndex = dpApps.PageIndex;
                if (!trFeatureContent.IsTransitioning)
                {
                    trFeatureContent.BeginTransition();
                }
            }
            Inner_LoadPromotion(Promotion, dpApps.PageIndex);
        }

        /// <summary>
        /// handles the user pressing the "previous" button to scroll thru multiple pages
        /// of images to display
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (dpApps.ItemCount <= 0)
            {
                return;
            }

            if (dpApps.PageIndex < 0)
            {
                dpApps.PageIndex = 0;
            }
            else if (dpApps.PageIndex == 0)
            {
                // Wraps from the first page to the last.
                dpApps.PageIndex = dpApps.PageCount - 1;
            }
            else
            {
                dpApps.PageIndex -= 1;
            }

            if (_prevIndex != dpApps.PageIndex)
            {
                _prevIndex = dpApps.PageIndex;
                if (!trFeatureContent.IsTransitioning)
                {
                    trFeatureContent.BeginTransition();
                }
            }
            Inner_LoadPromotion(Promotion, dpApps.PageIndex);
        }

        private void btnSeeAll_Click(object sender, RoutedEventArgs e)
        {
            // Not supported, as the featured items are a cross-section of random categories
        }

        private void dpApps_PageIndexChanged(object sender, Telerik.Windows.Controls.PageIndexChangedEventArgs e)
        {
            if (Promotion == null || Promotion.ProductList == null)
            {
                return;
            }

            if (e.NewPageIndex < 0 || e.NewPageIndex >= Promotion.ProductList.Count)
            {
                return;
            }

            if (_prevIndex != dpApps.PageIndex)
            {
                _prevIndex = dpApps.PageIndex;
                if (!trFeatureContent.IsTransitioning)
                {
                    trFeatureContent.BeginTransition();
                }
            }
            Inner_LoadPromotion(Promotion, dpApps.PageIndex);
        }

        private void vwIcon_ProductClick(object sender, ProductClickEventArgs e)
        {
            var prd = e.Product as PromotionalProduct;
            if (prd == null)
                return;

            PromotionalProductType t = prd.PromotionalProductTypeId;
            switch (t)
            {
                case PromotionalProductType.ScoutVideo:
                    OpenPromotionUrl(prd.URL);
                    break;
                default:
                    OnProductSelected(e);
                    break;
            }
        }

        private void btnPromo_Click(object sender, RoutedEventArgs e)
        {
            // No View All page for these, sadly - they don't belong to a specific category
        }

        #endregion

        #region Methods

        /// <summary>
        /// opens a promotional web address in the default browser
        /// </summary>
        private static void OpenPromotionUrl(string url)
        {
            Uri uri;
            // Only absolute http or https addresses are opened. Anything else, including null or a
            // local path, is ignored, so Process.Start never runs a file or another scheme.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
        }

        public void SetError()
        {
            ShowSpinner("Oops...we could not load the requested apps.", true);
        }

        /// <summary>
        /// Swaps the content area for a message; the retry link raises LoadPromotion so the host
        /// can reload.
        /// </summary>
        public void ShowSpinner(string msg, bool bShowRetyLink)
        {
            spError.Visibility = Visibility.Visible;
            trFeatureContent.Visibility = Visibility.Hidden;

            tbRetry.Visibility = bShowRetyLink ? Visibility.Visible : Visibility.Collapsed;
            tbError.Text = msg;
        }

        public void HideSpinner()
        {
            spError.Visibility = Visibility.Hidden;
            trFeatureContent.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// simple wrapper that shows the given page of the promotion's products without
        /// rebinding the pager
        /// </summary>
        private void Inner_LoadPromotion(Promotion p, int pageIndex)
        {
            Inner_LoadPromotion(p, pageIndex, false);
        }

        /// <summary>
        /// Draws the page at dpApps.PageIndex; the pageIndex argument is used only when the pager
        /// is rebound.
        /// </summary>
        private void Inner_LoadPromotion(Promotion p, int pageIndex, bool rebindPager)
        {
            if (p == null || p.ProductList == null || p.ProductList.Count <= 0)
            {
                ShowSpinner("No Apps Found", true);
                return;
            }
            HideSpinner();

            if (dpApps.ItemCount != p.ProductList.Count || rebindPager)
            {
                // Zeroing ItemCount first forces the pager to reset even when the count is
                // unchanged.
                dpApps.ItemCount = 0;
                // The page arithmetic below needs a size of at least 1; 2 matches the resize
                // minimum.
                if (dpApps.PageSize < 1)
                {
                    dpApps.PageSize = 2;
                }
                dpApps.ItemCount = p.ProductList.Count;
                // Changing PageIndex raises dpApps_PageIndexChanged, which draws the page. If the
                // index already matches, no event comes, so the page is drawn directly and the 0
                // passed there is ignored. Either way this call returns without drawing twice.
                if (dpApps.PageIndex != pageIndex)
                {
                    dpApps.PageIndex = pageIndex;
                }
                else
                {
                    Inner_LoadPromotion(p, 0);
                }
                return;
            }

            icImages.Items.Clear();
            // Page 2 of size 6 covers items 12-17; with 15 products endIndex clamps to 15, so the
            // last page shows 3.
            int startIndex = dpApps.PageIndex*dpApps.PageSize;
            int endIndex = Math.Min((startIndex + dpApps.PageSize), p.ProductList.Count);

            // Started a new "page" of products to display - increase session ID so we don't
            // try to overwrite the previous ones being loaded
            _sessionId++;

            for (int i = startIndex; i < endIndex; i++)
            {
                Product curr = p.ProductList[i];
                // curr and sId are declared inside the loop, so each queued action keeps its own
                // item and session. The adds run later at Background priority, possibly after a
                // newer page has cleared icImages, so the session check drops them once _sessionId
                // has moved on.
                int sId = _sessionId;
                Dispatcher.BeginInvoke(((Action) (() =>
                                                      {
                                                          if (sId == _sessionId)
                                                          {
                                                              icImages.Items.Add(curr);
                                                          }
                                                      })),
                                       System.Windows.Threading.DispatcherPriority.Background, new object[0]);
                    // queue up the action in a dispatcher so the GUI can make itself more responsive (allow the user to scroll around while the images are loading)
            }
        }

        // event raisers:

        private void OnProductSelected(ProductClickEventArgs e)
        {
            if (ProductSelected != null)
            {
                ProductSelected(this, e);
            }
        }

        protected virtual void OnLoadPromotion(PromotionEventArgs e)
        {
            if (LoadPromotion != null)
            {
                LoadPromotion(this, e);
            }
        }

        #endregion
    }
}

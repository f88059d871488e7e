using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Belrezo.AvenueClient.Base;
using System.Diagnostics;
using System.Collections.Generic;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.Controls.Utils;
using System.Windows.Media.Effects;
using System.Timers;
using Belrezo.Common.Search;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class FeaturedViewer_Large : AVUserControlBase, IDisposable
    {
        public delegate void ProductSelectedEventHandler(object sender, ProductClickEventArgs e);
        public delegate void LoadPromotionEventHandler(object sender, PromotionEventArgs e);

        public event ProductSelectedEventHandler ProductSelected;
        public event LoadPromotionEventHandler LoadPromotion;
        private const int PAGE_SIZE = 5;

        public static readonly DependencyProperty PromotionProperty =
            DependencyProperty.Register("Promotion", typeof(Promotion), typeof(FeaturedViewer_Large));
        public Promotion Promotion
        {
            get { return (Promotion)GetValue(PromotionProperty); }
            // This setter runs only when the CLR property is assigned. A binding or a direct
            // SetValue on PromotionProperty changes the value without reloading the carousel.
            set
            {
                SetValue(PromotionProperty, value);

                // Cleared first so that a null or empty promotion leaves no old previews behind
                // the spinner.
                icPreview.Items.Clear();

                // Rotation is halted during the reload and is restarted below only when there are
                // products to show.
                if (_featureTimer != null && _featureTimer.Enabled)
                {
                    _featureTimer.Stop();
                }

                if (value == null || value.ProductList == null || value.ProductList.Count <= 0)
                {
                    ShowSpinner("No Apps Found", true);
                    return;
                }

                // Reorders Promotion.ProductList in place, putting the first product at index
                // Count / 2. The start index Count / 2 - 2 below then makes that slot the preview
                // center. For example, 7 products give start 1 and center 3. This holds for four
                // or more products.
                OrderPromotions();

                //When a promotion is set it should start off with the second and start up swaying left<-->right<-->left
                Inner_LoadPromotion(value, Math.Max(0, (value.ProductList.Count / 2) - 2));

                // Resumes only when the pointer is outside the control; otherwise Grid_MouseLeave
                // restarts rotation.
                if (_featureTimer != null && !_featureTimer.Enabled && !gridRoot.IsMouseOver)
                {
                    _featureTimer.Start();
                }
            }
        }

        /// <summary>
        /// Reorders the product list so the first product sits in the center and the rest alternate right and left of it
        /// </summary>
        private void OrderPromotions()
        {
            // This is the list inside the current Promotion, so anyone holding it sees the new
            // order. Setting the same Promotion twice reorders it twice.
            List<PromotionalProduct> pList = Promotion.ProductList;

            PromotionalProduct[] newOrdering = new PromotionalProduct[pList.Count];
            
            // With five products p0..p4, center is 2 and the result is p4, p2, p0, p1, p3. With
            // four products the result is p3, p2, p0, p1. Each slot receives exactly one product.
            int center = pList.Count / 2;
            newOrdering[center] = pList[0];
            int idx = 1;
            for (int i = 1; i <= center; ++i)
            {
                // With an even count the right side runs out first, so this check skips the slot
                // past the end.
                if (center + i < pList.Count)
                {
                    newOrdering[center + i] = pList[idx++];
                }

                if (center - i >= 0)
                {
                    newOrdering[center - i] = pList[idx++];
                }
            }

            pList.Clear();
            pList.AddRange(newOrdering);
        }

        /// <summary>
        /// Rotation
        /// </summary>
        private Timer _featureTimer;

        /// <summary>
        /// since we are loading the full product list into icPreview (which starts with 5 slott)
        /// we can just use this as the center element (i.e. currently selected element)
        /// </summary>
        private int _currIndex;

        private PanelLayoutAnimator _panelAnimator;

        /// <summary>
        /// Constructor
        /// </summary>
        public FeaturedViewer_Large()
        {
            InitializeComponent();

            // Uses a 10 000 ms interval. System.Timers.Timer raises Elapsed on a thread-pool
            // thread, not the UI thread.
            _featureTimer = new Timer(10 * 1000);
            _featureTimer.Elapsed += new ElapsedEventHandler(FeatureTimer_Elapsed);
        }

        /// <summary>
        /// Dispose anything that should be
        /// </summary>
        public void Dispose()
        {
            // A second call finds the timer null and does nothing. Loaded creates a new timer if
            // the control comes back.
            if (_featureTimer != null)
            {
                _featureTimer.Stop();
                _featureTimer.Dispose();
                _featureTimer = null;
            }
        }

        /// <summary>
        /// When the rotation timer elapses, we need to move forward one and restart the timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FeatureTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping here keeps ticks from queuing while the scroll waits for the dispatcher.
            // Restarting after the scroll makes the ten seconds count from each move.
            if (_featureTimer != null && _featureTimer.Enabled)
            {
                _featureTimer.Stop();
            }

            // icPreview and _currIndex may only be touched on the dispatcher thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ScrollItemsBy(1);

                if (_featureTimer != null && !_featureTimer.Enabled)
                {
                    _featureTimer.Start();
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Events to handle the rotation timer
        /// </summary>
        private void AVUserControlBase_Loaded(object sender, RoutedEventArgs e)
        {
            // create our panel animator object
            _panelAnimator = new PanelLayoutAnimator(UIHelpers.GetItemsPanel(icPreview));

            // Unloaded disposes and nulls the timer, so a control that is loaded again needs a new
            // one.
            if (_featureTimer == null)
            {
                _featureTimer = new Timer(10 * 1000);
                _featureTimer.Elapsed += new ElapsedEventHandler(FeatureTimer_Elapsed);
            }

            // Rotation starts only when there are products and the pointer is not already over the
            // control.
            if (!gridRoot.IsMouseOver && Promotion != null && Promotion.ProductList != null && Promotion.ProductList.Count > 0)
            {
                _featureTimer.Start();
            }

            //Show side-bar stuff
            PromotionParameter param = new PromotionParameter();
            // The side bar loads community promotions separately from the featured list.
            param.PromoTypeList.Add(Belrezo.Common.Collections.PromotionType.Community);
            fvSideBar.LoadPromotions(param);
        }

        private void AVUserControlBase_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        #region Promotion Loading Logic

        /// <summary>
        /// Loads a promotion and preview the first one
        /// </summary>
        /// <param name="p"></param>
        private void Inner_LoadPromotion(Promotion p)
        {
            Inner_LoadPromotion(p, 0);
        }

        /// <summary>
        /// Called by the Promotion setter
        /// </summary>
        /// <param name="p"></param>
        /// <param name="startIndex">The first item shown in the preview; the item two places after it
        /// becomes the center element.</param>
        private void Inner_LoadPromotion(Promotion p, int startIndex)
        {        
            // This is queued at Background priority, so the preview is built after the setter
            // returns. _currIndex keeps its old value until then.
            this.Dispatcher.BeginInvoke(new Action(() => 
            { 
                if (p == null || p.ProductList == null || p.ProductList.Count <= 0)
                {
                    ShowSpinner("No Apps Found", true);
                    return;
                }

                tbFeatureTitle.Text = p.PromotionTitle;

                spSpinner.Visibility = Visibility.Hidden;
                gridContent.Visibility = Visibility.Visible;

                //Setup preview paging
                int minCycleIndex = Math.Max(startIndex, 0);
                // Slot 2 of the preview window is the center. For example, start 1 with 7 products
                // gives center 3.
                int center = (minCycleIndex + 2) % p.ProductList.Count; //2 is center
               
                _currIndex = center;
        
                icPreview.Items.Clear();
                // Fills PAGE_SIZE + 1 = 6 slots with products start through start+5, wrapping by
                // modulo. A list shorter than six repeats products in the window. ScrollItemsBy
                // depends on this six-slot layout with the center at slot 2.
                for (int i = minCycleIndex; i < minCycleIndex + PAGE_SIZE + 1; ++i)
                {
                    icPreview.Items.Add(p.ProductList[i % p.ProductList.Count]);
                }

                ViewPromotion(p.ProductList[center]);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Main method for configuring the appearance and content of the mainly control
        /// </summary>
        /// <param name="p"></param>
        private void ViewPromotion(PromotionalProduct p)
        {
            // A null product blanks every text and detaches the image and button from any product.
            if (p == null)
            {
                tbPromoTitle.Text = string.Empty;
                tbPromoTitle.ToolTip = string.Empty;
                tbPromoSubTitle.Text = string.Empty;
                tbPromoSubTitle.ToolTip = string.Empty;
                tbProductTitle.Text = string.Empty;
                tbProductTitle.ToolTip = string.Empty;
                tbProductDescription.Text = string.Empty;
                imgProd.Source = null;
                imgProd.DataContext = null;
                btnGet.DataContext = null;

                return;
            }

            tbPromoTitle.Text = p.PromotionTitle;
            tbPromoTitle.ToolTip = p.PromotionTitle;
            tbPromoSubTitle.Text = p.PromotionSubtitle;
            tbPromoSubTitle.ToolTip = p.PromotionSubtitle;
            tbProductTitle.Text = p.ProductTitle;
            tbProductTitle.ToolTip = p.ProductTitle;
            tbProductDescription.Text = p.ProductDescription;
            // Prefers the large banner and falls back to the large icon when the banner path is
            // null or empty.
            ImageAsyncHelper.SetSourceUri(imgProd, new Uri(string.IsNullOrEmpty(p.BannerPathLarge) ? p.IconPathLarge : p.BannerPathLarge, UriKind.RelativeOrAbsolute));

            // PerformProductSelection opens a web page for ProductPage items, so the button reads
            // VIEW DETAILS instead of GET IT TODAY!.
            if (p.PromotionalProductTypeId == Belrezo.Common.Collections.PromotionalProductType.ProductPage)
            {
                tbGetItNow.Text = "VIEW ";
                tbGetItNow2.Text = "DETAILS";
            }
            else
            {
                tbGetItNow.Text = "GET IT ";
                tbGetItNow2.Text = "TODAY!";
            }

            // The image and button click handlers read the product to act on from these
            // DataContexts.
            imgProd.DataContext = p;
            btnGet.DataContext = p;
        }

        /// <summary>
        /// Hides the display area and shows the spinner with the text and optionally a reload link.
        /// </summary>
        /// <param name="msgText"></param>
        /// <param name="bShowReloadLink"></param>
        public void ShowSpinner(string msgText, bool bShowReloadLink)
        {
            spSpinner.Visibility = Visibility.Visible;
            // Hidden keeps each panel's layout space in the shared cell, so switching between
            // spinner and content does not resize the control.
            gridContent.Visibility = Visibility.Hidden;

            tbRetry.Visibility = bShowReloadLink ? Visibility.Visible : Visibility.Collapsed;
            tbLoader.Text = msgText;
        }

        /// <summary>
        /// Hides the display area and shows the spinner with error message for failure
        /// and reload link.
        /// </summary>
        public void SetError()
        {
            ShowSpinner("Oops...we could not load the requested apps.", true);
        }

        /// <summary>
        /// Hides the spinner
        /// </summary>
        public void HideSpinner()
        {
            spSpinner.Visibility = Visibility.Hidden;
            gridContent.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Scrolls the icPreview ItemsControl and makes the right call for updating the main content
        /// of this control.
        /// </summary>
        /// <param name="move">Negative move=scroll left.  Positive move = scroll right</param>
        public void ScrollItemsBy(int move)
        {
            // Work is queued at Background priority, so callers on any thread can use this method,
            // and queued calls run in order.
            this.Dispatcher.BeginInvoke(new Action( () => 
                { 
            // An empty preview means a reload is queued and will rebuild the window itself.
            if (Promotion == null || Promotion.ProductList == null || Promotion.ProductList.Count <= 0 || icPreview.Items.Count == 0)
            {
                return;
            }

            // Keeps indexing in range if the list changed size before the preview was rebuilt.
            if (_currIndex < 0 || _currIndex >= Promotion.ProductList.Count)
            {
                _currIndex = 0;
            }
            
            // icPreview always holds six products, _currIndex-2 through _currIndex+3 wrapped, with
            // _currIndex at slot 2. Each step adds at one end and removes at the other, so the
            // count stays six.
            if (move < 0)
            {
                for (int i = 1; i <= Math.Abs(move); ++i)
                {
                    // Step i inserts _currIndex-2-i at the left. With 7 products, _currIndex 1 and
                    // move -1, index 5 is inserted and the center becomes 0.
                    int rightMostElementIdx = _currIndex - 2 - i;
                    // This is a loop rather than a single addition, so large moves still wrap into
                    // range.
                    while (rightMostElementIdx < 0)
                    {
                        rightMostElementIdx += Promotion.ProductList.Count;
                    }

                    icPreview.Items.Insert(0, Promotion.ProductList[rightMostElementIdx]);
                    icPreview.Items.RemoveAt(icPreview.Items.Count - 1);
                }

                _currIndex += move;
                while (_currIndex < 0)
                {
                    _currIndex += Promotion.ProductList.Count;
                }
            }
            else
            {
                // A move of 0 skips the loop and only re-shows the current product. Step i appends
                // _currIndex+3+i. With 7 products, _currIndex 5 and move 1, index 2 is appended
                // and the center becomes 6.
                for (int i = 1; i <= move; ++i)
                {
                    icPreview.Items.RemoveAt(0);
                    icPreview.Items.Add(Promotion.ProductList[(_currIndex + i + 3) % Promotion.ProductList.Count]);
                }

                _currIndex = (_currIndex + move) % Promotion.ProductList.Count;
            }

                ViewPromotion(Promotion.ProductList[_currIndex]);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Inner border element click/tap
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bBackground_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PromotionalProduct product = (sender as Border).DataContext as PromotionalProduct;
            if (product == null)
            {
                return;
            }

            int pIdx = Promotion.ProductList.IndexOf(product);
            if (pIdx < 0 || pIdx >= Promotion.ProductList.Count)
            {
                return;
            }

            // Clicking the centered product acts on it. Every click also scrolls the clicked item
            // to the center.
            if (pIdx == _currIndex)
            {
                PerformProductSelection(product);
            }

            // Clicking slot 4 moves by 2, slot 0 by -2, and slot 5 by 3.
            int pageIdx = icPreview.Items.IndexOf(product);
            int move = pageIdx - 2; //2 because that is the center when we are showing 5 items, starting at 0
            ScrollItemsBy(move);
        }

        /// <summary>
        /// Inner item's image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgProd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PerformProductSelection((sender as System.Windows.Controls.Image).DataContext as PromotionalProduct);
        }

        /// <summary>
        /// Featured inner item's get button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGet_Click(object sender, RoutedEventArgs e)
        {
            PerformProductSelection((sender as System.Windows.Controls.Button).DataContext as PromotionalProduct);
        }

        /// <summary>
        /// This method handles clicking on a product and launching whatever is necessary.
        /// </summary>
        /// <param name="p"></param>
        private void PerformProductSelection(PromotionalProduct p)
        {
            if (p == null)
            {
                return;
            }

            // A ProductPage item opens its URL in the default browser. Only absolute http or https
            // URLs are started; any other value does nothing.
            if (p.PromotionalProductTypeId == Belrezo.Common.Collections.PromotionalProductType.ProductPage)
            {
                Uri productUri;
                if (Uri.TryCreate(p.URL, UriKind.Absolute, out productUri) &&
                    (productUri.Scheme == Uri.UriSchemeHttp || productUri.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(productUri.AbsoluteUri);
                }
            }
            else
            {
                // Other product types go to the host through ProductSelected.
                OnProductSelected(new ProductClickEventArgs(p));
            }
        }    

        /// <summary>
        /// Clicking on the reload product link on the failed load promotion screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lnkRetry_Click(object sender, RoutedEventArgs e)
        {
            //Remove error overlay
            ShowSpinner("Loading...", false);

            //raise the event to load the promotions
            OnLoadPromotion(new PromotionEventArgs(Promotion));
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            ScrollItemsBy(1);
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            ScrollItemsBy(-1);
        }
        #endregion

        #region MouseOver rotation start/stop
        /// <summary>
        /// Hovering pauses rotation, and leaving resumes it.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_featureTimer != null && _featureTimer.Enabled)
            {
                _featureTimer.Stop();
            }
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_featureTimer != null && !_featureTimer.Enabled)
            {
                _featureTimer.Start();
            }
        }
        #endregion

        #region Event Handler Event Raisers/Hookups
        /// <summary>
        /// Rebubbles event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleProductSelected(object sender, ProductClickEventArgs e)
        {
            if (ProductSelected != null)
            {
                ProductSelected(sender, e);
            }
        }

        
        /// <summary>
        /// Event raiser
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnProductSelected(ProductClickEventArgs e)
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

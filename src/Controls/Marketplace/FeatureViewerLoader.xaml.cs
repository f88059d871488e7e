/*
 * Loads a set of promotions in the background and shows each one as a large, small or icon-style
 * featured panel. LoadPromotions remembers the parameters, shows a loading message and starts a
 * ProductLoader_Promotions. Its completion handler builds the panels, or shows an error or empty
 * message. Product clicks from any panel are passed on through ProductClick, and the retry link
 * reloads with the last parameters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Belrezo.Common;
using Belrezo.AvenueClient.AppServices;
using Belrezo.Common.Search;
using Belrezo.Common.Objects;
using Belrezo.Common.Collections;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.Controls;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class FeatureViewerLoader : AVUserControlBase
    {
        /// <summary>
        /// Kept so the retry link can repeat the last request; null until LoadPromotions is first
        /// called.
        /// </summary>
        private PromotionParameter _currentPromotionParam = null;
        public delegate void ProductClickEventHandler(object sender, ProductClickEventArgs e);
        public event ProductClickEventHandler ProductClick;

        public FeatureViewerLoader()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the failure text with the retry link visible.
        /// </summary>
        public void SetError()
        {
            ShowSpinner("Oops...we could not load the requested apps.", true);
        }

        /// <summary>
        /// The spinner and the promotion list take turns: showing the message collapses the list,
        /// and HideSpinner reverses this.
        /// </summary>
        public void ShowSpinner(string msg, bool bShowRetyLink)
        {
            this.spSpinner.Visibility = System.Windows.Visibility.Visible;
            this.icPromotions.Visibility = System.Windows.Visibility.Collapsed;
            if (!bShowRetyLink)
            {
                this.tbRetry.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.tbRetry.Visibility = System.Windows.Visibility.Visible;
            }
            tbLoader.Text = msg;
        }

        public void HideSpinner()
        {
            this.spSpinner.Visibility = System.Windows.Visibility.Collapsed;
            this.icPromotions.Visibility = System.Windows.Visibility.Visible;
        }

        public void ClearPromotions()
        {
            this.icPromotions.Items.Clear();
        }

        public bool LoadPromotions(PromotionParameter p)
        {
            // Stored before the try, so a retry is possible even when starting the loader fails.
            _currentPromotionParam = p;

            try
            {
                ShowSpinner("Loading...", false);

                ProductLoader_Promotions loader = new ProductLoader_Promotions();
                loader.Proxy = CurrentApp.ProxyClient;
                loader.PromotionParams = p;
                loader.ProductLoadComplete += new ProductLoader_Promotions.ProductLoadCompleteEventHandler(PromotionsProductLoad_Complete);
                // Existing panels are left in place and new ones are appended, so callers that
                // want a fresh list call ClearPromotions first.
                loader.DoWorkAsync();
            }
            catch
            {
                SetError();
                return false;
            }

            return true;
        }

        void PromotionsProductLoad_Complete(object sender, EventArgs e)
        {

            try
            {
                ProductLoader_Promotions loader = sender as ProductLoader_Promotions;

                // A null loader here, or a null OutPromotions below, throws and ends in the catch
                // block with the same error message.
                if (!loader.OutSuccess)
                {
                    SetError();
                    return;
                }

                // Panels are added only when at least one promotion came back; otherwise the empty
                // message with the retry link is shown.
                if (loader.OutPromotions.Count > 0)
                {
                    HideSpinner();

                    foreach (Promotion p in loader.OutPromotions)
                    {
                        // Promotions of any other type are skipped without a panel.
                        if (p.PromotionTypeId == PromotionType.LargeView)
                        {
                            FeaturedViewer_Large c = new FeaturedViewer_Large();
                            c.Promotion = p;
                            // Each panel gets 5 units of space above and below it.
                            c.Margin = new Thickness(0, 5, 0, 5);
                            c.ProductSelected += new FeaturedViewer_Large.ProductSelectedEventHandler(HandleProductSelected);
                            this.icPromotions.Items.Add(c);
                        }
                        else if (p.PromotionTypeId == PromotionType.SmallView)
                        {
                            FeaturedViewer_Small c = new FeaturedViewer_Small();
                            c.Promotion = p;
                            c.Margin = new Thickness(0, 5, 0, 5);
                            c.ProductSelected += new FeaturedViewer_Small.ProductSelectedEventHandler(HandleProductSelected);
                            this.icPromotions.Items.Add(c);
                        }
                        else if (p.PromotionTypeId == PromotionType.AppIcons)
                        {
                            FeaturedViewer_Icons c = new FeaturedViewer_Icons();
                            c.Promotion = p;
                            c.Margin = new Thickness(0, 5, 0, 5);
                            c.ProductSelected += new FeaturedViewer_Icons.ProductSelectedEventHandler(HandleProductSelected);
                            this.icPromotions.Items.Add(c);
                        }
                    }
                }
                else
                {
                    ShowSpinner("No Apps Found", true);
                }
            }
            catch
            {
                SetError();
            }
        }

        /// <summary>
        /// The panel that raised the click is passed on as the sender, not this control.
        /// </summary>
        void HandleProductSelected(object sender, ProductClickEventArgs e)
        {
            OnProductClick(sender, e);
        }

        private void OnProductClick(object sender, ProductClickEventArgs e)
        {
            if (ProductClick != null)
            {
                ProductClick(sender, e);
            }
        }

        private void lnkRetry_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Does nothing before the first LoadPromotions call.
            if (_currentPromotionParam != null)
            {
                LoadPromotions(_currentPromotionParam);
            }
        }

    }
}

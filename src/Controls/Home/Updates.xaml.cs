/*
 * Fills a home page's two quick-link lists (recently used and recently downloaded) and its
 * favourites list, and passes clicks from them on as its own three events for a host to handle.
 * App clicks become a minimal Product, while view-all and browse-store requests pass through
 * unchanged with the original sender. ReloadRecentApps refreshes only the two quick-link lists and
 * leaves favourites as they were.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Controls.Utils;
using Belrezo.AvenueClient.Base;
using Comm = Belrezo.Common;
using Belrezo.Common.Objects;
using Belrezo.Common.Collections;
using Belrezo.Common.Search;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.Controls.Apps;

namespace Belrezo.AvenueClient.Controls.Home
{
    public partial class Updates : AVPageBase
    {
        #region Events
        public delegate void ProductSelectedEventHandler(object sender, ProductClickEventArgs e);
        /// <summary>
        /// Raised with the child viewer as sender, not this page, because OnProductSelected passes
        /// the original sender through.
        /// </summary>
        public event ProductSelectedEventHandler ProductSelected;

        public delegate void ViewAllInstalledAppsEventHandler(object sender, EventArgs e);
        public event ViewAllInstalledAppsEventHandler ViewAllInstalledApps;

        public delegate void BrowseStoreEventHandler(object sender, EventArgs e);
        public event BrowseStoreEventHandler BrowseStore;
        #endregion


        public Updates()
        {
            InitializeComponent();
        }
     
        private void AVPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Recently used and recently downloaded are separate QuickLinksMode values, so each
            // viewer loads its own list.
            qlRecentlyUsed.LoadApps(QuickLinksMode.RecentlyUsed);
            qlRecentlyDownloaded.LoadApps(QuickLinksMode.RecentlyDownloaded);
            myFavorties.LoadApps();
        }

        /// <summary>
        /// Favourites are not reloaded here; only the page's load handler fills them.
        /// </summary>
        public void ReloadRecentApps()
        {
            qlRecentlyUsed.LoadApps(QuickLinksMode.RecentlyUsed);
            qlRecentlyDownloaded.LoadApps(QuickLinksMode.RecentlyDownloaded);
        }

        /// <summary>
        /// Both quick-link viewers and the favourites viewer send their clicks here. They report an
        /// installed app, which only knows the product's id, name and description.
        /// </summary>
        private void HandleProductClick(object sender, AppClickEventArgs e)
        {
            // Only ProductId, Name and Description are copied, so every other Product field keeps
            // its default and subscribers get no more than these three values.
            OnProductSelected(sender, new ProductClickEventArgs(new Product() { ProductId = e.App.ProductId, Name = e.App.Name, Description = e.App.Description }));
        }

        private void MyFavorites_ViewAll(object sender, EventArgs e)
        {
            OnViewAllInstalledApps(sender, e);
        }

        private void MyFavorites_BrowseStore(object sender, EventArgs e)
        {
            OnBrowseStore(sender, e);
        }

        /// <summary>
        /// The three On* methods share one pattern: raise the event only when something subscribed,
        /// passing sender and args through untouched.
        /// </summary>
        protected virtual void OnProductSelected(object sender, ProductClickEventArgs e)
        {
            // Invoking an event with no subscribers would throw a NullReferenceException, hence
            // the check.
            if (ProductSelected != null)
            {
                ProductSelected(sender, e);
            }
        }

        protected virtual void OnViewAllInstalledApps(object sender, EventArgs e)
        {
            if (ViewAllInstalledApps != null)
            {
                ViewAllInstalledApps(sender, e);
            }
        }

        protected virtual void OnBrowseStore(object sender, EventArgs e)
        {
            if (BrowseStore != null)
            {
                BrowseStore(sender, e);
            }
        }

        private void AVPageBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }

    public class HyperLinkItem
    {
        public string LinkText;
        public string LinkContext;
    }
}

/*
 * Shows a paged, searchable list of the user's downloaded apps and lets the user open one of them.
 * LoadApps starts a DownloadHistoryLoader with the search text, page and page size.
 * AppLoad_Complete then fills the item list, updates the pager and header, and shows or hides the
 * status spinner. Turning a page in the pager calls LoadApps again without rebinding the pager.
 * Clicking a product loads its full record with a ProductLoader and raises ProductSelected with
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using Belrezo.Common.Objects;
using Telerik.Windows.Controls;
using Belrezo.Common;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Collections;
using Belrezo.AvenueClient.Controls.Spinners;
using Belrezo.AvenueClient.Base;
using PageIndexChangedEventArgs = Belrezo.AvenueClient.EventHandlers.PageIndexChangedEventArgs;

namespace Belrezo.AvenueClient.Controls.Apps
{
    public partial class DownloadHistoryViewer : AVPageBase
    {

        #region Event Declarations

        public delegate void PageIndexChangedEventHandler(object sender, PageIndexChangedEventArgs e);
        public event PageIndexChangedEventHandler PageIndexChanged;

        public delegate void SortEventHandler(object sender, ClientDownloadSortEventArgs e);
        public event SortEventHandler Sort;

        public delegate void ViewChangedEventHandler(object sender, ViewChangedEventArgs e);
        public event ViewChangedEventHandler ViewChanged;

        public delegate void ProductSelectedEventHandler(object sender, ProductClickEventArgs e);
        public event ProductSelectedEventHandler ProductSelected;

        public delegate void CategoryTitleSetEventHandler(object sender, TitleSetEventArgs e);
        public event CategoryTitleSetEventHandler CategoryTitleSet;

        #endregion Event Declarations

        #region Private Fields

        /// <summary>
        /// Counts list refreshes; queued item inserts compare their captured value against it so
        /// that only the latest refresh adds items.
        /// </summary>
        private int _sessionId;
        private string _searchText;
        /// <summary>
        /// Inner_LoadApps uses this field directly rather than the lazy Products getter, so it
        /// relies on the constructor having set it.
        /// </summary>
        private ObservableCollection<DownloadedApp> _products;

        #endregion Private Fields

        #region Public Properties

        public ObservableCollection<DownloadedApp> Products
        {
            get
            {
                if (_products == null)
                {
                    _products = new ObservableCollection<DownloadedApp>();
                }
                return _products;
            }
            set { _products = value; }
        }

        /// <summary>
        /// Maps straight onto the pager; LoadApps sends this value as the records-per-page count.
        /// </summary>
        public int ItemsPerPage
        {
            get
            {
                return dpMain.PageSize;
            }
            set
            {
                dpMain.PageSize = value;
            }
        }

        public int SelectedPageIndex
        {
            get
            {
                return dpMain.PageIndex;
            }
            set
            {
                dpMain.PageIndex = value;
            }
        }

        #endregion Public Properties

        #region Constructor and Initialization

        public DownloadHistoryViewer()
        {
            InitializeComponent();
            Products = new ObservableCollection<DownloadedApp>();
        }

        #endregion Constructor and Initialization

        #region Control Visibility

        public void ShowSpinner(string message, bool bShowSpinner)
        {
            loaderStatus.Show(message, bShowSpinner);
            this.icIconView.Visibility = Visibility.Hidden;
        }

        public void HideSpinner()
        {
            loaderStatus.Hide();
            this.icIconView.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion Control Visibility

        #region App Loader

        void Inner_LoadApps(List<DownloadedApp> apps)
        {
            // Clearing first means a null list leaves no products behind.
            this._products.Clear();

            if (apps == null)
            {
                return;
            }

            foreach(DownloadedApp a in apps)
            {
                // When only runnable software is shown, the incompatibility icon is turned off.
                // Otherwise each app is checked, and incompatible ones get the icon plus the text
                // explaining why.
                if (!CurrentApp.ClientSettings.ShowRunnableSoftwareOnly)
                {
                    if (!CurrentApp.CheckCompatibility(a.Product))
                    {
                        a.Product.IncompatibleString = CurrentApp.IncompatibilityString(a.Product);
                        a.Product.ShowIncompatibilityIcon = true;
                    }
                    else
                    {
                        a.Product.ShowIncompatibilityIcon = false;
                    }
                }
                else
                {
                    a.Product.ShowIncompatibilityIcon = false;
                }

                this._products.Add(a);
            }

            // Starting a new refresh invalidates any inserts still queued from an earlier one.
            _sessionId++;
            icIconView.Items.Clear();
            
            foreach (DownloadedApp c in Products)
            {
                // Create a copy of the app for the closure
                DownloadedApp copy = c;

                // UI Virtualization - only insert a part of the items at a time
                int sId = _sessionId;

                // Each item is added in its own Background-priority dispatcher call so the UI
                // stays responsive while a long list fills. For example, a refresh might queue 50
                // inserts with sId 3, and another refresh might raise _sessionId to 4 before they
                // run. Those stale inserts are then skipped, and only the new list appears.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (sId == _sessionId)
                    {
                        icIconView.Items.Add(copy);
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        public bool LoadApps(string searchText)
        {
            // Searches from the first page and sets the pager's item count from the result.
            return LoadApps(searchText, 0, true);
        }

        public bool LoadApps(string searchText, int pageIndex)
        {
            return LoadApps(searchText, pageIndex, true);
        }

        /// <summary>
        /// Returns true once the background load has started; whether the load itself succeeds is
        /// reported later in AppLoad_Complete. The bindPager flag travels on the loader and decides
        /// there whether the pager's item count is replaced.
        /// </summary>
        public bool LoadApps(string searchText, int pageIndex, bool bindPager)
        {
            ShowSpinner("Searching download history...", true);

            svMain.ScrollToTop();

            _searchText = searchText;

            this.Title = "Download History";

            OnCategoryTitleSet(new TitleSetEventArgs(this.Title));

            try
            {
                DownloadHistoryLoader loader = new DownloadHistoryLoader();
                loader.Proxy = CurrentApp.ProxyClient;
                loader.HardwareSettings = CurrentApp.ClientHardwareSettings;
                loader.ClientSettings = CurrentApp.ClientSettings;
                loader.DownloadParams.PageNumber = pageIndex;
                loader.DownloadParams.FilterName = _searchText;
                loader.DownloadParams.RecordsPerPage = this.ItemsPerPage;
                loader.BindPager = bindPager;
                // Each call creates a fresh loader, so every load that starts reports to
                // AppLoad_Complete.
                loader.AppLoadComplete += new DownloadHistoryLoader.AppLoadCompleteEventHandler(AppLoad_Complete);
                loader.DoWorkAsync();
            }
            catch
            {
                ShowSpinner("An error occurred while trying to retrieve Market Place information.", false);
                return false;
            }

            return true;
        }

        void AppLoad_Complete(object sender, EventArgs e)
        {
            long totalRecordCount = 0;

            try
            {
                // If the sender is not a DownloadHistoryLoader, loader is null and the next line
                // throws. The catch block then empties the list and shows an error.
                DownloadHistoryLoader loader = sender as DownloadHistoryLoader;

                totalRecordCount = loader.OutTotalDownloadCount;

                // On failure only the error message is shown, and the product list is not
                // refreshed.
                if (!loader.OutSuccess)
                {
                    this.loaderStatus.Show(loader.OutErrorMsg, false);
                    return;
                }

                Inner_LoadApps(loader.OutDownloads);

                // Page changes pass false here, so the total from the first load of a search stays
                // in the pager while the user pages.
                if (loader.BindPager)
                {
                    this.dpMain.ItemCount = (int)loader.OutTotalDownloadCount;
                }

                // The header count comes from the pager, so with BindPager false it shows the
                // total bound earlier.
                this.tbPageTop.Text = "Download History (" + this.dpMain.ItemCount.ToString() + ")";

                // A total of 0 keeps the status area visible with a hint instead of showing an
                // empty list.
                if (totalRecordCount > 0)
                {
                    HideSpinner();
                }
                else
                {
                    ShowSpinner("No apps found.  Either you have no downloads or try clearing your search.", false);
                }
            }
            catch
            {
                Inner_LoadApps(null);
                ShowSpinner("There was an error while trying to retrieve Market Place information.", false);
            }
        }

        #endregion ProductLoader

        #region DataPager Events

        private void dpMain_PageIndexChanged(object sender, global::Telerik.Windows.Controls.PageIndexChangedEventArgs e)
        {
            // If the load could not be started, this control's own PageIndexChanged is not raised.
            if (!LoadApps(_searchText, e.NewPageIndex, false))
            {
                // Do not fire the event
                return;
            }

            OnPageIndexChanged(new PageIndexChangedEventArgs(e.NewPageIndex, e.OldPageIndex));
        }

        #endregion

        #region Event Firing

        protected virtual void OnSort(ClientDownloadSortEventArgs e)
        {
            if (Sort != null)
            {
                Sort(this, e);
            }
        }

        protected virtual void OnPageIndexChanged(PageIndexChangedEventArgs e)
        {
            if (PageIndexChanged != null)
            {
                PageIndexChanged(this, e);
            }
        }

        protected virtual void OnViewChanged(ViewChangedEventArgs e)
        {
            if (ViewChanged != null)
            {
                ViewChanged(this, e);
            }
        }

        protected virtual void OnCategoryTitleSet(TitleSetEventArgs e)
        {
            if (CategoryTitleSet != null)
            {
                CategoryTitleSet(this, e);
            }
        }

        protected virtual void OnProductSelected(object sender, ProductClickEventArgs e)
        {
            if (ProductSelected != null)
            {
                ProductSelected(sender, e);
            }
        }

        #endregion Event Handling

        #region Product Events

        private void DownloadHistoryView_ProductClick(object sender, ProductClickEventArgs e)
        {
            try
            {
                // Initialize Product
                ShowSpinner("Loading product information...", true);
                ProductLoader loader = new ProductLoader();
                // Filters the product query to the clicked product's id, so the loader returns
                // that product's full record.
                loader.ProductParams.FilterProducts.Add(e.Product.ProductId);
                loader.Proxy = CurrentApp.ProxyClient;
                loader.ProductLoadComplete += new ProductLoader.ProductLoadCompleteEventHandler(ProductLoadComplete);
                loader.DoWorkAsync();
            }
            catch (Exception ex)
            {
                // Only failures while starting the loader land here; the load itself reports
                // through ProductLoadComplete.
                ShowMessageDialog("Download History Error", "An unexpected error occurred while trying to retrieve your product.  Error: " + ex.Message);
                HideSpinner();
            }
        }

        private void ProductLoadComplete(object sender, EventArgs e)
        {
            try
            {
                ProductLoader loader = sender as ProductLoader;

                if (!loader.OutSuccess)
                {
                    ShowMessageDialog("Download History Error", loader.OutErrorMsg);

                    return;
                }

                if (loader.OutProducts != null && loader.OutProducts.Count > 0)
                {
                    // Only the first returned product is used, and the ProductLoader, not this
                    // control, is passed on as the sender.
                    OnProductSelected(sender, new ProductClickEventArgs(loader.OutProducts[0]));
                }
            }
            catch (Exception ex)
            {
                ShowMessageDialog("Download History Error", "An unexpected error occurred while trying to retrieve your product.  Error: " + ex.Message);
            }
            finally
            {
                // Runs on success, failure and exception alike, so the spinner started in
                // DownloadHistoryView_ProductClick is removed in every case.
                HideSpinner();
            }
        }

        /// <summary>
        /// Lets the inner view show its own progress message in this control's status area.
        /// </summary>
        private void DownloadHistoryView_AsyncEventStart(object sender, MessageEventArgs e)
        {
            ShowSpinner(e.Message, true);
        }

        private void DownloadHistoryView_AsyncEventEnd(object sender, MessageEventArgs e)
        {
            HideSpinner();
        }
        #endregion
    }
}

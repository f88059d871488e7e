/*
 * Drives a marketplace page that lists products as icons, as a list or as a carousel, with a
 * pager, a sort box, a paid-only filter and a collapsible promotion banner. Each of the three
 * product load methods cancels the previous ProductLoader, stores the new one in _productLoader
 * and starts it asynchronously. Its completion handler fills Products through Inner_LoadProducts,
 * which marks install and compatibility state and then calls SetView to rebuild the visible view.
 * SetView adds items in queued background dispatcher calls tagged with _sessionId, so a newer
 * rebuild drops the queued adds of an older one. Buttons and menu items route product actions
 * (buy, cart, wishlist, gift, install, launch, redownload) to CurrentApp and ContentManager, and
 * two one-shot timers time the hover tooltip.
 */
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.Controls.Spinners;
using Belrezo.AvenueClient.Controls.Utils;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.Common.Search;
using Belrezo.Common.Collections;
using Belrezo.Common.Objects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using System.Linq.Expressions;
using Telerik.Windows;
using System.Timers;

using Belrezo.Common;


namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// Interaction logic for ProductViewer.xaml
    /// </summary>
    public partial class ProductViewer : AVPageBase
    {
        /// <summary>
        /// Record count requested by the Most Popular and New Releases loads. Their completion
        /// handlers also set the pager's ItemCount to this value, so those lists are capped at this
        /// many products.
        /// </summary>
        private const int FEATURED_PAGE_SIZE = 20;
        
        #region Event Handlers

        #region Event Handler Delegates
        /// <summary>
        /// Signatures for the events below. Listeners receive the viewer as sender, except
        /// ProductSelected, which can carry the control that was clicked.
        /// </summary>
        public delegate void PageIndexChangedEventHandler(object sender, Belrezo.AvenueClient.EventHandlers.PageIndexChangedEventArgs e);
        public delegate void SortEventHandler(object sender, ProductSortEventArgs e);
        public delegate void ViewChangedEventHandler(object sender, ViewChangedEventArgs e);
        public delegate void ProductLoadStartEventHandler(object sender, EventArgs e);
        public delegate void ProductLoadCompleteEventHandler(object sender, EventArgs e);
        public delegate void ProductSelectedEventHandler(object sender, ProductClickEventArgs e);
        public delegate void CategoryTitleSetEventHandler(object sender, TitleSetEventArgs e);
        #endregion

        #region Event Handler Events
        public event PageIndexChangedEventHandler PageIndexChanged;
        public event SortEventHandler Sort;
        public event ViewChangedEventHandler ViewChanged;
        
        public event ProductLoadStartEventHandler ProductLoadStart;
        public event ProductLoadCompleteEventHandler ProductLoadComplete;
        public event ProductSelectedEventHandler ProductSelected;
        public event CategoryTitleSetEventHandler CategoryTitleSet;
        #endregion

        #region Event Handler Methods
        #region Fire Event
        /// <summary>
        /// Each of these raisers fires its event only when a handler is attached, using this viewer
        /// as sender.
        /// </summary>
        protected virtual void OnSort(ProductSortEventArgs e)
        {
            if (Sort != null)
                Sort(this, e);
        }

        protected virtual void OnPageIndexChanged(Belrezo.AvenueClient.EventHandlers.PageIndexChangedEventArgs e)
        {
            if (PageIndexChanged != null)
                PageIndexChanged(this, e);
        }

        protected virtual void OnViewChanged(ViewChangedEventArgs e)
        {
            if (ViewChanged != null)
                ViewChanged(this, e);
        }

        protected virtual void OnProductLoadStart(EventArgs e)
        {
            if (ProductLoadStart != null)
                ProductLoadStart(this, e);
        }

        protected virtual void OnProductLoadComplete(EventArgs e)
        {
            if (ProductLoadComplete != null)
                ProductLoadComplete(this, e);
        }

        /// <summary>
        /// Unlike the other raisers, this one passes through the caller's sender.
        /// HandleProductClick forwards the clicked control, while the carousel and split-button
        /// paths pass the viewer.
        /// </summary>
        protected virtual void OnProductSelected(object sender, ProductClickEventArgs e)
        {
            if (ProductSelected != null)
                ProductSelected(sender, e);
        }

        protected virtual void OnCategoryTitleSet(TitleSetEventArgs e)
        {
            if (CategoryTitleSet != null)
                CategoryTitleSet(this, e);
        }
        #endregion

        #region Handle Events
        private void HandleProductClick(object sender, ProductClickEventArgs e)
        {
            OnProductSelected(sender, e);
        }

        /// <summary>
        /// In the carousel, a click on an item that is not yet selected only selects it, which
        /// moves the slider via rcProducts_SelectionChanged. A second click on the already selected
        /// item raises ProductSelected.
        /// </summary>
        private void HandleProductClickCF(object sender, ProductClickEventArgs e)
        {
            if (rcProducts.SelectedItem != e.Product)
                rcProducts.SelectedItem = e.Product;
            else
                OnProductSelected(this, new ProductClickEventArgs(e.Product));
        }

        /// <summary>
        /// The slider drives the carousel: its value is an index into rcProducts.Items, so a value
        /// of 3 brings the fourth product into view and selects it. rcProducts_SelectionChanged
        /// sets _stopChange when it moves the slider itself, and that echo is swallowed here once.
        /// </summary>
        private void rsProducts_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_stopChange)
            {
                _stopChange = false;
                return;
            }

            // Tells the SelectionChanged handler that the coming selection change came from the
            // slider, so it does not write the slider back.
            _valueChanged = true;

            // Values outside 0..Items.Count-1 are ignored. This happens while the carousel is
            // empty or its queued adds have not run yet.
            if (e.NewValue >= 0 && e.NewValue < rcProducts.Items.Count)
            {
                rcProducts.BringDataItemIntoView(rcProducts.Items[(int)e.NewValue]);
                rcProducts.SelectedItem = rcProducts.Items[(int)e.NewValue];
                rcProducts.CurrentItem = rcProducts.Items[(int)e.NewValue];
            }
        }
        /// <summary>
        /// The carousel drives the slider: this finds the index of the newly selected item and
        /// moves the slider to it. It sets _stopChange so rsProducts_ValueChanged does not
        /// reselect.
        /// </summary>
        private void rcProducts_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // Consumes the flag set by rsProducts_ValueChanged. The early return also skips the
            // info panel update further down.
            if (_valueChanged)
            {
                _valueChanged = false;
                return;
            }

            // Linear search by reference. The loop condition also ends at once when nothing was
            // added, as on a deselection.
            for (int i = 0; e.AddedItems.Count > 0 && i < rcProducts.Items.Count; i++)
            {
                if (rcProducts.Items[i] == e.AddedItems[0])
                {
                    _stopChange = true;
                    rsProducts.Value = i;
                    break;
                }
            }

            // The info panel binding is deferred to background priority, after the selection
            // settles. It reads SelectedItem at that time, not the added item.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                cfInfoView.DataContext = rcProducts.SelectedItem;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Menu-item handlers under the split buttons share one pattern. The sender is a
        /// ListBoxItem whose DataContext is the product, and Handled stops the click from bubbling
        /// further.
        /// </summary>
        private void btnGetItNow_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Product p = (sender as ListBoxItem).DataContext as Product;
            GetItNow(p);
            e.Handled = true;
        }
        /// <summary>
        /// The main part of the Get button raises ProductSelected for the button's product rather
        /// than buying it; buying goes through the menu items.
        /// </summary>
        private void rsbGet_Click(object sender, RoutedEventArgs e)
        {
            OnProductSelected(this, new ProductClickEventArgs((sender as RadSplitButton).DataContext as Product));
        }

        /// <summary>
        /// One split button serves three actions, chosen by its Tag text. An unknown or missing tag
        /// does nothing but still marks the event handled.
        /// </summary>
        private void rsbLaunch_Click(object sender, RoutedEventArgs e)
        {
            RadSplitButton rsb = sender as RadSplitButton;
            Product p = rsb.DataContext as Product;

            switch (rsb.Tag as string)
            {
                case "INSTALL":
                    InstallApplication(p);
                    break;
                case "REDOWNLOAD":
                    #region Check login
                    // A redownload needs a signed-in session. If the user is not logged in and
                    // CheckLogin fails, the click is dropped without being marked handled.
                    string strMsg;
                    if (!CurrentApp.ProxyClient.IsLoggedIn)
                        if (!CurrentApp.CheckLogin(out strMsg))
                            return;
                    #endregion
                    RedownloadApplication(p);
                    break;
                case "LAUNCH":
                    LaunchApplication(p);
                    break;
                default:
                    break;
            }
            e.Handled = true;
        }
        private void btnAddCart_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Product p = (sender as ListBoxItem).DataContext as Product;
            AddApplicationToCart(p);
            e.Handled = true;
        }

        private void btnAddWishlist_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Product p = (sender as ListBoxItem).DataContext as Product;
            AddApplicationToWishlist(p);
            e.Handled = true;
        }

        private void btnRedownload_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Product p = (sender as ListBoxItem).DataContext as Product;

            #region Check login
            // Same login gate as the split button's redownload path; on failure the event is left
            // unhandled.
            string strMsg;
            if (!CurrentApp.ProxyClient.IsLoggedIn)
                if (!CurrentApp.CheckLogin(out strMsg))
                    return;
            #endregion
            RedownloadApplication(p);
            e.Handled = true;
        }
        private void btnInstall_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Product p = (sender as ListBoxItem).DataContext as Product;
            InstallApplication(p);
            e.Handled = true;
        }

        private void btnLaunch_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Product p = (sender as ListBoxItem).DataContext as Product;
            LaunchApplication(p);
            e.Handled = true;
        }

        /// <summary>
        /// Runs when a binding on the split button updates. The Add to Cart menu item is shown only
        /// for products whose CurrentPrice is zero or less: a price of 0 shows it and 4.99 hides
        /// it.
        /// </summary>
        private void ProductViewControl_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            Product p = (sender as RadSplitButton).DataContext as Product;
            if (p == null)
                return;

            ListBoxItem li = (sender as RadSplitButton).FindName("btnAddCart") as ListBoxItem;
            li.Visibility = p.CurrentPrice > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The Handle methods adapt ProductClickEventArgs events from child controls to the same
        /// action methods that the menu items use.
        /// </summary>
        private void HandleAddToCart(object sender, ProductClickEventArgs e)
        {
            AddApplicationToCart(e.Product);
        }

        private void HandleAddToWishlist(object sender, ProductClickEventArgs e)
        {
            AddApplicationToWishlist(e.Product);
        }

        private void HandleGetItNow(object sender, ProductClickEventArgs e)
        {
            GetItNow(e.Product);
        }

        private void HandleInstallApplication(object sender, ProductClickEventArgs e)
        {
            InstallApplication(e.Product);
        }

        private void HandleLaunchApplication(object sender, ProductClickEventArgs e)
        {
            LaunchApplication(e.Product);
        }

        private void HandleRedownloadApplication(object sender, ProductClickEventArgs e)
        {
            RedownloadApplication(e.Product);
        }


        
        /// <summary>
        /// Opens a modal gift popup for the product. The popup's GetItNow and AddToCart events come
        /// back to Gifting_GetItNow and Gifting_AddToCart while ShowDialog blocks this handler.
        /// </summary>
        private void HandleAddAsGift(object sender, ProductClickEventArgs e)
        {
            Product p = e.Product;
            if (p == null)
                return;

            GiftAddPopup ctlGiftAdd = new GiftAddPopup();
            ctlGiftAdd.GetItNow += new GiftAddPopup.GetItNowEventHandler(Gifting_GetItNow);
            ctlGiftAdd.AddToCart += new GiftAddPopup.AddToCartEventHandler(Gifting_AddToCart);
            ctlGiftAdd.Load(e.Product);

            // The owner is the window hosting this page, and the frame sizes itself to the popup
            // content.
            PopupFrame frmPopup = new PopupFrame("GIFT A FRIEND",
                (object)ctlGiftAdd, System.Windows.Window.GetWindow(this))
            { 
                SizeToContent = SizeToContent.WidthAndHeight
            };
            frmPopup.ShowDialog();
        }

        /// <summary>
        /// A null gift or a gift with no items is ignored. Otherwise the gift goes through the same
        /// purchase path and loading messages as GetItNow.
        /// </summary>
        private void Gifting_GetItNow(object sender, GiftEventArgs e)
        {
            Gift g = e.Gift;
            if (g == null || g.GiftItems.Count <= 0)
                return;

            CurrentApp.PerformPurchase(g, true, true,
                new ProductPurchaser.ProductPurchaseStartEventHandler(ProductPurchaseStart),
                new ProductPurchaser.ProductPurchaseCompleteEventHandler(ProductPurchaseComplete));
        }

        /// <summary>
        /// Empty gifts are dropped here too. A filled gift is added to the cart as a whole.
        /// </summary>
        private void Gifting_AddToCart(object sender, GiftEventArgs e)
        {
            Gift g = e.Gift;
            if (g == null || g.GiftItems.Count <= 0)
                return;

            CurrentApp.AddShoppingCartItem(g);
        }
        #endregion

        #endregion
        #endregion

        #region Started Re-writing at this point
        #region Variables
        /// <summary>
        /// Incremented by every SetView call. Queued background adds compare against it, so only
        /// the latest rebuild populates the views.
        /// </summary>
        private int _sessionId = 0;

        /// <summary>
        /// The product request currently in flight. Each new load cancels and replaces it, and a
        /// completion handler clears it when it finishes.
        /// </summary>
        private ProductLoader _productLoader;
        /// <summary>
        /// The promotion banner request in flight. It is cancelled when a newer promotion load, a
        /// Most Popular load or a New Releases load starts.
        /// </summary>
        private ProductLoader_Promotions _promotionLoader;

        /// <summary>
        /// Whether the promotion row is expanded; ShowFeatures keeps it in step.
        /// </summary>
        private bool _showFeatures = false;
        
        private Promotion _promotion;
        /// <summary>
        /// When set, LoadProducts filters by this promotion's group id and titles the page with the
        /// promotion, unless Team is also set, which wins for the title.
        /// </summary>
        public Promotion Promotion
        {
            get { return _promotion; }
            set { _promotion = value; }
        }
        private Team _team;
        /// <summary>
        /// When set, LoadProducts filters by owner team. ProductLoad_Complete then overwrites
        /// OwnerFullName from the first returned product.
        /// </summary>
        public Team Team
        {
            get { return _team; }
            set { _team = value; }
        }
        private Category _category;
        /// <summary>
        /// Remembered, together with _category, so the sort box, pager and paid-only box can repeat
        /// the last search.
        /// </summary>
        private string _searchText;
        private ObservableCollection<Product> _products;
        /// <summary>
        /// Created on first read if null. The constructor assigns a collection; Inner_LoadProducts
        /// fills it through the field and SetView reads it through this property.
        /// </summary>
        public ObservableCollection<Product> Products
        {
            get
            {
                if (_products == null)
                    _products = new ObservableCollection<Product>();
                return _products;
            }
            set { _products = value; }
        }

        /// <summary>
        /// Page size and page index live on the pager itself. LoadProducts sends ItemsPerPage as
        /// the request's RecordsPerPage.
        /// </summary>
        public int ItemsPerPage
        {
            get { return dpMain.PageSize; }
            set { dpMain.PageSize = value; }
        }

        public int SelectedPageIndex
        {
            get { return dpMain.PageIndex; }
            set { dpMain.PageIndex = value; }
        }

        /// <summary>
        /// The sort key comes from the sort box's selected value, and LoadProducts adds it to the
        /// request's sort list.
        /// </summary>
        public ProductSort SortType
        {
            get { return (ProductSort)cbSort.SelectedValue; }
            set { cbSort.SelectedValue = value; }
        }

        /// <summary>
        /// The three radio buttons hold the view mode. Icon is the fallback when neither List nor
        /// CoverFlow is checked, and the setter maps unknown values to Icon.
        /// </summary>
        public AVViewType ViewType
        {
            get
            {
                if (rdoListView.IsChecked == true)
                    return AVViewType.List;
                else if (rdoCoverFlowView.IsChecked == true)
                    return AVViewType.CoverFlow;
                else
                    return AVViewType.Icon;
            }
            set
            {
                switch (value)
                {
                    case AVViewType.Icon:
                        rdoIconView.IsChecked = true;
                        break;
                    case AVViewType.List:
                        rdoListView.IsChecked = true;
                        break;
                    case AVViewType.CoverFlow:
                        rdoCoverFlowView.IsChecked = true;
                        break;
                    default:
                        rdoIconView.IsChecked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// System.Timers timers raise Elapsed off the UI thread, so their handlers post to the
        /// Dispatcher before touching controls.
        /// </summary>
        private Timer _tooltipShowTimer;
        private Timer _tooltipHideTimer;
        /// <summary>
        /// The product control under the mouse when the show timer started. Its DataContext becomes
        /// the tooltip's.
        /// </summary>
        private AVUserControlBase _selControl;
        /// <summary>
        /// Echo guards between the carousel slider and the carousel selection. Each flag is set by
        /// one handler and consumed by the other.
        /// </summary>
        private bool _valueChanged;
        private bool _stopChange;
        #endregion

        #region Instantiation
        /// <summary>
        /// Initializes a new instance of the ProductViewer class.
        /// </summary>
        public ProductViewer()
        {
            InitializeComponent();

            _category = new Category();
            Products = new ObservableCollection<Product>();

            // The show delay is one second and the hide delay five seconds. prodView_MouseEnter
            // makes both timers one-shot before starting them.
            _tooltipShowTimer = new Timer(1000);
            _tooltipShowTimer.Elapsed += new ElapsedEventHandler(TooltipShowTimer_Elapsed);
            _tooltipHideTimer = new Timer(5000);
            _tooltipHideTimer.Elapsed += new ElapsedEventHandler(TooltipHideTimer_Elapsed);

            ComboBoxItem cbi;
            // Fills the sort box with one item per ProductSort value, using the name from
            // ProductParameter as content and the enum value as DataContext. DateModified starts
            // selected.
            foreach (ProductSort ps in Enum.GetValues(typeof(ProductSort)))
            {
                cbi = new ComboBoxItem();
                cbi.Content = ProductParameter.GetProductSortName(ps);
                cbi.DataContext = ps;
                cbSort.Items.Add(cbi);
                if (ps == ProductSort.DateModified    )
                    cbi.IsSelected = true;
            }
            // Attached only after the items are filled, so preselecting DateModified does not
            // trigger a product load during construction.
            cbSort.SelectionChanged += new SelectionChangedEventHandler(cbSort_SelectionChanged);
        }
        #endregion

        #region User Control events
        /// <summary>
        /// Reloads the current category and page with the new sort. bindPager is false because
        /// sorting does not change the total count, and the Sort event is raised only once the
        /// reload has started.
        /// </summary>
        private void cbSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_category == null)
                return;

            if (!LoadProducts(_category, _searchText, this.dpMain.PageIndex, false))
            {
                ShowMessageDialog("Market Place Error", "We were unable to load products at this time.  Please try reloading products.");
                return;
            }
            OnSort(new ProductSortEventArgs((ProductSort)cbSort.SelectedValue));
        }

        /// <summary>
        /// A page change keeps the pager's item count (bindPager is false) and requests
        /// e.NewPageIndex. Listeners then get the new and old indexes.
        /// </summary>
        private void dpMain_PageIndexChanged(object sender, Telerik.Windows.Controls.PageIndexChangedEventArgs e)
        {
            if (_category == null )
                return;

            if (!LoadProducts(_category, _searchText, e.NewPageIndex, false))
            {
                ShowMessageDialog("Market Place Error", "We were unable to load the Market Place apps at this time.  Please try reloading.");
                return;
            }

            OnPageIndexChanged(new Belrezo.AvenueClient.EventHandlers.PageIndexChangedEventArgs(e.NewPageIndex, e.OldPageIndex));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Load the product view control with a new collection of object(s).
        /// </summary>
        /// <param name="products">The object collection to load in the control.</param>

        private void Inner_LoadProducts(List<Product> products)
        {
            // Clears the shown list and the shared image loader before refilling. A null list
            // therefore leaves an empty view once SetView runs.
            _products.Clear();
            Utils.ImageLoader.Manager.Instance.Clear();
            if (products != null)
            {
                foreach (Product p in products)
                {
                    //Check if an app is downloaded and its state.
                    ClientDownload crtDownload = ContentManager.Downloads_Get(p.ProductId);
                    // The else pairs with the inner if. Any download record that is not in the
                    // Installed state marks the product as downloaded.
                    if (crtDownload != null)
                        if (crtDownload.AppState == ApplicationState.Installed)
                            p.IsInstalled = true;
                        else
                            p.IsDownloaded = true;

                    // The incompatibility icon applies only when runnable-only filtering is off;
                    // with it on, the load request already carried the hardware filters. The icon
                    // shows for a product that is not purchased, not compatible and has no
                    // download record. A purchased but incompatible product gets no icon.
                    if (!CurrentApp.ClientSettings.ShowRunnableSoftwareOnly)
                    {
                        if (!p.HasPurchased && !CurrentApp.CheckCompatibility(p) && crtDownload == null)
                        {
                            p.IncompatibleString = CurrentApp.IncompatibilityString(p);
                            p.ShowIncompatibilityIcon = true;
                        }
                        else
                            p.ShowIncompatibilityIcon = false;
                    }
                    else
                        p.ShowIncompatibilityIcon = false;

                    _products.Add(p);
                }
            }
            // Rebuilds whichever view is selected from the refilled collection.
            SetView(this.ViewType);
        }
        
        /// <summary>
        /// Convenience overloads start at page 0 and rebind the pager's item count.
        /// </summary>
        public bool LoadProducts(Category cat, string searchText)
        {
            return LoadProducts(cat, searchText, 0, true);
        }

        public bool LoadProducts(Category cat, string searchText, int pageIndex)
        {
            return LoadProducts(cat, searchText, pageIndex, true);
        }

        /// <summary>
        /// Starts an asynchronous load and returns true as soon as the request is sent; the
        /// products arrive later in ProductLoad_Complete. False means setup threw and an error
        /// dialog was already shown.
        /// </summary>
        public bool LoadProducts(Category cat, string searchText, int pageIndex, bool bindPager)
        {
            // All three view panels are hidden while loading; SetView shows the right one again
            // afterwards.
            loaderStatus.Show("Searching for apps...", true);
            spIcon.Visibility = Visibility.Collapsed;
            spCoverFlow.Visibility = Visibility.Collapsed;
            spList.Visibility = Visibility.Collapsed;

            _category = cat;
            _searchText = searchText;
            try
            {
                // Title precedence is Team, then Promotion, then the bare category, as in STORE >
                // category > owner name. A null cat throws on _category.Name and ends in the
                // catch.
                if (Team != null)
                {
                    Title = "STORE > " + _category.Name + " > " + _team.OwnerFullName;
                    this.tbPageTop.Text = _team.OwnerFullName;
                }
                else if (Promotion != null)
                {
                    Title = "STORE > " + _category.Name + " > " + _promotion.PromotionTitle;
                    this.tbPageTop.Text = _promotion.PromotionTitle;
                }
                else
                {
                    Title = "STORE > " + _category.Name;
                    this.tbPageTop.Text = _category.Name;
                }
                OnCategoryTitleSet(new TitleSetEventArgs(Title));
                // Moves the pager to the requested page so the pager and the request agree.
                dpMain.PageIndex = pageIndex;
                // Refreshes the promotion banner for this category alongside the product request.
                LoadPromotions();

                #region Create product loader
                // The old loader is cancelled before the new one replaces it. Its completion
                // handler then sees CancellationPending and skips binding its results.
                ProductLoader pl = new ProductLoader();
                if (_productLoader != null)
                    _productLoader.CancelRequest();
                _productLoader = pl;
                pl.Proxy = CurrentApp.ProxyClient;
                pl.ClientSettings = CurrentApp.ClientSettings;
                pl.HardwareSettings = CurrentApp.ClientHardwareSettings;
                // Only the id and name of the category are copied into the loader.
                pl.CurrentCategory.CategoryId = _category.CategoryId;
                pl.CurrentCategory.Name = _category.Name;
                if (_team != null)
                    pl.ProductParams.FilterOwnerTeam = _team.TeamId;
                if (_promotion != null)
                    pl.ProductParams.FilterPromotionGroupId = _promotion.PromotionId;
                pl.ProductParams.FilterName = _searchText;
                // The paid-only filter follows the check box state.
                pl.ProductParams.FilterPaidContentOnly = chkPaidOnly.IsChecked;
                // With runnable-only on, the machine's hardware figures go out as request filters.
                if (CurrentApp.ClientSettings.ShowRunnableSoftwareOnly)
                {
                    pl.ProductParams.FilterCPUSpeed = CurrentApp.ClientHardwareSettings.CPUSpeed;
                    pl.ProductParams.FilterMinDiskSpace = CurrentApp.ClientHardwareSettings.AvailableDiskSpace;
                    pl.ProductParams.FilterMinHorizontalScreenRes = CurrentApp.ClientHardwareSettings.HorizontalScreenRes;
                    pl.ProductParams.FilterMinVerticalScreenRes = CurrentApp.ClientHardwareSettings.VerticalScreenRes;
                    pl.ProductParams.FilterRAM = CurrentApp.ClientHardwareSettings.RAM;
                    pl.ProductParams.FilterVideoCardMemory = CurrentApp.ClientHardwareSettings.VideoCardMemory;
                }
                // Category id 0 adds nothing to FilterCategory, so no category restriction is
                // sent.
                if (_category.CategoryId != 0)
                    pl.ProductParams.FilterCategory.Add(_category.CategoryId);
                pl.ProductParams.PageNumber = pageIndex;
                pl.ProductParams.RecordsPerPage = ItemsPerPage;
                pl.ProductParams.Sort.Add(SortType);
                // BindPager travels with the loader, so the completion handler knows whether to
                // reset the pager's item count.
                pl.BindPager = bindPager;
                pl.ProductLoadComplete += new ProductLoader.ProductLoadCompleteEventHandler(ProductLoad_Complete);
                pl.DoWorkAsync();
                #endregion
            }
            catch
            {
                ShowMessageDialog("Market Place Error", "An error occurred while trying to retrieve Market Place information.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs when the loader finishes. The finally block runs on every exit, including the early
        /// returns: it settles the loading message from totalItems and clears _productLoader.
        /// </summary>
        private void ProductLoad_Complete(object sender, EventArgs e)
        {
            long totalItems = 0;
            ProductLoader pl = sender as ProductLoader;
            try
            {
                // Results of a cancelled request are not bound.
                if (pl.CancellationPending)
                {
                    return;
                }
                totalItems = pl.OutTotalProductCount;
                // A positive total hides the loading message; otherwise the No apps found text is
                // shown.
                if (totalItems > 0)
                {
                    loaderStatus.Hide();
                    // With a team filter, the owner name is taken from the first product, and the
                    // title and TitleSet event are redone with it.
                    if (Team != null)
                    {
                        Team.OwnerFullName = pl.OutProducts[0].OwnerTeamName;
                        Title = "STORE > " + _category.Name + " > " + pl.OutProducts[0].OwnerTeamName;
                        this.tbPageTop.Text = pl.OutProducts[0].OwnerTeamName;
                        OnCategoryTitleSet(new TitleSetEventArgs(Title));
                    }
                }
                else
                    loaderStatus.Show("No apps found.  Try searching a different category or clear your search.", false);
                // On failure, the view is emptied and the loader's error message shown; the pager
                // is left as it was.
                if (!pl.OutSuccess)
                {
                    Inner_LoadProducts(null);
                    ShowMessageDialog("Market Place Error", pl.OutErrorMsg);
                    return;
                }

                #region Bind Data Pager
                // Only loads started with bindPager set the total. For example, 57 products at 20
                // per page give the pager three pages; page and sort changes keep the earlier
                // total.
                if (pl.BindPager)
                    dpMain.ItemCount = (int)pl.OutTotalProductCount;
                #endregion

                Inner_LoadProducts(pl.OutProducts);
            }
            catch
            {
                Inner_LoadProducts(null);
                ShowMessageDialog("Market Place Error", "There was an error while trying to retrieve Market Place information.");
            }
            finally
            {
                if (totalItems > 0)
                    loaderStatus.Hide();
                else
                    loaderStatus.Show("No apps found.  Try searching a different category or clear your search.", false);

                pl = null;
                _productLoader = null;
            }
        }

        /// <summary>
        /// Requests the first promotion of type Promotion for the current category. Returns true
        /// once the request is sent, or at once when there is no category. The banner is collapsed
        /// first and reopens only if PromotionsProductLoad_Complete finds a promotion.
        /// </summary>
        public bool LoadPromotions()
        {
            try
            {
                btnMinimize.Visibility = Visibility.Collapsed;
                if (_showFeatures)
                    ShowFeatures(false);
                if (_category == null)
                    return true;

                // fvApps shows its own spinner while the request runs.
                fvApps.ShowSpinner("Loading...", false);

                #region Create promotion loader
                PromotionParameter pp = new PromotionParameter();
                pp.CategoryId = _category.CategoryId;
                pp.PromoTypeList.Add(PromotionType.Promotion);
                // The banner needs just one promotion, so a single record from the first page is
                // requested.
                pp.RecordsPerPage = 1;
                pp.PageNumber = 1;

                ProductLoader_Promotions pl = new ProductLoader_Promotions();
                // Cancels any earlier promotion request before replacing it.
                if (_promotionLoader != null)
                    _promotionLoader.CancelRequest();
                _promotionLoader = pl;
                pl.Proxy = CurrentApp.ProxyClient;
                pl.PromotionParams = pp;
                pl.ProductLoadComplete += new ProductLoader_Promotions.ProductLoadCompleteEventHandler(PromotionsProductLoad_Complete);
                pl.DoWorkAsync();
                #endregion
            }
            catch (Exception ex)
            {
                fvApps.SetError();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Shows the first returned promotion and expands the row, or collapses it when none came
        /// back. Errors appear in the banner itself through SetError rather than in a dialog.
        /// </summary>
        private void PromotionsProductLoad_Complete(object sender, EventArgs e)
        {
            try
            {
                ProductLoader_Promotions pl = sender as ProductLoader_Promotions;

                if (!pl.OutSuccess)
                {
                    fvApps.SetError();
                    return;
                }

                if (pl.OutPromotions.Count > 0)
                {
                    fvApps.HideSpinner();
                    fvApps.Promotion = pl.OutPromotions[0];
                    btnMinimize.Visibility = Visibility.Visible;
                    if (!_showFeatures)
                        ShowFeatures(true);
                }
                else
                {
                    btnMinimize.Visibility = Visibility.Collapsed;
                    if (_showFeatures)
                        ShowFeatures(false);
                }
            }
            catch
            {
                fvApps.SetError();
            }
        }
        
        /// <summary>
        /// Most Popular list: the first page only, with up to FEATURED_PAGE_SIZE products sorted by
        /// popularity.
        /// </summary>
        public bool LoadHottestProducts(string searchText)
        {
            return LoadHottestProducts(searchText, 0, true);
        }
        public bool LoadHottestProducts(string searchText, int pageIndex, bool bindPager)
        {
            try
            {
                // This list has no promotion banner: the row is collapsed and any pending
                // promotion request is cancelled.
                btnMinimize.Visibility = Visibility.Collapsed;
                if (_showFeatures)
                    ShowFeatures(false);
                if (_promotionLoader != null)
                    _promotionLoader.CancelRequest();
                loaderStatus.Show("Searching for apps...", true);
                spIcon.Visibility = Visibility.Collapsed;
                spCoverFlow.Visibility = Visibility.Collapsed;
                spList.Visibility = Visibility.Collapsed;

                _searchText = searchText;
                // A fixed list: with no category, sorting, paging and "Paid only" keep it.
                _category = null;
                Title = "STORE > Most Popular";
                this.tbPageTop.Text = "Most Popular";
                OnCategoryTitleSet(new TitleSetEventArgs(Title));

                #region Create product loader
                ProductLoader pl = new ProductLoader();
                if (_productLoader != null)
                    _productLoader.CancelRequest();
                _productLoader = pl;
                pl.Proxy = CurrentApp.ProxyClient;
                pl.ClientSettings = CurrentApp.ClientSettings;
                pl.HardwareSettings = CurrentApp.ClientHardwareSettings;
                if (CurrentApp.ClientSettings.ShowRunnableSoftwareOnly)
                {
                    pl.ProductParams.FilterCPUSpeed = CurrentApp.ClientHardwareSettings.CPUSpeed;
                    pl.ProductParams.FilterMinDiskSpace = CurrentApp.ClientHardwareSettings.AvailableDiskSpace;
                    pl.ProductParams.FilterMinHorizontalScreenRes = CurrentApp.ClientHardwareSettings.HorizontalScreenRes;
                    pl.ProductParams.FilterMinVerticalScreenRes = CurrentApp.ClientHardwareSettings.VerticalScreenRes;
                    pl.ProductParams.FilterRAM = CurrentApp.ClientHardwareSettings.RAM;
                    pl.ProductParams.FilterVideoCardMemory = CurrentApp.ClientHardwareSettings.VideoCardMemory;
                }
                pl.ProductParams.FilterName = searchText;
                // The pageIndex argument is not sent. The request is always page 0 with
                // FEATURED_PAGE_SIZE records.
                pl.ProductParams.PageNumber = 0;
                pl.ProductParams.RecordsPerPage = FEATURED_PAGE_SIZE;
                pl.ProductParams.Sort.Add(ProductSort.Popular);
                pl.BindPager = bindPager;
                pl.ProductLoadComplete += new ProductLoader.ProductLoadCompleteEventHandler(HottestProductLoad_Complete);
                pl.DoWorkAsync();
                #endregion
            }
            catch
            {
                ShowMessageDialog("Market Place Error", "An error occurred while trying to retrieve Market Place information.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same flow as ProductLoad_Complete without the team title update. Products are bound
        /// before the pager, and the pager count is fixed at FEATURED_PAGE_SIZE rather than the
        /// reported total.
        /// </summary>
        private void HottestProductLoad_Complete(object sender, EventArgs e)
        {
            long totalItems = 0;
            ProductLoader pl = sender as ProductLoader;
            try
            {
                if (pl.CancellationPending)
                {
                    return;
                }
                totalItems = pl.OutTotalProductCount;
                if (!pl.OutSuccess)
                {
                    Inner_LoadProducts(null);
                    ShowMessageDialog("Market Place Error", pl.OutErrorMsg);
                    return;
                }
                Inner_LoadProducts(pl.OutProducts);

                #region Bind Data Pager
                if (pl.BindPager)
                    dpMain.ItemCount = FEATURED_PAGE_SIZE;
                #endregion
            }
            catch
            {
                Inner_LoadProducts(null);
                ShowMessageDialog("Market Place Error", "There was an error while trying to retrieve Market Place information.");
            }
            finally
            {
                if (totalItems > 0)
                    loaderStatus.Hide();
                else
                    loaderStatus.Show("No apps found.  Try searching a different category or clear your search.", false);

                pl = null;
                _productLoader = null;
            }
        }

        /// <summary>
        /// New Releases works like the Most Popular load but sorts by release date and reports
        /// through NewProductLoad_Complete.
        /// </summary>
        public bool LoadNewProducts(string searchText)
        {
            return LoadNewProducts(searchText, 0, true);
        }
        public bool LoadNewProducts(string searchText, int pageIndex, bool bindPager)
        {
            try
            {
                btnMinimize.Visibility = Visibility.Collapsed;
                if (_showFeatures)
                    ShowFeatures(false);
                if (_promotionLoader != null)
                    _promotionLoader.CancelRequest();
                loaderStatus.Show("Searching for apps...", true);
                spIcon.Visibility = Visibility.Collapsed;
                spCoverFlow.Visibility = Visibility.Collapsed;
                spList.Visibility = Visibility.Collapsed;

                _searchText = searchText;
                _category = null;
                Title = "STORE > New Releases";
                this.tbPageTop.Text = "New Releases";
                OnCategoryTitleSet(new TitleSetEventArgs(Title));

                #region Create product loader
                ProductLoader pl = new ProductLoader();
                if (_productLoader != null)
                    _productLoader.CancelRequest();
                _productLoader = pl;
                pl.Proxy = CurrentApp.ProxyClient;
                pl.ClientSettings = CurrentApp.ClientSettings;
                pl.HardwareSettings = CurrentApp.ClientHardwareSettings;
                if (CurrentApp.ClientSettings.ShowRunnableSoftwareOnly)
                {
                    pl.ProductParams.FilterCPUSpeed = CurrentApp.ClientHardwareSettings.CPUSpeed;
                    pl.ProductParams.FilterMinDiskSpace = CurrentApp.ClientHardwareSettings.AvailableDiskSpace;
                    pl.ProductParams.FilterMinHorizontalScreenRes = CurrentApp.ClientHardwareSettings.HorizontalScreenRes;
                    pl.ProductParams.FilterMinVerticalScreenRes = CurrentApp.ClientHardwareSettings.VerticalScreenRes;
                    pl.ProductParams.FilterRAM = CurrentApp.ClientHardwareSettings.RAM;
                    pl.ProductParams.FilterVideoCardMemory = CurrentApp.ClientHardwareSettings.VideoCardMemory;
                }
                pl.ProductParams.FilterName = searchText;
                // As with Most Popular, the request is always page 0, whatever pageIndex was
                // passed.
                pl.ProductParams.PageNumber = 0;
                pl.ProductParams.RecordsPerPage = FEATURED_PAGE_SIZE;
                pl.ProductParams.Sort.Add(ProductSort.DateReleased);
                pl.BindPager = bindPager;
                pl.ProductLoadComplete += new ProductLoader.ProductLoadCompleteEventHandler(NewProductLoad_Complete);
                pl.DoWorkAsync();
                #endregion
            }
            catch
            {
                ShowMessageDialog("Market Place Error", "An error occurred while trying to retrieve Market Place information.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Mirrors HottestProductLoad_Complete: a cancelled load returns early, a failure empties
        /// the view, and the pager count is fixed at FEATURED_PAGE_SIZE.
        /// </summary>
        private void NewProductLoad_Complete(object sender, EventArgs e)
        {
            long totalItems = 0;
            ProductLoader pl = sender as ProductLoader;
            try
            {
                if (pl.CancellationPending)
                {
                    return;
                }
                totalItems = pl.OutTotalProductCount;
                if (!pl.OutSuccess)
                {
                    Inner_LoadProducts(null);
                    ShowMessageDialog("Market Place Error", pl.OutErrorMsg);
                    return;
                }
                Inner_LoadProducts(pl.OutProducts);

                #region Bind Data Pager
                if (pl.BindPager)
                    dpMain.ItemCount = FEATURED_PAGE_SIZE;
                #endregion
            }
            catch
            {
                Inner_LoadProducts(null);
                ShowMessageDialog("Market Place Error", "There was an error while trying to retrieve Market Place information.");
            }
            finally
            {
                if (totalItems > 0)
                    loaderStatus.Hide();
                else
                    loaderStatus.Show("No apps found.  Try searching a different category or clear your search.", false);

                pl = null;
                _productLoader = null;
            }
        }
        #endregion

        #region Display Methods
        #region Handle View Selection
        /// <summary>
        /// Maps the clicked radio button to a view type, rebuilds the view and tells listeners. An
        /// unknown sender falls back to Icon.
        /// </summary>
        private void rdoView_Click(object sender, RoutedEventArgs e)
        {
            AVViewType newView = AVViewType.Icon;
            if (sender == rdoIconView)
                newView = AVViewType.Icon;
            else if (sender == rdoListView)
                newView = AVViewType.List;
            else if (sender == rdoCoverFlowView)
                newView = AVViewType.CoverFlow;

            this.ViewType = newView;

            SetView(newView);
            OnViewChanged(new ViewChangedEventArgs(newView));
        }
        #endregion

        #region Change View
        /// <summary>
        /// Every call bumps _sessionId, hides and empties all three views and scrolls to the top
        /// before showing one. Items are queued one per dispatcher call at Background priority, and
        /// each call first checks it still belongs to the current session, so switching views
        /// mid-fill discards the rest. The switch reads ViewType, not newView, so ViewType must
        /// already hold the wanted view, as rdoView_Click ensures.
        /// </summary>
        private void SetView(AVViewType newView)
        {
            _sessionId++;
            spIcon.Visibility = Visibility.Collapsed;
            spList.Visibility = Visibility.Collapsed;
            spCoverFlow.Visibility = Visibility.Collapsed;

            icIconView.Items.Clear();
            icListView.Items.Clear();
            rcProducts.Items.Clear();
            svViews.ScrollToTop();

            switch (this.ViewType)
            {
                case AVViewType.Icon:
                    spIcon.Visibility = Visibility.Visible;
                    foreach (Product p in this.Products)
                    {
                        // Captures the item and the session id for each iteration so the queued
                        // closure uses its own values.
                        Product copy = p;
                        int sId = _sessionId;
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (sId == _sessionId)
                                icIconView.Items.Add(copy);
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                    break;
                case AVViewType.List:
                    spList.Visibility = Visibility.Visible;
                    foreach (Product p in this.Products)
                    {
                        Product copy = p;
                        int sId = _sessionId;
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (sId == _sessionId)
                                icListView.Items.Add(copy);
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                    break;
                case AVViewType.CoverFlow:
                    spCoverFlow.Visibility = Visibility.Visible;
                    SetupCoverFlow();
                    break;
                default:
                    break;
            }

        }
        #region CoverFlow
        /// <summary>
        /// Carousel setup: all items are added in one queued call that stops if a newer SetView has
        /// started, then the first item is selected. The slider runs from 0 to Count-1 to match
        /// item indexes, so 8 products give 0..7. The slider and info panel are hidden when there
        /// are no products.
        /// </summary>
        private void SetupCoverFlow()
        {
            rcProducts.ReflectionSettings.Visibility = Visibility.Visible;

            rcProducts.Items.Clear();
            if (this.Products.Count > 0)
            {
                int sId = _sessionId;
                ObservableCollection<Product> oCopy = this.Products;
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // The session check is repeated before each add, so a rebuild started
                    // meanwhile ends this fill early.
                    foreach (Product p in oCopy)
                    {
                        if (sId != _sessionId)
                            return;
                        rcProducts.Items.Add(p);
                    }
                    // Reached only when the loop finished. Selecting the first item fires
                    // rcProducts_SelectionChanged, which fills the info panel.
                    rcProducts.BringDataItemIntoView(rcProducts.Items[0]);
                    rcProducts.SelectedItem = rcProducts.Items[0];
                    rcProducts.CurrentItem = rcProducts.Items[0];
                }), System.Windows.Threading.DispatcherPriority.Background);
            }

            rsProducts.Minimum = 0;
            rsProducts.Maximum = this.Products.Count - 1;
            cfInfoView.Visibility = rsProducts.Visibility = this.Products.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion
        #endregion

        #region App actions
        /// <summary>
        /// Perform "Get It Now" action (either purchase or download)
        /// </summary>
        protected virtual void GetItNow(Product p)
        {
            // A null product shows an error dialog, unlike the other actions, which return
            // silently.
            if (p == null)
            {
                ShowMessageDialog("Application Error", "An unexpected error occurred while trying to retrieve the selected application.  Please reload the page.");
                return;
            }
            // The purchase request ties the product to this machine's id. The start and complete
            // callbacks show and hide the loading message.
            ProductPurchaseRequest ppr = new ProductPurchaseRequest(p, CurrentApp.ClientHardwareSettings.MachineId);
            CurrentApp.PerformPurchase(ppr, true, true,
                new ProductPurchaser.ProductPurchaseStartEventHandler(ProductPurchaseStart),
                new ProductPurchaser.ProductPurchaseCompleteEventHandler(ProductPurchaseComplete));
        }
        private void ProductPurchaseStart(object sender, EventArgs e)
        {
            loaderStatus.Show("Please wait while we process your transaction...", true);
        }
        private void ProductPurchaseComplete(object sender, EventArgs e)
        {
            loaderStatus.Hide();           
        }
        /// <summary>
        /// Perform Application Launch Action
        /// </summary>
        protected void LaunchApplication(Product p)
        {
            if (p == null)
                return;
           
            // Launch looks the product up among installs and runs it only when that record is in
            // the Installed state; otherwise nothing happens.
            ClientDownload cd = ContentManager.Installs_Get(p.ProductId);
            if (cd != null && cd.AppState == ApplicationState.Installed)
                RunApplication(cd);
        }

        /// <summary>
        /// Perform Application installation Action
        /// </summary>
        protected void InstallApplication(Product p)
        {
            if (p == null)
                return;

            // Install applies only to a download record that exists and is either not yet
            // installed or has an update available.
            ClientDownload cd = ContentManager.Downloads_Get(p.ProductId);
            if (cd != null)
                if (cd.AppState == ApplicationState.DownloadedNotInstalled || cd.AppState == ApplicationState.UpdateAvailable)
                    CurrentApp.BeginApplicationInstall(cd);
        }

        /// <summary>
        /// Requeue application for download
        /// </summary>
        protected void RedownloadApplication(Product p)
        {
            // A null product or a failed login ends the call silently.
            if (p == null)
                return;

            #region Check login
            string strMsg;
            if (!CurrentApp.ProxyClient.IsLoggedIn)
                if (!CurrentApp.CheckLogin(out strMsg))
                    return;
            #endregion

            // A machine-licensed product without a license for this machine is not queued.
            // Instead, a popup offers to buy the license through MachineLicense_PurchaseRequested
            // or to continue through MachineLicense_Continue, and those handlers take the download
            // decision.
            if (p.LicenseModeId == LicenseMode.Machine && !p.HasMachineLicense)
            {
                MachineLicenseRequired ctlMachineLicenseReq = new MachineLicenseRequired();
                List<Product> prodList = new List<Product>();
                prodList.Add(p);
                ctlMachineLicenseReq.LoadProducts(prodList);
                ctlMachineLicenseReq.PurchaseRequested += new MachineLicenseRequired.PurchaseRequestedEventHandler(MachineLicense_PurchaseRequested);
                ctlMachineLicenseReq.Continue += new MachineLicenseRequired.ContinueEventHandler(MachineLicense_Continue);
                new PopupFrame("License May Be Required", (object)ctlMachineLicenseReq,
                    System.Windows.Window.GetWindow(this))
                { SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen }.ShowDialog();

                return;
            }

            // The download uses the product's first version entry; a false result shows a failure
            // dialog.
            if (!CurrentApp.QueueDownload(p, p.Versions[0]))
                ShowMessageDialog("Application Download Failed", "Your application download failed to begin.  Please try redownloading the application again, and if the problem continues, contact support.");
        }
        private void MachineLicense_Continue(object sender, EventArgs e)
        {
            // Continuing from the license popup queues the first product the popup was loaded
            // with, the same way as a direct redownload.
            Product p = (sender as MachineLicenseRequired).Products[0];
            if (p == null)
                return;

            if (!CurrentApp.QueueDownload(p, p.Versions[0]))
                ShowMessageDialog("Application Download Failed", "Your application download failed to begin.  Please try redownloading the application again, and if the problem continues, contact support.");
        }
        private void MachineLicense_PurchaseRequested(object sender, ProductPurchaseEventArgs e)
        {
            // Guards against a missing argument, a missing list or an empty first slot before
            // buying.
            if (e == null || e.Products == null || e.Products[0] == null)
                return;

            Product p = e.Products[0];
            ProductPurchaseRequest ppr = new ProductPurchaseRequest(p, CurrentApp.ClientHardwareSettings.MachineId);
            // Buys the license for the first product. This call differs from GetItNow's only in
            // the first flag passed to PerformPurchase.
            CurrentApp.PerformPurchase(ppr, false, true,
                new ProductPurchaser.ProductPurchaseStartEventHandler(ProductPurchaseStart),
                new ProductPurchaser.ProductPurchaseCompleteEventHandler(ProductPurchaseComplete));
        }


        /// <summary>
        /// Add item to wishlist
        /// </summary>
        protected void AddApplicationToWishlist(Product p)
        {
            if (p == null)
                return;
            CurrentApp.AddWishlistItem(p);
        }

        /// <summary>
        /// Add item to shopping cart (and show it)
        /// </summary>
        protected void AddApplicationToCart(Product p)
        {
            if (p == null)
                return;
            // The cart takes a purchase request bound to this machine's id, while the wishlist
            // takes the product itself.
            CurrentApp.AddShoppingCartItem(new ProductPurchaseRequest(p, CurrentApp.ClientHardwareSettings.MachineId));
        }
        #endregion


        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the promotion row between expanded and collapsed.
            ShowFeatures(!_showFeatures);
        }

        /// <summary>
        /// Animates the height of gMain's first row between 0 and 175 pixels over 200 ms and swaps
        /// the toggle arrow style. _showFeatures is updated first, so callers can test it right
        /// away.
        /// </summary>
        public void ShowFeatures(bool bShow)
        {
            _showFeatures = bShow;
            GridLengthAnimation gAnim = new GridLengthAnimation();
            gAnim.AccelerationRatio = .7;
            gAnim.Duration = TimeSpan.FromMilliseconds(200d);

            if (bShow)
            {
                gAnim.From = new GridLength(0);
                gAnim.To = new GridLength(175);
                btnMinimize.Style = CurrentApp.Resources["upArrow4"] as Style;
            }
            else
            {
                gAnim.From = new GridLength(175);
                gAnim.To = new GridLength(0);
                btnMinimize.Style = CurrentApp.Resources["downArrow4"] as Style;
            }
            this.gMain.RowDefinitions[0].BeginAnimation(RowDefinition.HeightProperty, gAnim);
        }

        private void prodView_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hovering restarts a one-second, one-shot show timer and stops any pending hide, so
            // the tooltip appears only once the mouse has rested on one product for a second.
            _tooltipShowTimer.Stop();
            _tooltipShowTimer.AutoReset = false;
            _tooltipShowTimer.Start();
            _tooltipHideTimer.Stop();
            _tooltipHideTimer.AutoReset = false;
            _selControl = sender as AVUserControlBase;
        }

        private void prodView_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving cancels both timers and hides the tooltip at once by collapsing it and
            // zeroing its opacity.
            _tooltipShowTimer.Stop();
            _tooltipHideTimer.Stop();
            ttProduct.Visibility = Visibility.Collapsed;
            ttProduct.Opacity = 0;
        }

        private void TooltipHideTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Fades the tooltip out over 200 ms on the UI thread, starting from whatever opacity
            // it currently has.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Storyboard s = new Storyboard();
                DoubleAnimation dAnim = new DoubleAnimation();
                dAnim.From = ttProduct.Opacity;
                dAnim.To = 0;
                dAnim.AccelerationRatio = .7;
                dAnim.Duration = new Duration(TimeSpan.FromMilliseconds(200d));
                Storyboard.SetTarget(dAnim, ttProduct);
                Storyboard.SetTargetProperty(dAnim, new PropertyPath(Control.OpacityProperty));
                s.Children.Add(dAnim);
                s.Begin(this);
                return;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// After the show delay, places the tooltip at the mouse position within gMain, 200 pixels
        /// higher, and binds it to the hovered product. It then fades the tooltip in and starts the
        /// five-second hide timer.
        /// </summary>
        private void TooltipShowTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _tooltipHideTimer.Stop();
            _tooltipHideTimer.AutoReset = false;
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Nothing has been hovered yet, so there is no content to show.
                if (_selControl == null)
                    return;

                ttProduct.Visibility = Visibility.Visible;
                ttProduct.DataContext = _selControl.DataContext;
                Point p = System.Windows.Input.Mouse.GetPosition(this.gMain);
                ttProduct.SetValue(Canvas.LeftProperty, p.X);
                ttProduct.SetValue(Canvas.TopProperty, p.Y - 200d);

                Storyboard s = new Storyboard();
                DoubleAnimation dAnim = new DoubleAnimation();
                dAnim.From = ttProduct.Opacity;
                dAnim.To = 1;
                dAnim.AccelerationRatio = .7;
                dAnim.Duration = new Duration(TimeSpan.FromMilliseconds(200d));
                Storyboard.SetTarget(dAnim, ttProduct);
                Storyboard.SetTargetProperty(dAnim, new PropertyPath(Control.OpacityProperty));
                s.Children.Add(dAnim);
                s.Begin(this);                
                _tooltipHideTimer.Start();
                return;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Paid-only changes the result count, so it reloads from page 0 and rebinds the pager's
        /// total.
        /// </summary>
        private void chkPaidOnly_Click(object sender, RoutedEventArgs e)
        {
            if (_category == null)
                return;

            if (!LoadProducts(_category, _searchText, 0, true))
                ShowMessageDialog("Market Place Error", "We were unable to load products at this time.  Please try reloading products.");
        }
        #endregion
        #endregion
    }
}

/*
 * Displays a pageable, sortable set of apps for one folder, category or search in one of three
 * views: an icon grid, a list, or a carousel paired with a slider. LoadApps stores the folder and
 * search text, then starts a background DownloadedAppLoader whose completion handler fills
 * Products and rebuilds the visible view through SetView. Pager, sort box and view buttons either
 * reload or rebuild, then raise events so a parent page can mirror the state. Clicking an app
 * installs or runs it, and apps can be dragged out of any view, which shows a one-item drag cue.
 */
namespace Belrezo.AvenueClient.Controls.Apps
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Belrezo.AvenueClient.AppServices;
    using Belrezo.AvenueClient.Base;
    using Belrezo.AvenueClient.Controls.Spinners;
    using Belrezo.AvenueClient.Controls.Utils;
    using Belrezo.AvenueClient.EventHandlers;
    using Belrezo.AvenueClient.MasterTemplates;
    using Belrezo.Common.Objects;
    using Belrezo.Common.Search;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.DragDrop;
    using Telerik.Windows.Controls.TreeView;

    /// <summary>
    /// Interaction logic for AppViewer.xaml
    /// </summary>
    public partial class AppViewer : AVPageBase
    {
        /// <summary>
        /// Defines a of delegate to be used with page changed event handler.
        /// </summary>
        /// <param name="sender">The sender control.</param>
        /// <param name="e">The page index changed event arguments object.</param>
        public delegate void PageIndexChangedEventHandler(object sender, EventHandlers.PageIndexChangedEventArgs e);

        /// <summary>
        /// Raised after a pager change has started a reload, carrying both the new and the old page
        /// index.
        /// </summary>
        public event PageIndexChangedEventHandler PageIndexChanged;

        /// <summary>
        /// Defines a of delegate to be used with sort changed event handler.
        /// </summary>
        /// <param name="sender">The sender control.</param>
        /// <param name="e">The sort changed event arguments object.</param>
        public delegate void SortEventHandler(object sender, ClientDownloadSortEventArgs e);

        /// <summary>
        /// Raised after a sort change has started a reload, carrying the newly selected sort value.
        /// </summary>
        public event SortEventHandler Sort;

        /// <summary>
        /// Defines a of delegate to be used with view changed event handler.
        /// </summary>
        /// <param name="sender">The sender control.</param>
        /// <param name="e">The view changed event arguments object.</param>
        public delegate void ViewChangedEventHandler(object sender, ViewChangedEventArgs e);

        /// <summary>
        /// Raised when a view button is clicked, after the new view has been built.
        /// </summary>
        public event ViewChangedEventHandler ViewChanged;

        /// <summary>
        /// Defines a of delegate to be used with app selected event handler.
        /// </summary>
        /// <param name="sender">The sender control.</param>
        /// <param name="e">The page click event argument containing app information.</param>
        public delegate void AppSelectedEventHandler(object sender, AppClickEventArgs e);

        /// <summary>
        /// Raised only when an installed app was run successfully, with the sender of the original
        /// click rather than this control.
        /// </summary>
        public event AppSelectedEventHandler AppSelected;

        /// <summary>
        /// Defines a of delegate to be used with category title set event handler.
        /// </summary>
        /// <param name="sender">The sender control.</param>
        /// <param name="e">The bread crumb title set event argument containing title.</param>
        public delegate void CategoryTitleSetEventHandler(object sender, TitleSetEventArgs e);

        /// <summary>
        /// Raised from LoadApps with the page title built from the folder name.
        /// </summary>
        public event CategoryTitleSetEventHandler CategoryTitleSet;

        /// <summary>
        /// Counter bumped by every SetView; queued dispatcher work captures it and does nothing
        /// once it no longer matches, so items from an older build never reach the new view.
        /// </summary>
        private int _sessionId;
        /// <summary>
        /// App under the mouse, set on left button down; used as the drag payload for sources other
        /// than a ListView.
        /// </summary>
        private ClientDownload _selectedApp;
        /// <summary>
        /// Folder of the last LoadApps call, reused by the pager, sort and remove handlers; while
        /// it is null those reload handlers return at once.
        /// </summary>
        private Folder _folder;
        private string _searchText;
        private ObservableCollection<ClientDownload> _products;
        /// <summary>
        /// Set when the slider moves the carousel, so the carousel's resulting SelectionChanged is
        /// swallowed instead of pushing the value back to the slider.
        /// </summary>
        private bool _valueChanged;
        /// <summary>
        /// Set when the carousel moves the slider, so the slider's resulting ValueChanged is
        /// swallowed instead of reselecting the carousel item.
        /// </summary>
        private bool _stopChange;

        /// <summary>
        /// The products or apps that are shown within the market place.
        /// </summary>
        public ObservableCollection<ClientDownload> Products
        {
            get
            {
                // Created on first read so callers never see null; Inner_LoadApps uses the field
                // directly and relies on the constructor having assigned it.
                if (_products == null)
                {
                    _products = new ObservableCollection<ClientDownload>();
                }
                return _products;
            }
            set { _products = value; }
        }

        public AVViewType ViewType
        {
            get
            {
                // The view is read back from whichever radio button is checked; if neither list
                // nor cover flow is checked the icon view is reported.
                if (rdoListView.IsChecked == true)
                    return AVViewType.List;
                if (rdoCoverFlowView.IsChecked == true)
                    return AVViewType.CoverFlow;
                //Default
                return AVViewType.Icon;
            }
            set
            {
                // Only checks the matching radio button; it does not rebuild the view, so callers
                // follow it with SetView.
                switch (value)
                {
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

        public ClientDownloadSort SortType
        {
            get { return (ClientDownloadSort) cbSort.SelectedValue; }
            set { cbSort.SelectedValue = value; }
        }

        public AppViewer()
        {
            InitializeComponent();

            // The same query and info handlers serve all three views; they tell the sources apart
            // by the sender's type.
            RadDragAndDropManager.AddDragQueryHandler(icIconView, OnAppDraggedQuery);
            RadDragAndDropManager.AddDragInfoHandler(icIconView, OnAppDraggedInfo);
            RadDragAndDropManager.AddDragQueryHandler(lvProducts, OnAppDraggedQuery);
            RadDragAndDropManager.AddDragInfoHandler(lvProducts, OnAppDraggedInfo);
            RadDragAndDropManager.AddDragQueryHandler(rcProducts, OnAppDraggedQuery);
            RadDragAndDropManager.AddDragInfoHandler(rcProducts, OnAppDraggedInfo);

            Products = new ObservableCollection<ClientDownload>();

            ComboBoxItem cbIt;
            // One combo item per sort enum value, showing its display name and keeping the enum
            // value as the item's data context.
            foreach (ClientDownloadSort cbeVal in Enum.GetValues(typeof (ClientDownloadSort)))
            {
                cbIt = new ComboBoxItem();
                cbIt.Content = ClientDownloadParameter.GetSortName(cbeVal);
                cbIt.DataContext = cbeVal;
                cbSort.Items.Add(cbIt);
            }
            // Index 0 is selected before the handler is attached, so building the list does not
            // trigger a reload.
            cbSort.SelectedIndex = 0;
            cbSort.SelectionChanged += cbSort_SelectionChanged;
        }

        /// <summary>
        /// Replaces Products with the loaded page and stamps each app with the id of the container
        /// it is being shown from, then rebuilds the current view.
        /// </summary>
        private void Inner_LoadApps(List<ClientDownload> apps)
        {
            // Clear collection objects
            _products.Clear();

            // Set category id to folders
            Guid? folderId;
            // An empty folder id with no category yields null, an empty id with a category yields
            // Guid.Empty, and any other id is passed through; this value goes into
            // SelectedFolderId on every app.
            if (_folder.FolderId == Guid.Empty)
            {
                if (_folder.CategoryId == null)
                    folderId = null; // Search
                else
                    folderId = Guid.Empty; // Category
            }
            else
                folderId = _folder.FolderId; // Folder

            // Load collection objects
            foreach (var app in apps)
            {
                app.SelectedFolderId = folderId;
                _products.Add(app);
            }

            // Load view
            SetView(ViewType);
        }

        public bool LoadApps(Folder folder, string searchText)
        {
            // Loads the first page and updates the pager's total item count.
            return LoadApps(folder, searchText, 0, true);
        }

        public bool LoadApps(Folder folder, string searchText, int pageIndex)
        {
            // Loads the given page and updates the pager's total item count.
            return LoadApps(folder, searchText, pageIndex, true);
        }

        /// <summary>
        /// Returns true once the background load has been started, not when apps have arrived;
        /// results land later in AppLoad_Complete. False means the synchronous setup threw, after
        /// an error dialog and a "No apps found." status.
        /// </summary>
        public bool LoadApps(Folder folder, string searchText, int pageIndex, bool bindPager)
        {
            loaderStatus.Show("Retrieving apps...", true);
            _folder = folder;
            _searchText = searchText;

            try
            {
                // Set Title and events
                Title = "MY APPS > " + _folder.FolderName;
                tbPageTop.Text = _folder.FolderName;
                OnCategoryTitleSet(new TitleSetEventArgs(Title));
                dpMain.PageIndex = pageIndex;

                // Setup App Loader using params
                // Load Apps in Threaded queue
                DownloadedAppLoader loader = new DownloadedAppLoader();
                loader.CurrentFolder = _folder;
                loader.DownloadParams.FilterName = _searchText;
                // A folder named "ALL" leaves the folder filter unset, so the loader is not
                // narrowed to one folder id.
                if (_folder != null && _folder.FolderName != "ALL")
                    loader.DownloadParams.FilterFolder = _folder.FolderId;
                loader.DownloadParams.PageNumber = pageIndex;
                loader.DownloadParams.RecordsPerPage = ItemsPerPage;
                loader.DownloadParams.Sort = SortType;
                // When false, the completion handler leaves the pager's item count as it is; the
                // pager and sort handlers pass false, while the plain overloads pass true.
                loader.BindPager = bindPager;
                loader.AppLoadComplete += AppLoad_Complete;
                loader.DoWorkAsync();                
            }
            catch
            {
                ShowMessageDialog("Market Place Error", "An error occurred while trying to retrieve Market Place information.");
                loaderStatus.Show("No apps found.", false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Completion callback of DownloadedAppLoader; it reads the loader's outputs to fill the
        /// view and, if requested, sets the pager's total count from the loader's total.
        /// </summary>
        private void AppLoad_Complete(object sender, EventArgs e)
        {
            try
            {
                DownloadedAppLoader myLoader = sender as DownloadedAppLoader;
                // On a reported failure the previous Products are left in place; the early return
                // still runs the finally block below.
                if (!myLoader.OutSuccess)
                {
                    ShowMessageDialog("Market Place Error", myLoader.OutErrorMsg);
                    return;
                }
                Inner_LoadApps(myLoader.OutDownloads);
                if (myLoader.BindPager)
                    dpMain.ItemCount = (int) myLoader.OutTotalDownloadCount;
            }
            catch
            {
                ShowMessageDialog("Market Place Error", "There was an error while trying to retrieve Market Place information.");
            }
            finally
            {
                // Runs on success, failure and exception alike: the spinner is hidden when
                // anything is listed, otherwise it stays with a "No apps found." message.
                if (Products.Count > 0)
                    loaderStatus.Hide();
                else
                    loaderStatus.Show("No apps found.", false);
            }
        }

        /// <summary>
        /// Reloads the current page with the new sort without rebinding the pager, then notifies
        /// the parent; nothing happens before any folder has been loaded.
        /// </summary>
        private void cbSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_folder == null)
                return;

            if(!LoadApps(_folder, _searchText, dpMain.PageIndex, false))
            {
                ShowMessageDialog("Market Place Error", "We were unable to load products at this time.  Please try reloading products.");
                return;
            }

            // Raise Sort changed event for parent control
            OnSort(new ClientDownloadSortEventArgs((ClientDownloadSort)cbSort.SelectedValue));
        }

        /// <summary>
        /// Loads the page the pager moved to, leaving the item count untouched, and then passes
        /// both indexes to the parent.
        /// </summary>
        private void dpMain_PageIndexChanged(object sender, Telerik.Windows.Controls.PageIndexChangedEventArgs e)
        {
            if (_folder == null)
                return;

            if (!LoadApps(_folder, _searchText, e.NewPageIndex, false))
            {
                ShowMessageDialog("Market Place Error", "We were unable to load the Market Place apps at this time.  Please try reloading.");
                return;
            }

            // Raise Page changed event for parent control
            OnPageIndexChanged(new EventHandlers.PageIndexChangedEventArgs(e.NewPageIndex, e.OldPageIndex));
        }

        /// <summary>
        /// All three view buttons share this handler; the sender decides the view, which starts at
        /// Icon if no button matches.
        /// </summary>
        private void rdoView_Click(object sender, RoutedEventArgs e)
        {
            AVViewType viewType = AVViewType.Icon;
            if (sender == rdoIconView)
                viewType = AVViewType.Icon;
            if (sender == rdoListView)
                viewType = AVViewType.List;
            if (sender == rdoCoverFlowView)
                viewType = AVViewType.CoverFlow;

            // Update view type and buil new view
            ViewType = viewType;
            SetView(viewType);

            // Raise view changed event for parent control
            OnViewChanged(new ViewChangedEventArgs(viewType));
        }

        /// <summary>
        /// Hides all three panels and empties all three item lists, then shows and fills only the
        /// one matching the checked radio button; newView itself is not read.
        /// </summary>
        private void SetView(AVViewType newView)
        {
            // Switch sessions
            ++_sessionId;

            spIcon.Visibility = Visibility.Collapsed;
            spList.Visibility = Visibility.Collapsed;
            spCoverFlow.Visibility = Visibility.Collapsed;
            icIconView.Items.Clear();
            lvProducts.Items.Clear();
            rcProducts.Items.Clear();
            switch (ViewType)
            {
                case AVViewType.Icon:
                    {
                        spIcon.Visibility = Visibility.Visible;
                        // Each item is added in its own background-priority dispatcher call so a
                        // long list does not block the UI thread; e.g. if the view changes while
                        // 40 adds are queued, the session moves from 3 to 4 and those queued adds
                        // with id 3 are all skipped.
                        foreach (var p in Products)
                        {
                            // The per-iteration copies pin this item and this session id inside
                            // the queued delegate.
                            ClientDownload pCopy = p;
                            int sId = _sessionId;
                            Dispatcher.BeginInvoke(new System.Action(delegate()
                                    {
                                        if(sId == _sessionId)
                                            icIconView.Items.Add(pCopy);
                                    }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                        break;
                    }
                case AVViewType.List:
                    {
                        spList.Visibility = Visibility.Visible;
                        foreach (var p in Products)
                        {
                            ClientDownload pCopy = p;
                            int sId = _sessionId;
                            Dispatcher.BeginInvoke(new System.Action(delegate()
                            {
                                if(sId == _sessionId)
                                    lvProducts.Items.Add(pCopy);
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                        break;
                    }
                case AVViewType.CoverFlow:
                    {
                        spCoverFlow.Visibility = Visibility.Visible;
                        SetupCoverFlow();
                        break;
                    }
            }
        }

        /// <summary>
        /// Fills the carousel in one queued background call and sizes the slider so its range maps
        /// one step to one carousel index.
        /// </summary>
        private void SetupCoverFlow()
        {
            rcProducts.ReflectionSettings.Visibility = Visibility.Visible;
            rcProducts.Items.Clear();
            if (Products.Count > 0)
            {
                int sId = _sessionId;
                Dispatcher.BeginInvoke(new System.Action(delegate()
                    {
                        foreach (ClientDownload app in Products)
                        {
                            // Stops filling as soon as a newer SetView has started, leaving the
                            // old partial list to be cleared by that build.
                            if (sId != _sessionId)
                                return;
                            rcProducts.Items.Add(app);
                        }
                        // The first app is brought into view, selected and made current, so
                        // carousel and slider start together at index 0.
                        rcProducts.BringDataItemIntoView(rcProducts.Items[0]);
                        rcProducts.SelectedItem = rcProducts.Items[0];
                        rcProducts.CurrentItem = rcProducts.Items[0];
                    }), System.Windows.Threading.DispatcherPriority.Background);
            }
            rsProducts.Minimum = 0;
            // With n apps the slider runs 0 to n-1, e.g. 12 apps give 0..11, matching carousel
            // indexes.
            rsProducts.Maximum = (Products.Count - 1);
            // Carousel and slider are both collapsed when there is nothing to show.
            rcProducts.Visibility = rsProducts.Visibility = ((Products.Count > 0) ? Visibility.Visible : Visibility.Collapsed);
        }

        protected virtual void OnSort(ClientDownloadSortEventArgs e)
        {
            if (Sort != null)
                Sort(this, e);
        }

        protected virtual void OnPageIndexChanged(EventHandlers.PageIndexChangedEventArgs e)
        {
            if (PageIndexChanged != null)
                PageIndexChanged(this, e);
        }

        protected virtual void OnViewChanged(ViewChangedEventArgs e)
        {
            if (ViewChanged != null)
                ViewChanged(this, e);
        }

        /// <summary>
        /// Forwards the original sender so the parent can tell which view raised the click.
        /// </summary>
        protected virtual void OnAppSelected(object sender, AppClickEventArgs e)
        {
            if (AppSelected != null)
                AppSelected(sender, e);
        }

        protected virtual void OnCategoryTitleSet(TitleSetEventArgs e)
        {
            if (CategoryTitleSet != null)
                CategoryTitleSet(this, e);
        }

        /// <summary>
        /// Starts an install for downloadable or unavailable apps, then continues only if the app's
        /// state reads as Installed; running it either reports success upward or, when the app is
        /// not found, opens a modal form that can remove it.
        /// </summary>
        private void HandleAppClick(object sender, AppClickEventArgs e)
        {
            if (e.App == null) return;
            if (e.App.AppState == ApplicationState.Downloadable || e.App.AppState == ApplicationState.Unavailable)
            {
                CurrentApp.BeginApplicationInstall(e.App);
            }
            if (e.App.AppState != ApplicationState.Installed) return;

            switch (ClientUtils.RunApp(e.App))
            {
                case ApplicationRunError.Success:
                    OnAppSelected(sender, e);
                    break;
                case ApplicationRunError.AppNotFound:
                    {
                        var appUnavInstruct = new App_UnavailableForm(e.App);
                        // If the unavailable form removes the download, HandleAppRemoved takes the
                        // app out of this view as well.
                        appUnavInstruct.ClientDownloadRemoved += HandleAppRemoved;
                        var h = new PopupFrame("Application Unavailable", appUnavInstruct, Window.GetWindow(this))
                        {
                            SizeToContent = SizeToContent.WidthAndHeight
                        };
                        h.ShowDialog();
                    }
                    break;
            }
        }

        /// <summary>
        /// In the carousel, clicking an app that is not selected only selects it; a click on the
        /// already selected app launches it.
        /// </summary>
        private void HandleAppClickCF(object sender, AppClickEventArgs e)
        {
            if (rcProducts.SelectedItem != e.App)
                rcProducts.SelectedItem = e.App;
            else
                HandleAppClick(sender, e);
        }

        /// <summary>
        /// Asks for confirmation, removes the app from the current folder through ContentManager
        /// and, on success, reloads the current page with the pager rebound so the count reflects
        /// the removal.
        /// </summary>
        private void HandleAppRemovedFromFolder(object sender, AppClickEventArgs e)
        {
            if (_folder == null || e.App == null)
            {
                ShowMessageDialog("Remove App Error", "We could not remove the app from the requested folder because the selected folder or application information is unavailable.  Please try removing the selected app again, and if the problem continues, contact support.");
                return;
            }

            bool? res = ShowMessageConfirmDialog("Remove App", string.Format("Are you sure you want to remove '{0}' from folder '{1}'?", e.App.Name, _folder.FolderName));

            // A closed dialog (null) is treated the same as No.
            if (res == null || res.Value == false)
                return;

            // User selected Yes
            bool success = ContentManager.Folders_RemoveAppFromFolder(_folder.FolderId, e.App.AppId);
            if (success == false)
            {
                ShowMessageDialog("Remove App Error", "We could not remove the app from the requested folder due to an unexpected error.  Please try removing the selected app again, and if the problem continues, contact support.");
                return;
            }

            LoadApps(_folder, _searchText, dpMain.PageIndex);
        }

        /// <summary>
        /// Slider to carousel sync: values in range select and show the carousel item at that
        /// index, and the flag marks the carousel's resulting selection change to be ignored.
        /// </summary>
        private void rsProducts_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // This change came from rcProducts_SelectionChanged setting the slider, so it is
            // consumed once and not echoed back.
            if (_stopChange == true)
            {
                _stopChange = false;
                return;
            }
            _valueChanged = true;
            if (e.NewValue >= 0 && e.NewValue < rcProducts.Items.Count)
            {
                rcProducts.BringDataItemIntoView(rcProducts.Items[(int)e.NewValue]);
                rcProducts.SelectedItem = rcProducts.Items[(int)e.NewValue];
                rcProducts.CurrentItem = rcProducts.Items[(int)e.NewValue];
            }
        }

        /// <summary>
        /// Carousel to slider sync: finds the newly selected item's index by reference and moves
        /// the slider there, flagging that move to be ignored.
        /// </summary>
        private void rcProducts_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // This selection change came from the slider, so it is consumed once and not echoed
            // back.
            if (_valueChanged == true)
            {
                _valueChanged = false;
                return;
            }

            for (int i = 0; i < rcProducts.Items.Count; i++)
            {
                if (rcProducts.Items[i] == e.AddedItems[0])
                {
                    _stopChange = true;
                    rsProducts.Value = i;
                    return;
                }
            }
        }

        /// <summary>
        /// For the list view the payload is the ListView's current selection; the icon and carousel
        /// views use the app recorded on mouse down. The query is always accepted.
        /// </summary>
        protected void OnAppDraggedQuery(object sender, DragDropQueryEventArgs e)
        {
            if (sender is ListView)
                _selectedApp = ((sender as ListView).SelectedItem) as ClientDownload;

            if (_selectedApp != null)
                e.Options.Payload = _selectedApp;

            e.QueryResult = true;
            e.Handled = true;
        }

        /// <summary>
        /// While a drag is in progress, shows a cue holding just the dragged app, drawn with the
        /// template of the view it came from.
        /// </summary>
        private void OnAppDraggedInfo(object sender, DragDropEventArgs e)
        {
            ClientDownload selApp = e.Options.Payload as ClientDownload;
            List<ClientDownload> selApps = new List<ClientDownload>();
            selApps.Add(selApp);

            switch(e.Options.Status)
            {
                case DragStatus.DragInProgress:
                    {
                        var dragCue = new TreeViewDragCue();
                        // ListView is tested before ItemsControl because a ListView is also an
                        // ItemsControl; its cue uses the first grid column's cell template.
                        if (sender is ListView)
                            dragCue.ItemTemplate = ((sender as ListView).View as GridView).Columns[0].CellTemplate;
                        else if (sender is ItemsControl)
                            dragCue.ItemTemplate = (sender as ItemsControl).ItemTemplate;
                        else
                            dragCue.ItemTemplate = (sender as RadCarousel).ItemTemplate;
                        dragCue.ItemsSource = selApps;
                        e.Options.DragCue = dragCue;
                        break;
                    }
            }
        }

        /// <summary>
        /// Walks up the visual tree from current, including current itself, and returns the first
        /// element of type T, or null when the root is passed.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        private void HandleAppMouseLeftButtonDown(object sender, AppClickEventArgs e)
        {
            // Remembered so OnAppDraggedQuery has a payload for sources that are not a ListView.
            _selectedApp = e.App;
        }

        private void btnLaunch_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The launch button sits inside an item template, so its data context is the app to
            // act on.
            HandleAppClick(sender, new AppClickEventArgs(btn.DataContext as ClientDownload));
        }

        private void lvProducts_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var lv = sender as ListView;
            // Uses whatever the ListView has selected at the time of the event.
            HandleAppClick(sender, new AppClickEventArgs(lv.SelectedItem as ClientDownload));
        }

        private void lvProducts_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var lv = sender as ListView;
            // Uses whatever the ListView has selected at the time of the event.
            HandleAppClick(sender, new AppClickEventArgs(lv.SelectedItem as ClientDownload));
        }

        /// <summary>
        /// Queued at background priority so the removal runs after the unavailable-form dialog's
        /// own handling; the app is found in Products by AppId and then removed from each view's
        /// item list.
        /// </summary>
        private void HandleAppRemoved(object sender, AppClickEventArgs e)
        {
            AppClickEventArgs copy = e;
            Dispatcher.BeginInvoke(new System.Action(delegate()
            {
                ClientDownload app = Products.FirstOrDefault(p => p.AppId == copy.App.AppId);
                if (app != null)
                {
                    Products.Remove(app);
                    icIconView.Items.Remove(copy.App);
                    lvProducts.Items.Remove(copy.App);
                    // The carousel is rebuilt rather than edited so its items and the slider's
                    // range follow the new count.
                    if (ViewType == AVViewType.CoverFlow)
                        SetView(AVViewType.CoverFlow);
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}

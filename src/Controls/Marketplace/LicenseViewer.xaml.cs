/*
 * Shows license keys in a paged list that can be filled two ways. LoadLicenseKeys reads keys
 * stored on this machine for a single app. LoadLicenses(searchText) opens a modal login popup, and
 * the popup's Login handler starts a LicenseKeyLoader fetch with the entered credentials.
 * LicenseLoad_Complete takes the loader's results, refills the shared Licenses collection through
 * Inner_LoadLicenses and sets the dpMain pager total. The credentials and search text are kept in
 * fields so that a pager page change can rerun the same query for another page, while loaderStatus
 * and icViewer take turns being visible during work.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.Controls.SignUp;
using Belrezo.AvenueClient.AppServices;
using Telerik.Windows.Controls;
using System.Collections.ObjectModel;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.Controls.Spinners;


namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class LicenseViewer : AVPageBase
    {
        /// <summary>
        /// These hold the credentials and search text from the last credential load;
        /// dpMain_PageIndexChanged reuses them to fetch another page of the same query.
        /// </summary>
        private string _userName = null;
        private string _password = null;

        private string _searchText = null;

        /// <summary>
        /// Inner_LoadLicenses calls Clear on this field directly, so it must be non-null by then;
        /// the constructor assigns it through the property.
        /// </summary>
        private ObservableCollection<LicenseKey> _licenses = null;

        /// <summary>
        /// Set when the viewer shows one app's keys only (see LoadLicenseKeys).
        /// </summary>
        private ClientDownload _app = null;

        #region Events

        public delegate void AppSelectedEventHandler(object sender, AppClickEventArgs e);
        public delegate void CategoryTitleSetEventHandler(object sender, TitleSetEventArgs e);
        public delegate void LicenseLoadCompleteEventHandler(object sender, EventArgs e);
        public delegate void LicenseLoadStartEventHandler(object sender, EventArgs e);
        public delegate void PageIndexChangedEventHandler(object sender, Belrezo.AvenueClient.EventHandlers.PageIndexChangedEventArgs e);
        public delegate void SortEventHandler(object sender, ClientDownloadSortEventArgs e);
        public delegate void ViewChangedEventHandler(object sender, ViewChangedEventArgs e);

        /// <summary>
        /// PageIndexChanged is raised after a pager change has started a new load, and
        /// CategoryTitleSet each time a credential load begins.
        /// </summary>
        public event PageIndexChangedEventHandler PageIndexChanged;
        public event SortEventHandler Sort;
        public event ViewChangedEventHandler ViewChanged;
        public event LicenseLoadStartEventHandler LicenseLoadStart;
        public event LicenseLoadCompleteEventHandler LicenseLoadComplete;
        public event AppSelectedEventHandler AppSelected;
        public event CategoryTitleSetEventHandler CategoryTitleSet;
        
        #endregion

        #region Properties

        /// <summary>
        /// The getter creates an empty collection on first read, so it never returns null, even
        /// after the setter was given null.
        /// </summary>
        public ObservableCollection<LicenseKey> Licenses
        {
            get
            {
                if (_licenses == null)
                {
                    _licenses = new ObservableCollection<LicenseKey>();
                }

                return _licenses;
            }

            set { _licenses = value; }
        }

        #endregion


        #region Constructors

        public LicenseViewer() : base()
        {
            InitializeComponent();
            Licenses = new ObservableCollection<LicenseKey>();
        }

        /// <summary>
        /// This limits the viewer to one app: Inner_LoadLicenses drops keys whose ProductId differs
        /// from this app's, and LoadLicenseKeys reads only this app's local keys.
        /// </summary>
        public LicenseViewer(ClientDownload app) : this()
        {
            _app = app;
        }

        #endregion

        #region Main Methods

        #region Spinner Methods

        /// <summary>
        /// Showing the status collapses icViewer, and HideSpinner makes it visible again, so only
        /// one of the two is on screen at a time.
        /// </summary>
        public void ShowSpinner(string msg, bool bShowSpinner)
        {
            this.loaderStatus.Show(msg, bShowSpinner);
            this.icViewer.Visibility = Visibility.Collapsed;
        }

        public void HideSpinner()
        {
            this.loaderStatus.Hide();
            this.icViewer.Visibility = Visibility.Visible;
        }
        #endregion
        #region Load Methods

        /// <summary>
        /// Page size and index live on the dpMain pager; LoadLicenses sends ItemsPerPage as the
        /// server page size, so a change here only takes effect on the next load.
        /// </summary>
        public int ItemsPerPage
        {
            get { return this.dpMain.PageSize; }
            set { this.dpMain.PageSize = value; }
        }

        public int SelectedPageIndex
        {
            get { return this.dpMain.PageIndex; }
            set { this.dpMain.PageIndex = value; }
        }

        /// <summary>
        /// Replaces the list contents in place, skipping keys for other products when _app is set;
        /// a null list leaves the view bound but empty. Example: with _app.ProductId 7 and keys for
        /// products 7, 3 and 7, two keys are shown.
        /// </summary>
        private void Inner_LoadLicenses(List<global::Belrezo.Common.Objects.LicenseKey> licenses)
        {

            _licenses.Clear();

            if (licenses == null)
            {
                this.icViewer.ItemsSource = Licenses;
                return;
            }

            foreach (LicenseKey lic in licenses)
            {
                if (_app != null && lic.ProductId != _app.ProductId)
                    continue;
                _licenses.Add(lic);
            }
            this.icViewer.ItemsSource = Licenses;
        }

        /// <summary>
        /// Shows the keys kept on this machine for the app given to the constructor;
        /// DownloadedAppViewBase fetches and stores them once the user has confirmed the login.
        /// </summary>
        public void LoadLicenseKeys()
        {
            List<EndUserLicenseKey> keys;
            // This reads _app.ProductId, so it only works on a viewer built with the
            // ClientDownload constructor.
            ContentManager.EndUserLicenseKey_Get(_app.ProductId, out keys);
            // This relies on each EndUserLicenseKey converting implicitly to LicenseKey; a null
            // result is passed as null so the view clears.
            Inner_LoadLicenses(keys == null ? null : keys.ConvertAll<LicenseKey>(k => k));
            HideSpinner();
        }

        /// <summary>
        /// Stores the search text and asks for credentials in a modal popup, and the fetch itself
        /// starts from PerformLoginCheck. ShowDialog blocks until the popup closes, so the returned
        /// true only means the dialog ran.
        /// </summary>
        public bool LoadLicenses(string searchText)
        {
            _searchText = searchText;

            ShowSpinner("Checking Licenses...", true);
            // Unbinding hides any earlier keys while the login dialog is open.
            this.icViewer.ItemsSource = null;
            var uc = new Belrezo.AvenueClient.Controls.SignUp.UserLoginCheck()
            {
                Title = "Validate Login"
            };
            // Both handlers close the popup's window, which is what ends the ShowDialog call
            // below.
            uc.Login += new UserLoginCheck.LoginEventHandler(PerformLoginCheck);
            uc.LoginCancelled += new UserLoginCheck.LoginCancelledEventHandler(PerformLoginCheckCancelled);

            var pFrame = new Belrezo.AvenueClient.MasterTemplates.PopupFrame("License Validation", uc, Window.GetWindow(this)) { SizeToContent = System.Windows.SizeToContent.WidthAndHeight };
            pFrame.ShowDialog();

            return true;
        }

        /// <summary>
        /// Closes the login popup before starting the credential load; the search text comes from
        /// the field set by the one-argument LoadLicenses.
        /// </summary>
        private void PerformLoginCheck(object sender, UserLoginCheckEventArgs e)
        {
            var loginCheck = sender as Belrezo.AvenueClient.Controls.SignUp.UserLoginCheck;
            var parentWindow = Window.GetWindow(loginCheck);
            if (parentWindow != null)
            {
                parentWindow.Close();
            }

            HideSpinner();
            // HideSpinner makes icViewer visible again; the overload below shows loaderStatus
            // without collapsing the list.
            LoadLicenses(e.UserName, e.Password, _searchText);
        }

        private void PerformLoginCheckCancelled(object sender, EventArgs e)
        {
            var loginCheck = sender as Belrezo.AvenueClient.Controls.SignUp.UserLoginCheck;
            var parentWindow = Window.GetWindow(loginCheck);
            if (parentWindow != null)
            {
                parentWindow.Close();
            }
            HideSpinner();
            // Cancelling leaves an empty list rather than keys from any earlier load.
            Inner_LoadLicenses(null);
        }

        public bool LoadLicenses(string userName, string password, string searchText)
        {
            // This convenience overload and the next start at the given page (0 here) and rebind
            // the pager count.
            return this.LoadLicenses(userName, password, searchText, 0, true);
        }

        public bool LoadLicenses(string userName, string password, string searchText, int pageIndex)
        {
            return this.LoadLicenses(userName, password, searchText, pageIndex, true); 
        }

        /// <summary>
        /// Saves the credentials and search text for later page changes, sets the page title, then
        /// starts an asynchronous fetch and returns at once, with results arriving in
        /// LicenseLoad_Complete. It returns false only if setting up or starting the loader throws,
        /// in which case an error message is shown instead.
        /// </summary>
        public bool LoadLicenses(string userName, string password, string searchText, int pageIndex, bool bindPager)
        {
            this.loaderStatus.Show("Searching licenses...", true);
            _userName = userName;
            _password = password;
            _searchText = searchText;

            Title = "License Keys";
            OnCategoryTitleSet(new TitleSetEventArgs(Title));

            try
            {
                var loader = new Belrezo.AvenueClient.AppServices.LicenseKeyLoader();
                loader.Proxy = CurrentApp.ProxyClient;
                loader.UserName = userName;
                loader.Password = password;
                loader.LicenseParams.PageNumber = pageIndex;           //initial pass at 0, will default to paging number
                loader.LicenseParams.RecordsPerPage = this.ItemsPerPage;        //uses the # selected by the user
                loader.LicenseParams.FilterName = searchText;
                loader.BindPager = bindPager;

                loader.LicenseLoadComplete += new LicenseKeyLoader.LicenseLoadCompleteEventHandler(LicenseLoad_Complete);

                loader.DoWorkAsync();

            }
            catch (Exception ex)
            {
                this.loaderStatus.Show(
                    "An error occurred while trying to retrieve Market Place information.  Please try reloading the page and if the problem continues, contact support.",
                    false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs when a LicenseKeyLoader finishes. If the loader reports a new session, the
        /// credentials and proxy alias are first passed to CurrentApp.HandleUserLoggedIn. On
        /// failure the error text is shown and the list is left as it was.
        /// </summary>
        private void LicenseLoad_Complete(object sender, EventArgs e)
        {
            try
            {

                var loader = sender as LicenseKeyLoader;

                if (loader.NewSessionStarted)
                {
                    var mConnectionCache = new global::Belrezo.Common.Objects.ConnectionCache()
                    {
                        Email = loader.UserName,
                        Password = loader.Password,
                        Alias = CurrentApp.ProxyClient.UserAlias
                    };
                    CurrentApp.HandleUserLoggedIn(new UserLoginEventArgs(false, mConnectionCache, null));
                }

                #region generic message handling
                // On success the list is refilled, and only loads with BindPager set update the
                // pager's total item count.
                var totalLicenseCount = loader.OutTotalLicenseCount;

                if (!loader.OutSuccess)
                {
                    this.loaderStatus.Show(
                        String.Format("License Key Error: {0}", loader.OutErrorMsg ), false);
                    return;
                }
                else
                {
                    Inner_LoadLicenses(loader.OutLicenses);
                    // Page changes pass bindPager false, so the total set by the first load stays
                    // in place and the pager is not reset.
                    if (loader.BindPager == true)  //Only update the pager if the flag is sets
                    {
                        this.dpMain.ItemCount = (int)loader.OutTotalLicenseCount;
                    }
                    // The header reads the pager's count, so it keeps showing the overall total on
                    // later pages, for example LICENSE KEYS (45) while one page lists 20 keys.
                    this.tbPageTop.Text = "LICENSE KEYS (" + this.dpMain.ItemCount.ToString() + ")";

                    // The message depends on this page's keys alone, not on the total count.
                    if (loader.OutLicenses != null && loader.OutLicenses.Count > 0)
                        this.loaderStatus.Hide();
                    else
                        this.loaderStatus.Show("No licenses found.", false);

                    return;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception here, including a sender that is not a LicenseKeyLoader (loader is
                // then null), shows a generic error and empties the list.
                this.loaderStatus.Show("There was an error while trying to retrieve license key information.  Please try reloading the page, and if the problem continues, contact support.", false);
                Inner_LoadLicenses(null);
                return;
            }
        }
        #endregion

        /// <summary>
        /// Refetches the newly selected page with the stored credentials and search text, passing
        /// bindPager false so the total count is kept. A false return means loader setup threw; in
        /// that case a dialog is shown and PageIndexChanged is not raised.
        /// </summary>
        private void dpMain_PageIndexChanged(object sender, Telerik.Windows.Controls.PageIndexChangedEventArgs e)
        {
            if (LoadLicenses(this._userName, this._password, this._searchText, e.NewPageIndex, false) == false)
            {
                ShowMessageDialog("License Key Error", "We were unable to load your license keys at this time.  Please try reloading.");
                return;
            }

            OnPageIndexChanged(new Belrezo.AvenueClient.EventHandlers.PageIndexChangedEventArgs(e.NewPageIndex, e.OldPageIndex));
        }

        #endregion


        #region Overriden Methods

        /// <summary>
        /// Each On* method raises its event only when a handler is attached; OnAppSelected passes
        /// on the given sender rather than this.
        /// </summary>
        protected virtual void OnSort(ClientDownloadSortEventArgs e)
        {
            if (this.Sort != null)
            {
                this.Sort(this, e);
            }
        }

        protected virtual void OnPageIndexChanged(Belrezo.AvenueClient.EventHandlers.PageIndexChangedEventArgs e)
        {
            if (this.PageIndexChanged != null)
            {
                this.PageIndexChanged(this, e);
            }
        }

        protected virtual void OnViewChanged(ViewChangedEventArgs e)
        {
            if (this.ViewChanged != null)
            {
                this.ViewChanged(this, e);
            }
        }

        protected virtual void OnLicenseLoadStart(EventArgs e)
        {
            if (this.LicenseLoadStart != null)
            {
                this.LicenseLoadStart(this, e);
            }
        }

        protected virtual void OnLicenseLoadComplete(EventArgs e)
        {
            if (this.LicenseLoadComplete != null)
            {
                this.LicenseLoadComplete(this, e);
            }
        }

        protected virtual void OnAppSelected(object sender, AppClickEventArgs e)
        {
            if (this.AppSelected != null)
            {
                this.AppSelected(sender, e);
            }
        }

        protected virtual void OnCategoryTitleSet(TitleSetEventArgs e)
        {
            if (this.CategoryTitleSet != null)
            {
                this.CategoryTitleSet(this, e);
            }
        }

        #endregion

        private void btnToDownloads_Click(object sender, RoutedEventArgs e)
        {
            // Goes back in the hosting navigation history only if there is an entry; otherwise the
            // click does nothing.
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }

        
    }
}

/*
 * Builds each top-level page when it is asked for, wires that page's events back to this window,
 * shows it in one frame and remembers the context name and arguments for the search box.
 * Window_Loaded runs the start-up in a fixed order: licence check, splash, local database and
 * settings, categories into the store menu, folders, the remembered sign-in, then the queued
 * downloads, and finally Home. Menu clicks, header links and page events navigate by context name
 * through Go, which hands the name to CurrentApp.NavigateTo. LoadPageFromContext is where a name
 * becomes a page. Logins from popups, settings, sign-up and the remembered login all end in
 * HandleUserLoggedIn, which updates the header's user text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.DragDrop;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;
using Belrezo.Util.Extensions;
using Belrezo.Util.Helpers;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.AvenueClient.Controls.Apps;
using Belrezo.AvenueClient.Controls.Home;
using Belrezo.AvenueClient.Controls.Invite;
using Belrezo.AvenueClient.Controls.Marketplace;
using Belrezo.AvenueClient.Controls.SignUp;

namespace Belrezo.AvenueClient
{
    /// <summary>
    /// The program's shell: header (user, wish list, cart, search), the menu and the page frame.
    /// Creates the top-level pages on demand, routes their events, and runs the start-up once the
    /// window is loaded.
    /// </summary>
    public partial class MainWindow : AVWindowBase
    {
        /// <summary>Contexts whose page filters by the search text; elsewhere a search searches the store.</summary>
        private static readonly string[] SearchableContexts = { "Category", "InstalledApps", "DownloadHistory", "Licenses", "Updates" };

        /// <summary>
        /// Name of the context LoadPageFromContext was last asked for. It is null until the first
        /// page is loaded, and then the search box falls back to Category.
        /// </summary>
        private string _context;
        /// <summary>
        /// Arguments of that context, kept so that a search on a searchable page reloads the same
        /// category, team or folder. It starts as an empty array, not null.
        /// </summary>
        private object[] _contextArgs = new object[0];

        /// <summary>The home page, created the first time it is shown.</summary>
        public Controls.Home.Updates Updates { get; private set; }

        public MainWindow()
        {
            InitializeComponent();
            // Example: on InstalledApps with folder F, a search loads InstalledApps(F) again. On
            // Home or Cart it loads Category with no arguments, which means CategoryOf(0). The
            // typed text itself is read inside LoadPageFromContext.
            ctlSearch.SearchPerformed += (s, e) =>
            {
                bool here = SearchableContexts.Contains(_context);
                LoadPageFromContext(here ? _context : "Category", here ? _contextArgs : new object[0]);
            };
        }

        #region Start-up

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A second instance has no proxy: App is already shutting it down.
            if (CurrentApp.ProxyClient == null)
                return;

            // First run: the welcome page leads to the licence agreement, which writes LicCheck.
            // Nothing starts until it is agreed.
            if (!LicenceAgreed())
            {
                var welcome = new OneTimeStart();
                var popup = new PopupFrame("WELCOME", welcome, this) { SizeToContent = SizeToContent.WidthAndHeight };
                // Closing the popup when the agreement completes ends ShowDialog, so the registry
                // check below sees what the agreement wrote.
                welcome.LicenseAgreementComplete += (s, a) => popup.Close();
                popup.ShowDialog();
                // Closing the popup any other way leaves LicCheck not equal to 1, so the program
                // shuts down instead of starting.
                if (!LicenceAgreed())
                {
                    Application.Current.Shutdown();
                    return;
                }
            }

            // The splash is shown modeless, so the start-up steps below run while it is up. It is
            // closed just before Home.
            var splash = new SplashScreen { Owner = this };
            splash.Show();
            SetStatus(splash, "Preparing local data...");
            ContentManager.CheckDatabase();
            object settings;
            RegistryUtils.ReadFromRegistry("Avenue", "Settings", out settings);
            // A registry value that is not a string reaches XMLDeserialize as null. Whenever no
            // ClientSettings comes back, defaults are used, so ClientSettings is not null after
            // this line.
            CurrentApp.ClientSettings = (settings as string).XMLDeserialize(typeof(ClientSettings)) as ClientSettings ?? new ClientSettings();
            // CheckCompatibility reads the field this getter fills.
            HardwareSettings hardware = CurrentApp.ClientHardwareSettings;

            SetStatus(splash, "Loading categories...");
            var categories = new CategoryLoader { Proxy = CurrentApp.ProxyClient };
            // DoWork is called directly, so this blocks until the categories arrive, and the store
            // menu is filled before Home is shown.
            categories.DoWork();
            // Each menu item's Tag is its Category, which Open sends to the Category context. If
            // OutCategories is null, no items are added, and CategoryOf later falls back to a new
            // Category named All.
            CurrentApp.Categories = categories.OutCategories;
            foreach (Category c in CurrentApp.Categories ?? new List<Category>())
                rpbiStore.Items.Add(new RadPanelBarItem { Header = c.Name, Tag = c });

            SetStatus(splash, "Loading your apps...");
            CurrentApp.RefreshClientFolders();

            // With no remembered login, start-up carries on signed out.
            ConnectionCache login = ContentManager.Login_Get();
            if (login != null)
            {
                SetStatus(splash, "Signing in...");
                SignIn(login);
            }

            // Downloads left in the queue: unfinished ones download again (once signed in), the
            // others (downloaded, paused, failed) are listed on the Downloads page.
            SetStatus(splash, "Resuming downloads...");
            List<ClientDownload> queued;
            // If the queue cannot be read, neither list is filled, so nothing resumes and nothing
            // is listed.
            if (ContentManager.Downloads_GetQueued(out queued))
            {
                var resume = queued.FindAll(d => d.AppState == ApplicationState.Initializing || d.AppState == ApplicationState.Downloading);
                CurrentApp.QueueDownload(resume, false);
                // The entries are checked against resume with Contains, so each queued record goes
                // into at most one of the two lists. Canceled records go into neither.
                CurrentApp.QueuePendingInstall(queued.FindAll(d => !resume.Contains(d) && d.AppState != ApplicationState.Canceled));
            }

            splash.Close();
            Go("Home");
        }

        /// <summary>Automatic login with the remembered login (start-up, expired session).</summary>
        private void SignIn(ConnectionCache login)
        {
            var auth = new Authenticator { Proxy = CurrentApp.ProxyClient, ConnectionCache = login };
            auth.DoWork();
            // This window is passed as sender, so HandleUserLoggedIn finds no separate popup to
            // close. If the login fails, nothing is shown and the header keeps its text.
            if (auth.OutSuccess)
                HandleUserLoggedIn(this, new UserLoginEventArgs(false, login, null));
        }

        private static bool LicenceAgreed()
        {
            object value;
            // True only when the read succeeds and the value is the Int32 1. 1.Equals(object) is
            // false for a string "1" or a long 1.
            return RegistryUtils.ReadFromRegistry("Avenue", "LicCheck", out value) && 1.Equals(value);
        }

        private void SetStatus(SplashScreen splash, string text)
        {
            // Each status is followed by AllowUIToUpdate, because the next start-up step runs on
            // this same thread.
            splash.SetStatus(text);
            AllowUIToUpdate();
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Shows the page for a context. args: "Category" (Category[, Team]), "InstalledApps"
        /// (Folder). List pages are loaded with the search box's text.
        /// </summary>
        public void LoadPageFromContext(string ctx, params object[] args)
        {
            // A call such as LoadPageFromContext(ctx, null) passes a null array. It becomes empty
            // here, so the args[0] and args[1] reads below are guarded by Length.
            args = args ?? new object[0];
            object arg = args.Length > 0 ? args[0] : null;
            // Read once before the page is built. The list pages get it; the other contexts ignore
            // it.
            string search = ctlSearch.SearchText;
            // Recorded for every ctx, including names the switch does not handle and Invite when
            // the login check fails, so a later search uses whatever was asked for last.
            _context = ctx;
            _contextArgs = args;

            switch (ctx)
            {
                case "Home":
                    // Home is the only page kept and reused. It and its handlers are created once,
                    // so going back Home does not attach the handlers again. Every other context
                    // builds a new page each time.
                    if (Updates == null)
                    {
                        Updates = new Controls.Home.Updates();
                        Updates.ProductSelected += OnProductSelected;
                        Updates.ViewAllInstalledApps += (s, e) => Go("InstalledApps");
                        Updates.BrowseStore += (s, e) => Go("Marketplace");
                    }
                    Show(Updates);
                    break;
                case "Marketplace":
                    var store = new StoreHome();
                    store.ProductSelected += OnProductSelected;
                    Show(store);
                    break;
                case "Category":
                case "MostPopular":
                case "NewReleases":
                    // args[1] is optional; anything there that is not a Team gives a null Team.
                    // With no Category in args[0], the page uses CategoryOf(0).
                    var products = new ProductViewer { Team = args.Length > 1 ? args[1] as Team : null };
                    products.ProductSelected += OnProductSelected;
                    products.CategoryTitleSet += OnTitleSet;
                    // Show sets tbTitle from page.Title before the load starts, so a
                    // CategoryTitleSet raised by the load wins. If the load ran first and raised
                    // it at once, Show would overwrite that title.
                    Show(products);
                    if (ctx == "MostPopular")
                        products.LoadHottestProducts(search);
                    else if (ctx == "NewReleases")
                        products.LoadNewProducts(search);
                    else
                        products.LoadProducts(arg as Category ?? CategoryOf(0), search);
                    break;
                case "Cart":
                    var cart = new ShoppingCart();
                    cart.ShoppingCartItemSelected += OnProductSelected;
                    cart.NavigateToStore += (s, e) => Go("Marketplace");
                    Show(cart);
                    cart.LoadShoppingCartItems();
                    break;
                case "WishList":
                    var wishList = new WishList();
                    wishList.WishListItemSelected += OnProductSelected;
                    wishList.NavigateToStore += (s, e) => Go("Marketplace");
                    Show(wishList);
                    wishList.LoadWishListItems();
                    break;
                case "InstalledApps":
                    var apps = new AppViewer();
                    apps.AppSelected += OnAppSelected;
                    apps.CategoryTitleSet += OnTitleSet;
                    Show(apps);
                    // Without a folder (the MY APPS item itself) the page lists every app: AppViewer's "ALL".
                    apps.LoadApps(arg as Folder ?? new Folder { FolderName = "ALL" }, search);
                    break;
                case "ExistingApps":
                    var existing = new ExistingAppViewer();
                    existing.BackToMyApps += (s, e) => Go("InstalledApps");
                    Show(existing);
                    existing.LoadExistingApps();
                    break;
                case "NewFolder":
                    var folder = new Folder_Create();
                    folder.FolderCreated += OnFolderCreated;
                    folder.FolderCancelled += (s, e) => Go("InstalledApps");
                    Show(folder);
                    break;
                case "Downloads":
                    // Opening Downloads clears the (!) marker from the menu header.
                    ShowDownloadWarning(false);
                    var downloads = new DownloadViewer();
                    downloads.AppClick += OnAppSelected;
                    Show(downloads);
                    downloads.LoadDownloads();
                    break;
                case "DownloadHistory":
                    var history = new DownloadHistoryViewer();
                    history.ProductSelected += OnProductSelected;
                    history.CategoryTitleSet += OnTitleSet;
                    Show(history);
                    history.LoadApps(search);
                    break;
                case "Licenses":
                    var licenses = new LicenseViewer();
                    licenses.AppSelected += OnAppSelected;
                    licenses.CategoryTitleSet += OnTitleSet;
                    Show(licenses);
                    licenses.LoadLicenses(search);
                    break;
                case "Updates":
                    var updates = new Updates_Viewer();
                    updates.AppClick += OnAppSelected;
                    updates.CategoryTitleSet += OnTitleSet;
                    Show(updates);
                    updates.LoadUpdates(UpdateType.All, search);
                    break;
                case "Invite":
                    // The first page shows the signed-in user's referral link.
                    if (!CurrentApp.CheckLogin(null))
                        break;
                    // Reached only when CheckLogin(null) returns true. Otherwise the frame keeps
                    // the page it had.
                    var invite = new InviteViewer();
                    // Finishing the wizard sends the invitations and then goes Home. Cancelling
                    // goes Home without sending anything.
                    invite.RequestClose += (s, e) => { SendInvitations(e.Contacts); Go("Home"); };
                    invite.RequestCancel += (s, e) => Go("Home");
                    Show(invite);
                    break;
                case "Settings":
                    var mySettings = new MySettings();
                    // The settings page can sign a user in or create an account. Both go through
                    // the same handlers as the login popup and the sign-up page.
                    mySettings.UserLoggedIn += HandleUserLoggedIn;
                    mySettings.UserCreated += HandleUserUpdated;
                    Show(mySettings);
                    break;
                case "Register":
                    var register = new UserRegister();
                    register.UserCreated += HandleUserUpdated;
                    Show(register);
                    break;
                case "Support":
                    Show(new Support());
                    break;
                case "About":
                    // About opens as a modal window owned by this one. The frame and the title are
                    // left as they were.
                    new About { Owner = this }.ShowDialog();
                    break;
                case "GiftCard":
                    // For me: store credit bought as a cart item; for a friend: a gift.
                    var giftCard = new GiftCardAddPopup();
                    // For me, only the first item of GiftItems is bought or added. For a friend,
                    // the whole gift object is.
                    giftCard.GetItNow += (s, e) => { if (e.IsForMe) CurrentApp.PerformPurchase(e.Gift.GiftItems[0], true, true, null, null); else CurrentApp.PerformPurchase(e.Gift, true, true, null, null); };
                    giftCard.AddToCart += (s, e) => { if (e.IsForMe) CurrentApp.AddShoppingCartItem(e.Gift.GiftItems[0]); else CurrentApp.AddShoppingCartItem(e.Gift); };
                    new PopupFrame("GIFT CARD", giftCard, this) { SizeToContent = SizeToContent.WidthAndHeight }.ShowDialog();
                    break;
                case "RedeemGift":
                    new PopupFrame("REDEEM A GIFT", new GiftRedeemPopup(), this) { SizeToContent = SizeToContent.WidthAndHeight }.ShowDialog();
                    break;
                // Versions = { ... } adds to the list the new Product already holds rather than
                // assigning a new list, so it needs Product to create that list.
                case "ClientUpdate":
                    // The content server hands out its newest client package; the product only labels it.
                    new ClientUpdateViewer(new Product { Name = "Avenue Client", Versions = { new ProductVersion() } }) { Owner = this }.StartDownload();
                    break;
            }
        }

        private void Show(Page page)
        {
            // Frame navigation adds to the frame's back history. ShowProduct relies on that
            // history when the details page closes.
            framePages.Navigate(page);
            tbTitle.Text = page.Title;
        }

        private void Go(string ctx, params object[] args)
        {
            // Every menu click, header link and page event navigates by name through here to
            // CurrentApp, not straight to LoadPageFromContext.
            CurrentApp.NavigateTo(ctx, args);
        }

        /// <summary>Opens what a menu item or header link names: a context, a category or a folder.</summary>
        private void Open(object tag)
        {
            // A string tag is a context name. A Folder opens My Apps on that folder. Any other
            // non-null tag, such as a store Category, opens the Category page with it. A null tag
            // does nothing.
            if (tag is string)
                Go((string)tag);
            else if (tag != null)
                Go(tag is Folder ? "InstalledApps" : "Category", tag);
        }

        private void Menu_Click(object sender, MouseButtonEventArgs e)
        {
            // The innermost menu item under the mouse (a click on a category or folder is not its parent's).
            for (var d = e.OriginalSource as DependencyObject; d != null; d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
            {
                // The walk goes up through visual parents for Visuals and logical parents
                // otherwise, for example from a Run inside text, which is not a Visual. The first
                // RadPanelBarItem found wins. A click outside every item reaches null and does
                // nothing.
                if (d is RadPanelBarItem)
                {
                    Open(((RadPanelBarItem)d).Tag);
                    return;
                }
            }
        }

        private void Header_Click(object sender, MouseButtonEventArgs e)
        {
            // sender is cast without a check, so this handler must be attached only to
            // FrameworkElements.
            Open(((FrameworkElement)sender).Tag);
        }

        private void User_Click(object sender, MouseButtonEventArgs e)
        {
            // Signed in, this opens Settings. Signed out, the login is left to CheckLogin(null).
            if (CurrentApp.ProxyClient.IsLoggedIn)
                Go("Settings");
            else
                CurrentApp.CheckLogin(null);
        }

        private Category CategoryOf(uint categoryId)
        {
            // With no categories loaded or no matching id, a new Category named All is returned,
            // so callers never get null.
            Category category = null;
            if (CurrentApp.Categories != null)
                category = CurrentApp.Categories.Find(c => c.CategoryId == categoryId);
            return category ?? new Category { Name = "All" };
        }

        #endregion

        #region Page events

        private void OnProductSelected(object sender, ProductClickEventArgs e)
        {
            // complete is false, so a product without versions is fetched from the store before it
            // is shown.
            ShowProduct(e.Product, false);
        }

        private void OnAppSelected(object sender, AppClickEventArgs e)
        {
            // Null records and unmanaged apps are ignored. Any other app becomes a Product with
            // only an id, name and description; it has no versions, so ShowProduct fetches it.
            if (e.App != null && !e.App.IsUnmanaged)
                ShowProduct(new Product { ProductId = e.App.ProductId, Name = e.App.Name, Description = e.App.Description }, false);
        }

        /// <summary>
        /// Shows a product's details. A product known only by its id (an app record, a recently
        /// used app) is fetched from the store first.
        /// </summary>
        private void ShowProduct(Product p, bool complete)
        {
            if (p == null)
                return;

            // complete stops a second fetch. A loaded product is shown as it is, even without
            // versions, so this cannot loop.
            if (!complete && (p.Versions == null || p.Versions.Count == 0))
            {
                var loader = new ProductLoader { Proxy = CurrentApp.ProxyClient };
                loader.ProductParams.FilterProducts.Add(p.ProductId);
                // The handler captures loader in order to read its results once the load finishes.
                loader.ProductLoadComplete += (s, e) =>
                {
                    if (loader.OutSuccess && loader.OutProducts != null && loader.OutProducts.Count > 0)
                        ShowProduct(loader.OutProducts[0], true);
                    else
                        ShowMessageDialog("Product Details", string.IsNullOrEmpty(loader.OutErrorMsg) ? "The store has no details for this app." : loader.OutErrorMsg);
                };
                // Returns at once. The details page appears only when the load completes; on
                // failure the store's message is shown, or a default one.
                loader.DoWorkAsync();
                return;
            }

            var info = new InfoView(p);
            // Closing the details goes back one step to the page Show replaced. With no history,
            // the details page stays.
            info.InfoViewClosed += (s, e) => { if (framePages.CanGoBack) framePages.GoBack(); };
            info.GoToProductCategory += (s, e) => Go("Category", e.Product.Category ?? CategoryOf(e.Product.CategoryId));
            // The team link opens the Category page for CategoryOf(0), filtered through args[1] by
            // a Team built from the product's owner fields.
            info.GoToProductTeam += (s, e) => Go("Category", CategoryOf(0), new Team { TeamId = e.Product.OwnerTeamId, OwnerFullName = e.Product.OwnerTeamName });
            Show(info);
        }

        /// <summary>Invites the contacts the wizard collected (those with an e-mail address).</summary>
        private void SendInvitations(List<ImportedContact> contacts)
        {
            // Contacts without an e-mail are dropped. Example: 5 contacts, 2 of them without
            // e-mail, give 3 referrals and the message "3 invitation(s) sent."
            var referrals = (contacts ?? new List<ImportedContact>()).Where(c => !string.IsNullOrEmpty(c.Email))
                .Select(c => new UserReferral { Email = c.Email, FirstName = c.FirstName, LastName = c.LastName }).ToList();
            // With no referrals left, nothing is sent and no message is shown.
            if (referrals.Count == 0)
                return;
            string errMsg;
            ShowMessageDialog("INVITE FRIENDS", AVClientManager.UserReferrals_Create(CurrentApp.ProxyClient, referrals, out errMsg)
                ? string.Format("{0} invitation(s) sent.", referrals.Count) : errMsg);
        }

        private void OnTitleSet(object sender, TitleSetEventArgs e)
        {
            tbTitle.Text = e.Title;
        }

        private void OnFolderCreated(object sender, FolderCreatedEventArgs e)
        {
            // On failure the error is shown and no navigation happens, so the folder form stays in
            // the frame.
            if (e.Failed)
            {
                ShowMessageDialog("Folder Error", "The folder could not be saved.  Please try again, and if the problem continues, contact support.");
                return;
            }
            CurrentApp.RefreshClientFolders();
            // The folders are refreshed first, then My Apps opens on the new folder.
            Go("InstalledApps", e.Folder);
        }

        #endregion

        #region Members App calls

        /// <summary>
        /// A login (popup, settings, licence check or the remembered login at start-up): shows a
        /// failure, or records the user, shows the alias and closes the login popup.
        /// </summary>
        public void HandleUserLoggedIn(object sender, UserLoginEventArgs e)
        {
            if (e.Failed)
            {
                ShowMessageDialog("LOG IN", e.FailureMessage);
                return;
            }

            // With no ConnectionCache, the stored e-mail and alias stay as they were. The header
            // shows the alias, or the e-mail when the alias is empty.
            if (e.ConnectionCache != null)
            {
                CurrentApp.UserEmail = e.ConnectionCache.Email;
                // The alias is read from the proxy, after the login that filled it.
                CurrentApp.UserAlias = CurrentApp.ProxyClient.UserAlias;
            }
            tbUser.Text = string.IsNullOrEmpty(CurrentApp.UserAlias) ? CurrentApp.UserEmail : CurrentApp.UserAlias;

            // The window hosting sender is closed unless it is this one. A page in this window's
            // frame, or this window itself, resolves to this window and nothing closes. Senders
            // that are not DependencyObjects close nothing.
            Window popup = sender is DependencyObject ? Window.GetWindow((DependencyObject)sender) : null;
            if (popup != null && popup != this)
                popup.Close();
        }

        /// <summary>"Register" on the login popup (which closes itself): the sign-up page.</summary>
        public void HandleRegisterRequested(object sender, EventArgs e)
        {
            Go("Register");
        }

        /// <summary>An account created (sign-up) or updated (first login): shows the outcome and signs the user in.</summary>
        public void HandleUserUpdated(object sender, UserCreatedEventArgs e)
        {
            // The message is shown whenever one is set, even on success. Sign-in follows only when
            // Failed is false and a ConnectionCache exists. Example: a message, Failed false and a
            // cache show the message and then sign the user in.
            if (!string.IsNullOrEmpty(e.ErrorMsg))
                ShowMessageDialog("ACCOUNT", e.ErrorMsg);
            if (!e.Failed && e.ConnectionCache != null)
                HandleUserLoggedIn(sender, new UserLoginEventArgs(false, e.ConnectionCache, null));
        }

        public void HandleSessionExpired()
        {
            // The header drops the old name first. A successful automatic sign-in writes it back
            // through HandleUserLoggedIn.
            tbUser.Text = "LOG IN";
            // A remembered login connects again at once; otherwise the next login check asks.
            ConnectionCache login = ContentManager.Login_Get();
            if (login != null)
                SignIn(login);
        }

        public void ShowDownloadWarning(bool show)
        {
            // Only the header text changes; opening the Downloads page calls this with false.
            rpbiDownloads.Header = show ? "DOWNLOADS (!)" : "DOWNLOADS";
        }

        /// <summary>Lists the client's folders under MY APPS; an app dragged from My Apps onto one is added to it.</summary>
        public void RefreshClientFolders(List<Folder> folders)
        {
            // Only items tagged with a Folder are removed, so the other MY APPS items stay. ToList
            // takes a copy first, because removing from Items while enumerating it would throw.
            foreach (var item in rpbiMyApps.Items.OfType<RadPanelBarItem>().Where(i => i.Tag is Folder).ToList())
                rpbiMyApps.Items.Remove(item);
            foreach (Folder f in folders ?? new List<Folder>())
            {
                var item = new RadPanelBarItem { Header = f.FolderName, Tag = f };
                // Only ClientDownload payloads are accepted, so other dragged data is refused
                // before the drop handler casts it.
                RadDragAndDropManager.AddDropQueryHandler(item, (s, e) => { e.QueryResult = e.Options.Payload is ClientDownload; e.Handled = true; });
                RadDragAndDropManager.AddDropInfoHandler(item, (s, e) =>
                {
                    // This handler runs for several drag statuses, and only DropComplete adds the
                    // app. Each item's handler uses the Folder it was created for. A false result
                    // from Folders_AddAppToFolder shows an error.
                    if (e.Options.Status == DragStatus.DropComplete && !ContentManager.Folders_AddAppToFolder(f.FolderId, ((ClientDownload)e.Options.Payload).AppId))
                        ShowMessageDialog("Folder Error", "The app could not be added to the folder.  Please try again, and if the problem continues, contact support.");
                });
                rpbiMyApps.Items.Add(item);
            }
        }

        #endregion
    }
}

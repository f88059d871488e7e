/*
 * Holds the client's shared state (the authentication proxy, download queues, install list,
 * hardware settings and notification tooltip) and routes purchase, download and install requests
 * through it. Startup enforces a single instance, creates the proxy and lists, and starts a 750 ms
 * timer that pings the session about every two minutes and moves waiting downloads into the
 * in-progress list, at most MAX_CONCURRENT_DOWNLOADS at once. Purchases pass login, age and price
 * checks, then either open a payment UI or run a background purchaser whose success queues
 * application downloads. Finished downloads are handled on the dispatcher and may start an
 * installer, whose success clears the download entries and raises InstallComplete. Most members
 * cast MainWindow to MainWindow, so they need the main window to exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Security.Principal;
using System.Threading;
using System.IO;

using Telerik.Windows.Controls;

using Belrezo.Util;
using Belrezo.Common;
using Belrezo.Common.Collections;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;
using Belrezo.Util.Logging;
using Belrezo.AuthClient;

using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.AvenueClient.Controls;
using Belrezo.AvenueClient.Controls.Marketplace;
using Belrezo.AvenueClient.Controls.Utils;
using Belrezo.AvenueClient.Controls.SignUp;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, INotifyPropertyChanged
    {
        #region Delegates

        /// <summary>
        /// Raised with "DownloadUIList" whenever a download list changes, so bindings on that
        /// property re-read it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null test skips raising when nothing has subscribed, which would otherwise throw a
        /// NullReferenceException.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised by Installer_ProductInstallComplete after a product reaches the Installed state,
        /// carrying that product's download record.
        /// </summary>
        public event InstallCompleteEventHandler InstallComplete;
        public delegate void InstallCompleteEventHandler(object sender, AppClickEventArgs e);
        protected virtual void OnInstallComplete(AppClickEventArgs e) { if (InstallComplete != null) InstallComplete(this, e); }

        #endregion

        #region Constants

        /// <summary>
        /// Upper bound on the progress list in ProcessWaitQueue. For example, with 7 downloaders
        /// waiting and none running, one pass starts 5 and leaves 2 waiting for a later timer tick.
        /// </summary>
        public const int MAX_CONCURRENT_DOWNLOADS = 5;

        #endregion

        #region Member Variables

        /// <summary>
        /// Fires Application_Timer on a thread-pool thread. The callback stops and restarts it, so
        /// ticks do not overlap even when a keep-alive call is slow.
        /// </summary>
        private System.Threading.Timer _appTimer;
        /// <summary>
        /// The tooltip's current fade storyboard. Each new notification replaces it, MouseEnter
        /// stops it, and it is set to null once the final fade-out completes.
        /// </summary>
        private Storyboard sbNotifyTooltip;
        private string _userAlias;
        private string _userEmail;
        /// <summary>
        /// Set at the start of Application_Exit. CheckLogin reads it after its modal dialog closes
        /// so it can return false during shutdown; volatile makes the latest write visible to
        /// whichever thread reads it.
        /// </summary>
        private volatile bool _isAppExiting = false;
        private System.Windows.Forms.NotifyIcon _iconTrayNotify;
        /// <summary>
        /// Cache for DownloadMetaInfoPath, filled on its first read.
        /// </summary>
        private string _dlMetaPath;
        private ClientSettings _settings;
        private AuthClientProxy _proxy;
        /// <summary>
        /// Downloaders queued but not started. ProcessWaitQueue takes from index 0, so they start
        /// in the order they were added. Callers lock the list object before touching it, and exit
        /// sets the field to null.
        /// </summary>
        private List<FileDownloader> _downloadWaitQueue;
        /// <summary>
        /// Downloaders started and not yet post-processed. Its count is what limits concurrency,
        /// and a slot is freed only in DownloadComplete_PostProcess.
        /// </summary>
        private List<FileDownloader> _downloadProgressList;
        /// <summary>
        /// Every download shown to the user: waiting, running and entries resumed from the
        /// Downloads page through QueuePendingInstall.
        /// </summary>
        private ObservableCollection<FileDownloader> _downloadUIList;
        /// <summary>
        /// Running installers. BeginApplicationInstall adds each one before it starts, and
        /// Installer_ProductInstallComplete removes it.
        /// </summary>
        private ObservableCollection<ProductInstaller> _installList;
        /// <summary>
        /// Stays null until ClientHardwareSettings is first read. The compatibility checks below
        /// read this field directly, so that getter must have run before they are called.
        /// </summary>
        private HardwareSettings _hardwareSettings;
        private List<Category> _categories;
		/// <summary>
		/// Folder cache loaded on first read of ClientFolders and rebuilt by RefreshClientFolders.
		/// </summary>
		private List<Folder> _clientFolders;

        #endregion

        #region Properties

        public System.Windows.Forms.NotifyIcon TrayNotifyIcon { get { return _iconTrayNotify; } }
        public bool IsAppExiting { get { return _isAppExiting; } }
        public string UserAlias { get { return _userAlias; } set { _userAlias = value; } }
        public string UserEmail { get { return _userEmail; } set { _userEmail = value; } }

        /// <summary>
        /// Resolves to "&lt;assembly folder&gt;\data\SystemInfo.dat". The folder and an empty file
        /// are created on the first read, and the path is then cached.
        /// </summary>
        public string DownloadMetaInfoPath
        {
            get
            {
                if (string.IsNullOrEmpty(_dlMetaPath))
                {
                    string processedEXE = Assembly.GetExecutingAssembly().Location;
                    // Cuts at the last backslash to drop the file name, for example
                    // C:\App\Client.exe becomes C:\App.
                    processedEXE = processedEXE.Substring(0, processedEXE.LastIndexOf("\\"));
                    processedEXE = System.IO.Path.Combine(processedEXE, "data");
                    if (!Directory.Exists(processedEXE))
                        Directory.CreateDirectory(processedEXE);

                    processedEXE = System.IO.Path.Combine(processedEXE, "SystemInfo.dat");
                    // Ensure the file is created
                    if (!File.Exists(processedEXE))
                    {
                        // Creates the file with a 10 KB buffer and FileOptions.Encrypted, which
                        // asks Windows to encrypt it with EFS. The using block releases the handle
                        // at once so later readers can open the empty file.
                        using (FileStream fs = File.Create(processedEXE, 1024 * 10, FileOptions.Encrypted)) { fs.Close(); }
                    }
                    // Once cached, the directory and file checks do not run again in this process,
                    // so a file deleted later is not recreated here.
                    _dlMetaPath = processedEXE;
                }
                return _dlMetaPath;
            }
        }

        public ClientSettings ClientSettings { get { return _settings; } set { _settings = value; } }
        public AuthClientProxy ProxyClient { get { return _proxy; } }
        public List<FileDownloader> DownloadWaitQueue { get { return _downloadWaitQueue; } }
        public List<FileDownloader> DownloadProgressList { get { return _downloadProgressList; } }
        public ObservableCollection<FileDownloader> DownloadUIList { get { return _downloadUIList; } }
        public ObservableCollection<ProductInstaller> InstallList { get { return _installList; } }
        /// <summary>
        /// Loads hardware settings once and attaches a persistent machine id, so purchase requests
        /// made on one machine carry the same id across runs.
        /// </summary>
        public HardwareSettings ClientHardwareSettings
        {
            get
            {
                if (_hardwareSettings == null)
                {
                    _hardwareSettings = HWManager.HardwareSettings_Get();
                    // The id is kept through ContentManager under "MachineId". On the first run
                    // none is stored, so a new Guid is generated and saved; later runs parse the
                    // saved value.
                    string machineId = ContentManager.Settings_Get("MachineId");
                    if (string.IsNullOrEmpty(machineId))
                    {
                        _hardwareSettings.MachineId = Guid.NewGuid();
                        ContentManager.Settings_Set("MachineId", _hardwareSettings.MachineId.ToString());
                    }
                    else
                        _hardwareSettings.MachineId = new Guid(machineId);
                }
                return _hardwareSettings;
            }
        }

        public List<Category> Categories { get { return _categories; } set { _categories = value; } }
		/// <summary>
		/// Drops the cached list, reloads it with Folders_Get(false, ...) and pushes the result to
		/// the main window. The ClientFolders getter's load passes true instead.
		/// </summary>
		public void RefreshClientFolders()
		{
			if(_clientFolders != null)
			{
				_clientFolders.Clear();
                _clientFolders = null;
			}
			ContentManager.Folders_Get(false, out _clientFolders);
			(MainWindow as MainWindow).RefreshClientFolders(_clientFolders);
		}
        /// <summary>
        /// The getter loads and notifies the main window only when the cache is null. The setter
        /// replaces the cache without notifying the main window.
        /// </summary>
        public List<Folder> ClientFolders
        {
            get
            {
                if(_clientFolders == null)
                {
                    ContentManager.Folders_Get(true, out _clientFolders);
					(MainWindow as MainWindow).RefreshClientFolders(_clientFolders);
                }
                return _clientFolders;
            }
            set { _clientFolders = value; }
        }
        #endregion

        #region Events
        /// <summary>
        /// Forwards a login to the main window, and does nothing when MainWindow is not a
        /// MainWindow.
        /// </summary>
        public void HandleUserLoggedIn(UserLoginEventArgs e)
        {
            var main = MainWindow as MainWindow;
            if (main == null)
                return;

            main.HandleUserLoggedIn(main, e);
        }

        #endregion

        /// <summary>
        /// errMsg is always empty. The result comes from the Action overload called with no
        /// follow-up action.
        /// </summary>
        public bool CheckLogin(out string errMsg)
        {
            errMsg = string.Empty;
            return CheckLogin(null);
        }

        /// <summary>
        /// Returns true at once when already logged in. Otherwise it shows a modal login dialog,
        /// which blocks until closed, and then checks the proxy again. An account in the
        /// NewInactive status also gets a modal account-update dialog, and true is returned
        /// whatever happens in that dialog.
        /// </summary>
        public bool CheckLogin( Action requestedAction )
        {
            if (ProxyClient.IsLoggedIn)
                return true;

            var main = MainWindow as MainWindow;
            if (main == null)
                return false;

            var ctl = new UserLogin(false, requestedAction);
            ctl.Login += new UserLogin.LoginEventHandler(main.HandleUserLoggedIn);
            ctl.RegisterRequested += new UserLogin.RegisterRequestedEventHandler(main.HandleRegisterRequested);
            var pop = new PopupFrame("LOG IN", ctl, MainWindow);
            pop.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            // ShowDialog blocks, so the checks below see the login state left by the dialog.
            pop.ShowDialog();

            // The application may have started shutting down while the dialog was open; in that
            // case the login is reported as failed.
            if (IsAppExiting)
                return false;

            if (!ProxyClient.IsLoggedIn)
                return false;

            if (ProxyClient.User != null && ProxyClient.User.AccountStatusId == AccountStatus.NewInactive)
            {
                // New users should update their information before further interaction.
                var upd = new UserFirstLogin();
                upd.UserUpdated += new UserFirstLogin.UserAccountUpdated(main.HandleUserUpdated);
                var accountPopup = new PopupFrame("UPDATE ACCOUNT", upd, MainWindow);
                // With the close button hidden, the account popup can only be left through the
                // update control itself.
                accountPopup.IsCloseButtonVisible = false;
                accountPopup.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                accountPopup.ShowDialog();
            }

            return true;
        }

        /// <summary>
        /// A null gift or a gift with no items needs no verification. Otherwise the gift is wrapped
        /// in a PurchaseRequest for the shared check.
        /// </summary>
        public bool RequiresAgeVerification(Gift g, AgeVerification.AgeVerifiedEventHandler successAction)
        {
            if (g == null || g.GiftItems.Count <= 0)
                return false;

            PurchaseRequest pr = new PurchaseRequest();
            pr.RequestedGifts.Add(g);
            return RequiresAgeVerification(pr, successAction);
        }

        /// <summary>
        /// Wraps the product with this machine's id. Reading ClientHardwareSettings here also loads
        /// the hardware settings if they were not loaded yet.
        /// </summary>
        public bool RequiresAgeVerification(Product p, AgeVerification.AgeVerifiedEventHandler successAction)
        {
            if (p == null)
                return false;

            PurchaseRequest pr = new PurchaseRequest();
            pr.RequestedProducts.Add(new ProductPurchaseRequest(p, this.ClientHardwareSettings.MachineId));
            return RequiresAgeVerification(pr, successAction);
        }

        /// <summary>
        /// A null or empty list needs no verification. Each product is added with this machine's id
        /// before the shared check runs.
        /// </summary>
        public bool RequiresAgeVerification(List<Product> products, AgeVerification.AgeVerifiedEventHandler successAction)
        {
            if (products == null || products.Count <= 0)
                return false;

            PurchaseRequest pr = new PurchaseRequest();
            foreach (var p in products)
                pr.RequestedProducts.Add(new ProductPurchaseRequest(p, this.ClientHardwareSettings.MachineId));

            return RequiresAgeVerification(pr, successAction);
        }

        /// <summary>
        /// Finds the highest age any product or gift item requires. If the user's stored age is
        /// lower, it shows a modal verification dialog and returns true, meaning the caller must
        /// stop and leave the rest to successAction. Example: one Mature product and one AdultsOnly
        /// gift item give 18; with UserAge 17 the dialog is shown.
        /// </summary>
        public bool RequiresAgeVerification(PurchaseRequest pr, AgeVerification.AgeVerifiedEventHandler successAction)
        {
            if (pr == null)
                return false;

            // 0 means no restriction. Only Mature (17) and AdultsOnly (18) raise the value, and
            // each comparison keeps the highest age seen so far.
            int requiredAge = 0;
            foreach (var p in pr.RequestedProducts)
            {
                switch ((ESRBRatings)p.ESRBRatingId)
                {
                    case ESRBRatings.Mature:
                        if (requiredAge < 17)
                            requiredAge = 17;
                        break;

                    case ESRBRatings.AdultsOnly:
                        if (requiredAge < 18)
                            requiredAge = 18;
                        break;
                }
            }

            foreach (var g in pr.RequestedGifts)
            {
                foreach (var i in g.GiftItems)
                {
                    switch ((ESRBRatings)i.ESRBRatingId)
                    {
                        case ESRBRatings.Mature:
                            if (requiredAge < 17)
                                requiredAge = 17;
                            break;

                        case ESRBRatings.AdultsOnly:
                            if (requiredAge < 18)
                                requiredAge = 18;
                            break;
                    }
                }
            }

            if (requiredAge > 0 && ProxyClient.UserAge < requiredAge)
            {
                var av = new AgeVerification();
                av.PurchaseRequest = pr;
                av.AgeRequirement = requiredAge;
                // A successful check stores the age the user gave on the proxy, so later checks in
                // this session pass. successAction runs for every status, including failure.
                av.AgeVerified += (sender, e) =>
                {
                    if (e.VerificationStatus == AgeVerificationStatus.Success)
                        ProxyClient.UserAge = e.AgeProvided;

                    if (successAction != null)
                        successAction(sender, e);
                };

                PopupFrame pop = new PopupFrame("Age Verification", av, MainWindow);
                pop.SizeToContent = SizeToContent.WidthAndHeight;
                pop.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                pop.ShowDialog();
                // Returns true whether the user passed, failed or closed the dialog; the outcome
                // reaches the caller only through successAction.
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null request shows an error and returns false. Otherwise the item is wrapped in a
        /// PurchaseRequest for the main overload.
        /// </summary>
        public bool PerformPurchase(ProductPurchaseRequest p, bool bVerifyAge, bool isOneClick, ProductPurchaser.ProductPurchaseStartEventHandler purchaseStart, ProductPurchaser.ProductPurchaseCompleteEventHandler purchaseComplete)
        {
            if (p == null)
            {
                (MainWindow as MainWindow).ShowMessageDialog("PURCHASE ERROR", "You cannot perform this purchase because no items requested for purchase.");
                return false;
            }

            PurchaseRequest pr = new PurchaseRequest();
            pr.RequestedProducts.Add(p);
            return PerformPurchase(pr, bVerifyAge, isOneClick, purchaseStart, purchaseComplete);
        }

        /// <summary>
        /// Same as the product overload, but adds the gift to RequestedGifts.
        /// </summary>
        public bool PerformPurchase(Gift g, bool bVerifyAge, bool isOneClick, ProductPurchaser.ProductPurchaseStartEventHandler purchaseStart, ProductPurchaser.ProductPurchaseCompleteEventHandler purchaseComplete)
        {
            if (g == null)
            {
                (MainWindow as MainWindow).ShowMessageDialog("PURCHASE ERROR", "You cannot perform this purchase because no items requested for purchase.");
                return false;
            }

            PurchaseRequest pr = new PurchaseRequest();
            pr.RequestedGifts.Add(g);
            return PerformPurchase(pr, bVerifyAge, isOneClick, purchaseStart, purchaseComplete);
        }

        /// <summary>
        /// Runs a purchase through validation, login, age and price checks. It returns true when
        /// the purchase was handed on (to the age dialog, a payment UI or a background purchaser),
        /// not when it finished; it shows a dialog and returns false on any failure detected here.
        /// </summary>
        public bool PerformPurchase(PurchaseRequest pr, bool bVerifyAge, bool isOneClick, ProductPurchaser.ProductPurchaseStartEventHandler purchaseStart, ProductPurchaser.ProductPurchaseCompleteEventHandler purchaseComplete)
        {
            try
            {
                #region Basic Validation
                // A request is empty when it has no products and either no gifts or no gift with
                // items. For example, zero products and one gift with an empty GiftItems list is
                // rejected.
                if (pr == null || (pr.RequestedProducts.Count <= 0 && ((pr.RequestedGifts.Count <= 0) || ((pr.RequestedGifts.Where((g) => g.GiftItems.Count > 0).FirstOrDefault() == null)))))
                {
                    (MainWindow as MainWindow).ShowMessageDialog("PURCHASE ERROR", "You cannot perform this purchase because no items requested for purchase.");
                    return false;
                }
                #endregion

                #region Log-in
                string errMsg;
                // CheckLogin itself returns true when logged in; the IsLoggedIn test just avoids
                // the call.
                if (!ProxyClient.IsLoggedIn && !CheckLogin(out errMsg))
                    return false;
                #endregion

                #region Check Age

                // When verification is needed, the dialog is shown and this call returns true. On
                // success the callback calls PerformPurchase again with bVerifyAge false, so the
                // age check is not repeated, using the request held by the AgeVerification
                // control.
                if (bVerifyAge && RequiresAgeVerification(pr, delegate(object sender, AgeVerificationEventArgs e)
                {
                    switch (e.VerificationStatus)
                    {
                        case AgeVerificationStatus.Failed:
                            (MainWindow as MainWindow).ShowMessageDialog("Age Verification Failed", "You cannot purchase/download this product because age verification failed.");
                            break;

                        case AgeVerificationStatus.Success:
                            PerformPurchase((sender as AgeVerification).PurchaseRequest, false, isOneClick, purchaseStart, purchaseComplete);
                            break;
                    }
                }))
                    return true;

                #endregion

                #region Check for zero pricing
                // Sums prices over products and gift items to choose the paid or free path. A gift
                // card priced at zero or less stops the whole purchase.
                double purchaseAmt = 0;

                foreach (ProductPurchaseRequest item in pr.RequestedProducts)
                {
                    if (item.ProductTypeId == ProductType.GiftCard && item.CurrentPrice <= 0)
                    {
                        (MainWindow as MainWindow).ShowMessageDialog("PURCHASE ERROR", "You have a gift card for purchase with an invalid amount.  Please correct the issue and attempt your purchase again.");
                        return false;
                    }

                    purchaseAmt += item.CurrentPrice;
                }

                foreach (Gift gift in pr.RequestedGifts)
                {
                    foreach (ProductPurchaseRequest item in gift.GiftItems)
                    {
                        if (item.ProductTypeId == ProductType.GiftCard && item.CurrentPrice <= 0)
                        {
                            (MainWindow as MainWindow).ShowMessageDialog("PURCHASE ERROR", "You have a gift card for purchase with an invalid amount.  Please correct the issue and attempt your purchase again.");
                            return false;
                        }

                        purchaseAmt += item.CurrentPrice;
                    }
                }
                #endregion

                // A positive total opens the one-click popup or the full purchase form. A total of
                // zero or less runs ProductPurchaser with no payment UI. purchaseStart and
                // purchaseComplete are used only on that free path.
                if (purchaseAmt > 0)
                {
                    if (isOneClick)
                    {
                        var oneClicker = new OneClickBuy();
                        oneClicker.GetItNowComplete +=new OneClickBuy.GetItNowCompleteEventHandler(OneClick_GetItNowComplete);
                        oneClicker.EditPaymentInfo += new OneClickBuy.EditPaymentInfoEventHandler(OneClick_EditPaymentInfo);
                        // Started once the popup holds the page, as the customer load may close the popup.
                        oneClicker.Loaded += delegate { oneClicker.LoadProduct(pr); };
                        // The popup is owned by the window that contains MainWindow.
                        PopupFrame pop = new PopupFrame("QUICK PURCHASE", oneClicker, Window.GetWindow(MainWindow));
                        pop.SizeToContent = SizeToContent.WidthAndHeight;
                        pop.ShowDialog();
                    }
                    else
                    {
                        var purchaseView = new PurchaseForm(pr);
                        (MainWindow as MainWindow).framePages.Navigate(purchaseView);
                    }
                }
                else
                {
                    // Free path: the purchaser uses the shared proxy and reports through its
                    // events.
                    var purchaser = new ProductPurchaser();
                    purchaser.Proxy = this.ProxyClient;
                    purchaser.PurchaseRequest = pr;

                    if (purchaseStart != null)
                        purchaser.ProductPurchaseStart += purchaseStart;

                    // On failure this shows the purchaser's error. On success it queues downloads
                    // for Application products and opens the confirmation page. The finally block
                    // calls purchaseComplete for every outcome, including an exception in this
                    // handler.
                    purchaser.ProductPurchaseComplete += delegate(object sender, EventArgs e)
                    {
                        try
                        {
                            ProductPurchaser worker = sender as ProductPurchaser;
                            if (worker == null)
                                return;

                            if (!worker.OutSuccess)
                            {
                                (MainWindow as MainWindow).ShowMessageDialog("Transaction Error", worker.OutErrorMsg);
                                return;
                            }

                            // Start downloading...
                            foreach (var item in worker.PurchaseRequest.RequestedProducts)
                            {
                                switch (item.ProductTypeId)
                                {
                                    case ProductType.Application:
                                        QueueDownload(item, item.Versions[0]);   // NOTE: a purchased product has only 1 purchased version available
                                        break;

                                    // Movies, music and gift cards queue no download.
                                    case ProductType.Movie:
                                        break;

                                    case ProductType.Music:
                                        break;

                                    case ProductType.GiftCard:
                                        break;
                                }
                            }

                            // The purchase confirmation
                            var pci = new PurchaseConfirmView();
                            pci.SetTransactionInfo(worker.PurchaseResponse);
                            (MainWindow as MainWindow).framePages.Navigate(pci);
                        }
                        catch (Exception ex)
                        {
                            (MainWindow as MainWindow).ShowMessageDialog("Purchase Error", "An unexpected error occurred while trying to perform your purchase.  Error: " + ex.Message);
                        }
                        finally
                        {
                            if (purchaseComplete != null)
                                purchaseComplete(sender, e);
                        }
                    };

                    // Runs in the background, so this method returns true before the purchase
                    // completes.
                    purchaser.DoWorkAsync();
                }
            }
            catch
            {
                (MainWindow as MainWindow).ShowMessageDialog("PURCHASE ERROR", "An error occurred while trying to process your purchase.  Please try performing your purchase again, and if the problem continues, contact support.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The one-click control's "edit payment" action opens the full purchase form with the same
        /// request.
        /// </summary>
        private void OneClick_EditPaymentInfo(object sender, PurchaseRequest e)
        {
            var view = new PurchaseForm(e);
            (MainWindow as MainWindow).framePages.Navigate(view);
        }

        /// <summary>
        /// A finished one-click purchase opens the confirmation page with the server's response.
        /// </summary>
        private void OneClick_GetItNowComplete(object sender, PurchaseResponse e)
        {
            var pci = new PurchaseConfirmView();
            pci.SetTransactionInfo(e);
            (MainWindow as MainWindow).framePages.Navigate(pci);
        }

        #region Application Events

        /// <summary>
        /// The single-instance check runs first, so a second launch shuts down before it creates a
        /// proxy, timer or tray icon; the running instance gets Application_SingleInstanceCallback
        /// instead.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Check for see if there is another instance of this application running
            if (!ApplicationInstanceManager.CreateSingleInstance(Assembly.GetExecutingAssembly().GetName().Name, Application_SingleInstanceCallback))
            {
                Shutdown();
                return;
            }

            StyleManager.ApplicationTheme = ThemeManager.FromName("Windows7");
            // The service address comes from the "serviceUri" key in the application
            // configuration.
            _proxy = new AuthClientProxy(System.Configuration.ConfigurationManager.AppSettings["serviceUri"]);
            // When the proxy reports that a login is needed, the login dialog is shown on the UI
            // thread.
            _proxy.RequiresLogin += new AuthClientProxy.RequiresLoginEventHandler(AuthProxy_RequiresLogin);
            _downloadWaitQueue = new List<FileDownloader>();
            _downloadProgressList = new List<FileDownloader>();
            _downloadUIList = new ObservableCollection<FileDownloader>();
            _installList = new ObservableCollection<ProductInstaller>();

            AVAppStateInfo info = new AVAppStateInfo();
            info.ClientProxy = _proxy;
            // The state object carries the proxy and the next keep-alive time to each tick. The
            // first tick is after 750 ms, then every 750 ms.
            _appTimer = new System.Threading.Timer(Application_Timer, info, 750, 750);

            _iconTrayNotify = new System.Windows.Forms.NotifyIcon();
            // The tray icon comes from an embedded resource and stays visible until
            // Application_Exit hides it.
            _iconTrayNotify.Icon = new System.Drawing.Icon(GetType().Assembly.GetManifestResourceStream("Belrezo.AvenueClient.Images.Application.ico"));
            _iconTrayNotify.Visible = true;
        }

        /// <summary>
        /// Dispatcher.Invoke makes the raising thread wait until the modal login dialog closes.
        /// </summary>
        private void AuthProxy_RequiresLogin(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke((Action)delegate()
            {
                string errMsg;
                CheckLogin(out errMsg);
            });
        }

        /// <summary>
        /// Runs when another launch is attempted. It shows the existing window on the UI thread and
        /// focuses it; a minimized window is maximized rather than restored to normal.
        /// </summary>
        private void Application_SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            this.Dispatcher.Invoke((Action)delegate()
            {
                MainWindow.Visibility = Visibility.Visible;
                if (MainWindow.WindowState == WindowState.Minimized)
                    MainWindow.WindowState = WindowState.Maximized;

                MainWindow.Focus();
            });
        }

        /// <summary>
        /// Stops the timer first and restarts it at the end, so one tick finishes before the next
        /// can start. Every exception in the body is swallowed, so the restart still runs.
        /// </summary>
        private void Application_Timer(object state)
        {
            _appTimer.Change(Timeout.Infinite, Timeout.Infinite);
            try
            {
                AVAppStateInfo info = (AVAppStateInfo)state;
                // The keep-alive runs only after NextCheck has passed and then moves it two
                // minutes ahead. With a 750 ms tick, the session is pinged about every two minutes
                // while the wait queue is checked on every tick.
                if (info.NextCheck < DateTime.Now)
                {
                    if (info.ClientProxy.IsLoggedIn)
                    {
                        if (!info.ClientProxy.KeepAlive())
                        {
                            // BeginInvoke queues the expired-session handling to the UI thread
                            // without making the timer thread wait.
                            this.Dispatcher.BeginInvoke((Action)delegate()
                            {
                                var win = MainWindow as MainWindow;
                                if (win != null)
                                {
                                    win.HandleSessionExpired();
                                    win.ShowMessageDialog("Session Expired",
                                        "You have been unexpectedly disconnected from the server.  The next time you attempt to perform a purchase, the system will either re-connect you automatically (if you are set for automatic login) or you will be prompted to re-enter your username and password).");
                                }
                            });
                        }
                    }

                    info.NextCheck = DateTime.Now.AddMinutes(2);
                }

                // Downloads start only while the user is logged in.
                if (info.ClientProxy.IsLoggedIn)
                    ProcessWaitQueue();
            }
            catch
            {
            }
            // Restarts with the same 750 ms due time and period.
            _appTimer.Change(750, 750);
        }

        /// <summary>
        /// Sets the exit flag first, then hides and disposes the tray icon so it does not linger,
        /// closes the server session, stops the timer, clears the download lists and closes the
        /// open windows. Any exception is logged rather than rethrown.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                _isAppExiting = true;

                if (_iconTrayNotify != null)
                {
                    _iconTrayNotify.Visible = false;
                    _iconTrayNotify.Dispose();
                    _iconTrayNotify = null;
                }

                if (_proxy != null)
                {
                    _proxy.CloseSession();
                    _proxy.Dispose();
                    _proxy = null;
                }

                if (_appTimer != null)
                {
                    _appTimer.Dispose();
                    _appTimer = null;
                }

                if (_downloadWaitQueue != null)
                {
                    // Clears the list under its lock, so a concurrent ProcessWaitQueue or
                    // RemoveDownload holding that lock finishes first.
                    lock (_downloadWaitQueue)
                    {
                        _downloadWaitQueue.Clear();
                        _downloadWaitQueue = null;
                    }
                }

                if (_downloadProgressList != null)
                {
                    lock (_downloadProgressList)
                    {
                        _downloadProgressList.Clear();
                        _downloadProgressList = null;
                    }
                }

                foreach (Window win in this.Windows)
                {
                    win.Close();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to exit the Avenue application.");
            }
        }

        /// <summary>
        /// Handles exceptions raised on the UI dispatcher. It shows the message and sets Handled,
        /// so the application keeps running instead of terminating.
        /// </summary>
        private void App_UnhandleException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            //trap Exception and Display Message
            StringBuilder sbMsg = new StringBuilder();
            sbMsg.AppendLine("An error occured.  Message: ");
            sbMsg.AppendLine(e.Exception.Message);
            MessageBox.Show(sbMsg.ToString(), "Application Error");

            e.Handled = true;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Clears the search box before loading the page for the given context.
        /// </summary>
        public void NavigateTo(string ctx, params object[] args)
        {
            var ribbon = MainWindow as MainWindow;
            ribbon.ctlSearch.SearchText = string.Empty;
            ribbon.LoadPageFromContext(ctx, args);
        }

        /// <summary>
        /// Same as the next overload, with no overwrite prompt.
        /// </summary>
        public bool QueueDownload(Product p, ProductVersion pv) { return QueueDownload(p, pv, false); }
        /// <summary>
        /// Builds a ClientDownload record from the product and version (category, state, size,
        /// license flag, icon bytes and a new download folder) and queues it with restartDownload
        /// true.
        /// </summary>
        public bool QueueDownload(Product p, ProductVersion pv, bool promptOverwrite)
        {
            ClientDownload dp = new ClientDownload(p, pv);
            // The category is taken first from the matching entry in Categories, then from the
            // product's own Category; when neither exists it is left unset.
            if (Categories != null)
            {
                var c = Categories.Where(cat => cat.CategoryId == p.CategoryId).FirstOrDefault();
                if (c != null)
                {
                    dp.CategoryId = c.CategoryId;
                    dp.CategoryName = c.Name;
                }
                else if (p.Category != null)
                {
                    dp.CategoryId = p.Category.CategoryId;
                    dp.CategoryName = p.Category.Name;
                }
            }
            else if (p.Category != null)
            {
                dp.CategoryId = p.Category.CategoryId;
                dp.CategoryName = p.Category.Name;
            }

            dp.AppState = ApplicationState.Initializing;
            dp.PurchaseDate = DateTime.Now;
            dp.FileSize = pv.MediaSize;
            // A license is needed for any license mode other than None.
            dp.RequiresLicense = (p.LicenseModeId != LicenseMode.None);
            dp.LicenseKey = string.Empty;
            if (!string.IsNullOrEmpty(p.IconPathLarge))
            {
                // The icon is fetched synchronously, so this call waits on the network. Without a
                // large icon path, the packaged logo is read instead.
                System.Net.WebClient wc = new System.Net.WebClient();
                dp.Image = wc.DownloadData(p.IconPathLarge);
            }
            else
            {
                var logo = Application.GetResourceStream(new Uri(@"../../Images/128/Belrezo_Mark.png",
                         UriKind.Relative));
                using (var stream = logo.Stream)
                {
                    using (BinaryReader br = new BinaryReader(logo.Stream))
                    {
                        dp.Image = br.ReadBytes((int)logo.Stream.Length);
                        br.Close();
                    }
                    logo.Stream.Close();
                }
            }

            // Each queued download gets its own folder named by a new Guid. The file is "DL" plus
            // the version's extension, for example setup.msi becomes
            // <DownloadDirectory>\<guid>\DL.msi. ClientSettings must be set before this runs.
            Guid uid = Guid.NewGuid();
            string downDir = Path.Combine(this.ClientSettings.DownloadDirectory, uid.ToString());
            if (!System.IO.Directory.Exists(downDir))
                System.IO.Directory.CreateDirectory(downDir);

            dp.DownloadPath = Path.Combine(downDir, "DL") + Path.GetExtension(pv.FileName);
            return QueueDownload(dp, true, promptOverwrite);
        }

        public bool QueueDownload(List<ClientDownload> dList, bool restartDownload)
        {
            return QueueDownload(dList, restartDownload, false);
        }

        /// <summary>
        /// A null list returns false. The loop stops at the first item that fails, and items queued
        /// before it stay queued.
        /// </summary>
        public bool QueueDownload(List<ClientDownload> dList, bool restartDownload, bool promptOverwrite)
        {
            if (dList == null)
                return false;

            foreach (ClientDownload dp in dList)
            {
                if (!QueueDownload(dp, restartDownload, promptOverwrite))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The existing record of dp's product when it is of dp's version. Another version's record
        /// is the one being replaced: its queue row and file go, and dp is queued as new.
        /// </summary>
        private static ClientDownload DownloadOfSameVersion(ClientDownload dp)
        {
            // The lookup is by product id only, so a stored record for another version of the same
            // product is found as well.
            var dup = ContentManager.Downloads_Get(dp.ProductId);
            if (dup != null && dup.ProductVersionId != dp.ProductVersionId)
            {
                ContentManager.Download_Remove(dup, true);
                return null;
            }
            return dup;
        }

        public bool QueueDownload(ClientDownload dp, bool restartDownload)
        {
            return QueueDownload(dp, restartDownload, false);
        }

        /// <summary>
        /// Queues a record for download. Every branch that queues first calls RemoveDownload, so
        /// the in-memory lists hold one entry for the product. It then adds the new downloader to
        /// the wait queue and UI list and stores the record in the Initializing state. An existing
        /// record for the same version is reused as the stored record.
        /// </summary>
        public bool QueueDownload(ClientDownload dp, bool restartDownload, bool promptOverwrite)
        {
            if (dp == null)
                return false;

            // The downloader wraps dp. When a record for the same version already exists, the
            // persisted record below is that existing one (dup).
            FileDownloader dl = new FileDownloader(ProxyClient, dp, restartDownload);

            var dup = DownloadOfSameVersion(dp);
            if (dup != null)
            {
                switch (dup.AppState)
                {
                    // Completed the download already...
                    case ApplicationState.Downloaded:
                    case ApplicationState.Installed:
                    case ApplicationState.InstallationError:
                        // Any dup returned has the same version as dp, so the prompt depends only
                        // on promptOverwrite and the finished state. Answering No changes nothing,
                        // yet still shows the queued notice and returns true.
                        if (dp.ProductVersionId == dup.ProductVersionId && promptOverwrite && MessageBox.Show("You have already downloaded this application.  Would you like to continue?", "File Download", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            Notify_Main("Downloading", "Your application has been queued for download.  You can check the status of your download by clicking the 'Downloads' menu option.");
                            return true;
                        }
                        else
                        {
                            // Restarting resets the stored state, drops the old in-memory entries,
                            // queues the new downloader and updates the existing stored record.
                            dup.AppState = ApplicationState.Initializing;
                            this.RemoveDownload(dup.ProductId);
                            // Locks the wait queue before the UI list, the same order
                            // RemoveDownload nests its locks in.
                            lock (_downloadWaitQueue)
                            {
                                _downloadWaitQueue.Add(dl);
                                lock (_downloadUIList)
                                {
                                    _downloadUIList.Add(dl);
                                    OnPropertyChanged("DownloadUIList");
                                }
                            }

                            ContentManager.DownloadQueue_InsertOrUpdate(dup);
                        }
                        break;

                    // Download exists, have not bought it though...
                    case ApplicationState.Canceled:
                    // Unfinished, cancelled or failed records are requeued without a prompt.
                    case ApplicationState.DownloadError:
                    case ApplicationState.Initializing:
                    default:
                        dup.AppState = ApplicationState.Initializing;
                        this.RemoveDownload(dup.ProductId);
                        lock (_downloadWaitQueue)
                        {
                            _downloadWaitQueue.Add(dl);
                            lock (_downloadUIList)
                            {
                                _downloadUIList.Add(dl);
                                OnPropertyChanged("DownloadUIList");
                            }
                        }

                        ContentManager.DownloadQueue_InsertOrUpdate(dup);
                        break;
                }

                dp = dup;
            }
            else
            {
                dp.AppState = ApplicationState.Initializing;
                this.RemoveDownload(dp.ProductId);
                lock (_downloadWaitQueue)
                {
                    _downloadWaitQueue.Add(dl);
                    lock (_downloadUIList)
                    {
                        _downloadUIList.Add(dl);
                        OnPropertyChanged("DownloadUIList");
                    }
                }
                ContentManager.DownloadQueue_InsertOrUpdate(dp);
            }

            Notify_Main("Downloading", "Your application has been queued for download.  You can check the status of your download by clicking the 'Downloads' menu option.");
            return true;
        }

        /// <summary>
        /// Like the ClientDownload overload, but it queues the given downloader itself. It first
        /// assigns a download path when the record has none, and deletes the previously downloaded
        /// file before a finished download is requeued.
        /// </summary>
        public bool QueueDownload(FileDownloader dl, bool restartDownload, bool promptOverwrite)
        {
            if (dl == null)
                return false;

            var dp = dl.DownloadInfo;
            if (dp == null)
                return false;

            if (string.IsNullOrEmpty(dp.DownloadPath))
            {
                Guid uid = Guid.NewGuid();
                string downDir = Path.Combine(this.ClientSettings.DownloadDirectory, uid.ToString());
                if (!System.IO.Directory.Exists(downDir))
                    System.IO.Directory.CreateDirectory(downDir);

                // The new file name uses the extension of the record's install file name.
                dp.DownloadPath = Path.Combine(downDir, "DL") + Path.GetExtension(dp.InstallFileName);
            }

            var dup = DownloadOfSameVersion(dp);
            if (dup != null)
            {
                switch (dup.AppState)
                {
                    // Completed the download already...
                    case ApplicationState.Downloaded:
                    case ApplicationState.Installed:
                    case ApplicationState.InstallationError:
                        if (dp.ProductVersionId == dup.ProductVersionId && promptOverwrite && MessageBox.Show("You have already downloaded this application.  Would you like to continue?", "File Download", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            Notify_Main("Downloading", "Your application has been queued for download.  You can check the status of your download by clicking the 'Downloads' menu option.");
                            return true;
                        }
                        else
                        {
                            // Removes the file at the stored record's path so the old download
                            // does not remain on disk.
                            if (dp.ProductVersionId == dup.ProductVersionId && File.Exists(dup.DownloadPath))
                                File.Delete(dup.DownloadPath);

                            dup.AppState = ApplicationState.Initializing;
                            this.RemoveDownload(dup.ProductId);
                            lock (_downloadWaitQueue)
                            {
                                _downloadWaitQueue.Add(dl);
                                lock (_downloadUIList)
                                {
                                    _downloadUIList.Add(dl);
                                    OnPropertyChanged("DownloadUIList");
                                }
                            }

                            ContentManager.DownloadQueue_InsertOrUpdate(dup);
                        }
                        break;

                    // Download exists, have not bought it though...
                    case ApplicationState.Canceled:
                    case ApplicationState.DownloadError:
                    case ApplicationState.Initializing:
                    default:
                        dup.AppState = ApplicationState.Initializing;
                        this.RemoveDownload(dup.ProductId);
                        lock (_downloadWaitQueue)
                        {
                            _downloadWaitQueue.Add(dl);
                            lock (_downloadUIList)
                            {
                                _downloadUIList.Add(dl);
                                OnPropertyChanged("DownloadUIList");
                            }
                        }
                        ContentManager.DownloadQueue_InsertOrUpdate(dup);
                        break;
                }

                dp = dup;
            }
            else
            {
                dp.AppState = ApplicationState.Initializing;
                this.RemoveDownload(dp.ProductId);
                lock (_downloadWaitQueue)
                {
                    _downloadWaitQueue.Add(dl);
                    lock (_downloadUIList)
                    {
                        _downloadUIList.Add(dl);
                        OnPropertyChanged("DownloadUIList");
                    }
                }
                ContentManager.DownloadQueue_InsertOrUpdate(dp);
            }

            Notify_Main("Downloading", "Your application has been queued for download.  You can check the status of your download by clicking the 'Downloads' menu option.");
            return true;
        }

        /// <summary>
        /// A null list returns false, and the loop stops at the first item that fails.
        /// </summary>
        public bool QueuePendingInstall(List<ClientDownload> dList)
        {
            if (dList == null)
                return false;

            foreach (ClientDownload dp in dList)
            {
                if (!QueuePendingInstall(dp))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the download only to the UI list, not the wait queue, so ProcessWaitQueue never
        /// starts it. An entry with the same product and version is not added twice, and the method
        /// still returns true in that case.
        /// </summary>
        public bool QueuePendingInstall(ClientDownload dp)
        {
            if (dp == null)
                return false;

            FileDownloader dl = new FileDownloader(ProxyClient, dp, false);
            // Resumed from the Downloads page, its end is handled as ProcessWaitQueue's downloads are.
            dl.FileDownloadComplete += new FileDownloader.FileDownloadCompleteEventHandler(FileDownloadComplete);

            lock (_downloadUIList)
            {
                if (!_downloadUIList.Any(d => d.DownloadInfo.ProductId == dp.ProductId && d.DownloadInfo.ProductVersionId == dp.ProductVersionId))
                {
                    _downloadUIList.Add(dl);
                    OnPropertyChanged("DownloadUIList");
                }
            }

            return true;
        }

        /// <summary>
        /// Moves downloaders from the front of the wait queue into the progress list until the
        /// queue is empty or 5 are running. Each one is marked Downloading, stored, given the
        /// completion handler and started. Application_Timer calls this on every tick.
        /// </summary>
        public void ProcessWaitQueue()
        {
            if (!ProxyClient.IsLoggedIn)
                return;

            // Locks the wait queue, then the progress list, the same order RemoveDownload uses.
            lock (_downloadWaitQueue)
            {
                lock (_downloadProgressList)
                {
                    while (_downloadWaitQueue.Count > 0 && _downloadProgressList.Count < MAX_CONCURRENT_DOWNLOADS)
                    {
                        FileDownloader fd = _downloadWaitQueue[0];
                        _downloadWaitQueue.RemoveAt(0);
                        _downloadProgressList.Add(fd);

                        fd.DownloadInfo.AppState = ApplicationState.Downloading;
                        ContentManager.DownloadQueue_InsertOrUpdate(fd.DownloadInfo);

                        // The completion handler is attached when the download starts, so each
                        // downloader reports back through FileDownloadComplete.
                        fd.FileDownloadComplete += new FileDownloader.FileDownloadCompleteEventHandler(FileDownloadComplete);
                        fd.DoWorkAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the product's entries from all three lists, matching by product id regardless of
        /// version, then reloads the recent-apps view at background priority.
        /// </summary>
        public void RemoveDownload(ulong productId)
        {
            lock (_downloadWaitQueue)
            {
                lock (_downloadProgressList)
                {
                    lock (_downloadUIList)
                    {
                        // Only the first matching entry in each list is removed.
                        var dlf = _downloadWaitQueue.Where(d => d.DownloadInfo.ProductId == productId).FirstOrDefault();
                        if (dlf != null)
                            _downloadWaitQueue.Remove(dlf);

                        dlf = _downloadProgressList.Where(d => d.DownloadInfo.ProductId == productId).FirstOrDefault();
                        if (dlf != null)
                            _downloadProgressList.Remove(dlf);

                        dlf = _downloadUIList.Where(d => d.DownloadInfo.ProductId == productId).FirstOrDefault();
                        if (dlf != null)
                            this.Dispatcher.Invoke((Action)delegate
                            {
                                _downloadUIList.Remove(dlf);
                                OnPropertyChanged("DownloadUIList");
                            }
                            );
                    }
                }
            }
            // BeginInvoke queues the reload without waiting for it.
            this.Dispatcher.BeginInvoke((Action)delegate()
            {
                var main = MainWindow as MainWindow;
                if (main.Updates != null)
                    main.Updates.ReloadRecentApps();
            },
            DispatcherPriority.Background);
        }

        /// <summary>
        /// Completion can be reported off the UI thread, so post-processing is queued on the
        /// dispatcher at Background priority.
        /// </summary>
        private void FileDownloadComplete(object sender, EventArgs e)
        {
            FileDownloader dl = sender as FileDownloader;
            this.Dispatcher.BeginInvoke((Action<FileDownloader>)DownloadComplete_PostProcess, DispatcherPriority.Background, new object[] { dl });
        }

        /// <summary>
        /// Runs on the UI thread. It returns early once exit has set the progress list to null.
        /// Removing the downloader frees a slot for the next timer tick, and its status then
        /// decides the stored state.
        /// </summary>
        private void DownloadComplete_PostProcess(FileDownloader dl)
        {
            if (_downloadProgressList == null || dl == null || dl.DownloadInfo == null)
                return;

            lock (_downloadProgressList)
            {
                _downloadProgressList.Remove(dl);
                OnPropertyChanged("DownloadUIList");
            }

            switch (dl.OutDownloadStatus)
            {
                case FileDownloaderStatus.SUCCESS:
                    // With auto-install on, BeginApplicationInstall stores the record itself, so
                    // the update and warning below are skipped.
                    if (ClientSettings.AutoInstall)
                    {
                        BeginApplicationInstall(dl.DownloadInfo);
                        return;
                    }
                    dl.DownloadInfo.AppState = ApplicationState.Downloaded;
                    break;

                case FileDownloaderStatus.REQUEST_CANCELDOWNLOAD:
                    // A cancelled download's row is already removed, so only a pause is stored.
                    dl.DownloadInfo.AppState = ApplicationState.DownloadPaused;
                    break;

                default:
                    dl.DownloadInfo.AppState = ApplicationState.DownloadError;
                    break;
            }

            // Stores the resulting state with Update rather than InsertOrUpdate.
            ContentManager.DownloadQueue_Update(dl.DownloadInfo);
            // The warning is shown only for real failures. A user pause or cancel gets no warning.
            if (dl.OutDownloadStatus != FileDownloaderStatus.SUCCESS && dl.OutDownloadStatus != FileDownloaderStatus.REQUEST_CANCELDOWNLOAD)
                (MainWindow as MainWindow).ShowDownloadWarning(true);
        }

        /// <summary>
        /// Stores the record as Downloaded first, then sets Installing only in memory, so the
        /// stored state stays Downloaded while the installer runs. The installer is listed before
        /// it starts so its completion handler can remove it.
        /// </summary>
        public void BeginApplicationInstall(ClientDownload dl)
        {
            dl.AppState = ApplicationState.Downloaded;
            ContentManager.DownloadQueue_InsertOrUpdate(dl);

            dl.AppState = ApplicationState.Installing;
            ProductInstaller pi = new ProductInstaller(dl);
            pi.ProductInstallComplete += new ProductInstaller.ProductInstallCompleteEventHandler(Installer_ProductInstallComplete);

            lock (_installList)
            {
                _installList.Add(pi);
            }

            pi.DoWorkAsync();
        }

        /// <summary>
        /// Removes the finished installer. Installed clears the product's download entries and
        /// raises InstallComplete, InstallationError shows the installer's message, and any other
        /// state does nothing.
        /// </summary>
        private void Installer_ProductInstallComplete(object sender, EventArgs e)
        {
            ProductInstaller pi = sender as ProductInstaller;

            lock (_installList)
            {
                _installList.Remove(pi);
            }

            switch (pi.DownloadInfo.AppState)
            {
                case ApplicationState.Installed:
                    this.RemoveDownload(pi.DownloadInfo.ProductId);
                    OnInstallComplete(new AppClickEventArgs(pi.DownloadInfo));
                    break;

                case ApplicationState.InstallationError:
                    ((AVWindowBase)this.MainWindow).ShowMessageDialog("Installation Error", pi.OutErrorMsg);
                    break;
            }
        }

        #endregion

        #region Cart Management

        /// <summary>
        /// Requires a login. A null product or a failed insert shows a modal error and returns
        /// false; success shows the notice next to the cart label.
        /// </summary>
        public bool AddShoppingCartItem(ProductPurchaseRequest p)
        {
            string errMsg = string.Empty;
            if (!ProxyClient.IsLoggedIn && !CheckLogin(out errMsg))
                return false;

            if (p != null && ContentManager.ShoppingCart_InsertOrUpdate(p))
            {
                Notify_ShoppingCart("Shopping Cart", string.Format("'{0}' was successfully added to your shopping cart!", p.Name));
                return true;
            }
            else
            {
                string title = "Shopping Cart Error";
                string msg;
                if (p == null)
                    msg = "An error occurred while trying to add a product to your cart.  Error: The object was not initialized.  Please try adding the application to your cart again, and if the problem continues, contact support.";
                else
                    msg = string.Format("'{0}' failed to be added to your cart.  Please try adding the application to your cart again, and if the problem continues, contact support.", p.Name);

                PopupMessage pop = new PopupMessage(title, msg, MainWindow);
                pop.ShowDialog();

                return false;
            }
        }

        /// <summary>
        /// The gift must be non-null and have at least one item before it is inserted.
        /// </summary>
        public bool AddShoppingCartItem(Gift g)
        {
            string errMsg = string.Empty;
            if (!ProxyClient.IsLoggedIn && !CheckLogin(out errMsg))
                return false;

            if (g != null && g.GiftItems != null && g.GiftItems.Count > 0 && ContentManager.ShoppingCart_InsertOrUpdate(g))
            {
                Notify_ShoppingCart("Shopping Cart", "Your shopping cart was successfully updated with the requested gift(s)!");
                return true;
            }
            else
            {
                string title = "Shopping Cart Error";
                string msg;
                if (g == null)
                    msg = "An error occurred while trying to add a product to your cart.  Error: The object was not initialized.  Please try adding the application to your cart again, and if the problem continues, contact support.";
                else
                    msg = "The gift failed to be added to your cart.  Please try adding the gift to your cart again, and if the problem continues, contact support.";

                PopupMessage pop = new PopupMessage(title, msg, MainWindow);
                pop.ShowDialog();

                return false;
            }
        }

        #endregion

        #region Wishlist Management

        /// <summary>
        /// Requires a login. errMsg is then refilled by WishLists_AddProduct, and its text appears
        /// in the failure message.
        /// </summary>
        public bool AddWishlistItem(Product p)
        {
            string errMsg = string.Empty;
            if (!ProxyClient.IsLoggedIn && !CheckLogin(out errMsg))
                return false;

            if (p != null && AVClientManager.WishLists_AddProduct(p, ProxyClient, out errMsg))
            {
                Notify_Wishlist("Wishlist", string.Format("'{0}' has been added to your wish list!", p.Name));
                return true;
            }
            else
            {
                string title = "Wishlist Error";
                string msg;
                if (p == null)
                    msg = "An error occurred while trying to add a product to your cart.  Error: The object was not initialized.  Please try adding the application to your cart again, and if the problem continues, contact support.";
                else
                    msg = string.Format("'{0}' failed to be added to your wishlist.  Error: {1}  Please try adding the application to your cart again, and if the problem continues, contact support.", p.Name, errMsg);

                PopupMessage pop = new PopupMessage(title, msg, MainWindow);
                pop.ShowDialog();

                return false;
            }
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Places the notice just below the wishlist label: the label's top-left point in grdMain's
        /// coordinates, moved 4 px right and down by the label's height.
        /// </summary>
        public void Notify_Wishlist(string title, string msg)
        {
            TextBlock txtFrom = (MainWindow as MainWindow).tbWishlist;
            Grid grid = (MainWindow as MainWindow).grdMain;
            Point pt = txtFrom.TransformToAncestor(grid).Transform(new Point());

            Notify_Main(title, msg, pt.X + 4, pt.Y + txtFrom.ActualHeight);
        }

        /// <summary>
        /// Same placement as the wishlist notice, but under the cart label.
        /// </summary>
        public void Notify_ShoppingCart(string title, string msg)
        {
            TextBlock txtFrom = (MainWindow as MainWindow).tbCart;
            Grid grid = (MainWindow as MainWindow).grdMain;
            Point pt = txtFrom.TransformToAncestor(grid).Transform(new Point());

            Notify_Main(title, msg, pt.X + 4, pt.Y + txtFrom.ActualHeight);
        }

        /// <summary>
        /// Places the notice 4 px right of the Downloads panel item and 4 px below its top.
        /// </summary>
        public void Notify_Download(string title, string msg)
        {
            var fromPanelBar = (MainWindow as MainWindow).rpbiDownloads;
            Grid grid = (MainWindow as MainWindow).grdMain;
            Point pt = fromPanelBar.TransformToAncestor(grid).Transform(new Point());

            Notify_Main(title, msg, pt.X + fromPanelBar.ActualWidth + 4, pt.Y + 4);
        }

        /// <summary>
        /// Default position is 280 px from the right and 120 px from the bottom of the main grid; a
        /// 1024 x 768 grid gives (744, 648).
        /// </summary>
        public void Notify_Main(string title, string msg)
        {
            Grid grid = (MainWindow as MainWindow).grdMain;

            Notify_Main(title, msg, grid.ActualWidth - 280, grid.ActualHeight - 120);
        }

        /// <summary>
        /// Shows the shared tooltip at the given point. It sets the title and text, makes it
        /// visible at opacity 0, stops any running storyboard and fades it in over 200 ms. When the
        /// fade-in completes, the 8 s fade-out starts. Mouse handlers are attached here and removed
        /// after the final fade.
        /// </summary>
        public void Notify_Main(string title, string msg, double offsetX, double offSetY)
        {
            Tooltip_Main tooltip = (MainWindow as MainWindow).NotificationControl;
            tooltip.MouseEnter += new MouseEventHandler(NotifyTooltip_MouseEnter);
            tooltip.MouseLeave += new MouseEventHandler(NotifyTooltip_MouseLeave);
            tooltip.NotifyTitle = title;
            tooltip.NotifyText = msg;
            tooltip.SetValue(Canvas.LeftProperty, offsetX);
            tooltip.SetValue(Canvas.TopProperty, offSetY);
            tooltip.Visibility = Visibility.Visible;
            tooltip.Opacity = 0;

            if (sbNotifyTooltip != null)
            {
                sbNotifyTooltip.Completed -= new EventHandler(NotificationAnimation_Completed);
                sbNotifyTooltip.Completed -= new EventHandler(NotificationAnimationFinal_Completed);
                sbNotifyTooltip.Stop(MainWindow);
                sbNotifyTooltip = null;
            }

            sbNotifyTooltip = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            // Starts from the opacity just set, so the fade-in always begins at 0.
            animation.From = tooltip.Opacity;
            animation.To = 1.0;
            animation.AccelerationRatio = 0.7;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Storyboard.SetTarget(animation, tooltip);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Canvas.OpacityProperty));
            animation.Completed += new EventHandler(NotificationAnimation_Completed);
            sbNotifyTooltip.Children.Add(animation);
            sbNotifyTooltip.Begin(MainWindow, true);
        }

        /// <summary>
        /// Fade-in finished: replaces the storyboard with an 8 s fade to 0. An AccelerationRatio of
        /// 0.95 makes the opacity fall slowly at first and quickly near the end.
        /// </summary>
        private void NotificationAnimation_Completed(object sender, EventArgs e)
        {
            Tooltip_Main tooltip = (MainWindow as MainWindow).NotificationControl;

            if (sbNotifyTooltip != null)
            {
                sbNotifyTooltip.Completed -= new EventHandler(NotificationAnimation_Completed);
                sbNotifyTooltip.Completed -= new EventHandler(NotificationAnimationFinal_Completed);
                sbNotifyTooltip.Stop(MainWindow);
                sbNotifyTooltip = null;
            }

            sbNotifyTooltip = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = tooltip.Opacity;
            animation.To = 0.0;
            animation.AccelerationRatio = 0.95;
            animation.Duration = new Duration(TimeSpan.FromSeconds(8));
            Storyboard.SetTarget(animation, tooltip);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Canvas.OpacityProperty));
            animation.Completed += new EventHandler(NotificationAnimationFinal_Completed);
            sbNotifyTooltip.Children.Add(animation);
            sbNotifyTooltip.Begin(MainWindow, true);
        }

        /// <summary>
        /// Leaving the tooltip restarts the 8 s fade-out from the current opacity.
        /// </summary>
        private void NotifyTooltip_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sbNotifyTooltip != null)
            {
                sbNotifyTooltip.Completed -= new EventHandler(NotificationAnimation_Completed);
                sbNotifyTooltip.Completed -= new EventHandler(NotificationAnimationFinal_Completed);
                sbNotifyTooltip.Stop(MainWindow);
                sbNotifyTooltip = null;
            }
            Tooltip_Main tooltip = (MainWindow as MainWindow).NotificationControl;
            sbNotifyTooltip = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = tooltip.Opacity;
            animation.To = 0.0;
            animation.AccelerationRatio = 0.95;
            animation.Duration = new Duration(TimeSpan.FromSeconds(8));
            Storyboard.SetTarget(animation, tooltip);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Canvas.OpacityProperty));
            animation.Completed += new EventHandler(NotificationAnimationFinal_Completed);
            sbNotifyTooltip.Children.Add(animation);
            sbNotifyTooltip.Begin(MainWindow, true);
        }

        /// <summary>
        /// Entering the tooltip stops any fade and holds it fully opaque. The storyboard is set to
        /// null, so MouseLeave builds a new fade.
        /// </summary>
        private void NotifyTooltip_MouseEnter(object sender, MouseEventArgs e)
        {
            // A null storyboard means the final fade has already finished, so there is nothing to
            // stop.
            if (sbNotifyTooltip == null)
                return;

            sbNotifyTooltip.Completed -= new EventHandler(NotificationAnimation_Completed);
            sbNotifyTooltip.Completed -= new EventHandler(NotificationAnimationFinal_Completed);
            sbNotifyTooltip.Stop(MainWindow);
            sbNotifyTooltip = null;

            Tooltip_Main tooltip = (MainWindow as MainWindow).NotificationControl;
            tooltip.Opacity = 1;
            tooltip.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// After the fade-out, the tooltip is hidden, its mouse handlers are detached and the
        /// storyboard is cleared, so the next notification starts fresh.
        /// </summary>
        private void NotificationAnimationFinal_Completed(object sender, EventArgs e)
        {
            Tooltip_Main tooltip = (MainWindow as MainWindow).NotificationControl;
            tooltip.MouseEnter -= new MouseEventHandler(NotifyTooltip_MouseEnter);
            tooltip.MouseLeave -= new MouseEventHandler(NotifyTooltip_MouseLeave);
            tooltip.Visibility = Visibility.Hidden;
            sbNotifyTooltip = null;
        }

        #endregion

        #region Compatibility-Related

        /// <summary>
        /// Returns true only when every stated minimum is met; a null minimum is not checked.
        /// </summary>
        public bool CheckCompatibility(Product p)
        {
            // Check Minimum Disk Space
            if (p.MinDiskSpace != null)
            {
                if (_hardwareSettings.AvailableDiskSpace < p.MinDiskSpace.Value)
                    return false;
            }

            // Check CPU speed (if we have the rating)
            if (p.MinCPUSpeed != null) 
            {
                if (_hardwareSettings.CPUSpeed < p.MinCPUSpeed.Value)
                    return false;
            }

            if (p.MinHorizontalScreenRes != null)
            {
                if (_hardwareSettings.HorizontalScreenRes < p.MinHorizontalScreenRes.Value)
                    return false;
            }

            if (p.MinVerticalScreenRes != null)
            {
                if (_hardwareSettings.VerticalScreenRes < p.MinVerticalScreenRes.Value)
                    return false;
            }

            if (p.MinRAM != null)
            {
                if (_hardwareSettings.RAM < p.MinRAM.Value)
                    return false;
            }

            if (p.MinVideoCardMemory != null)
            {
                if (_hardwareSettings.VideoCardMemory < p.MinVideoCardMemory.Value)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Builds warning text: a header line on the first shortfall, then a required/detected pair
        /// for each requirement not met, or an empty string when all are met. Resolution is
        /// reported only when both minimums are set and both dimensions fall short, printed
        /// vertical first, for example "768 x 1024 resolution required."
        /// </summary>
        public string IncompatibilityString(Product p)
        {
            bool bWarn = false;
            StringBuilder sb = new StringBuilder();
            if (p.MinCPUSpeed != null) 
            {
                if (_hardwareSettings.CPUSpeed < p.MinCPUSpeed.Value)
                {
                    if (!bWarn)
                    {
                        sb.AppendLine("This software may not run properly.");
                        bWarn = true;
                    }
                    // CPU speed is printed as raw MHz; the memory and disk values go through
                    // FormatUtils.FormatSpace.
                    sb.AppendFormat("{0} MHz CPU speed required.\n", p.MinCPUSpeed);
                    sb.AppendFormat("{0} MHz CPU speed detected.\n", _hardwareSettings.CPUSpeed);
                }
            }

            if(p.MinRAM != null)
            {
                if(_hardwareSettings.RAM < p.MinRAM.Value)
                {
                    if(!bWarn)
                    {
                        sb.AppendLine("This software may not run properly.");
                        bWarn = true;
                    }
                    sb.AppendFormat("{0} RAM required.\n", FormatUtils.FormatSpace(p.MinRAM.Value));
                    sb.AppendFormat("{0} RAM detected.\n", FormatUtils.FormatSpace(_hardwareSettings.RAM));
                }
            }

            if (p.MinVideoCardMemory != null)
            {
                if (_hardwareSettings.VideoCardMemory < p.MinVideoCardMemory.Value)
                {
                    if (!bWarn)
                    {
                        sb.AppendLine("This software may not run properly.");
                        bWarn = true;
                    }
                    sb.AppendFormat("{0} video memory required.\n", FormatUtils.FormatSpace(p.MinVideoCardMemory.Value));
                    sb.AppendFormat("{0} video memory detected.\n", FormatUtils.FormatSpace((ulong)_hardwareSettings.VideoCardMemory));
                }
            }

            if (p.MinDiskSpace != null)
            {
                if (_hardwareSettings.AvailableDiskSpace < p.MinDiskSpace.Value)
                {
                    if (!bWarn)
                    {
                        sb.AppendLine("This software may not run properly.");
                        bWarn = true;
                    }
                    sb.AppendFormat("{0} disk space required.\n", FormatUtils.FormatSpace(p.MinDiskSpace.Value));
                    sb.AppendFormat("{0} disk space detected.\n", FormatUtils.FormatSpace(_hardwareSettings.AvailableDiskSpace));
                }
            }

            if(p.MinVerticalScreenRes != null && p.MinHorizontalScreenRes != null)
            {
                if(_hardwareSettings.HorizontalScreenRes < p.MinHorizontalScreenRes.Value)
                {
                    if(_hardwareSettings.VerticalScreenRes < p.MinVerticalScreenRes.Value)
                    {
                        if (!bWarn)
                        {
                            sb.AppendLine("This software may not run properly.");
                            bWarn = true;
                        }
                        sb.AppendFormat("{0} x {1} resolution required.\n", p.MinVerticalScreenRes.Value, p.MinHorizontalScreenRes.Value);
                        sb.AppendFormat("{0} x {1} resolution detected.\n", _hardwareSettings.VerticalScreenRes, _hardwareSettings.HorizontalScreenRes);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// A null minimum passes. Otherwise the detected speed must be at least the minimum.
        /// </summary>
        public bool CheckCompatibilityCPU(ulong? minCpuSpeed)
        {
            if (minCpuSpeed == null)
                return true;

            if (_hardwareSettings.CPUSpeed >= minCpuSpeed)
                return true;

            return false;
        }

        /// <summary>
        /// A null minimum passes. Otherwise the detected RAM must be at least the minimum.
        /// </summary>
        public bool CheckCompatibilityRAM(ulong? minRam)
        {
            if (minRam == null)
                return true;

            if (_hardwareSettings.RAM >= minRam)
                return true;

            return false;
        }

        /// <summary>
        /// A null minimum passes. Otherwise the detected video memory must be at least the minimum.
        /// </summary>
        public bool CheckCompatibilityVideoMemory(ulong? videoMemory)
        {
            if (videoMemory == null)
                return true;

            if (_hardwareSettings.VideoCardMemory >= videoMemory)
                return true;

            return false;
        }

        /// <summary>
        /// Each dimension with a null minimum is ignored, and both set dimensions must be met. For
        /// example, minimums of 768 and null pass on any screen at least 768 high.
        /// </summary>
        public bool CheckCompabilityResolution(ulong? minVRes, ulong? minHRes)
        {
            if (minVRes == null && minHRes == null)
                return true;

            if ((minHRes == null || _hardwareSettings.HorizontalScreenRes >= minHRes.Value) &&
                (minVRes == null || _hardwareSettings.VerticalScreenRes >= minVRes.Value))
                return true;

            return false;
        }

        /// <summary>
        /// A null minimum passes. Otherwise the available disk space must be at least the minimum.
        /// </summary>
        public bool CheckCompabilityDiskSpace(ulong? minSpace)
        {
            if (minSpace == null)
                return true;

            if (_hardwareSettings.AvailableDiskSpace >= minSpace.Value)
                return true;

            return false;
        }

        #endregion
    }
}

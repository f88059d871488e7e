/*
 * Shows one marketplace product's detail page and turns the user's clicks into purchase, cart,
 * wishlist, gift, download, install and launch requests on CurrentApp. LoadProduct stores the
 * product in both the field and the DataContext, then Inner_LoadProduct fills every label and
 * picks which action buttons appear from the product's purchase flag and the local download record
 * from ContentManager. Most handlers read the product from the field, but the wishlist, cart,
 * launch and install handlers read it back from DataContext, which LoadProduct keeps equal to it.
 * Purchases go through PerformPurchase with ProductPurchaseStart and ProductPurchaseComplete as
 * callbacks that show and hide the spinner. Closing, team navigation and category navigation are
 * raised as events for the host to handle.
 */
using Belrezo.AvenueClient.Base;
using Belrezo.Common.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Util.Helpers;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Controls.Marketplace;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.Common.Collections;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class InfoView : AVPageBase
    {
        #region EVENTS
        /// <summary>
        /// Raised by the back button and after a download has been queued, so the host can take
        /// this view down.
        /// </summary>
        public event InfoViewClosedEventHandler InfoViewClosed;
        public delegate void InfoViewClosedEventHandler(object sender, System.EventArgs e);

        /// <summary>
        /// Raised only when a product with a non-null Category is loaded and its category link is
        /// clicked.
        /// </summary>
        public event GoToProductCategoryEventHandler GoToProductCategory;
        public delegate void GoToProductCategoryEventHandler(object sender, ProductClickEventArgs e);

        /// <summary>
        /// Raised when the team link is clicked while a product is loaded.
        /// </summary>
        public event GoToProductTeamEventHandler GoToProductTeam;
        public delegate void GoToProductTeamEventHandler(object sender, ProductClickEventArgs e);

        #endregion

        #region MEMBERS

        /// <summary>
        /// The product on display. It stays null until LoadProduct runs, and every handler that
        /// reads it directly depends on that call having happened.
        /// </summary>
        private Product _product = null;
        #endregion

        #region PROPERTIES

        public Product Product
        {
            get { return _product; }
            set { _product = value; }
        }

        #endregion

        #region DEPENDENCYS
        /// <summary>
        /// Registered with InfoView as owner so XAML can bind to it. A double dependency property
        /// defaults to 0.0 until Inner_LoadProduct sets it.
        /// </summary>
        public static readonly DependencyProperty RatingAverageProperty = DependencyProperty.Register("RatingAverage", typeof(double), typeof(InfoView));

        public double RatingAverage
        {
            get { return (double)GetValue(RatingAverageProperty); }
            // Bindings and XAML set a dependency property directly through SetValue, skipping this
            // wrapper, so the compare-and-notify below runs only for code that assigns the
            // property.
            set 
            { 
                double ratingOld = (double)GetValue(RatingAverageProperty);
                if (ratingOld != value)
                {
                    SetValue(RatingAverageProperty, value);
                    // Raised only after SetValue and only on a real change, so assigning the same
                    // rating twice sends no notification.
                    OnPropertyChanged("RatingAverage");
                }
            }
        }
        #endregion

        #region C-TOR(s)

        /// <summary>
        /// Builds the named XAML elements. The other constructors chain here so those elements
        /// exist before LoadProduct writes to them.
        /// </summary>
        public InfoView()
        {
            this.InitializeComponent();
        }

        public InfoView(Product p)
            : this()
        {
            this.LoadProduct(p, false);
        }

        public InfoView(Product p, bool isUpdate)
            : this()
        {
            this.LoadProduct(p, isUpdate);
        }
        #endregion

        #region PROCEDURES

        /// <summary>
        /// Shown while a purchase is in progress. The main panel bMain is collapsed at the same
        /// time, so the buttons can't be clicked again until HideSpinner brings it back.
        /// </summary>
        public void ShowSpinner(string msg, bool bShowSpinner)
        {
            this.loaderStatus.Show(msg, bShowSpinner);
            bMain.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Reverses ShowSpinner. ProductPurchaseComplete calls it when a purchase finishes.
        /// </summary>
        public void HideSpinner()
        {
            this.loaderStatus.Hide();
            bMain.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The field and DataContext are set before the null check, so passing null clears the
        /// bindings. Controls that Inner_LoadProduct sets by name keep whatever the last product
        /// put there.
        /// </summary>
        public void LoadProduct(Product p, bool isUpdate)
        {
            this._product = p;

            this.DataContext = p;

            if (_product == null)
            {
                return;
            }

            this.Inner_LoadProduct();
        }

        /// <summary>
        /// Requires _product to be non-null. Each call rewrites every label, visibility and enabled
        /// flag, so calling it again after the product or download state changes refreshes the
        /// whole page.
        /// </summary>
        private void Inner_LoadProduct()
        {
            tbPageTop.Text = _product.Name;
            tbCatLabel.Text = _product.Category != null ? _product.Category.Name : string.Empty;

            tbTeam.Text = _product.OwnerTeamName;
            
            // A missing ReviewCount shows as "0 Reviews". prReviews_ReviewsLoaded later overwrites
            // this text with the reviews control's own total.
            tbRatingCount.Text = string.Format("{0} Reviews", (_product.ReviewCount.HasValue ? _product.ReviewCount.Value : 0));

            // A price of zero or less reads "GET ", anything higher reads "BUY ". The trailing
            // space separates it from tbGet2, which is set to "NOW" only when the product has
            // versions.
            tbGet.Text = (_product.CurrentPrice <= 0) ? "GET " : "BUY ";
            
            //MyVersion Display
            ClientDownload appDownloaded = Belrezo.AvenueClient.AppServices.ContentManager.Downloads_Get(_product.ProductId);

            // This is the owned branch: a download record in any state except uninstalled, or a
            // purchase. For example, a purchased product with no download record hides the
            // purchase buttons, shows redownload and hides the version labels.
            if ((appDownloaded != null && appDownloaded.AppState != ApplicationState.ApplicationUninstalled) || _product.HasPurchased)
            {
                btnAddCart.Visibility = Visibility.Collapsed;
                btnAddWishList.Visibility = Visibility.Collapsed;
                btnGet.Visibility = Visibility.Collapsed;

                btnRedownload.Visibility = Visibility.Visible;

                //Button Management
                if (appDownloaded != null)
                {
                    // Installed, downloaded, update-available, failed and disabled states bring
                    // the purchase buttons back and hide redownload when the product isn't
                    // purchased. A free app that was downloaded can therefore still show GET.
                    switch (appDownloaded.AppState)
                    {                            
                        case ApplicationState.ApplicationInstalled:
                            btnLaunch.Visibility = Visibility.Visible;
                            btnInstall.Visibility = Visibility.Collapsed;

                            if (!_product.HasPurchased)
                            {
                                btnRedownload.Visibility = Visibility.Collapsed;

                                btnGet.Visibility = Visibility.Visible;
                                btnAddCart.Visibility = Visibility.Visible;
                                btnAddWishList.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnRedownload.Visibility = Visibility.Visible;
                            }
                            break;
                        // Install is offered for exactly the two states that btnInstall_Click
                        // accepts.
                        case ApplicationState.ApplicationDownloaded:
                        case ApplicationState.ApplicationUpdateAvailable:
                            btnLaunch.Visibility = Visibility.Collapsed;
                            btnInstall.Visibility = Visibility.Visible;

                            if (!_product.HasPurchased)
                            {
                                btnRedownload.Visibility = Visibility.Collapsed;

                                btnGet.Visibility = Visibility.Visible;
                                btnAddCart.Visibility = Visibility.Visible;
                                btnAddWishList.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnRedownload.Visibility = Visibility.Visible;
                            }
                            break;
                        // Neither launch nor install is offered here. Whether the purchase buttons
                        // show depends only on HasPurchased.
                        case ApplicationState.InstallFailed:
                        case ApplicationState.ApplicationDisabled:
                            btnLaunch.Visibility = Visibility.Collapsed;
                            btnInstall.Visibility = Visibility.Collapsed;
                            
                            if (!_product.HasPurchased)
                            {
                                btnRedownload.Visibility = Visibility.Collapsed;

                                btnGet.Visibility = Visibility.Visible;
                                btnAddCart.Visibility = Visibility.Visible;
                                btnAddWishList.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btnRedownload.Visibility = Visibility.Visible;
                            }
                            break;
                        // While a download is running, paused or failed, the purchase buttons stay
                        // hidden whatever HasPurchased is, and redownload stays visible.
                        case ApplicationState.Downloading:
                        case ApplicationState.DownloadFailed:
                        case ApplicationState.DownloadPaused:
                            btnLaunch.Visibility = Visibility.Collapsed;
                            btnInstall.Visibility = Visibility.Collapsed;
                            btnRedownload.Visibility = Visibility.Visible;
                            break;


                    }

                    // The version label comes from the local download record, not the product, so
                    // it names the version the user actually has.
                    tbMyVersion.Visibility = Visibility.Visible;
                    tbMyVersionVal.Visibility = Visibility.Visible;
                    tbMyVersionVal.Text = appDownloaded.VersionName;
                }
                else
                {
                    tbMyVersion.Visibility = Visibility.Collapsed;
                    tbMyVersionVal.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Not owned and no active download record: only the purchase actions are offered,
                // and there is no local version to show.
                btnAddCart.Visibility = Visibility.Visible;
                btnAddWishList.Visibility = Visibility.Visible;
                btnGet.Visibility = Visibility.Visible;

                btnRedownload.Visibility = Visibility.Collapsed;
                btnLaunch.Visibility = Visibility.Collapsed;
                btnInstall.Visibility = Visibility.Collapsed;

                tbMyVersion.Visibility = Visibility.Collapsed;
                tbMyVersionVal.Visibility = Visibility.Collapsed;
            }


            //Compatibility Displays
            if (!_product.HasPurchased && !CurrentApp.CheckCompatibility(_product) && appDownloaded == null)
            {
                // The warning shows only when all three conditions hold. Purchased products, and
                // products with any download record, never show it even if the hardware check
                // fails.
                imgIncompatible.Visibility = imgIncompatible2.Visibility = Visibility.Visible;
                tbIncompatible.Visibility = Visibility.Visible;
            }
            else
            {
                imgIncompatible.Visibility = imgIncompatible2.Visibility = Visibility.Collapsed;
                tbIncompatible.Visibility = Visibility.Collapsed;
            }


            // The two icons are built once per load and shared by all five requirement rows below.
            var imgCheck = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/16/check.gif", UriKind.Relative));
            var imgIncompat = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/16/delete2.gif", UriKind.Relative));

            //CPU Speed
            if (CurrentApp.CheckCompatibilityCPU(_product.MinCPUSpeed))
            {
                // Every requirement row follows the same pattern. A pass shows the check icon and
                // hides the user's own value. A fail shows the cross icon and the user's value
                // next to the minimum. The minimum reads N/A when the product leaves it null,
                // whether the check passes or fails.
                imgCPUSpeed.Source = imgCheck;
                tbCPUSpeed.Text = (!_product.MinCPUSpeed.HasValue) ? "CPU Speed: N/A" : string.Format("CPU Speed: {0} MHz", _product.MinCPUSpeed.Value);
                tbMyCPUSpeed.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgCPUSpeed.Source = imgIncompat;
                tbCPUSpeed.Text = (!_product.MinCPUSpeed.HasValue) ? "CPU Speed: N/A" : string.Format("CPU Speed: {0} MHz", _product.MinCPUSpeed.Value);
                // On a failed check the user's CPU speed is taken from the client's hardware
                // settings, for example "My CPU: 1800 MHz" against "CPU Speed: 2400 MHz".
                tbMyCPUSpeed.Text = string.Format("My CPU: {0} MHz", CurrentApp.ClientHardwareSettings.CPUSpeed);
                tbMyCPUSpeed.Visibility = Visibility.Visible;
            }

            //RAM
            if (CurrentApp.CheckCompatibilityRAM(_product.MinRAM))
            {
                imgRAM.Source = imgCheck;
                // Product and client memory values both go through FormatUtils.FormatSpace, so the
                // two lines use the same units.
                tbRAM.Text = (!_product.MinRAM.HasValue) ? "Memory: N/A" : string.Format("Memory: {0}", FormatUtils.FormatSpace(_product.MinRAM.Value));
                tbMyRAM.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgRAM.Source = imgIncompat;
                tbRAM.Text = (!_product.MinRAM.HasValue) ? "Memory: N/A" : string.Format("Memory: {0}", FormatUtils.FormatSpace(_product.MinRAM.Value));
                tbMyRAM.Text = string.Format("My Memory: {0}", FormatUtils.FormatSpace(CurrentApp.ClientHardwareSettings.RAM));
                tbMyRAM.Visibility = Visibility.Visible;
            }

            //Video Memory
            if (CurrentApp.CheckCompatibilityVideoMemory(_product.MinVideoCardMemory))
            {
                imgVRAM.Source = imgCheck;
                tbVRAM.Text = (!_product.MinVideoCardMemory.HasValue) ? "Video Memory: N/A" : string.Format("Video Memory: {0}", FormatUtils.FormatSpace(_product.MinVideoCardMemory.Value));
                tbMyVRAM.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgVRAM.Source = imgIncompat;
                tbVRAM.Text = (!_product.MinVideoCardMemory.HasValue) ? "Video Memory: N/A" : string.Format("Video Memory: {0}", FormatUtils.FormatSpace(_product.MinVideoCardMemory.Value));
                // The client's video memory is cast to ulong before formatting. The RAM and disk
                // values are passed as they are.
                tbMyVRAM.Text = string.Format("My Video Memory: {0}", FormatUtils.FormatSpace((ulong)CurrentApp.ClientHardwareSettings.VideoCardMemory));
                tbMyVRAM.Visibility = Visibility.Visible;
            }

            
            //Video Resolution
            if (CurrentApp.CheckCompabilityResolution(_product.MinVerticalScreenRes, _product.MinHorizontalScreenRes))
            {
                // The check receives vertical first and then horizontal, but the text shows
                // horizontal x vertical. A minimum of 1024 and 768 reads "Video Resolution: 1024 x
                // 768", and either value being null gives N/A.
                imgResolution.Source = imgCheck;
                tbResolution.Text = (!_product.MinHorizontalScreenRes.HasValue || !_product.MinVerticalScreenRes.HasValue) ? "Video Resolution: N/A" : string.Format("Video Resolution: {0} x {1}", _product.MinHorizontalScreenRes.Value, _product.MinVerticalScreenRes.Value);
                tbMyResolution.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgResolution.Source = imgIncompat;
                tbResolution.Text = (!_product.MinHorizontalScreenRes.HasValue || !_product.MinVerticalScreenRes.HasValue) ? "Video Resolution: N/A" : string.Format("Video Resolution: {0} x {1}", _product.MinHorizontalScreenRes.Value, _product.MinVerticalScreenRes.Value);
                tbMyResolution.Text = string.Format("My Video Resolution: {0} x {1}", CurrentApp.ClientHardwareSettings.HorizontalScreenRes, CurrentApp.ClientHardwareSettings.VerticalScreenRes);
                tbMyResolution.Visibility = Visibility.Visible;
            }

            //Disk Space
            if (CurrentApp.CheckCompabilityDiskSpace(_product.MinDiskSpace))
            {
                // The minimum is compared with the client's available disk space, and that same
                // free space is what the failing row displays.
                imgDiskSpace.Source = imgCheck;
                tbDiskSpace.Text = (!_product.MinDiskSpace.HasValue) ? "Min Disk Space: N/A" : string.Format("Min Disk Space: {0}", FormatUtils.FormatSpace(_product.MinDiskSpace.Value));
                tbMyDiskSpace.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgDiskSpace.Source = imgIncompat;
                tbDiskSpace.Text = (!_product.MinDiskSpace.HasValue) ? "Min Disk Space: N/A" : string.Format("Min Disk Space: {0}", FormatUtils.FormatSpace(_product.MinDiskSpace.Value));
                tbMyDiskSpace.Text = string.Format("My Disk Space: {0}", FormatUtils.FormatSpace(CurrentApp.ClientHardwareSettings.AvailableDiskSpace));
                tbMyDiskSpace.Visibility = Visibility.Visible;
            }

            //Finalize
            RatingAverage = (uint)((_product.RatingAverage.HasValue) ? (int)_product.RatingAverage.Value : 0);
            // The rating set just above drops its fraction: 3.8 becomes int 3, then uint 3, then
            // double 3.0, and a missing rating gives 0. The window title repeats the product name
            // after a "STORE > " prefix.
            Title = "STORE > " + _product.Name;
            tbDescription.Text = _product.Description;

            // A null or empty description is replaced with fixed placeholder text, so the area is
            // never left blank.
            if (string.IsNullOrEmpty(tbDescription.Text))
            {
                tbDescription.Text = "Application description unavailable.";
            }

            // The ESRB image is hidden when the rating is missing, has no image path, or is
            // Unspecified. Any one of these is enough.
            if (_product.ESRBRating == null
                || string.IsNullOrEmpty(_product.ESRBRating.ImagePath)
                || _product.ESRBRating.ESRBRatingId == ESRBRatings.Unspecified)
            {
                imgESRB.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgESRB.Visibility = Visibility.Visible;
            }

            // Media and reviews are loaded by their own child controls. The reviews control later
            // raises ReviewsLoaded, which updates the review count.
            ssMedia.LoadImages(_product);
            prReviews.LoadReviews(_product);

            // With no versions there is nothing to download or buy. Every purchase and download
            // button is disabled, the version panel is hidden and the price gets a COMING SOON
            // suffix.
            if (_product.Versions == null || _product.Versions.Count <= 0)
            {
                btnGet.IsEnabled = false;
                btnRedownload.IsEnabled = false;
                btnAddCart.IsEnabled = false;
                btnAddWishList.IsEnabled = false;
                btnAddGift.IsEnabled = false;
                
                spVersion.Visibility = Visibility.Collapsed;
                tbProd.Text = _product.Name;
                tbPrice.Text = _product.PriceStringRaw + " - COMING SOON";
            }
            else
            {
                btnGet.IsEnabled = true;
                tbGet2.Text = "NOW";
                btnRedownload.IsEnabled = true;
                btnAddCart.IsEnabled = true;
                // Cart and GET are enabled for any product with versions, but wishlist and gift
                // are enabled only for paid content.
                btnAddWishList.IsEnabled = _product.IsPaidContent;
                btnAddGift.IsEnabled = _product.IsPaidContent;
                
                spVersion.Visibility = Visibility.Visible;

                // Versions are sorted newest first by DateCreated and written back onto the
                // product itself. After this, Versions[0] here and in BeginDownload is the latest
                // version.
                _product.Versions = _product.Versions.OrderByDescending(i => i.DateCreated).ToList();

                tbProd.Text = string.Format("{0}, {1}", _product.Name, _product.Versions[0].Name);
                tbPrice.Text = _product.PriceStringRaw;

                tbFeatureHeader.Text = string.Format("NEW IN VERSION {0}", _product.Versions[0].Name);
                tbVersionDescription.Text = _product.Versions[0].Description;

                if (string.IsNullOrEmpty(tbVersionDescription.Text))
                {
                    tbVersionDescription.Text = "Application feature description unavailable.";
                }
            }
        }
        #endregion

        #region EVENTS

        /// <summary>
        /// The back button only raises InfoViewClosed. Removing the view is left to the subscriber.
        /// </summary>
        void btnBack_Click(object sender, RoutedEventArgs e)
        {
            OnInfoViewClosed();
        }

        /// <summary>
        /// With no subscriber this does nothing. The btnRedownload_Click and
        /// MachineLicense_Continue paths call it right after queuing a download.
        /// </summary>
        protected virtual void OnInfoViewClosed()
        {
            if (InfoViewClosed != null)
            {
                InfoViewClosed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Buys the loaded product outright for this client's MachineId. If no product has been
        /// loaded, the click is ignored.
        /// </summary>
        private void btnGet_Click(object sender, RoutedEventArgs e)
        {
            Product product = this._product;

            if (product == null)
            {
                return;
            }

            ProductPurchaseRequest request = new ProductPurchaseRequest(product, CurrentApp.ClientHardwareSettings.MachineId);
            // The spinner callbacks hide the main panel for the length of the transaction.
            CurrentApp.PerformPurchase(request, false, true, this.ProductPurchaseStart, this.ProductPurchaseComplete);
        }

        /// <summary>
        /// Raised by the gift popup. A gift with no items is dropped; otherwise it is purchased
        /// through the same spinner callbacks as a product.
        /// </summary>
        private void Gifting_GetItNow(object sender, GiftEventArgs e)
        {
            Gift purchasedGift = e.Gift;

            if (purchasedGift == null || purchasedGift.GiftItems.Count <= 0)
            {
                return;
            }

            CurrentApp.PerformPurchase(purchasedGift, false, true, this.ProductPurchaseStart, this.ProductPurchaseComplete);
        }

        
        /// <summary>
        /// Passed to every PerformPurchase call in this view.
        /// </summary>
        private void ProductPurchaseStart(object sender, EventArgs e)
        {
            this.ShowSpinner("Please wait while your transaction is processed...", true);
        }

        /// <summary>
        /// Brings the main panel back whatever the purchase outcome, because it only calls
        /// HideSpinner.
        /// </summary>
        private void ProductPurchaseComplete(object sender, EventArgs e)
        {
            this.HideSpinner();
        }

        /// <summary>
        /// Queues Versions[0], which is the newest version after Inner_LoadProduct's sort. Its only
        /// callers come from the redownload button, which is disabled when the product has no
        /// versions.
        /// </summary>
        private void BeginDownload(Product p)
        {
            CurrentApp.QueueDownload(p, p.Versions[0]);
        }

        /// <summary>
        /// DataContext holds the same object as _product after LoadProduct, so this adds the
        /// displayed product.
        /// </summary>
        private void btnAddWishList_Click(object sender, RoutedEventArgs e)
        {
            Product product = this.DataContext as Product;
            CurrentApp.AddWishlistItem(product);
        }

        /// <summary>
        /// Adds a purchase request for this machine to the cart instead of buying right away.
        /// </summary>
        private void btnAddCart_Click(object sender, RoutedEventArgs e)
        {
            Product product = this.DataContext as Product;

            //Add Shopping Cart
            CurrentApp.AddShoppingCartItem(new ProductPurchaseRequest(product, CurrentApp.ClientHardwareSettings.MachineId));
        }

        /// <summary>
        /// Same empty-gift guard as Gifting_GetItNow, but the gift goes to the cart instead of
        /// being bought.
        /// </summary>
        private void Gifting_AddToCart(object sender, GiftEventArgs e)
        {
            Gift gift = e.Gift;

            if (gift == null || gift.GiftItems.Count <= 0)
            {
                return;
            }

            CurrentApp.AddShoppingCartItem(gift);
        }

        /// <summary>
        /// Looks up the record with Installs_Get, not the Downloads_Get used to pick the buttons.
        /// It launches only when that record reports the installed state, and otherwise does
        /// nothing.
        /// </summary>
        private void btnLaunch_Click(object sender, RoutedEventArgs e)
        {
            Product product = this.DataContext as Product;

            if (product != null)
            {
                ClientDownload appDownload = Belrezo.AvenueClient.AppServices.ContentManager.Installs_Get(product.ProductId);
                if (appDownload != null)
                {
                    if (appDownload.AppState == ApplicationState.ApplicationInstalled)
                    {
                        RunApplication(appDownload);
                    }
                }
            }
        }

        /// <summary>
        /// Installs only for the downloaded or update-available states, the same states in which
        /// Inner_LoadProduct shows this button.
        /// </summary>
        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            Product product = this.DataContext as Product;

            if (product == null)
            {
                return;
            }

            ClientDownload appDownload = Belrezo.AvenueClient.AppServices.ContentManager.Downloads_Get(product.ProductId);
            if (appDownload != null)
            {
                if ( appDownload.AppState == ApplicationState.ApplicationDownloaded ||
                     appDownload.AppState == ApplicationState.ApplicationUpdateAvailable)
                {
                    CurrentApp.BeginApplicationInstall(appDownload);
                }
            }
        }

        private void btnRedownload_Click(object sender, RoutedEventArgs e)
        {
            string errMsg;
            // CheckLogin runs only when the proxy isn't already logged in. If it fails, the click
            // ends silently and its error message is discarded.
            if (!CurrentApp.ProxyClient.IsLoggedIn && !CurrentApp.CheckLogin(out errMsg))
            {
                return;
            }

            // Machine-licensed products without a machine license open a modal popup for this
            // product. ShowDialog blocks until the user buys the license, continues anyway, or
            // closes it.
            if (_product.LicenseModeId == LicenseMode.Machine && !_product.HasMachineLicense)
            {
                MachineLicenseRequired view = new MachineLicenseRequired();
                List<Product> products = new List<Product>();
                products.Add(_product);
                view.LoadProducts(products);
                view.PurchaseRequested += new MachineLicenseRequired.PurchaseRequestedEventHandler(MachineLicense_PurchaseRequested);
                view.Continue += new MachineLicenseRequired.ContinueEventHandler(MachineLicense_Continue);

                PopupFrame popup = new PopupFrame("License May Be Required", view, Window.GetWindow(this))
                {
                    SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                };

                popup.ShowDialog();
            }
            else
            {
                // If the product has no licensing hurdle, the newest version is queued and the
                // view asks to be closed.
                this.BeginDownload(_product);
                OnInfoViewClosed();
            }
        }

        /// <summary>
        /// The gift popup is loaded with the current product. Its GetItNow and AddToCart events are
        /// routed to the gifting handlers above, and ShowDialog blocks until it closes.
        /// </summary>
        private void btnAddGift_Click(object sender, RoutedEventArgs e)
        {
            GiftAddPopup giftPopup = new GiftAddPopup();

            giftPopup.GetItNow += new GiftAddPopup.GetItNowEventHandler(Gifting_GetItNow);
            giftPopup.AddToCart += new GiftAddPopup.AddToCartEventHandler(Gifting_AddToCart);

            giftPopup.Load(this.Product);

            var popup = new PopupFrame("GIFT A FRIEND", giftPopup, Window.GetWindow(this)) { SizeToContent = System.Windows.SizeToContent.WidthAndHeight };
            popup.ShowDialog();
        }

        /// <summary>
        /// The user chose to continue without buying a machine license, so the download is queued
        /// anyway and the view closes.
        /// </summary>
        void MachineLicense_Continue(object sender, EventArgs e)
        {
            this.BeginDownload(_product);
            OnInfoViewClosed();
        }

        /// <summary>
        /// Only the first product is bought, matching the single product the license popup was
        /// given. The guard returns when the arguments, the list or its first entry is null.
        /// </summary>
        void MachineLicense_PurchaseRequested(object sender, ProductPurchaseEventArgs e)
        {
            if (e == null || e.Products == null || e.Products[0] == null)
            {
                return;
            }

            Product product = e.Products[0];

            ProductPurchaseRequest request = new ProductPurchaseRequest(product, CurrentApp.ClientHardwareSettings.MachineId);
            CurrentApp.PerformPurchase(request, false, true, this.ProductPurchaseStart, this.ProductPurchaseComplete);
        }

        /// <summary>
        /// Does nothing if no product has been loaded.
        /// </summary>
        private void hlTeam_Click(object sender, RoutedEventArgs e)
        {
            if (_product != null)
            {
                OnGoToProductTeam(new ProductClickEventArgs(_product));
            }
         }

        /// <summary>
        /// A product without a category raises nothing, since the host would have no category to
        /// navigate to.
        /// </summary>
        private void hlCategory_Click(object sender, RoutedEventArgs e)
        {
            if (_product != null && _product.Category != null)
            {
                OnGoToProductCategory(new ProductClickEventArgs(_product));
            }
        }

        /// <summary>
        /// Replaces the ReviewCount-based text from Inner_LoadProduct with the total the reviews
        /// control actually loaded.
        /// </summary>
        private void prReviews_ReviewsLoaded(object sender, EventArgs e)
        {
            tbRatingCount.Text = prReviews.TotalReviews.ToString() + " Reviews";
        }

        /// <summary>
        /// The usual raise pattern: with no subscriber it does nothing, and derived classes can
        /// override it.
        /// </summary>
        protected virtual void OnGoToProductCategory(ProductClickEventArgs e)
        {
            if (this.GoToProductCategory != null)
            {
                this.GoToProductCategory(this, e);
            }
        }

        /// <summary>
        /// Same pattern as OnGoToProductCategory, carrying the loaded product in the event
        /// arguments.
        /// </summary>
        protected virtual void OnGoToProductTeam(ProductClickEventArgs e)
        {
            if (this.GoToProductTeam != null)
            {
                this.GoToProductTeam(this, e);
            }
        }
        #endregion
    }
}

/*
 * Static wrappers that route the client's catalog, update, wishlist, account, billing, purchase,
 * referral, coupon and gift requests through an AuthClientProxy and report the outcome as a bool
 * plus a user-facing message. Every method first sets its out parameters to empty or default
 * values, returns false with a connection message when the proxy is null, and otherwise forwards
 * to the proxy, turning any exception into a false result. LoadProducts and LoadProducts_Updates
 * go further: they combine server results with the download and install records that
 * ContentManager keeps locally. The class holds no fields, so the methods do not depend on one
 * another and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;
using Belrezo.AuthClient;
using System.Windows;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Has no instance state; callers pass the proxy into each call, so one proxy can serve several
    /// of these methods in turn.
    /// </summary>
    public class AVClientManager
    {       
        /// <summary>
        /// Gets the category list and makes sure it holds an entry with CategoryId 0 named "All".
        /// The list the proxy returns is changed in place, and that same list goes back to the
        /// caller.
        /// </summary>
        public static bool LoadCategories(AuthClientProxy proxy, out List<Category> categories, out string errMsg)
        {
            categories = null;
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                // A null result is treated as a failure, but an empty list counts as success.
                categories = proxy.Products_GetCategories();
                if (categories == null)
                {
                    errMsg = "There was a problem retrieving category information.  Please try connecting again.";
                    return false;
                }

                // check to see if you need to add in "All" category option manually.
                if (categories.Count == 0 || !categories.Exists(delegate(Category c) { return c.CategoryId == 0; }))
                {
                    // The entry is inserted only when no category has id 0. For example,
                    // [Games(3), Tools(5)] becomes [All(0), Games(3), Tools(5)], while [Tools(5),
                    // X(0)] is left as it is. An empty list comes back holding only the "All"
                    // entry.
                    categories.Insert(0, new Category() { CategoryId = 0, Name = "All" });
                }
            }
            catch (Exception e)
            {
                // The exception text is appended, so the user sees the low-level cause after the
                // generic sentence.
                errMsg = "There was a problem retrieving categories.  Error: " + e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets one page of products from the server, then sets IsDownloaded and IsInstalled on
        /// each product that has a local download record. totalRowCount is the server's count, not
        /// the length of the page.
        /// </summary>
        public static bool LoadProducts(ProductParameter p, AuthClientProxy proxy, out List<Product> products, out long totalRowCount, out string errMsg)
        {
            errMsg = string.Empty;
            products = null;
            totalRowCount = 0;

            // The parameter is checked before the proxy, so a null parameter gives the parameter
            // message even when the proxy is also null.
            if (p == null)
            {
                errMsg = "The information specified for retreival of applications is invalid.  Please try clicking on the category again.";
                return false;
            }

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                // On failure, products, totalRowCount and errMsg are left as the proxy set them.
                if (!proxy.Products_GetProducts(p, out products, out totalRowCount, out errMsg))
                {
                    return false;
                }

                // An empty or null page skips the local lookup and returns true.
                if (products != null && products.Count > 0)
                {
                    // load download state for the list of retreived product
                    ClientDownloadParameter cdp = new ClientDownloadParameter();                    

                    // The dictionary maps ProductId to product, so each download record is matched
                    // in one lookup. A page that contains the same ProductId twice makes Add
                    // throw, and the catch below then reports the whole load as failed.
                    Dictionary<ulong, Product> dicProducts = new Dictionary<ulong, Product>();
                    foreach (Product p2 in products)
                    {
                        // The filter limits the local download query to the products on this page.
                        cdp.FilterProducts.Add(p2.ProductId);
                        dicProducts.Add(p2.ProductId, p2);
                    }
                    List<ClientDownload> downloads;
                    long dwndRowCount;                    

                    // When the local lookup fails, products and totalRowCount stay filled from the
                    // server call, but the method returns false with ContentManager's message.
                    if (!ContentManager.Downloads_Get(cdp, out downloads, out dwndRowCount, out errMsg))
                    {
                        return false;
                    }

                    if (downloads == null)
                    {
                        // With no local records, the products are returned with their flags as
                        // received.
                        return true;
                    }

                    Product product;
                    foreach (ClientDownload c in downloads)
                    {
                        // Records for products that are not on this page are ignored. For example,
                        // a page [A(1), B(2)] with records {1: Installed, 7: Downloaded} marks A
                        // as downloaded and installed, leaves B unchanged and drops record 7.
                        if (dicProducts.TryGetValue(c.ProductId, out product))
                        {
                            // Any matching record sets IsDownloaded, whatever its state.
                            // IsInstalled is set only when the state is Installed. Neither flag is
                            // ever cleared here.
                            product.IsDownloaded = true;
                            if (c.AppState == ApplicationState.Installed)
                            {
                                product.IsInstalled = true;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                errMsg = "There was a problem retrieving products.  Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Gets a page of reviews. Because this proxy call gives back no message, a generic one is
        /// supplied when it returns false.
        /// </summary>
        public static bool LoadProductReviews(ProductReviewParameter p, AuthClientProxy proxy, out List<ProductReview> productReviews, out long totalRowCount, out string errMsg)
        {
            errMsg = string.Empty;
            productReviews = null;
            totalRowCount = 0;

            if (p == null)
            {
                errMsg = "The information specified for retreival of application reviews is invalid.  Please try clicking on the product again.";
                return false;
            }

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                if (!proxy.Reviews_Get(p, out productReviews, out totalRowCount))
                {
                    errMsg = "There was a problem retrieving product reviews.  Please try loading the selected product again.";                    
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                errMsg = "There was a problem retrieving product reviews.  Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds the list of pending updates. It collects the installed apps from ContentManager,
        /// sends their product and version ids to the server, and pairs each product the server
        /// returns with the installed record of the same ProductId. Each pair becomes a
        /// FileUpdateDownloader.
        /// </summary>
        public static bool LoadProducts_Updates(ProductUpdateParameter p, AuthClientProxy proxy, out List<FileUpdateDownloader> productUpdates, out long totalRowCount, out string errMsg)
        {
            errMsg = string.Empty;
            productUpdates = null;
            totalRowCount = 0;

            if (p == null)
            {
                errMsg = "The information specified for retreival of application updates is invalid.  Please try clicking on the category again.";
                return false;
            }

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                // Get clients installed apps
                ClientDownloadParameter cdp = new ClientDownloadParameter() { FilterName = p.FilterName, FilterAppState = { ApplicationState.Installed } };

                List<ClientDownload> downloads;
                long installedRowCount;

                // The installed records are filtered by the caller's FilterName and limited to the
                // Installed state, so apps that are only downloaded are never checked for updates.
                if (!ContentManager.Installs_Get(cdp, out downloads, out installedRowCount, out errMsg))
                {
                    return false;
                }

                // Add requested app info to product update parameter
                 downloads.ForEach((req) => {
                     // Each installed app adds one request built from its product id, its
                     // installed version id and an empty Guid. The requests are appended to p
                     // itself, so passing the same parameter object again adds to the requests
                     // already there.
                     p.RequestedUpdates.Add(new ProductRequest(req.ProductId, req.ProductVersionId, Guid.Empty));
                 });
                
                // The list is created before the server call, so productUpdates is non-null on
                // every path after this point, including the false returns below.
                productUpdates = new List<FileUpdateDownloader>();

                if (proxy.Products_GetUpdates(p, out List<Product> retProducts, out totalRowCount))
                {
                    if (retProducts == null)
                    {
                        // A successful call with a null product list still returns false, and this
                        // branch sets no message of its own.
                        return false;
                    }

                    // Compare downloads
                    foreach (Product prod in retProducts)
                    {
                        ClientDownload cDownload = null;
                            
                        // Matching uses ProductId only, and Find returns the first installed
                        // record with that id. Returned products with no installed match produce
                        // no entry.
                        cDownload = downloads.Find(curr => curr.ProductId == prod.ProductId);

                        // Create new download obj and add to list
                        if (cDownload != null)
                        {
                            // The new record is built from the product's first entry in Versions,
                            // so each returned product needs at least one version.
                            ClientDownload newDownload = new ClientDownload(prod, prod.Versions[0]);
                            // Copies the installed record's image and marks the new record as
                            // UpdateAvailable before the pair is handed to the downloader.
                            newDownload.Image = cDownload.Image;
                            newDownload.AppState = ApplicationState.UpdateAvailable;
                            // The downloader receives the proxy, the new record and the installed
                            // record it will replace.
                            productUpdates.Add(new FileUpdateDownloader(proxy, newDownload, cDownload, false));
                        }
                    }
                    return true;
                }
                else
                {
                    errMsg = "There was a problem retrieving product updates.  Please try loading the selected category again.";
                    return false;
                }
            }
            catch (Exception e)
            {
                errMsg = "There was a problem retrieving product updates.  Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Passes a promotions query through to the proxy. On a false return, the proxy's own
        /// errMsg reaches the caller unchanged.
        /// </summary>
        public static bool LoadProducts_Promotions(PromotionParameter p, AuthClientProxy proxy, out List<Promotion> promotions, out long totalRowCount, out string errMsg)
        {
            errMsg = string.Empty;
            promotions = null;
            totalRowCount = 0;

            if (p == null)
            {
                errMsg = "The information specified for retreival of applications is invalid.  Please try clicking on the category again.";
                return false;
            }

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                if (!proxy.Promotions_Get(p, out promotions, out totalRowCount, out errMsg))
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                errMsg = "There was a problem retrieving products.  Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Passes a downloads query through. The proxy's bool, list, count and message are returned
        /// directly.
        /// </summary>
        public static bool LoadMyDownloads(DownloadedAppParameter p, AuthClientProxy proxy, out List<DownloadedApp> downloads, out long totalRowCount, out string errMsg)
        {
            errMsg = string.Empty;
            downloads = null;
            totalRowCount = 0;

            if (p == null)
            {
                errMsg = "The information specified for retreival of applications is invalid.  Please try clicking on the category again.";
                return false;
            }

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                return proxy.Products_GetDownloads(p, out downloads, out totalRowCount, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem retrieving downloads.  Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Gets license keys using explicit credentials. A null or empty userName or password, or a
        /// null parameter, is rejected before the proxy is checked.
        /// </summary>
        public static bool LoadProducts_LicenseKeys(string userName, string password, LicenseKeyParameter p, AuthClientProxy proxy, out List<LicenseKey> outLicenses, out long outTotalRowCount, out string errMsg)
        {
            errMsg = string.Empty;
            outLicenses = null;
            outTotalRowCount = 0;

            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password) || p == null)
            {
                errMsg = "The information specified for retreival of license keys is invalid.  Please try retreiving your licenses again.";
                return false;
            }

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                // The proxy receives the credentials together with the query, and its message is
                // passed back as it is on failure.
                if (!proxy.Products_GetLicenseKeys(userName, password, p, out outLicenses, out outTotalRowCount, out errMsg))
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                errMsg = "There was a problem retrieving license keys.  Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Adds one product to the wishlist. The failure messages include p.Name so the user can
        /// see which product was affected.
        /// </summary>
        public static bool WishLists_AddProduct(Product p, AuthClientProxy proxy, out string errMsg)
        {
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }            

            try
            {
                if (!proxy.WishLists_AddProduct(p))
                {
                    errMsg = "Product " + p.Name + " could not be added to your wishlist.";
                    return false;
                }                
                return true;
            }
            catch (Exception e)
            {
                errMsg = "There was a problem adding product " + p.Name + " to wishlist. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Removes several products in one proxy call. The catch here drops the exception text, so
        /// a thrown error and a false result give the caller the same message.
        /// </summary>
        public static bool WishLists_RemoveProducts(List<Product> products, AuthClientProxy proxy, out string errMsg)
        {
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                if (!proxy.WishLists_RemoveProducts(products))
                {
                    errMsg = "There was a problem removing products from wishlist.";
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                errMsg = "There was a problem removing products from wishlist.";
                return false;
            }
        }

        /// <summary>
        /// Single-product removal. It works like WishLists_AddProduct, with the product name in
        /// both failure messages.
        /// </summary>
        public static bool WishLists_RemoveProduct(Product p, AuthClientProxy proxy, out string errMsg)
        {
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                if (!proxy.WishLists_RemoveProduct(p))
                {
                    errMsg = "There was a problem removing product " + p.Name + " from wishlist.";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                errMsg = "There was a problem removing product " + p.Name + " from wishlist. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Clears the whole wishlist in one proxy call with no parameters.
        /// </summary>
        public static bool WishLists_RemoveAll(AuthClientProxy proxy, out string errMsg)
        {
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                if (!proxy.WishLists_RemoveAll())
                {
                    errMsg = "There was a problem removing all products from wishlist.";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                errMsg = "There was a problem removing all products from wishlist. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Gets a page of wishlist products. The parameter is not checked here; it goes straight to
        /// the proxy.
        /// </summary>
        public static bool WishList_Load(AuthClientProxy proxy, WishListParameter p, out List<Product> products, out long totalRowCount, out string errMsg)
        {
            errMsg = string.Empty;
            products = null;
            totalRowCount = 0;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                return proxy.WishLists_GetProducts(p, out products, out totalRowCount, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem retrieving wishlist products. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Sends the wishlist to the given addresses. The list is passed as it is, and any checking
        /// is left to the proxy.
        /// </summary>
        public static bool WishList_Email(AuthClientProxy proxy, List<string> emailList, out string errMsg)
        {
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                if (!proxy.WishLists_EmailWishList(emailList))
                {
                    errMsg = "There was a problem emailing wishlist.";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                errMsg = "There was a problem emailing wishlist. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// outStatus starts at GeneralError, so a null proxy or a thrown exception reports that
        /// status along with false. Otherwise the proxy sets both the status and the message.
        /// </summary>
        public static bool User_Create(AuthClientProxy proxy, ClientUser user, out UserModifyStatus outStatus, out string errMsg)
        {
            errMsg = string.Empty;
            outStatus = UserModifyStatus.GeneralError;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                return proxy.User_Create(user, out outStatus, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem creating your user account information. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Updates the account and passes the new email and the old password to the proxy.
        /// outStatus starts at GeneralError, as in User_Create.
        /// </summary>
        public static bool User_Update(AuthClientProxy proxy, ClientUser user, string email, string oldPassword, out UserModifyStatus outStatus, out string errMsg)
        {
            errMsg = string.Empty;
            outStatus = UserModifyStatus.GeneralError;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                return proxy.User_Update(user, email, oldPassword, out outStatus, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem updating your user account information. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Asks the server to reset the password for the given email. The result and message come
        /// from the proxy.
        /// </summary>
        public static bool User_ResetPassword(AuthClientProxy proxy, string email, out string errMsg)
        {
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                return proxy.User_ResetPassword(email, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem resetting your password. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Gets the customer record. customer stays null on every early exit and whenever an
        /// exception is caught.
        /// </summary>
        public static bool Customer_Get(AuthClientProxy proxy, out Customer customer, out string errMsg)
        {
            errMsg = string.Empty;
            customer = null;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing a connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                return proxy.Customer_Get(out customer, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem retrieving your customer information. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// The proxy is checked before the customer, so with both null the connection message is
        /// shown. Only a non-null customer reaches Customer_Update.
        /// </summary>
        public static bool User_MerchantInfoEdit(AuthClientProxy proxy, Customer customer, out string errMsg)
        {
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            if (customer == null)
            {
                errMsg = "Invalid customer.";
                return false;
            }

            try
            {
                return proxy.Customer_Update(customer, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem editing user merchant info. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Creates a customer record after the same null checks, in the same order, as
        /// User_MerchantInfoEdit.
        /// </summary>
        public static bool Customer_Create(AuthClientProxy proxy, Customer customer, out string errMsg)
        {
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            if (customer == null)
            {
                errMsg = "Invalid customer info.";
                return false;
            }

            try
            {
                return proxy.Customer_Create(customer, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem creating user customer. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Adds a card. A null card is rejected before any server call.
        /// </summary>
        public static bool Customer_AddCard(AuthClientProxy proxy, CreditCard creditCard, out string errMsg)
        {
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            if (creditCard == null)
            {
                errMsg = "Invalid credit card info.";
                return false;
            }

            try
            {
                return proxy.Customer_AddCard(creditCard, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem creating user credit card. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Edits an existing card after the same checks as Customer_AddCard.
        /// </summary>
        public static bool Customer_EditCard(AuthClientProxy proxy, CreditCard creditCard, out string errMsg)
        {
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            if (creditCard == null)
            {
                errMsg = "Invalid credit card info.";
                return false;
            }

            try
            {
                return proxy.Customer_EditCard(creditCard, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem editing user credit card. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Removes a card by its id. Unlike the other card methods, this one does not check the id
        /// before passing it to the proxy.
        /// </summary>
        public static bool Customer_RemoveCard(AuthClientProxy proxy, string cardId, out string errMsg)
        {
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }


            try
            {
                return proxy.Customer_RemoveCard(cardId, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem removing user credit card. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Sends a purchase request. outPurchaseResponse stays null on every early exit and
        /// whenever an exception is caught, so callers must check the bool before reading it.
        /// </summary>
        public static bool Products_Purchase(AuthClientProxy proxy, PurchaseRequest purchaseRequest, out PurchaseResponse outPurchaseResponse, out string errMsg)
        {
            outPurchaseResponse = null;
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                return proxy.Products_RequestPurchase(purchaseRequest, out outPurchaseResponse, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "Purchase Error: An unexpected error occurred while completing your purchase.  Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Sends a batch of referrals in one call. A false return from the proxy gets a generic
        /// message because the call supplies none.
        /// </summary>
        public static bool UserReferrals_Create(AuthClientProxy proxy, List<UserReferral> referrals, out string errMsg)
        {
            errMsg = string.Empty;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                if (!proxy.UserReferrals_Create(referrals))
                {
                    errMsg = "There was a problem with processing the user referral request.";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                errMsg = "There was a problem with processing the user referral request. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks a coupon code with the server. outCoupon is filled only by the proxy and is null
        /// on early exits and exceptions.
        /// </summary>
        public static bool Coupon_Apply(AuthClientProxy proxy, string couponCode, out Coupon outCoupon, out string errMsg)
        {
            errMsg = string.Empty;
            outCoupon = null;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                return proxy.Coupon_Apply(couponCode, out outCoupon, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem with processing the user referral request. Error: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Redeems a gift code for the given email. outGift is null unless the proxy sets it.
        /// </summary>
        public static bool Gifts_Redeem(AuthClientProxy proxy, string email, string redemptionCode, out Gift outGift, out string errMsg)
        {
            errMsg = string.Empty;
            outGift = null;

            if (proxy == null)
            {
                errMsg = "There was a problem initializing connection to the Belrezo servers.  Please try connecting again.";
                return false;
            }

            try
            {
                return proxy.Gifts_Redeem(email, redemptionCode, out outGift, out errMsg);
            }
            catch (Exception e)
            {
                errMsg = "There was a problem with processing your gift redemption request.  Error: " + e.Message;
                return false;
            }            
        }
    }
}

// Stands in for the store client library's AuthClientProxy (sign-in, accounts, catalogue,
// reviews, wish list, billing profile, purchases, gifts, updates, downloads and licence keys).
// Instead of calling the store's web service it answers from the in-process stand-in store
// (Server/StoreState) loaded from the data file that serviceUri names.
using System;
using System.Collections.Generic;
using Belrezo.AuthClient.Server;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;

namespace Belrezo.AuthClient
{
    /// <summary>
    /// One channel to the store. Safe to call from several threads at once. Calls that need a
    /// session raise <see cref="RequiresLogin"/> when there is none and go on if a session exists
    /// after the handlers return.
    /// </summary>
    public class AuthClientProxy : IDisposable
    {
        public delegate void RequiresLoginEventHandler(object sender, EventArgs e);

        private readonly object _sync = new object();
        private readonly string _serviceUri;
        private StoreState _store;
        private string _sessionToken;
        private Guid _machineId;
        private ClientUser _user;
        private int _userAge;
        private bool _disposed;

        /// <param name="serviceUri">
        /// The store's data file: a local path (absolute, or relative to the application's base
        /// directory), a folder holding store.xml, or a file: URI. Null means StoreData/store.xml
        /// in the base directory.
        /// </param>
        public AuthClientProxy(string serviceUri)
        {
            _serviceUri = serviceUri;
        }

        public event RequiresLoginEventHandler RequiresLogin;

        /// <summary>
        /// Test switch for the billing stand-in: while false (always, in the program) every order
        /// with something to pay is answered unpaid. Only a test sets it.
        /// </summary>
        internal bool PaymentsSucceed { get; set; }

        #region session properties

        /// <summary>
        /// True while this proxy holds the session token of a sign-in it has not closed or
        /// forgotten; KeepAlive is the call that finds an expired session.
        /// </summary>
        public bool IsLoggedIn
        {
            get { return SessionTokenValue != null; }
        }

        public ClientUser User
        {
            get
            {
                lock (_sync)
                {
                    return _sessionToken == null ? null : _user;
                }
            }
        }

        public string UserAlias
        {
            get
            {
                lock (_sync)
                {
                    return _sessionToken == null || _user == null ? null : _user.UserName;
                }
            }
        }

        /// <summary>Age known for the signed-in user; a value set here is remembered by the store.</summary>
        public int UserAge
        {
            get
            {
                lock (_sync)
                {
                    return _userAge;
                }
            }
            set
            {
                string token;
                lock (_sync)
                {
                    _userAge = value;
                    token = _sessionToken;
                }

                StoreState store = TryStore();
                if (store != null && token != null)
                {
                    store.SetAge(token, value);
                }
            }
        }

        public Guid MachineId
        {
            get
            {
                lock (_sync)
                {
                    return _machineId;
                }
            }
        }

        public string SessionToken
        {
            get { return SessionTokenValue; }
        }

        private string SessionTokenValue
        {
            get
            {
                lock (_sync)
                {
                    return _sessionToken;
                }
            }
        }

        #endregion

        #region plumbing

        private StoreState Store()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                if (_store == null)
                {
                    _store = StoreRegistry.GetStore(_serviceUri);
                }

                return _store;
            }
        }

        private StoreState TryStore()
        {
            try
            {
                return Store();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The live session, asking the program to sign in (RequiresLogin) when there is none.
        /// Null when still signed out afterwards.
        /// </summary>
        private Session RequireSession(StoreState store)
        {
            if (store == null)
            {
                return null;
            }

            Session session = store.TouchSession(SessionTokenValue);
            if (session != null)
            {
                return session;
            }

            RequiresLoginEventHandler handler = RequiresLogin;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
                session = store.TouchSession(SessionTokenValue);
            }

            return session;
        }

        private void ForgetSession()
        {
            lock (_sync)
            {
                _sessionToken = null;
                _user = null;
                _userAge = 0;
                _machineId = Guid.Empty;
            }
        }

        #endregion

        #region sign-in and sessions

        public AuthenticateStatus Authenticate(string email, string password, HardwareSettings hw)
        {
            StoreState store = TryStore();
            if (store == null)
            {
                return AuthenticateStatus.NoConnection;
            }

            ClientUser user;
            int age;
            Session session = store.OpenSession(email, password, hw, out user, out age);
            if (session == null)
            {
                return AuthenticateStatus.BadCredentials;
            }

            string previous;
            lock (_sync)
            {
                previous = _sessionToken;
                _sessionToken = session.Token;
                _machineId = session.MachineId;
                _user = user;
                _userAge = age;
            }

            if (previous != null)
            {
                store.CloseSession(previous);
            }

            return AuthenticateStatus.Success;
        }

        /// <summary>Refreshes the session; false (and signed out) when it has expired or never existed.</summary>
        public bool KeepAlive()
        {
            StoreState store = TryStore();
            if (store == null || store.TouchSession(SessionTokenValue) == null)
            {
                ForgetSession();
                return false;
            }

            return true;
        }

        public bool CloseSession()
        {
            string token = SessionTokenValue;
            ForgetSession();
            StoreState store = TryStore();
            return store != null && store.CloseSession(token);
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _disposed = true;
            }
        }

        #endregion

        #region accounts

        public bool User_Create(ClientUser user, out UserModifyStatus status, out string errMsg)
        {
            return Store().CreateUser(user, out status, out errMsg);
        }

        public bool User_Update(ClientUser user, string email, string oldPassword, out UserModifyStatus status, out string errMsg)
        {
            return Store().UpdateUser(user, email, oldPassword, SessionTokenValue, out status, out errMsg);
        }

        public bool User_ResetPassword(string email, out string errMsg)
        {
            return Store().ResetPassword(email, out errMsg);
        }

        public bool User_ChangePassword(string email, string oldPassword, string newPassword)
        {
            StoreState store = TryStore();
            return store != null && store.ChangePassword(email, oldPassword, newPassword);
        }

        /// <summary>Replaces user with a fresh copy of the signed-in account.</summary>
        public bool UserInfo_Get(ref ClientUser user)
        {
            StoreState store = TryStore();
            Session session = RequireSession(store);
            ClientUser fresh = session == null ? null : store.GetUser(session.Token);
            if (fresh == null)
            {
                return false;
            }

            user = fresh;
            lock (_sync)
            {
                _user = fresh;
            }

            return true;
        }

        public bool UserReferrals_Create(List<UserReferral> referrals)
        {
            StoreState store = Store();
            Session session = RequireSession(store);
            return session != null && store.AddReferrals(session.Token, referrals);
        }

        #endregion

        #region catalogue

        /// <summary>All categories; null when the store cannot be reached.</summary>
        public List<Category> Products_GetCategories()
        {
            StoreState store = TryStore();
            return store == null ? null : store.GetCategories();
        }

        public bool Products_GetProducts(ProductParameter p, out List<Product> products, out long totalRowCount, out string errMsg)
        {
            products = null;
            totalRowCount = 0;
            errMsg = string.Empty;
            if (p == null)
            {
                errMsg = "No search parameters were given.";
                return false;
            }

            products = Store().GetProducts(p, SessionTokenValue, out totalRowCount);
            return true;
        }

        public bool Promotions_Get(PromotionParameter p, out List<Promotion> promotions, out long totalRowCount, out string errMsg)
        {
            promotions = null;
            totalRowCount = 0;
            errMsg = string.Empty;
            if (p == null)
            {
                errMsg = "No promotion parameters were given.";
                return false;
            }

            promotions = Store().GetPromotions(p, out totalRowCount);
            return true;
        }

        public bool Products_GetUpdates(ProductUpdateParameter p, out List<Product> products, out long totalRowCount)
        {
            products = null;
            totalRowCount = 0;
            if (p == null)
            {
                return false;
            }

            products = Store().GetUpdates(p, SessionTokenValue, out totalRowCount);
            return true;
        }

        #endregion

        #region reviews

        public bool Reviews_Get(ProductReviewParameter p, out List<ProductReview> reviews, out long totalRowCount)
        {
            reviews = null;
            totalRowCount = 0;
            if (p == null)
            {
                return false;
            }

            reviews = Store().GetReviews(p, SessionTokenValue, out totalRowCount);
            return true;
        }

        public bool Reviews_Create(ProductReview review, out ulong newId)
        {
            newId = 0;
            StoreState store = TryStore();
            Session session = RequireSession(store);
            return session != null && store.CreateReview(session, review, out newId);
        }

        public bool Reviews_Edit(ProductReview review, out ulong id)
        {
            id = 0;
            StoreState store = TryStore();
            Session session = RequireSession(store);
            return session != null && store.EditReview(session, review, out id);
        }

        public bool Reviews_Remove(ProductReview review)
        {
            StoreState store = TryStore();
            Session session = RequireSession(store);
            return session != null && store.RemoveReview(session, review);
        }

        public bool Reviews_ReportAbuse(AbuseReport report)
        {
            StoreState store = TryStore();
            Session session = RequireSession(store);
            return session != null && store.ReportAbuse(session, report);
        }

        #endregion

        #region downloads and licence keys

        public bool Products_GetDownloads(DownloadedAppParameter p, out List<DownloadedApp> downloads, out long totalRowCount, out string errMsg)
        {
            downloads = null;
            totalRowCount = 0;
            errMsg = string.Empty;
            if (p == null)
            {
                errMsg = "No search parameters were given.";
                return false;
            }

            StoreState store = Store();
            Session session = RequireSession(store);
            if (session == null)
            {
                errMsg = "You must be logged in to see your downloads.";
                return false;
            }

            downloads = store.GetDownloads(session, p, out totalRowCount);
            return true;
        }

        /// <summary>Licence keys of the account the credentials name (not the session's), paged.</summary>
        public bool Products_GetLicenseKeys(string userName, string password, LicenseKeyParameter p, out List<LicenseKey> keys, out long totalRowCount, out string errMsg)
        {
            keys = null;
            totalRowCount = 0;
            errMsg = string.Empty;
            List<LicenseKey> all = Store().GetLicenseKeys(userName, password, null, p == null ? null : p.FilterName);
            if (all == null)
            {
                errMsg = "A bad user name or password was supplied.";
                return false;
            }

            totalRowCount = all.Count;
            int perPage = p == null ? 0 : p.RecordsPerPage;
            int page = p == null ? 0 : Math.Max(0, p.PageNumber);
            keys = perPage <= 0 ? all : all.GetRange(Math.Min(all.Count, page * perPage), Math.Max(0, Math.Min(perPage, all.Count - page * perPage)));
            return true;
        }

        public bool Products_GetLicenseKeys(string userName, string password, ulong productId, out List<LicenseKey> keys)
        {
            StoreState store = TryStore();
            keys = store == null ? null : store.GetLicenseKeys(userName, password, productId);
            return keys != null;
        }

        public bool Products_RequestDownload(List<ProductRequest> requests, out List<FileExchangeMetadata> files)
        {
            files = new List<FileExchangeMetadata>();
            StoreState store = Store();
            Session session = RequireSession(store);
            return session != null && store.RequestDownloads(session, requests, out files);
        }

        #endregion

        #region wish list

        public bool WishLists_AddProduct(Product p)
        {
            StoreState store = Store();
            Session session = RequireSession(store);
            return session != null && store.WishListAdd(session, p);
        }

        public bool WishLists_RemoveProduct(Product p)
        {
            StoreState store = Store();
            Session session = RequireSession(store);
            return session != null && p != null && store.WishListRemove(session, new[] { p });
        }

        public bool WishLists_RemoveProducts(List<Product> products)
        {
            StoreState store = Store();
            Session session = RequireSession(store);
            return session != null && store.WishListRemove(session, products);
        }

        public bool WishLists_RemoveAll()
        {
            StoreState store = Store();
            Session session = RequireSession(store);
            return session != null && store.WishListClear(session);
        }

        public bool WishLists_GetProducts(WishListParameter p, out List<Product> products, out long totalRowCount, out string errMsg)
        {
            products = null;
            totalRowCount = 0;
            errMsg = string.Empty;
            StoreState store = Store();
            Session session = RequireSession(store);
            if (session == null)
            {
                errMsg = "You must be logged in to see your wish list.";
                return false;
            }

            products = store.WishListGet(session, p, out totalRowCount);
            return true;
        }

        public bool WishLists_EmailWishList(List<string> emails)
        {
            StoreState store = Store();
            Session session = RequireSession(store);
            return session != null && store.WishListEmail(session, emails);
        }

        #endregion

        #region billing profile

        public bool Customer_Get(out Customer customer, out string errMsg)
        {
            customer = null;
            errMsg = string.Empty;
            StoreState store = Store();
            Session session = RequireSession(store);
            if (session == null)
            {
                errMsg = "You must be logged in to see your billing information.";
                return false;
            }

            customer = store.GetCustomer(session);
            return true;
        }

        public bool Customer_Create(Customer customer, out string errMsg)
        {
            return WithSession(out errMsg, (store, session) =>
            {
                string msg;
                bool ok = store.SaveCustomer(session, customer, out msg);
                return Tuple.Create(ok, msg);
            });
        }

        /// <summary>Saves the profile as Customer_Create does, so an account with none yet gets it.</summary>
        public bool Customer_Update(Customer customer, out string errMsg)
        {
            return Customer_Create(customer, out errMsg);
        }

        /// <summary>Stores the card's metadata and writes the new MerchantCardId into <paramref name="card"/>.</summary>
        public bool Customer_AddCard(CreditCard card, out string errMsg)
        {
            return WithSession(out errMsg, (store, session) =>
            {
                string msg;
                bool ok = store.AddCard(session, card, out msg);
                return Tuple.Create(ok, msg);
            });
        }

        public bool Customer_EditCard(CreditCard card, out string errMsg)
        {
            return WithSession(out errMsg, (store, session) =>
            {
                string msg;
                bool ok = store.EditCard(session, card, out msg);
                return Tuple.Create(ok, msg);
            });
        }

        public bool Customer_RemoveCard(string merchantCardId, out string errMsg)
        {
            return WithSession(out errMsg, (store, session) =>
            {
                string msg;
                bool ok = store.RemoveCard(session, merchantCardId, out msg);
                return Tuple.Create(ok, msg);
            });
        }

        private bool WithSession(out string errMsg, Func<StoreState, Session, Tuple<bool, string>> call)
        {
            StoreState store = Store();
            Session session = RequireSession(store);
            if (session == null)
            {
                errMsg = "You must be logged in for this.";
                return false;
            }

            Tuple<bool, string> result = call(store, session);
            errMsg = result.Item2 ?? string.Empty;
            return result.Item1;
        }

        #endregion

        #region purchases, coupons, gifts

        /// <summary>
        /// Quotes (IsPrePurchase) or buys an order. <paramref name="response"/> is never null. An
        /// order with a price is answered unpaid: false, a message, and nothing granted.
        /// </summary>
        public bool Products_RequestPurchase(PurchaseRequest request, out PurchaseResponse response, out string errMsg)
        {
            response = new PurchaseResponse();
            errMsg = string.Empty;
            if (request == null)
            {
                errMsg = "No order was given.";
                return false;
            }

            StoreState store = Store();
            Session session = request.IsPrePurchase ? store.TouchSession(SessionTokenValue) : RequireSession(store);
            return store.Purchase(request, session, PaymentsSucceed, response, out errMsg);
        }

        public bool Coupon_Apply(string couponCode, out Coupon coupon, out string errMsg)
        {
            return Store().ApplyCoupon(couponCode, out coupon, out errMsg);
        }

        public bool Gifts_Redeem(string email, string redemptionCode, out Gift gift, out string errMsg)
        {
            gift = null;
            StoreState store = Store();
            Session session = RequireSession(store);
            if (session == null)
            {
                errMsg = "You must be logged in to redeem a gift.";
                return false;
            }

            return store.RedeemGift(session, email, redemptionCode, out gift, out errMsg);
        }

        #endregion
    }
}

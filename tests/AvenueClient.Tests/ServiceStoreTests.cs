/*
 * Exercises the store services end to end: catalogue paging and search, free, paid and quoted
 * orders, licence ownership across machines, saved cards, coupons, gift codes and update
 * discovery. Each test builds a loader or requestor, sets its inputs, calls DoWork synchronously
 * and reads the Out* results. Accounts come from ServiceSupport, and every test that signs in
 * registers its own account. The cart lives in ContentManager's local database, which the
 * LocalStore collection shares, so tests that fill it remove their rows again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Belrezo.AuthClient;
using Belrezo.AvenueClient.AppServices;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;
using Xunit;
using static Belrezo.AvenueClient.Tests.ServiceSupport;

namespace Belrezo.AvenueClient.Tests
{
    /// <summary>
    /// Catalogue, ordering and update jobs, through the loaders' DoWork against the stand-in store.
    /// </summary>
    [Collection("LocalStore")]
    public class ServiceStoreTests
    {
        public ServiceStoreTests()
        {
            TestHome.Ensure();
            // The local database must be usable before any loader runs. Otherwise cart and install
            // calls would fail for unrelated reasons.
            Assert.True(ContentManager.CheckDatabase());
        }

        [Fact]
        public void Category_pages_follow_each_other_and_give_the_total()
        {
            // This asks for category 2 at one product per page, sorted by date modified. With two
            // matches, page 0 and page 1 each return one product.
            ProductParameter p = new ProductParameter { FilterCategory = { 2 }, RecordsPerPage = 1, Sort = { ProductSort.DateModified } };
            // A proxy that has not signed in is enough for catalogue reads.
            ProductLoader loader = new ProductLoader { Proxy = new AuthClientProxy(null), ProductParams = p };

            loader.DoWork();
            Assert.True(loader.OutSuccess, loader.OutErrorMsg);
            Assert.Equal("Night Harbor", Assert.Single(loader.OutProducts).Name);
            Assert.Equal(2, loader.OutTotalProductCount);

            // The loader still holds p, so changing PageNumber here makes the next DoWork fetch
            // the second page. The total stays 2 on every page.
            p.PageNumber = 1;
            loader.DoWork();
            Assert.Equal("Star Quarry", Assert.Single(loader.OutProducts).Name);
            Assert.Equal(2, loader.OutTotalProductCount);
        }

        [Fact]
        public void Search_by_name_puts_the_name_match_first_and_an_unknown_name_finds_nothing()
        {
            // The name filter is matched against "quarry" in lower case and still finds "Star
            // Quarry". Relevance sorting puts it first.
            ProductLoader loader = new ProductLoader { Proxy = new AuthClientProxy(null), ProductParams = new ProductParameter { FilterName = "quarry", Sort = { ProductSort.RelevanceAscending } } };
            loader.DoWork();
            Assert.True(loader.OutSuccess, loader.OutErrorMsg);
            Assert.Equal("Star Quarry", loader.OutProducts.First().Name);

            loader.ProductParams = new ProductParameter { FilterName = "no such app" };
            // A search with no matches still succeeds. It yields an empty list and a total of 0
            // rather than an error.
            loader.DoWork();
            Assert.True(loader.OutSuccess, loader.OutErrorMsg);
            Assert.Empty(loader.OutProducts);
            Assert.Equal(0, loader.OutTotalProductCount);
        }

        [Fact]
        public void Free_order_is_granted_and_leaves_cart_and_wish_list_but_a_paid_one_is_refused_unpaid()
        {
            AuthClientProxy proxy = SignedInProxy();
            Product free = LoadProduct(proxy, 1005);
            Product paid = LoadProduct(proxy, 1003);
            string err;
            foreach (Product p in new[] { free, paid })
            {
                // Both products go into the cart and the wish list, so the later checks can tell
                // which ones an order removed.
                Assert.True(ContentManager.ShoppingCart_InsertOrUpdate(new ProductPurchaseRequest(p, proxy.MachineId)));
                Assert.True(AVClientManager.WishLists_AddProduct(p, proxy, out err), err);
            }

            // This order has no card and PaymentsSucceed is not set. A free product is granted
            // anyway and gets a confirmation number.
            ProductPurchaser freeOrder = Purchase(proxy, false, free);
            Assert.True(freeOrder.OutSuccess, freeOrder.OutErrorMsg);
            Assert.False(string.IsNullOrEmpty(freeOrder.PurchaseResponse.ConfirmationNumber));
            // The product is reloaded so that HasPurchased reflects the account after the order.
            Assert.True(LoadProduct(proxy, 1005).HasPurchased);

            // The same unpaid path fails for a priced product, and the error names the incomplete
            // payment.
            ProductPurchaser paidOrder = Purchase(proxy, false, paid);
            Assert.False(paidOrder.OutSuccess);
            Assert.Contains("Payment was not completed", paidOrder.OutErrorMsg);
            Assert.False(LoadProduct(proxy, 1003).HasPurchased);

            List<ProductPurchaseRequest> cart;
            Assert.True(ContentManager.ShoppingCart_Get(out cart));
            Assert.DoesNotContain(cart, c => c.ProductId == 1005);
            // Only the granted product leaves the cart. The refused one stays.
            Assert.Contains(cart, c => c.ProductId == 1003);
            List<Product> wished;
            long total;
            Assert.True(AVClientManager.WishList_Load(proxy, new WishListParameter(), out wished, out total, out err), err);
            // The wish list likewise drops the purchased product, so only 1003 remains.
            Assert.Equal(new ulong[] { 1003 }, wished.Select(p => p.ProductId));
            // The cart rows are removed so that later tests in the shared store start from an
            // empty cart.
            ContentManager.ShoppingCart_Remove(cart);
        }

        [Fact]
        public void Cart_quote_prices_every_product_in_the_cart_even_one_announced_as_coming_soon_and_keeps_the_cart()
        {
            AuthClientProxy proxy = SignedInProxy();
            Product quarry = LoadProduct(proxy, 1003);
            Assert.True(ContentManager.ShoppingCart_InsertOrUpdate(new ProductPurchaseRequest(quarry, proxy.MachineId)));

            // A quote (IsPrePurchase true) for product 1003 plus product 1008.
            ProductPurchaser quote = Purchase(proxy, true, quarry, LoadProduct(proxy, 1008));

            Assert.True(quote.OutSuccess, quote.OutErrorMsg);
            // Expected amounts: subtotal 24.98 plus tax 1.75 gives the total of 26.73.
            Assert.Equal(24.98m, quote.PurchaseResponse.SubTotal);
            Assert.Equal(1.75m, quote.PurchaseResponse.Tax);
            Assert.Equal(26.73m, quote.PurchaseResponse.Total);
            List<ProductPurchaseRequest> cart;
            Assert.True(ContentManager.ShoppingCart_Get(out cart));
            // A quote must not empty the cart. Product 1003 is still there afterwards.
            Assert.Contains(cart, c => c.ProductId == 1003);
            ContentManager.ShoppingCart_Remove(cart);
        }

        [Fact]
        public void Seeded_account_owns_no_paid_product_and_a_bought_licence_holds_on_the_buying_machine_only()
        {
            AuthClientProxy demo = new AuthClientProxy(null);
            // The pre-registered demo account signs in on a fresh machine id.
            Assert.Equal(AuthenticateStatus.Success, demo.Authenticate("demo@example.com", "demo1234", new HardwareSettings { MachineId = Guid.NewGuid() }));
            Product ledger = LoadProduct(demo, 1002);
            // That account holds neither a purchase nor a machine licence for products 1002 and
            // 1003.
            Assert.False(ledger.HasPurchased || ledger.HasMachineLicense || LoadProduct(demo, 1003).HasPurchased);

            string email;
            AuthClientProxy buyer = SignedInProxy(out email);
            Buy(buyer, LoadProduct(buyer, 1002));
            Assert.True(LoadProduct(buyer, 1002).HasMachineLicense);

            // The same account signs in again under a new random MachineId.
            AuthClientProxy elsewhere = new AuthClientProxy(null);
            Assert.Equal(AuthenticateStatus.Success, elsewhere.Authenticate(email, Password, new HardwareSettings { MachineId = Guid.NewGuid() }));
            ledger = LoadProduct(elsewhere, 1002);
            Assert.True(ledger.HasPurchased);
            // The purchase belongs to the account, but the machine licence stays with the
            // MachineId that bought it.
            Assert.False(ledger.HasMachineLicense);
        }

        [Fact]
        public void Card_saved_at_checkout_is_listed_for_the_next_purchase_edited_and_removed()
        {
            AuthClientProxy proxy = SignedInProxy();
            CustomerInfoSaveLoader save = new CustomerInfoSaveLoader
            {
                Proxy = proxy,
                Customer = new Customer { FirstName = "Ann", LastName = "Lee", Address = "1 Main St", City = "Springfield", Zip = "62701", Country = "USA" },
                Card = new CreditCard { CardType = "VI", CardName = "Visa ending in 1111", CardNumber = "4111111111111111", CardExpirationMonth = "12", CardExpirationYear = "2099" }
            };
            // Saving the customer and card stores the card for the account.
            save.DoWork();
            Assert.True(save.OutSuccess, save.OutErrorMsg);

            CustomerInfoLoader cards = new CustomerInfoLoader { Proxy = proxy };
            cards.DoWork();
            CreditCard saved = Assert.Single(cards.OutCustomer.Cards);
            // After saving, save.Card carries a MerchantCardId, and the listed card must have the
            // same id.
            Assert.Equal(save.Card.MerchantCardId, saved.MerchantCardId);
            Assert.Equal("Visa ending in 1111", saved.CardName);

            saved.CardExpirationYear = "2098";
            string err;
            // Customer_EditCard changes the saved card's expiry year. A fresh DoWork on the same
            // loader shows the change.
            Assert.True(AVClientManager.Customer_EditCard(proxy, saved, out err), err);
            cards.DoWork();
            Assert.Equal("2098", Assert.Single(cards.OutCustomer.Cards).CardExpirationYear);

            // The card is removed by its MerchantCardId, after which the account lists no cards.
            CustomerCardRemovalLoader removal = new CustomerCardRemovalLoader(saved.MerchantCardId) { Proxy = proxy };
            removal.DoWork();
            Assert.True(removal.OutSuccess, removal.OutErrorMsg);
            cards.DoWork();
            Assert.Empty(cards.OutCustomer.Cards);
        }

        [Fact]
        public void Coupon_found_by_the_loader_lowers_the_quote_and_an_unknown_code_is_refused()
        {
            AuthClientProxy proxy = SignedInProxy();
            CouponLoader coupons = new CouponLoader { Proxy = proxy, CouponCode = "nosuchcode" };
            coupons.DoWork();
            // An unknown code fails with an error message and no coupon.
            Assert.False(coupons.OutSuccess);
            Assert.Null(coupons.OutCoupon);
            Assert.NotEmpty(coupons.OutErrorMsg);

            // The same loader is reused with a known code and replaces its earlier result.
            coupons.CouponCode = "welcome20";
            coupons.DoWork();
            Assert.True(coupons.OutSuccess, coupons.OutErrorMsg);

            ProductPurchaser quote = new ProductPurchaser { Proxy = proxy };
            quote.PurchaseRequest.IsPrePurchase = true;
            quote.PurchaseRequest.RequestedProducts.Add(new ProductPurchaseRequest(LoadProduct(proxy, 1003), proxy.MachineId));
            // The coupon returned by the loader is attached to a quote for product 1003.
            quote.PurchaseRequest.Coupons.Add(coupons.OutCoupon);
            quote.DoWork();

            Assert.True(quote.OutSuccess, quote.OutErrorMsg);
            // The quote shows a discount of 1.00 and a total of 4.27 after that discount.
            Assert.Equal(1.00m, quote.PurchaseResponse.Discount);
            Assert.Equal(4.27m, quote.PurchaseResponse.Total);
        }

        [Fact]
        public void Unknown_gift_code_is_refused()
        {
            string email;
            AuthClientProxy proxy = SignedInProxy(out email);
            // Redemption takes the account email and a code the store does not know.
            GiftRedemptionRequestor requestor = new GiftRedemptionRequestor { Proxy = proxy, Email = email, RedemptionCode = "NOSUCHGIFT01" };
            requestor.DoWork();

            Assert.False(requestor.OutSuccess);
            Assert.Null(requestor.OutGift);
            Assert.NotEmpty(requestor.OutErrorMsg);
        }

        [Fact]
        public void Update_is_found_for_an_older_installed_version()
        {
            AuthClientProxy proxy = new AuthClientProxy(null);
            Product harbor = LoadProduct(proxy, 1004);
            ProductVersion older = harbor.Versions.Single(v => v.Name == "1.0");
            // An install record for version 1.0 is written to the local database. Update discovery
            // compares the catalogue against it.
            ClientDownload installed = new ClientDownload(harbor, older) { AppState = ApplicationState.Installed, InstallPath = "/opt/harbor" };
            Assert.True(ContentManager.Installs_Create(installed));

            // The update search is filtered by product name.
            ProductLoader_Updates loader = new ProductLoader_Updates { Proxy = proxy, ProductParams = new ProductUpdateParameter { FilterName = "Night Harbor" } };
            loader.DoWork();

            Assert.True(loader.OutSuccess, loader.OutErrorMsg);
            FileUpdateDownloader update = Assert.Single(loader.OutUpdates);
            // The update points at catalogue version id 100402 and is marked UpdateAvailable.
            // InstalledDownload still refers to the installed 1.0 version.
            Assert.Equal(100402UL, update.DownloadInfo.ProductVersionId);
            Assert.Equal(ApplicationState.UpdateAvailable, update.DownloadInfo.AppState);
            Assert.Equal(older.ProductVersionId, update.InstalledDownload.ProductVersionId);
            Assert.Equal(1, loader.OutTotalUpdateCount);
        }
    }
}

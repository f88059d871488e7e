/*
 * Drives the service-layer jobs with sessions from ServiceSupport. The areas are sign-in and
 * repeat registration, reviews, the wish list, download history, and licence keys. Loaders report
 * through Out* properties and the AVClientManager helpers through bool results and out parameters,
 * so the checks read success flags and error text. The class uses the same per-test setup and
 * "LocalStore" collection as the other store tests.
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
    /// Account, review, wish-list, download-history and licence-key jobs, through the service
    /// layer against the stand-in store.
    /// </summary>
    [Collection("LocalStore")]
    public class ServiceAccountTests
    {
        public ServiceAccountTests()
        {
            TestHome.Ensure();
            Assert.True(ContentManager.CheckDatabase());
        }

        [Fact]
        public void Registered_user_signs_in_and_the_email_cannot_be_registered_again()
        {
            string email;
            AuthClientProxy proxy = SignedInProxy(out email);
            Assert.True(proxy.IsLoggedIn);
            Assert.Equal(email.Split('@')[0], proxy.UserAlias);

            UserModifyStatus status;
            string err;
            // Registering the same email upper-cased fails with EMAIL_EXISTS, so emails are
            // compared without regard to case. This holds even through a proxy with no session.
            Assert.False(AVClientManager.User_Create(new AuthClientProxy(null), NewUser(email.ToUpperInvariant()), out status, out err));
            Assert.Equal(UserModifyStatus.EMAIL_EXISTS, status);
            Assert.NotEmpty(err);
        }

        [Fact]
        public void Review_written_as_the_review_form_does_is_listed_first_as_the_users_own()
        {
            AuthClientProxy proxy = SignedInProxy();
            ProductReview review = new ProductReview { ProductId = 1005, Rating = 4, ReviewText = "Fun spelling game.", DateCreated = DateTime.Now, DateLastModified = DateTime.Now, UserName = proxy.UserAlias };
            ulong id;
            Assert.True(proxy.Reviews_Create(review, out id));

            // The loader lists product 1005's reviews, five to a page, through the signed-in
            // proxy.
            ProductReviewLoader loader = new ProductReviewLoader { Proxy = proxy, ProductReviewParams = new ProductReviewParameter { FilterProduct = 1005, RecordsPerPage = 5 } };
            loader.DoWork();

            Assert.True(loader.OutSuccess, loader.OutErrorMsg);
            // The user's own review comes first and is flagged UserIsOwner.
            ProductReview listed = loader.OutProductReviews.First();
            Assert.Equal(id, listed.ProductReviewId);
            Assert.Equal(proxy.UserAlias, listed.UserName);
            Assert.True(listed.UserIsOwner);
            Assert.Equal("Fun spelling game.", listed.ReviewText);
            Assert.Equal(loader.OutProductReviews.Count, (int)loader.OutTotalProductReviewCount);
        }

        [Fact]
        public void Wish_list_takes_products_lists_them_and_lets_one_go()
        {
            AuthClientProxy proxy = SignedInProxy();
            Product quarry = LoadProduct(proxy, 1003);
            Product tunes = LoadProduct(proxy, 1007);
            string err;
            Assert.True(AVClientManager.WishLists_AddProduct(quarry, proxy, out err), err);
            Assert.True(AVClientManager.WishLists_AddProduct(tunes, proxy, out err), err);
            // An unknown product id is refused, and the error text names the product.
            Assert.False(AVClientManager.WishLists_AddProduct(new Product { ProductId = 999999, Name = "Ghost" }, proxy, out err));
            Assert.Contains("Ghost", err);

            List<Product> products;
            long total;
            Assert.True(AVClientManager.WishList_Load(proxy, new WishListParameter(), out products, out total, out err), err);
            // Both added products are listed, 1003 before 1007, and total counts them.
            Assert.Equal(new ulong[] { 1003, 1007 }, products.Select(p => p.ProductId));
            Assert.Equal(2, total);

            Assert.True(AVClientManager.WishLists_RemoveProduct(quarry, proxy, out err), err);
            Assert.True(AVClientManager.WishList_Load(proxy, new WishListParameter(), out products, out total, out err), err);
            Assert.Equal(new ulong[] { 1007 }, products.Select(p => p.ProductId));
        }

        [Fact]
        public void Download_history_lists_what_the_account_got_and_needs_a_session()
        {
            AuthClientProxy proxy = SignedInProxy();
            Assert.True(Purchase(proxy, false, LoadProduct(proxy, 1005)).OutSuccess);

            DownloadHistoryLoader loader = new DownloadHistoryLoader { Proxy = proxy, DownloadParams = new DownloadedAppParameter { RecordsPerPage = 10 } };
            loader.DoWork();
            Assert.True(loader.OutSuccess, loader.OutErrorMsg);
            DownloadedApp app = Assert.Single(loader.OutDownloads);
            // The history entry carries both the product and the exact version that was obtained.
            Assert.Equal(1005UL, app.Product.ProductId);
            Assert.Equal(100501UL, app.ProductVersion.ProductVersionId);
            Assert.Equal(1, loader.OutTotalDownloadCount);

            // After the session closes, the same loader fails and gives an error message, so the
            // history needs a live session.
            proxy.CloseSession();
            loader.DoWork();
            Assert.False(loader.OutSuccess);
            Assert.NotEmpty(loader.OutErrorMsg);
        }

        [Fact]
        public void Licence_keys_of_a_paid_order_are_listed_for_the_accounts_credentials_only()
        {
            string email;
            AuthClientProxy proxy = SignedInProxy(out email);
            // Payments succeed, so the order is paid and a licence key is issued for product 1002.
            proxy.PaymentsSucceed = true;
            ProductPurchaser purchaser = new ProductPurchaser { Proxy = proxy };
            purchaser.PurchaseRequest.RequestedProducts.Add(new ProductPurchaseRequest(LoadProduct(proxy, 1002), proxy.MachineId));
            purchaser.PurchaseRequest.Card = new CreditCard { CardNumber = "4111 1111 1111 1111", CardExpirationMonth = "12", CardExpirationYear = "2099" };
            purchaser.DoWork();
            Assert.True(purchaser.OutSuccess, purchaser.OutErrorMsg);

            List<LicenseKey> keys;
            long total;
            string err;
            LicenseKeyParameter p = new LicenseKeyParameter { RecordsPerPage = 10 };
            Assert.True(AVClientManager.LoadProducts_LicenseKeys(email, Password, p, proxy, out keys, out total, out err), err);
            Assert.Equal(1002UL, Assert.Single(keys).ProductId);
            Assert.False(string.IsNullOrEmpty(keys[0].ProductKey));
            Assert.Equal(1, total);

            // Even with a live session, a wrong or empty password fails. On failure keys comes
            // back null and err is filled in.
            Assert.False(AVClientManager.LoadProducts_LicenseKeys(email, "wrong-pass", p, proxy, out keys, out total, out err));
            Assert.Null(keys);
            Assert.NotEmpty(err);
            Assert.False(AVClientManager.LoadProducts_LicenseKeys(email, "", p, proxy, out keys, out total, out err));
            Assert.NotEmpty(err);
        }
    }
}

using System;
using System.Linq;

using Belrezo.AuthClient;
using Belrezo.AvenueClient.AppServices;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;
using Xunit;

namespace Belrezo.AvenueClient.Tests
{
    /// <summary>
    /// Accounts and catalogue look-ups for the service tests. The stand-in store (StoreData/store.xml
    /// beside the test assembly) lives for the whole run, so every test registers its own account.
    /// </summary>
    internal static class ServiceSupport
    {
        public const string Password = "pass1234";

        public static string NewEmail()
        {
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.org";
        }

        public static ClientUser NewUser(string email)
        {
            return new ClientUser { Email = email, Password = Password, UserName = email.Split('@')[0], FirstName = "Ann", LastName = "Lee", Country = "USA" };
        }

        /// <summary>A new account, registered and signed in as the program does it.</summary>
        public static AuthClientProxy SignedInProxy(out string email)
        {
            AuthClientProxy proxy = new AuthClientProxy(null);
            email = NewEmail();
            UserModifyStatus status;
            string err;
            Assert.True(AVClientManager.User_Create(proxy, NewUser(email), out status, out err), err);
            Assert.Equal(AuthenticateStatus.Success, proxy.Authenticate(email, Password, new HardwareSettings { MachineId = Guid.NewGuid() }));
            return proxy;
        }

        public static AuthClientProxy SignedInProxy()
        {
            string email;
            return SignedInProxy(out email);
        }

        /// <summary>One catalogue product, loaded through ProductLoader.</summary>
        public static Product LoadProduct(AuthClientProxy proxy, ulong productId)
        {
            ProductLoader loader = new ProductLoader { Proxy = proxy, ProductParams = new ProductParameter { FilterProducts = { productId } } };
            loader.DoWork();
            Assert.True(loader.OutSuccess, loader.OutErrorMsg);
            return loader.OutProducts.Single();
        }

        public static ProductPurchaser Purchase(AuthClientProxy proxy, bool quote, params Product[] products)
        {
            ProductPurchaser purchaser = Order(proxy, products);
            purchaser.PurchaseRequest.IsPrePurchase = quote;
            purchaser.DoWork();
            return purchaser;
        }

        /// <summary>A paid order with a card, which the billing stand-in pays only because this test's call switches it to paid.</summary>
        public static void Buy(AuthClientProxy proxy, params Product[] products)
        {
            proxy.PaymentsSucceed = true;
            ProductPurchaser purchaser = Order(proxy, products);
            purchaser.PurchaseRequest.Card = new CreditCard { CardNumber = "4111 1111 1111 1111", CardExpirationMonth = "12", CardExpirationYear = "2099" };
            purchaser.DoWork();
            Assert.True(purchaser.OutSuccess, purchaser.OutErrorMsg);
        }

        private static ProductPurchaser Order(AuthClientProxy proxy, Product[] products)
        {
            ProductPurchaser purchaser = new ProductPurchaser { Proxy = proxy };
            purchaser.PurchaseRequest.RequestedProducts.AddRange(products.Select(p => new ProductPurchaseRequest(p, proxy.MachineId)));
            return purchaser;
        }
    }
}

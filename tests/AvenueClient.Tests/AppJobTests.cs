/*
 * Checks three app jobs against the local store and the signed-in service. Installs_Get must
 * return installed apps in the order each home panel's sort asks for. A download that arrives in
 * one chunk must report progress once and end at 1.0. Licence keys from a paid order must be
 * searchable by product name. The class joins the "LocalStore" xUnit collection, so its tests
 * never run in parallel with the other tests that use the one database file.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
    /// The app jobs below the pages: the home page's quick links and favourites, the licence
    /// keys page's search and a download's progress.
    /// </summary>
    [Collection("LocalStore")]
    public class AppJobTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this setup runs before each one and the
        /// home folder and schema exist before any ContentManager call.
        /// </summary>
        public AppJobTests()
        {
            TestHome.Ensure();
            Assert.True(ContentManager.CheckDatabase());
        }

        [Fact]
        public void Quick_links_and_favourites_come_in_the_order_their_panels_ask_for()
        {
            // A random prefix keeps these rows apart from others in the shared database.
            // FilterName = prefix then picks out only them, and stripping the prefix leaves the
            // suffixes A, B and C.
            string prefix = "Sort" + Guid.NewGuid().ToString("N").Substring(0, 6);
            ClientDownload old = ContentManagerTests.NewDownload(prefix + "A");
            ClientDownload used = ContentManagerTests.NewDownload(prefix + "B");
            ClientDownload fresh = ContentManagerTests.NewDownload(prefix + "C");
            // The dates give each sort a different order. By last run: used (tomorrow), fresh
            // (now), old (yesterday), so B, C, A. By purchase: fresh (now), used (two days ago),
            // old (three days ago), so C, B, A.
            old.PurchaseDate = DateTime.Now.AddDays(-3);
            old.LastRunDate = DateTime.Now.AddDays(-1);
            used.PurchaseDate = DateTime.Now.AddDays(-2);
            used.LastRunDate = DateTime.Now.AddDays(1);
            foreach (ClientDownload d in new[] { old, used, fresh })
            {
                d.AppState = ApplicationState.Installed;
                Assert.True(ContentManager.DownloadQueue_InsertOrUpdate(d));
                Assert.True(ContentManager.Installs_Create(d));
            }
            // Only A and C become favourites. The AddedToFolder sort with FilterFolder =
            // Guid.Empty (the favourites folder) must list just those two, C first because it was
            // added last.
            Assert.True(ContentManager.Folders_AddAppToFavorites(old.AppId));
            Assert.True(ContentManager.Folders_AddAppToFavorites(fresh.AppId));

            // Fills in the prefix filter and the Installed state on the parameter it is given,
            // then returns the short names in the order Installs_Get gave them.
            Func<ClientDownloadParameter, string[]> names = p =>
            {
                List<ClientDownload> apps;
                long total;
                string err;
                p.FilterName = prefix;
                p.FilterAppState.Add(ApplicationState.Installed);
                Assert.True(ContentManager.Installs_Get(p, out apps, out total, out err), err);
                return apps.Select(a => a.Name.Substring(prefix.Length)).ToArray();
            };

            Assert.Equal(new[] { "B", "C", "A" }, names(new ClientDownloadParameter { Sort = ClientDownloadSort.DateLastUsed }));
            Assert.Equal(new[] { "C", "B", "A" }, names(new ClientDownloadParameter { Sort = ClientDownloadSort.DateInstalled }));
            Assert.Equal(new[] { "C", "A" }, names(new ClientDownloadParameter { Sort = ClientDownloadSort.AddedToFolder, FilterFolder = Guid.Empty }));
        }

        [Fact]
        public void Download_that_arrives_in_one_chunk_ends_at_full_progress()
        {
            AuthClientProxy proxy = SignedInProxy();
            Product garden = LoadProduct(proxy, 1005);
            // The random folder does not exist yet, so the SUCCESS asserted below needs the
            // downloader to create it.
            ClientDownload dl = new ClientDownload(garden, garden.Versions[0]) { DownloadPath = Path.Combine(TestHome.Path, Guid.NewGuid().ToString("N"), "DL.cmd") };
            FileDownloader downloader = new FileDownloader(proxy, dl, true);
            int reports = 0;
            // Counts progress events. Exactly one is expected, because the file arrives in a
            // single chunk.
            downloader.FileDownloadProgressChanged += (s, e) => reports++;

            downloader.DoWork();

            Assert.Equal(FileDownloaderStatus.SUCCESS, downloader.OutDownloadStatus);
            Assert.Equal(1, reports);
            // Both the downloader and the ClientDownload must reach 1.0, so the downloader has to
            // write its progress back onto dl.
            Assert.Equal(1.0, downloader.Progress);
            Assert.Equal(1.0, dl.Progress);
        }

        [Fact]
        public void Licence_keys_are_searched_by_product_name()
        {
            string email;
            AuthClientProxy proxy = SignedInProxy(out email);
            // Lets the card payment go through, so the order is paid and licence keys are issued
            // for both products.
            proxy.PaymentsSucceed = true;
            ProductPurchaser purchaser = new ProductPurchaser { Proxy = proxy };
            purchaser.PurchaseRequest.RequestedProducts.Add(new ProductPurchaseRequest(LoadProduct(proxy, 1002), proxy.MachineId));
            purchaser.PurchaseRequest.RequestedProducts.Add(new ProductPurchaseRequest(LoadProduct(proxy, 1004), proxy.MachineId));
            purchaser.PurchaseRequest.Card = new CreditCard { CardNumber = "4111 1111 1111 1111", CardExpirationMonth = "12", CardExpirationYear = "2099" };
            purchaser.DoWork();
            Assert.True(purchaser.OutSuccess, purchaser.OutErrorMsg);

            List<LicenseKey> keys;
            long total;
            string err;
            Assert.True(AVClientManager.LoadProducts_LicenseKeys(email, Password, new LicenseKeyParameter { RecordsPerPage = 10 }, proxy, out keys, out total, out err), err);
            Assert.Equal(2, total);
            // The name filter "harbor" must match product 1004 alone, and total must count only
            // the filtered keys.
            Assert.True(AVClientManager.LoadProducts_LicenseKeys(email, Password, new LicenseKeyParameter { RecordsPerPage = 10, FilterName = "harbor" }, proxy, out keys, out total, out err), err);
            Assert.Equal(1004UL, Assert.Single(keys).ProductId);
            Assert.Equal(1, total);
        }
    }
}

/*
 * Exercises ContentManager's SQLite store as the program calls it. The areas covered are: the
 * upgrade from an older schema, settings, the one remembered login, folders and favourites, the
 * cart with gifts, the path from download queue to installs with filter and paging, and cached
 * licence keys. Every test runs TestHome.Ensure and CheckDatabase first. All tests share one
 * database file, so each makes rows with fresh product ids from _nextProductId or with random name
 * prefixes, and checks only those rows. AppJobTests builds its rows through NewDownload.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

using Belrezo.AvenueClient.AppServices;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;
using Xunit;

namespace Belrezo.AvenueClient.Tests
{
    /// <summary>
    /// The local store, through ContentManager as the program calls it. All tests share the one
    /// database file under the temporary HOME, so each uses its own ids and names.
    /// </summary>
    [Collection("LocalStore")]
    public class ContentManagerTests
    {
        // Above the stand-in store's product ids (1001-1008), which the service tests record locally.
        private static ulong _nextProductId = 900000;

        public ContentManagerTests()
        {
            TestHome.Ensure();
            Assert.True(ContentManager.CheckDatabase());
        }

        /// <summary>
        /// Returns a download in Downloading state with every field filled. The product id comes
        /// from the shared static counter, and the version id is ten times it (e.g. 900001 gives
        /// 9000010). The paths and exe name come from name.
        /// </summary>
        internal static ClientDownload NewDownload(string name, uint categoryId = 7)
        {
            // Pre-increment, so the first id handed out is 900001 and no id repeats within a run
            // across both test classes.
            ulong id = ++_nextProductId;
            return new ClientDownload
            {
                ProductId = id,
                ProductVersionId = id * 10,
                CategoryId = categoryId,
                CategoryName = "Games",
                Name = name,
                VersionName = "1.0",
                Description = "d",
                Image = new byte[0],
                PublisherName = "p",
                PurchaseDate = DateTime.Now,
                DownloadPath = "/tmp/" + name,
                InstallPath = "/opt/" + name,
                ExeFileName = name + ".exe",
                LastRunDate = DateTime.Now,
                AppState = ApplicationState.Downloading
            };
        }

        [Fact]
        public void Database_upgrade_carries_old_folders_over_and_keeps_rows_on_restart()
        {
            // The constructor has already brought the file to the current schema. This block rolls
            // it back in appearance: it recreates the legacy Folders table with one row and sets
            // user_version to 2.
            Guid oldFolder = Guid.NewGuid();
            using (SQLiteConnection conn = ContentManager.GetNewConnection())
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(conn);
                // user_version 2 is what makes the CheckDatabase call below treat the file as old
                // and run the upgrade.
                cmd.CommandText = "CREATE TABLE Folders (folderId UNIQUEIDENTIFIER, parentFolderId UNIQUEIDENTIFIER, folderName NVARCHAR(50), createdDate DATETIME, lastModifiedDate DATETIME, categoryId UINT); PRAGMA user_version = 2;";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO Folders VALUES (@id, NULL, @n, @d, @d, NULL)";
                cmd.Parameters.AddWithValue("@id", oldFolder);
                cmd.Parameters.AddWithValue("@n", "Old");
                cmd.Parameters.AddWithValue("@d", DateTime.Now);
                cmd.ExecuteNonQuery();
            }

            // The first call upgrades from version 2 and carries the old row over. The second
            // call, on an already current file, must also succeed and leave the rows in place.
            Assert.True(ContentManager.CheckDatabase());
            Assert.True(ContentManager.CheckDatabase());

            List<Folder> folders;
            Assert.True(ContentManager.Folders_Get((Guid?)null, out folders));
            Assert.Contains(folders, f => f.FolderId == oldFolder && f.FolderName == "Old");
            using (SQLiteConnection conn = ContentManager.GetNewConnection())
            {
                conn.Open();
                // After the upgrade the version reads 6 and no table named Folders is left in
                // sqlite_master. SQLite returns integer scalars as long, hence the casts and the
                // 6L and 0L.
                Assert.Equal(6L, (long)new SQLiteCommand("PRAGMA user_version", conn).ExecuteScalar());
                SQLiteCommand left = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE name = @n", conn);
                left.Parameters.AddWithValue("@n", "Folders");
                Assert.Equal(0L, (long)left.ExecuteScalar());
            }
        }

        [Fact]
        public void Settings_are_saved_and_read_back()
        {
            // A missing key gives null, not an empty string.
            Assert.Null(ContentManager.Settings_Get("NoSuchKey"));
            // Setting the same key twice overwrites it, so the read returns the latest value.
            Assert.True(ContentManager.Settings_Set("MachineId", "abc"));
            Assert.True(ContentManager.Settings_Set("MachineId", "def"));
            Assert.Equal("def", ContentManager.Settings_Get("MachineId"));
        }

        [Fact]
        public void Remembered_login_is_kept_alone_and_can_be_forgotten()
        {
            // A login with RememberMe set but an empty password is refused.
            Assert.False(ContentManager.Login_InsertUpdateData(new ConnectionCache { Email = "a@b.c", Password = "", RememberMe = true }));

            Assert.True(ContentManager.Login_InsertUpdateData(new ConnectionCache { Email = "first@example.org", Alias = "first", Password = "one", RememberMe = true }));
            Assert.True(ContentManager.Login_InsertUpdateData(new ConnectionCache { Email = " Second@Example.org ", Alias = "second", Password = "s3cret", RememberMe = true }));

            ConnectionCache login = ContentManager.Login_Get();
            Assert.Equal("Second@Example.org", login.Email);
            Assert.Equal("second", login.Alias);
            Assert.Equal("s3cret", login.Password);
            Assert.True(login.RememberMe);
            Assert.True(ContentManager.Login_IsNew("first@example.org"));
            Assert.False(ContentManager.Login_IsNew("SECOND@example.org"));

            // Removal also matches the email without regard to case.
            Assert.True(ContentManager.Login_RemoveData("second@EXAMPLE.org"));
            Assert.Null(ContentManager.Login_Get());

            // Saving the same email again with RememberMe false and an empty password clears the
            // remembered login.
            Assert.True(ContentManager.Login_InsertUpdateData(new ConnectionCache { Email = "third@example.org", Alias = "t", Password = "x", RememberMe = true }));
            Assert.True(ContentManager.Login_InsertUpdateData(new ConnectionCache { Email = "third@example.org", Alias = "t", Password = "", RememberMe = false }));
            Assert.Null(ContentManager.Login_Get());
        }

        [Fact]
        public void Folders_hold_apps_and_favourites_stay_out_of_folder_lists()
        {
            Folder parent = new Folder { FolderName = "Work", DateCreated = DateTime.Now, DateLastModified = DateTime.Now };
            // The folder starts with an empty FolderId. CreateOrUpdate must assign a new id and
            // write it back onto the object, which the next line checks.
            Assert.True(ContentManager.Folders_CreateOrUpdate(parent));
            Assert.NotEqual(Guid.Empty, parent.FolderId);
            Folder child = new Folder { FolderName = "Tools", ParentFolderId = parent.FolderId, DateCreated = DateTime.Now, DateLastModified = DateTime.Now };
            Assert.True(ContentManager.Folders_CreateOrUpdate(child));

            List<Folder> children;
            // Called with a folder id, Folders_Get returns that folder's children, here only
            // Tools.
            Assert.True(ContentManager.Folders_Get(parent.FolderId, out children));
            Assert.Equal(new[] { child.FolderId }, children.Select(f => f.FolderId));

            ClientDownload app = NewDownload("Favourite");
            Assert.True(ContentManager.DownloadQueue_InsertOrUpdate(app));
            Assert.True(ContentManager.Installs_Create(app));
            // The same app sits in a user folder and in favourites at once.
            Assert.True(ContentManager.Folders_AddAppToFolder(child.FolderId, app.AppId));
            Assert.True(ContentManager.Folders_AddAppToFavorites(app.AppId));

            List<ClientDownload> inFavourites;
            long total;
            string err;
            // Guid.Empty stands for the favourites folder when filtering installs.
            Assert.True(ContentManager.Installs_Get(new ClientDownloadParameter { FilterFolder = Guid.Empty }, out inFavourites, out total, out err));
            Assert.Contains(inFavourites, d => d.AppId == app.AppId);
            List<Folder> userFolders;
            // With (bool?)false, the list must hold the user's folders and never the favourites
            // entry at Guid.Empty.
            Assert.True(ContentManager.Folders_Get((bool?)false, out userFolders));
            Assert.DoesNotContain(userFolders, f => f.FolderId == Guid.Empty);
            Assert.Contains(userFolders, f => f.FolderId == parent.FolderId);

            // Favourites are left through the general RemoveAppFromFolder, again addressed by
            // Guid.Empty.
            Assert.True(ContentManager.Folders_RemoveAppFromFolder(Guid.Empty, app.AppId));
            Assert.True(ContentManager.Installs_Get(new ClientDownloadParameter { FilterFolder = Guid.Empty }, out inFavourites, out total, out err));
            Assert.DoesNotContain(inFavourites, d => d.AppId == app.AppId);

            // Deleting the parent must also remove its child: neither id appears in the full list
            // afterwards.
            Assert.True(ContentManager.Folders_Delete(parent.FolderId));
            List<Folder> all;
            Assert.True(ContentManager.Folders_Get((bool?)null, out all));
            Assert.DoesNotContain(all, f => f.FolderId == parent.FolderId || f.FolderId == child.FolderId);
        }

        [Fact]
        public void Cart_keeps_one_row_per_product_and_gifts_per_recipient()
        {
            // The cart is shared by the whole file, so it is emptied first to make the counts
            // below exact.
            Assert.True(ContentManager.ShoppingCart_RemoveAll());
            // A second insert for product 11 updates its quantity to 3 instead of adding a row, so
            // the cart holds two rows.
            Assert.True(ContentManager.ShoppingCart_InsertOrUpdate(new ProductPurchaseRequest { ProductId = 11, Quantity = 1 }));
            Assert.True(ContentManager.ShoppingCart_InsertOrUpdate(new ProductPurchaseRequest { ProductId = 11, Quantity = 3 }));
            Assert.True(ContentManager.ShoppingCart_InsertOrUpdate(new ProductPurchaseRequest { ProductId = 12, Quantity = 1, GiftAmount = 25.0 }));

            List<ProductPurchaseRequest> items;
            Assert.True(ContentManager.ShoppingCart_Get(out items));
            Assert.Equal(2, items.Count);
            Assert.Equal(3, items.Single(i => i.ProductId == 11).Quantity);
            Assert.Equal(25.0, items.Single(i => i.ProductId == 12).GiftAmount);

            Gift gift = new Gift { GiftEmail = "friend@example.org", GiftMessage = "enjoy" };
            gift.GiftItems.Add(new ProductPurchaseRequest { ProductId = 21, Quantity = 1 });
            Assert.True(ContentManager.ShoppingCart_InsertOrUpdate(gift));
            Gift sameFriend = new Gift { GiftEmail = "FRIEND@example.org" };
            sameFriend.GiftItems.Add(new ProductPurchaseRequest { ProductId = 22, Quantity = 1 });
            Assert.True(ContentManager.ShoppingCart_InsertOrUpdate(sameFriend));
            Assert.Equal(gift.GiftId, sameFriend.GiftId);

            List<Gift> gifts;
            List<ProductPurchaseRequest> gifted;
            Assert.True(ContentManager.ShoppingCart_GetGifts(out gifts, out gifted));
            Assert.Single(gifts);
            // Both items end up under the one gift. They are sorted before comparing because the
            // return order is not part of the rule.
            Assert.Equal(new ulong[] { 21, 22 }, gifted.Select(p => p.ProductId).OrderBy(x => x));

            // Removing one item and then the gift list leaves only product 12, with no gifts and
            // no gifted items left.
            Assert.True(ContentManager.ShoppingCart_Remove(items.Single(i => i.ProductId == 11)));
            Assert.True(ContentManager.ShoppingCart_Remove(gifts));
            Assert.True(ContentManager.ShoppingCart_Get(out items));
            Assert.Equal(new ulong[] { 12 }, items.Select(i => i.ProductId));
            Assert.True(ContentManager.ShoppingCart_GetGifts(out gifts, out gifted));
            Assert.Empty(gifts);
            Assert.Empty(gifted);
        }

        [Fact]
        public void Queued_download_becomes_an_install_listed_with_filter_and_paging()
        {
            // A random prefix, as in the other listing tests, so rows from other tests do not
            // change the counts.
            string prefix = "Queue" + Guid.NewGuid().ToString("N").Substring(0, 6);
            ClientDownload a = NewDownload(prefix + "A", 41);
            ClientDownload b = NewDownload(prefix + "B", 41);
            ClientDownload c = NewDownload(prefix + "C", 41);
            foreach (ClientDownload d in new[] { a, b, c })
            {
                Assert.True(ContentManager.DownloadQueue_InsertOrUpdate(d));
            }

            List<ClientDownload> queued;
            // Other tests may leave queued rows behind, so only rows with this prefix are counted.
            Assert.True(ContentManager.Downloads_GetQueued(out queued));
            Assert.Equal(3, queued.Count(q => q.Name.StartsWith(prefix)));

            foreach (ClientDownload d in new[] { a, b, c })
            {
                d.AppState = ApplicationState.Installed;
                // Installs_Create must give each app a non-empty AppId. The queue check below
                // shows it also takes the app off the download queue.
                Assert.True(ContentManager.Installs_Create(d));
                Assert.NotEqual(Guid.Empty, d.AppId);
            }
            Assert.True(ContentManager.Downloads_GetQueued(out queued));
            Assert.DoesNotContain(queued, q => q.Name.StartsWith(prefix));

            List<ClientDownload> page;
            long total;
            string err;
            // Three rows match, sorted by name and two to a page. Expecting only "C" from
            // PageNumber 1 means pages count from zero: page 0 holds A and B, page 1 holds C.
            // total counts every match, not just the page.
            ClientDownloadParameter p = new ClientDownloadParameter { FilterName = prefix, RecordsPerPage = 2, PageNumber = 1, Sort = ClientDownloadSort.ProductName };
            Assert.True(ContentManager.Downloads_Get(p, out page, out total, out err));
            Assert.Equal(3, total);
            Assert.Equal(new[] { prefix + "C" }, page.Select(d => d.Name));

            // The collection initializer adds Installed to the parameter's existing FilterAppState
            // list instead of replacing it.
            Assert.True(ContentManager.Installs_Get(new ClientDownloadParameter { FilterName = prefix, FilterAppState = { ApplicationState.Installed } }, out page, out total, out err));
            Assert.Equal(3, page.Count);
            // The single-product overload returns that product's install with its stored state and
            // path, or null once it has been deleted.
            ClientDownload installed = ContentManager.Installs_Get(b.ProductId);
            Assert.Equal(b.AppId, installed.AppId);
            Assert.Equal(ApplicationState.Installed, installed.AppState);
            Assert.Equal(b.InstallPath, installed.InstallPath);

            Assert.True(ContentManager.Installs_Delete(b.AppId));
            Assert.Null(ContentManager.Installs_Get(b.ProductId));
        }

        [Fact]
        public void Licence_keys_are_cached_per_product()
        {
            // A fresh product id, so no keys from other tests are mixed in.
            ulong productId = ++_nextProductId;
            LicenseKey first = new LicenseKey { LicenseKeyId = Guid.NewGuid(), ProductId = productId, ProductKey = "AAAA-1111", DateAssigned = DateTime.Now };
            LicenseKey second = new LicenseKey { LicenseKeyId = Guid.NewGuid(), ProductId = productId, ProductKey = "BBBB-2222", DateAssigned = DateTime.Now };
            // Storing the list and then storing first again still leaves two keys, so inserts act
            // as upserts and do not duplicate.
            Assert.True(ContentManager.EndUserLicenseKey_InsertOrUpdate(new List<LicenseKey> { first, second }));
            Assert.True(ContentManager.EndUserLicenseKey_InsertOrUpdate(first));

            List<EndUserLicenseKey> keys;
            Assert.True(ContentManager.EndUserLicenseKey_Get(productId, out keys));
            Assert.Equal(new[] { "AAAA-1111", "BBBB-2222" }, keys.Select(k => k.ProductKey).OrderBy(k => k));
            // The single-key overload returns one of the product's keys; which one is not fixed.
            Assert.Contains(ContentManager.EndUserLicenseKey_Get(productId).ProductKey, new[] { "AAAA-1111", "BBBB-2222" });
            Assert.Null(ContentManager.EndUserLicenseKey_Get(++_nextProductId));
        }
    }
}

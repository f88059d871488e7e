// Stands in for the store server's catalogue service: categories, products, promotions, reviews,
// updates, download history, licence keys and wish lists, answered from the in-memory store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belrezo.Common.Collections;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;

namespace Belrezo.AuthClient.Server
{
    internal partial class StoreState
    {
        /// <summary>Page size of the wish list (its parameter carries only a page number).</summary>
        internal const int WishListPageSize = 10;

        private readonly List<Review> _reviews = new List<Review>();
        private readonly List<AbuseRecord> _abuseReports = new List<AbuseRecord>();
        private readonly List<IssuedKey> _keys = new List<IssuedKey>();
        private readonly Dictionary<ulong, int> _grantCounts = new Dictionary<ulong, int>();
        private ulong _nextReviewId = 1;

        private void SeedCatalog()
        {
            foreach (SeedReview r in _seed.Reviews)
            {
                Account author = FindAccountByEmail(r.Author);
                if (author == null || FindSeedProduct(r.ProductId) == null)
                {
                    continue;
                }

                _reviews.Add(new Review
                {
                    Id = _nextReviewId++,
                    ProductId = r.ProductId,
                    AccountId = author.Id,
                    UserName = author.UserName,
                    Rating = Math.Max(1u, Math.Min(5u, r.Rating)),
                    Text = (r.Text ?? string.Empty).Trim(),
                    DateCreated = r.Created,
                    DateLastModified = r.Created
                });
            }
        }

        #region product building

        private SeedProduct FindSeedProduct(ulong productId)
        {
            return productId == 0 ? null : _seed.Products.FirstOrDefault(p => p.Id == productId);
        }

        private int Popularity(SeedProduct p)
        {
            int extra;
            _grantCounts.TryGetValue(p.Id, out extra);
            return p.Popularity + extra;
        }

        private static ulong? Requirement(ulong value)
        {
            return value == 0 ? (ulong?)null : value;
        }

        private ProductVersion ToVersion(SeedVersion v)
        {
            var version = new ProductVersion
            {
                ProductVersionId = v.Id,
                Name = v.Name,
                Description = (v.Description ?? string.Empty).Trim(),
                DateCreated = v.Created,
                DevStage = ParseName(v.Stage, DevelopmentStage.Stable),
                FileName = v.File,
                SilentInstallOptions = v.SilentInstallOptions,
                ExeFileName = v.ExeFileName,
                ExeArgs = v.ExeArgs
            };

            string file = ContentPath(v.File);
            if (file != null && File.Exists(file))
            {
                byte[] bytes = File.ReadAllBytes(file);
                version.MediaSize = (ulong)bytes.LongLength;
                version.CheckSum = Crc32(bytes);
            }

            return version;
        }

        /// <summary>Full path of a file in the seed's content folder; null for names leaving it.</summary>
        private string ContentPath(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return null;
            }

            string full = Path.GetFullPath(Path.Combine(ContentFolder, fileName));
            return full.StartsWith(ContentFolder, StringComparison.OrdinalIgnoreCase) ? full : null;
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }

            return ~crc;
        }

        private List<SeedVersion> VersionsNewestFirst(SeedProduct p)
        {
            return p.Versions.OrderByDescending(v => v.Created).ThenByDescending(v => v.Id).ToList();
        }

        /// <summary>Fills any Product (or subclass) from the catalogue, with the caller's own flags.</summary>
        private void FillProduct(Product target, SeedProduct p, Session session)
        {
            SeedCategory category = _seed.Categories.FirstOrDefault(c => c.Id == p.CategoryId);
            SeedTeam team = _seed.Teams.FirstOrDefault(t => t.Id == p.TeamId);
            List<Review> reviews = _reviews.Where(r => r.ProductId == p.Id).ToList();
            Account account = session == null ? null : FindAccount(session.AccountId);

            target.ProductId = p.Id;
            target.ProductTypeId = ParseName(p.Type, ProductType.Application);
            target.Name = p.Name;
            target.Description = (p.Description ?? string.Empty).Trim();
            target.CategoryId = p.CategoryId;
            target.Category = category == null ? null : new Category { CategoryId = category.Id, Name = category.Name };
            target.OwnerTeamId = p.TeamId;
            target.OwnerTeamName = team == null ? string.Empty : team.Name;
            target.DateCreated = p.Released;
            target.DateAvailable = p.Released;
            target.DateDownloadable = p.Released;
            target.IconPathLarge = ResolveMedia(p.IconLarge);
            target.IconPathSmall = ResolveMedia(string.IsNullOrEmpty(p.IconSmall) ? p.IconLarge : p.IconSmall);
            target.BannerPathLarge = ResolveMedia(p.BannerLarge);
            target.BannerPathSmall = ResolveMedia(p.BannerSmall);
            target.Media = p.Media
                .Select(m => new ProductMedia { MediaURI = ResolveMedia(m.Uri), Type = ParseName(m.Type, MediaType.Image) })
                .Where(m => !string.IsNullOrEmpty(m.MediaURI))
                .ToList();
            target.Price = new ProductPrice { RetailPrice = p.Price };
            target.LicenseModeId = ParseName(p.LicenseMode, LicenseMode.None);
            target.ESRBRating = new ESRBRating { ESRBRatingId = ParseName(p.Esrb, ESRBRatings.Unspecified), ImagePath = ResolveMedia(p.EsrbImage) };
            target.Versions = VersionsNewestFirst(p).Select(ToVersion).ToList();
            target.ReviewCount = reviews.Count;
            target.RatingAverage = reviews.Count == 0 ? (double?)null : Math.Round(reviews.Average(r => (double)r.Rating), 1);
            target.Reviews = new List<ProductReview>();
            target.MinCPUSpeed = Requirement(p.MinCpuMHz);
            target.MinRAM = Requirement(p.MinRam);
            target.MinVideoCardMemory = Requirement(p.MinVideoMemory);
            target.MinDiskSpace = Requirement(p.MinDiskSpace);
            target.MinHorizontalScreenRes = Requirement(p.MinScreenWidth);
            target.MinVerticalScreenRes = Requirement(p.MinScreenHeight);
            target.HasPurchased = account != null && account.Owned.ContainsKey(p.Id);
            target.HasMachineLicense = account != null && HasMachineLicense(account, p, session.MachineId);
        }

        private Product BuildProduct(SeedProduct p, Session session)
        {
            var product = new Product();
            FillProduct(product, p, session);
            return product;
        }

        private bool HasMachineLicense(Account account, SeedProduct p, Guid machineId)
        {
            if (ParseName(p.LicenseMode, LicenseMode.None) == LicenseMode.None)
            {
                return account.Owned.ContainsKey(p.Id);
            }

            return _keys.Any(k => k.AccountId == account.Id && k.ProductId == p.Id && k.MachineId == machineId);
        }

        private static List<T> Page<T>(List<T> items, int pageNumber, int recordsPerPage)
        {
            if (recordsPerPage <= 0)
            {
                return items;
            }

            return items.Skip(Math.Max(0, pageNumber) * recordsPerPage).Take(recordsPerPage).ToList();
        }

        private static bool NameMatches(SeedProduct p, string text)
        {
            return string.IsNullOrWhiteSpace(text) || (p.Name ?? string.Empty).IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private IEnumerable<SeedProduct> Sort(IEnumerable<SeedProduct> items, IList<ProductSort> sorts, string searchText, IList<ulong> requestedOrder)
        {
            ProductSort sort = sorts != null && sorts.Count > 0 ? sorts[0] : ProductSort.DateModified;
            switch (sort)
            {
                case ProductSort.Popular:
                    return items.OrderByDescending(Popularity).ThenBy(p => p.Name, StringComparer.OrdinalIgnoreCase);
                case ProductSort.DateReleased:
                    return items.OrderByDescending(p => p.Released).ThenBy(p => p.Id);
                case ProductSort.DateModified:
                    return items.OrderByDescending(p => p.Modified).ThenBy(p => p.Id);
                default:
                    // Relevance: a name match before a description match, then the order the ids
                    // were asked for, then by name.
                    return items
                        .OrderByDescending(p => NameMatches(p, searchText))
                        .ThenBy(p => requestedOrder == null || !requestedOrder.Contains(p.Id) ? int.MaxValue : requestedOrder.IndexOf(p.Id))
                        .ThenBy(p => p.Name, StringComparer.OrdinalIgnoreCase);
            }
        }

        #endregion

        #region catalogue

        internal List<Category> GetCategories()
        {
            lock (_sync)
            {
                return _seed.Categories.OrderBy(c => c.Id).Select(c => new Category { CategoryId = c.Id, Name = c.Name }).ToList();
            }
        }

        internal List<Product> GetProducts(ProductParameter p, string sessionToken, out long totalRowCount)
        {
            lock (_sync)
            {
                Session session = PeekSessionLocked(sessionToken);
                IEnumerable<SeedProduct> query = _seed.Products;

                List<ulong> ids = (p.FilterProducts ?? new List<ulong>()).Where(id => id != 0).Distinct().ToList();
                if (p.FilterProducts != null && p.FilterProducts.Count > 0)
                {
                    query = query.Where(x => ids.Contains(x.Id));
                }

                List<uint> categories = (p.FilterCategory ?? new List<uint>()).Where(c => c != 0).ToList();
                if (categories.Count > 0)
                {
                    query = query.Where(x => categories.Contains(x.CategoryId));
                }

                if (!string.IsNullOrWhiteSpace(p.FilterName))
                {
                    string text = p.FilterName.Trim();
                    query = query.Where(x => NameMatches(x, text)
                        || (x.Description ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                        || (_seed.Teams.FirstOrDefault(t => t.Id == x.TeamId)?.Name ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
                }

                if (p.FilterOwnerTeam.HasValue)
                {
                    query = query.Where(x => x.TeamId == p.FilterOwnerTeam.Value);
                }

                if (p.FilterPromotionGroupId.HasValue)
                {
                    SeedPromotion promotion = _seed.Promotions.FirstOrDefault(x => x.Id == p.FilterPromotionGroupId.Value);
                    var promoted = promotion == null ? new List<ulong>() : promotion.Items.Select(i => i.ProductId).ToList();
                    query = query.Where(x => promoted.Contains(x.Id));
                }

                if (p.FilterPaidContentOnly == true)
                {
                    query = query.Where(x => x.Price > 0);
                }

                // Hardware filters keep products whose minimums the machine meets; 0 means "not set".
                query = query.Where(x => Meets(x.MinCpuMHz, p.FilterCPUSpeed)
                    && Meets(x.MinRam, p.FilterRAM)
                    && Meets(x.MinVideoMemory, p.FilterVideoCardMemory)
                    && Meets(x.MinDiskSpace, p.FilterMinDiskSpace)
                    && Meets(x.MinScreenWidth, p.FilterMinHorizontalScreenRes)
                    && Meets(x.MinScreenHeight, p.FilterMinVerticalScreenRes));

                List<SeedProduct> matches = Sort(query.GroupBy(x => x.Id).Select(g => g.First()), p.Sort, p.FilterName, ids).ToList();
                totalRowCount = matches.Count;
                return Page(matches, p.PageNumber, p.RecordsPerPage).Select(x => BuildProduct(x, session)).ToList();
            }
        }

        private static bool Meets(ulong minimum, ulong available)
        {
            return available == 0 || minimum == 0 || minimum <= available;
        }

        internal List<Promotion> GetPromotions(PromotionParameter p, out long totalRowCount)
        {
            lock (_sync)
            {
                IEnumerable<SeedPromotion> query = _seed.Promotions;
                if (p.PromoTypeList != null && p.PromoTypeList.Count > 0)
                {
                    query = query.Where(x => p.PromoTypeList.Contains(ParseName(x.Placement, PromotionType.Featured)));
                }

                if (p.CategoryId != 0)
                {
                    query = query.Where(x => x.CategoryId == p.CategoryId);
                }

                List<SeedPromotion> matches = query.OrderBy(x => x.SortOrder).ThenBy(x => x.Id).ToList();
                totalRowCount = matches.Count;

                // Page numbers 0 and 1 both mean the first page (the category banner sends 1).
                return Page(matches, Math.Max(0, p.PageNumber - 1), p.RecordsPerPage).Select(ToPromotion).ToList();
            }
        }

        private Promotion ToPromotion(SeedPromotion s)
        {
            var promotion = new Promotion
            {
                PromotionId = s.Id,
                PromotionTitle = s.Title,
                PromotionTypeId = ParseName(s.Display, PromotionType.LargeView)
            };

            foreach (SeedPromotionItem item in s.Items)
            {
                SeedProduct product = FindSeedProduct(item.ProductId);
                var pp = new PromotionalProduct();
                if (product != null)
                {
                    FillProduct(pp, product, null);
                }

                pp.PromotionalProductTypeId = ParseName(item.Type, PromotionalProductType.ProductPage);
                pp.URL = item.Url ?? string.Empty;
                pp.PromotionTitle = string.IsNullOrEmpty(item.Title) ? s.Title : item.Title;
                pp.PromotionSubtitle = item.Subtitle ?? string.Empty;
                pp.ProductTitle = product == null ? item.Title : product.Name;
                pp.ProductDescription = product == null ? string.Empty : (product.Description ?? string.Empty).Trim();
                string banner = ResolveMedia(item.Banner);
                if (!string.IsNullOrEmpty(banner))
                {
                    pp.BannerPathLarge = banner;
                }

                if (product != null || pp.PromotionalProductTypeId != PromotionalProductType.ProductPage)
                {
                    promotion.ProductList.Add(pp);
                }
            }

            return promotion;
        }

        #endregion

        #region reviews

        internal List<ProductReview> GetReviews(ProductReviewParameter p, string sessionToken, out long totalRowCount)
        {
            lock (_sync)
            {
                Session session = PeekSessionLocked(sessionToken);
                List<Review> matches = _reviews.Where(r => r.ProductId == p.FilterProduct)
                    .OrderByDescending(r => r.DateCreated).ThenByDescending(r => r.Id).ToList();
                totalRowCount = matches.Count;
                return Page(matches, p.PageNumber, p.RecordsPerPage).Select(r => new ProductReview
                {
                    ProductReviewId = r.Id,
                    ProductId = r.ProductId,
                    UserName = r.UserName,
                    UserIsOwner = session != null && session.AccountId == r.AccountId,
                    Rating = r.Rating,
                    ReviewText = r.Text,
                    DateCreated = r.DateCreated,
                    DateLastModified = r.DateLastModified
                }).ToList();
            }
        }

        internal bool CreateReview(Session session, ProductReview review, out ulong newId)
        {
            newId = 0;
            lock (_sync)
            {
                Account account = FindAccount(session.AccountId);
                if (account == null || review == null || FindSeedProduct(review.ProductId) == null || review.Rating < 1 || review.Rating > 5)
                {
                    return false;
                }

                var record = new Review
                {
                    Id = _nextReviewId++,
                    ProductId = review.ProductId,
                    AccountId = account.Id,
                    UserName = account.UserName,
                    Rating = review.Rating,
                    Text = review.ReviewText ?? string.Empty,
                    DateCreated = DateTime.Now,
                    DateLastModified = DateTime.Now
                };
                _reviews.Add(record);
                newId = record.Id;
                return true;
            }
        }

        internal bool EditReview(Session session, ProductReview review, out ulong id)
        {
            id = 0;
            lock (_sync)
            {
                Review record = review == null ? null : _reviews.FirstOrDefault(r => r.Id == review.ProductReviewId);
                if (record == null || record.AccountId != session.AccountId || review.Rating < 1 || review.Rating > 5)
                {
                    return false;
                }

                record.Rating = review.Rating;
                record.Text = review.ReviewText ?? string.Empty;
                record.DateLastModified = DateTime.Now;
                id = record.Id;
                return true;
            }
        }

        internal bool RemoveReview(Session session, ProductReview review)
        {
            lock (_sync)
            {
                Review record = review == null ? null : _reviews.FirstOrDefault(r => r.Id == review.ProductReviewId);
                if (record == null || record.AccountId != session.AccountId)
                {
                    return false;
                }

                _reviews.Remove(record);
                return true;
            }
        }

        internal bool ReportAbuse(Session session, AbuseReport report)
        {
            lock (_sync)
            {
                if (report == null || !_reviews.Any(r => r.Id == report.ProductReviewId))
                {
                    return false;
                }

                _abuseReports.Add(new AbuseRecord
                {
                    ReviewId = report.ProductReviewId,
                    ReportedBy = session.AccountId,
                    Text = report.ReportText,
                    DateCreated = DateTime.Now
                });
                return true;
            }
        }

        #endregion

        #region updates, downloads, licence keys

        internal List<Product> GetUpdates(ProductUpdateParameter p, string sessionToken, out long totalRowCount)
        {
            lock (_sync)
            {
                Session session = PeekSessionLocked(sessionToken);
                var offers = new List<Tuple<SeedProduct, List<SeedVersion>>>();
                var seen = new HashSet<ulong>();
                foreach (ProductRequest request in p.RequestedUpdates ?? new List<ProductRequest>())
                {
                    SeedProduct product = request == null ? null : FindSeedProduct(request.ProductId);
                    if (product == null || !seen.Add(product.Id) || !NameMatches(product, p.FilterName))
                    {
                        continue;
                    }

                    SeedVersion installed = product.Versions.FirstOrDefault(v => v.Id == request.ProductVersionId);
                    DevelopmentStage installedStage = installed == null ? DevelopmentStage.Stable : ParseName(installed.Stage, DevelopmentStage.Stable);
                    List<SeedVersion> newer = VersionsNewestFirst(product)
                        .Where(v => installed == null || v.Created > installed.Created)
                        .Where(v => installedStage == DevelopmentStage.Preview || ParseName(v.Stage, DevelopmentStage.Stable) == DevelopmentStage.Stable)
                        .Where(v => p.UpdateType != UpdateType.Upgrades || v.Upgrade)
                        .ToList();
                    if (newer.Count > 0)
                    {
                        offers.Add(Tuple.Create(product, newer));
                    }
                }

                var order = Sort(offers.Select(o => o.Item1), p.Sort, p.FilterName, null).ToList();
                totalRowCount = order.Count;
                return Page(order, p.PageNumber, p.RecordsPerPage).Select(x =>
                {
                    Product product = BuildProduct(x, session);

                    // Versions[0] is the version to install.
                    product.Versions = offers.First(o => o.Item1 == x).Item2.Select(ToVersion).ToList();
                    return product;
                }).ToList();
            }
        }

        internal List<DownloadedApp> GetDownloads(Session session, DownloadedAppParameter p, out long totalRowCount)
        {
            lock (_sync)
            {
                Account account = FindAccount(session.AccountId);
                var owned = account.Owned
                    .Select(o => new { Product = FindSeedProduct(o.Key), Date = o.Value })
                    .Where(o => o.Product != null && NameMatches(o.Product, p.FilterName))
                    .OrderByDescending(o => o.Date).ThenBy(o => o.Product.Name)
                    .ToList();
                totalRowCount = owned.Count;
                return Page(owned, p.PageNumber, p.RecordsPerPage).Select(o =>
                {
                    Product product = BuildProduct(o.Product, session);
                    ProductVersion version = product.Versions.FirstOrDefault(v => v.DevStage == DevelopmentStage.Stable) ?? product.Versions.FirstOrDefault();
                    return new DownloadedApp { Product = product, ProductVersion = version };
                }).ToList();
            }
        }

        private LicenseKey ToLicenseKey(IssuedKey k)
        {
            return new LicenseKey { LicenseKeyId = k.Id, ProductId = k.ProductId, ProductKey = k.ProductKey, DateAssigned = k.DateAssigned };
        }

        /// <summary>Licence keys of the account named by the credentials (of products whose name holds filterName, if given); null when they do not match.</summary>
        internal List<LicenseKey> GetLicenseKeys(string login, string password, ulong? productId, string filterName = null)
        {
            lock (_sync)
            {
                Account account = FindByCredentials(login, password);
                if (account == null)
                {
                    return null;
                }

                return _keys.Where(k => k.AccountId == account.Id && (!productId.HasValue || k.ProductId == productId.Value)
                        && (string.IsNullOrWhiteSpace(filterName) || NameMatches(FindSeedProduct(k.ProductId), filterName)))
                    .OrderByDescending(k => k.DateAssigned)
                    .Select(ToLicenseKey)
                    .ToList();
            }
        }

        /// <summary>Issues a key for the product to the account (bound to the machine for per-machine licences) unless one exists.</summary>
        private IssuedKey EnsureKeyLocked(Account account, SeedProduct product, Guid machineId)
        {
            LicenseMode mode = ParseName(product.LicenseMode, LicenseMode.None);
            if (mode == LicenseMode.None)
            {
                return null;
            }

            IssuedKey key = _keys.FirstOrDefault(k => k.AccountId == account.Id && k.ProductId == product.Id && k.MachineId == machineId);
            if (key == null)
            {
                key = new IssuedKey
                {
                    Id = Guid.NewGuid(),
                    AccountId = account.Id,
                    ProductId = product.Id,
                    ProductKey = NewProductKey(),
                    DateAssigned = DateTime.Now,
                    MachineId = machineId
                };
                _keys.Add(key);
            }

            return key;
        }

        private static string NewProductKey()
        {
            const string alphabet = "BCDFGHJKMPQRTVWXY2346789";
            var bytes = new byte[25];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            var chars = bytes.Select(b => alphabet[b % alphabet.Length]).ToArray();
            return string.Join("-", Enumerable.Range(0, 5).Select(i => new string(chars, i * 5, 5)));
        }

        #endregion

        #region wish lists

        internal bool WishListAdd(Session session, Product product)
        {
            lock (_sync)
            {
                Account account = FindAccount(session.AccountId);
                if (product == null || FindSeedProduct(product.ProductId) == null)
                {
                    return false;
                }

                if (!account.WishList.Contains(product.ProductId))
                {
                    account.WishList.Add(product.ProductId);
                }

                return true;
            }
        }

        internal bool WishListRemove(Session session, IEnumerable<Product> products)
        {
            lock (_sync)
            {
                Account account = FindAccount(session.AccountId);
                if (products == null)
                {
                    return false;
                }

                foreach (Product product in products.Where(x => x != null))
                {
                    account.WishList.Remove(product.ProductId);
                }

                return true;
            }
        }

        internal bool WishListClear(Session session)
        {
            lock (_sync)
            {
                FindAccount(session.AccountId).WishList.Clear();
                return true;
            }
        }

        internal List<Product> WishListGet(Session session, WishListParameter p, out long totalRowCount)
        {
            lock (_sync)
            {
                Account account = FindAccount(session.AccountId);
                List<SeedProduct> items = account.WishList.Select(FindSeedProduct).Where(x => x != null).ToList();
                totalRowCount = items.Count;
                return Page(items, p == null ? 0 : p.PageNumber, WishListPageSize).Select(x => BuildProduct(x, session)).ToList();
            }
        }

        internal bool WishListEmail(Session session, List<string> emails)
        {
            lock (_sync)
            {
                Account account = FindAccount(session.AccountId);
                if (emails == null || emails.Count == 0 || !emails.All(IsValidEmail) || account.WishList.Count == 0)
                {
                    return false;
                }

                string body = string.Join(Environment.NewLine, account.WishList.Select(FindSeedProduct).Where(x => x != null)
                    .Select(x => string.Format("{0} ({1})", x.Name, x.Price > 0 ? x.Price.ToString("C") : "FREE")));
                foreach (string email in emails)
                {
                    _outbox.Add(new OutgoingMail { To = email.Trim(), Subject = account.UserName + "'s wish list", Body = body, DateQueued = DateTime.Now });
                }

                return true;
            }
        }

        #endregion
    }
}

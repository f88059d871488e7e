// Stand-in for Belrezo.Common.Objects.Product (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using Belrezo.Common.Collections;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// A catalogue product as served by the store, with the flags the client sets on it while
    /// comparing it with the local installs.
    /// </summary>
    [Serializable]
    public class Product
    {
        public Product()
        {
            Price = new ProductPrice();
            Versions = new List<ProductVersion>();
            Media = new List<ProductMedia>();
            Reviews = new List<ProductReview>();
        }

        public ulong ProductId { get; set; }
        public ProductType ProductTypeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public uint CategoryId { get; set; }
        public Category Category { get; set; }
        public int OwnerTeamId { get; set; }
        public string OwnerTeamName { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateAvailable { get; set; }
        public DateTime DateDownloadable { get; set; }

        public string IconPathSmall { get; set; }
        public string IconPathLarge { get; set; }
        public string BannerPathSmall { get; set; }
        public string BannerPathLarge { get; set; }
        public List<ProductMedia> Media { get; set; }

        public ProductPrice Price { get; set; }
        public LicenseMode LicenseModeId { get; set; }
        public bool HasPurchased { get; set; }
        public bool HasMachineLicense { get; set; }
        public ESRBRating ESRBRating { get; set; }

        public List<ProductVersion> Versions { get; set; }

        public double? RatingAverage { get; set; }
        public int? ReviewCount { get; set; }
        public List<ProductReview> Reviews { get; set; }

        // Minimum requirements; null means no requirement.
        public ulong? MinCPUSpeed { get; set; }
        public ulong? MinRAM { get; set; }
        public ulong? MinVideoCardMemory { get; set; }
        public ulong? MinDiskSpace { get; set; }
        public ulong? MinHorizontalScreenRes { get; set; }
        public ulong? MinVerticalScreenRes { get; set; }

        // Set by the client.
        public ClientDownload ClientDownload { get; set; }
        public bool IsDownloaded { get; set; }
        public bool IsInstalled { get; set; }
        public bool ShowIncompatibilityIcon { get; set; }
        public string IncompatibleString { get; set; }

        /// <summary>
        /// The price the product sells for now: its retail price, 0 when it has none.
        /// </summary>
        public double CurrentPrice
        {
            get { return Price == null ? 0.0 : (double)Price.RetailPrice; }
        }

        public bool IsPaidContent
        {
            get { return CurrentPrice > 0; }
        }

        /// <summary>
        /// The current price as currency text, e.g. "$4.99", also when it is 0.
        /// </summary>
        public string PriceStringRaw
        {
            get { return CurrentPrice.ToString("C", CultureInfo.CurrentCulture); }
        }

        /// <summary>
        /// The text shown on the buy button: "FREE" for a product without a price, otherwise the
        /// currency text.
        /// </summary>
        public string PriceString
        {
            get { return CurrentPrice <= 0 ? "FREE" : PriceStringRaw; }
        }

        /// <summary>
        /// The numeric rating (an ESRBRatings value), Unspecified when the product has none.
        /// </summary>
        public int ESRBRatingId
        {
            get { return (int)(ESRBRating == null ? ESRBRatings.Unspecified : ESRBRating.ESRBRatingId); }
        }

        /// <summary>
        /// Copies the product data of another product into this one. The flags choose whether the
        /// version list, the price and the media list are copied as well.
        /// </summary>
        protected void CopyProductFields(Product source, bool copyVersions, bool copyPrice, bool copyMedia)
        {
            if (source == null)
            {
                return;
            }

            ProductId = source.ProductId;
            ProductTypeId = source.ProductTypeId;
            Name = source.Name;
            Description = source.Description;
            CategoryId = source.CategoryId;
            Category = source.Category;
            OwnerTeamId = source.OwnerTeamId;
            OwnerTeamName = source.OwnerTeamName;
            DateCreated = source.DateCreated;
            DateAvailable = source.DateAvailable;
            DateDownloadable = source.DateDownloadable;
            IconPathSmall = source.IconPathSmall;
            IconPathLarge = source.IconPathLarge;
            BannerPathSmall = source.BannerPathSmall;
            BannerPathLarge = source.BannerPathLarge;
            LicenseModeId = source.LicenseModeId;
            HasPurchased = source.HasPurchased;
            HasMachineLicense = source.HasMachineLicense;
            ESRBRating = source.ESRBRating;
            RatingAverage = source.RatingAverage;
            ReviewCount = source.ReviewCount;
            Reviews = source.Reviews == null ? new List<ProductReview>() : new List<ProductReview>(source.Reviews);
            MinCPUSpeed = source.MinCPUSpeed;
            MinRAM = source.MinRAM;
            MinVideoCardMemory = source.MinVideoCardMemory;
            MinDiskSpace = source.MinDiskSpace;
            MinHorizontalScreenRes = source.MinHorizontalScreenRes;
            MinVerticalScreenRes = source.MinVerticalScreenRes;
            ClientDownload = source.ClientDownload;
            IsDownloaded = source.IsDownloaded;
            IsInstalled = source.IsInstalled;
            ShowIncompatibilityIcon = source.ShowIncompatibilityIcon;
            IncompatibleString = source.IncompatibleString;

            if (copyVersions)
            {
                Versions = source.Versions == null ? new List<ProductVersion>() : new List<ProductVersion>(source.Versions);
            }

            if (copyPrice)
            {
                Price = new ProductPrice();
                if (source.Price != null)
                {
                    Price.RetailPrice = source.Price.RetailPrice;
                }
            }

            if (copyMedia)
            {
                Media = source.Media == null ? new List<ProductMedia>() : new List<ProductMedia>(source.Media);
            }
        }
    }
}

// Stands in for the store server's database: the shape of the stand-in's seed data file
// (StoreData/store.xml), read once with XmlSerializer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Belrezo.AuthClient.Server
{
    /// <summary>
    /// Root of the seed file. Enumerated values (product type, licence mode, placements ...) are
    /// kept as names and parsed when the store answers, so the file stays plain text.
    /// </summary>
    [XmlRoot("StoreData")]
    public class StoreSeed
    {
        /// <summary>Minutes a session lives without a call before KeepAlive fails.</summary>
        [XmlAttribute]
        public int SessionTimeoutMinutes { get; set; } = 30;

        /// <summary>Sales tax applied to taxable lines after discounts, e.g. 0.07.</summary>
        [XmlAttribute]
        public decimal TaxRate { get; set; }

        /// <summary>Content folder, relative to the seed file's folder.</summary>
        [XmlAttribute]
        public string ContentFolder { get; set; } = "content";

        [XmlArray("Categories"), XmlArrayItem("Category")]
        public List<SeedCategory> Categories { get; set; } = new List<SeedCategory>();

        [XmlArray("Teams"), XmlArrayItem("Team")]
        public List<SeedTeam> Teams { get; set; } = new List<SeedTeam>();

        [XmlArray("Accounts"), XmlArrayItem("Account")]
        public List<SeedAccount> Accounts { get; set; } = new List<SeedAccount>();

        [XmlArray("Products"), XmlArrayItem("Product")]
        public List<SeedProduct> Products { get; set; } = new List<SeedProduct>();

        [XmlArray("Reviews"), XmlArrayItem("Review")]
        public List<SeedReview> Reviews { get; set; } = new List<SeedReview>();

        [XmlArray("Promotions"), XmlArrayItem("Promotion")]
        public List<SeedPromotion> Promotions { get; set; } = new List<SeedPromotion>();

        [XmlArray("Coupons"), XmlArrayItem("Coupon")]
        public List<SeedCoupon> Coupons { get; set; } = new List<SeedCoupon>();

        public static StoreSeed Load(string path)
        {
            var serializer = new XmlSerializer(typeof(StoreSeed));
            using (var stream = File.OpenRead(path))
            {
                return (StoreSeed)serializer.Deserialize(stream);
            }
        }
    }

    public class SeedCategory
    {
        [XmlAttribute]
        public uint Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
    }

    public class SeedTeam
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
    }

    public class SeedAccount
    {
        [XmlAttribute]
        public string Email { get; set; }

        /// <summary>Plain text in the seed only; the store keeps a salted hash.</summary>
        [XmlAttribute]
        public string Password { get; set; }

        [XmlAttribute]
        public string UserName { get; set; }

        [XmlAttribute]
        public string FirstName { get; set; }

        [XmlAttribute]
        public string LastName { get; set; }

        [XmlAttribute]
        public string Address1 { get; set; }

        [XmlAttribute]
        public string Address2 { get; set; }

        [XmlAttribute]
        public string City { get; set; }

        [XmlAttribute]
        public string State { get; set; }

        [XmlAttribute]
        public string Zip { get; set; }

        [XmlAttribute]
        public string Country { get; set; }

        [XmlAttribute]
        public string PhoneNumber { get; set; }

        /// <summary>Name of an AccountStatus value, e.g. Active or NewInactive.</summary>
        [XmlAttribute]
        public string Status { get; set; }

        [XmlAttribute]
        public decimal StoreCredit { get; set; }

        [XmlAttribute]
        public int Age { get; set; }
    }

    public class SeedProduct
    {
        [XmlAttribute]
        public ulong Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public uint CategoryId { get; set; }

        [XmlAttribute]
        public int TeamId { get; set; }

        /// <summary>Name of a ProductType value.</summary>
        [XmlAttribute]
        public string Type { get; set; } = "Application";

        [XmlAttribute]
        public decimal Price { get; set; }

        /// <summary>Name of a LicenseMode value.</summary>
        [XmlAttribute]
        public string LicenseMode { get; set; } = "None";

        /// <summary>Name of an ESRBRatings value.</summary>
        [XmlAttribute]
        public string Esrb { get; set; } = "Unspecified";

        [XmlAttribute]
        public string EsrbImage { get; set; }

        [XmlAttribute]
        public DateTime Released { get; set; }

        [XmlAttribute]
        public DateTime Modified { get; set; }

        /// <summary>Downloads counted before the process started; new grants add to it.</summary>
        [XmlAttribute]
        public int Popularity { get; set; }

        /// <summary>Minimum requirements; 0 means none.</summary>
        [XmlAttribute]
        public ulong MinCpuMHz { get; set; }

        [XmlAttribute]
        public ulong MinRam { get; set; }

        [XmlAttribute]
        public ulong MinVideoMemory { get; set; }

        [XmlAttribute]
        public ulong MinDiskSpace { get; set; }

        [XmlAttribute]
        public ulong MinScreenWidth { get; set; }

        [XmlAttribute]
        public ulong MinScreenHeight { get; set; }

        /// <summary>Image paths relative to the seed file's folder; empty for none.</summary>
        [XmlAttribute]
        public string IconLarge { get; set; }

        [XmlAttribute]
        public string IconSmall { get; set; }

        [XmlAttribute]
        public string BannerLarge { get; set; }

        [XmlAttribute]
        public string BannerSmall { get; set; }

        [XmlElement]
        public string Description { get; set; }

        [XmlArray("Media"), XmlArrayItem("Item")]
        public List<SeedMedia> Media { get; set; } = new List<SeedMedia>();

        [XmlArray("Versions"), XmlArrayItem("Version")]
        public List<SeedVersion> Versions { get; set; } = new List<SeedVersion>();
    }

    public class SeedMedia
    {
        /// <summary>Path relative to the seed file's folder, or an absolute URI.</summary>
        [XmlAttribute]
        public string Uri { get; set; }

        /// <summary>Name of a MediaType value.</summary>
        [XmlAttribute]
        public string Type { get; set; } = "Image";
    }

    public class SeedVersion
    {
        [XmlAttribute]
        public ulong Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public DateTime Created { get; set; }

        /// <summary>File in the content folder that a download of this version delivers.</summary>
        [XmlAttribute]
        public string File { get; set; }

        [XmlAttribute]
        public string ExeFileName { get; set; }

        [XmlAttribute]
        public string ExeArgs { get; set; }

        [XmlAttribute]
        public string SilentInstallOptions { get; set; }

        /// <summary>Name of a DevelopmentStage value.</summary>
        [XmlAttribute]
        public string Stage { get; set; } = "Stable";

        /// <summary>True when the version is a major upgrade (UpdateType.Upgrades).</summary>
        [XmlAttribute]
        public bool Upgrade { get; set; }

        [XmlElement]
        public string Description { get; set; }
    }

    public class SeedReview
    {
        [XmlAttribute]
        public ulong ProductId { get; set; }

        /// <summary>E-mail of the seed account that wrote it.</summary>
        [XmlAttribute]
        public string Author { get; set; }

        [XmlAttribute]
        public uint Rating { get; set; }

        [XmlAttribute]
        public DateTime Created { get; set; }

        [XmlText]
        public string Text { get; set; }
    }

    public class SeedPromotion
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        /// <summary>Where it is shown (the PromoTypeList filter): Featured, Advertising, NewsBlip, Community, Promotion.</summary>
        [XmlAttribute]
        public string Placement { get; set; }

        /// <summary>How it is drawn (returned as PromotionTypeId): LargeView, SmallView, AppIcons.</summary>
        [XmlAttribute]
        public string Display { get; set; }

        /// <summary>Category of a category banner; 0 for none.</summary>
        [XmlAttribute]
        public uint CategoryId { get; set; }

        [XmlAttribute]
        public int SortOrder { get; set; }

        [XmlArray("Items"), XmlArrayItem("Item")]
        public List<SeedPromotionItem> Items { get; set; } = new List<SeedPromotionItem>();
    }

    public class SeedPromotionItem
    {
        [XmlAttribute]
        public ulong ProductId { get; set; }

        /// <summary>Name of a PromotionalProductType value.</summary>
        [XmlAttribute]
        public string Type { get; set; } = "ProductPage";

        [XmlAttribute]
        public string Url { get; set; }

        [XmlAttribute]
        public string Banner { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string Subtitle { get; set; }
    }

    public class SeedCoupon
    {
        [XmlAttribute]
        public string Code { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>Percentage taken off the taxable lines, e.g. 20.</summary>
        [XmlAttribute]
        public decimal PercentOff { get; set; }

        /// <summary>Fixed amount taken off the taxable lines.</summary>
        [XmlAttribute]
        public decimal AmountOff { get; set; }

        [XmlAttribute]
        public DateTime ValidFrom { get; set; }

        [XmlAttribute]
        public DateTime ValidTo { get; set; }
    }
}

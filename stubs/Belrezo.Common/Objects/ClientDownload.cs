// Stand-in for Belrezo.Common.Objects.ClientDownload (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Data;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// The local record of an app that is queued, downloading, downloaded or installed. It is
    /// stored in nev_download_queue and nev_downloaded_apps. Text columns that are NOT NULL there
    /// start as empty strings.
    /// </summary>
    [Serializable]
    public class ClientDownload
    {
        public ClientDownload()
        {
            CategoryName = string.Empty;
            Name = string.Empty;
            VersionName = string.Empty;
            Description = string.Empty;
            VersionDescription = string.Empty;
            PublisherName = string.Empty;
            DownloadPath = string.Empty;
            Image = new byte[0];
            PurchaseDate = DateTime.Now;
            LastRunDate = DateTime.MinValue;
        }

        /// <summary>
        /// A new record for downloading the given version of a product.
        /// </summary>
        public ClientDownload(Product product, ProductVersion version)
            : this()
        {
            if (product != null)
            {
                ProductId = product.ProductId;
                CategoryId = product.CategoryId;
                CategoryName = product.Category == null ? string.Empty : (product.Category.Name ?? string.Empty);
                Name = product.Name ?? string.Empty;
                Description = product.Description ?? string.Empty;
                PublisherName = product.OwnerTeamName ?? string.Empty;
                PurchasePrice = product.CurrentPrice;
                RequiresLicense = product.LicenseModeId != LicenseMode.None;
            }

            if (version != null)
            {
                ProductVersionId = version.ProductVersionId;
                VersionName = version.Name ?? string.Empty;
                VersionDescription = version.Description ?? string.Empty;
                DevStage = version.DevStage;
                InstallFileName = version.FileName;
                FileSize = version.MediaSize;
                CheckSum = version.CheckSum;
                SilentInstallOptions = version.SilentInstallOptions;
                ExeFileName = version.ExeFileName;
                ExeArgs = version.ExeArgs;
            }
        }

        /// <summary>
        /// Reads a row of nev_downloaded_apps, nev_download_queue or
        /// vw_nev_installed_and_downloading_apps. Absent columns (the queue has no appId) and
        /// NULLs keep the defaults.
        /// </summary>
        public ClientDownload(DataRow row)
            : this()
        {
            AppId = RowReader.GetGuid(row, "appId");
            ProductId = RowReader.GetULong(row, "productId");
            ProductVersionId = RowReader.GetULong(row, "productVersionId");
            CategoryId = RowReader.GetUInt(row, "categoryId");
            CategoryName = RowReader.GetString(row, "categoryName", string.Empty);
            Name = RowReader.GetString(row, "name", string.Empty);
            VersionName = RowReader.GetString(row, "versionName", string.Empty);
            Description = RowReader.GetString(row, "description", string.Empty);
            Image = RowReader.GetBytes(row, "image") ?? new byte[0];
            PublisherName = RowReader.GetString(row, "publisherName", string.Empty);
            PurchasePrice = RowReader.GetDouble(row, "purchasePrice");
            PurchaseDate = RowReader.GetDateTime(row, "purchaseDate");
            DownloadPath = RowReader.GetString(row, "downloadPath", string.Empty);
            FileSize = RowReader.GetULong(row, "fileSize");
            CheckSum = RowReader.GetUInt(row, "checkSum");
            InstallPath = RowReader.GetString(row, "installPath");
            ExeFileName = RowReader.GetString(row, "exeFileName");
            ExeArgs = RowReader.GetString(row, "exeArgs");
            SilentInstallOptions = RowReader.GetString(row, "silentInstallOptions");
            DevStage = (DevelopmentStage)RowReader.GetInt(row, "devStage");
            AppState = (ApplicationState)RowReader.GetInt(row, "appState");
            IsUnmanaged = RowReader.GetBool(row, "isUnmanaged");
            LicenseKey = RowReader.GetString(row, "licenseKey");
            RequiresLicense = RowReader.GetBool(row, "requiresLicense");
            LastRunDate = RowReader.GetDateTime(row, "lastRunDate");
        }

        public Guid AppId { get; set; }
        public ulong ProductId { get; set; }
        public ulong ProductVersionId { get; set; }
        public uint CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string Name { get; set; }
        public string VersionName { get; set; }
        public string Description { get; set; }
        public string VersionDescription { get; set; }
        public byte[] Image { get; set; }
        public string PublisherName { get; set; }
        public double PurchasePrice { get; set; }
        public DateTime PurchaseDate { get; set; }
        public DevelopmentStage DevStage { get; set; }
        public bool RequiresLicense { get; set; }
        public string LicenseKey { get; set; }

        // The installer: its file name as served, where it is saved, its size and checksum.
        public string InstallFileName { get; set; }
        public string DownloadPath { get; set; }
        public ulong FileSize { get; set; }
        public uint CheckSum { get; set; }
        public string SilentInstallOptions { get; set; }

        // The installed program.
        public string InstallPath { get; set; }
        public string ExeFileName { get; set; }
        public string ExeArgs { get; set; }
        public bool IsUnmanaged { get; set; }
        public DateTime LastRunDate { get; set; }

        public ApplicationState AppState { get; set; }

        /// <summary>
        /// Download or install progress as a fraction from 0 to 1.
        /// </summary>
        public double Progress { get; set; }

        /// <summary>
        /// The folder the app is being shown in, if any.
        /// </summary>
        public Guid? SelectedFolderId { get; set; }

        /// <summary>
        /// Copies every field of another record into this one.
        /// </summary>
        public void SetData(ClientDownload other)
        {
            if (other == null)
            {
                return;
            }

            AppId = other.AppId;
            ProductId = other.ProductId;
            ProductVersionId = other.ProductVersionId;
            CategoryId = other.CategoryId;
            CategoryName = other.CategoryName;
            Name = other.Name;
            VersionName = other.VersionName;
            Description = other.Description;
            VersionDescription = other.VersionDescription;
            Image = other.Image;
            PublisherName = other.PublisherName;
            PurchasePrice = other.PurchasePrice;
            PurchaseDate = other.PurchaseDate;
            DevStage = other.DevStage;
            RequiresLicense = other.RequiresLicense;
            LicenseKey = other.LicenseKey;
            InstallFileName = other.InstallFileName;
            DownloadPath = other.DownloadPath;
            FileSize = other.FileSize;
            CheckSum = other.CheckSum;
            SilentInstallOptions = other.SilentInstallOptions;
            InstallPath = other.InstallPath;
            ExeFileName = other.ExeFileName;
            ExeArgs = other.ExeArgs;
            IsUnmanaged = other.IsUnmanaged;
            LastRunDate = other.LastRunDate;
            AppState = other.AppState;
            Progress = other.Progress;
            SelectedFolderId = other.SelectedFolderId;
        }
    }
}

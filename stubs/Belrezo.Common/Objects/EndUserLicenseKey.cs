// Stand-in for Belrezo.Common.Objects.EndUserLicenseKey (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Data;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// A license key as stored locally in nev_license_keys, tied to an installed app.
    /// </summary>
    [Serializable]
    public class EndUserLicenseKey : LicenseKey
    {
        public EndUserLicenseKey()
        {
        }

        /// <summary>
        /// Reads a nev_license_keys row (licenseKeyId, productKey, productId, appId, purchaseDate).
        /// </summary>
        public EndUserLicenseKey(DataRow row)
        {
            LicenseKeyId = RowReader.GetGuid(row, "licenseKeyId");
            ProductKey = RowReader.GetString(row, "productKey");
            ProductId = RowReader.GetULong(row, "productId");
            AppId = RowReader.GetNullableGuid(row, "appId");
            DateAssigned = RowReader.GetNullableDateTime(row, "purchaseDate");
        }

        public Guid? AppId { get; set; }
    }
}

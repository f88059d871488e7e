// Stand-in for Belrezo.Common.Objects.FileExchangeMetadata (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// What the download service hands back for a requested product: the token that unlocks the
    /// file transfer and any license keys issued with it.
    /// </summary>
    [Serializable]
    public class FileExchangeMetadata
    {
        public FileExchangeMetadata()
        {
            LicenseKeys = new List<LicenseKey>();
        }

        public string FileExchangeToken { get; set; }
        public List<LicenseKey> LicenseKeys { get; set; }
    }
}

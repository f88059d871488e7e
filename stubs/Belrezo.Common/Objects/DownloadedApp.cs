// Stand-in for Belrezo.Common.Objects.DownloadedApp (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// An entry of the user's download history: the product and the version that was downloaded.
    /// </summary>
    [Serializable]
    public class DownloadedApp
    {
        public Product Product { get; set; }
        public ProductVersion ProductVersion { get; set; }

        public ulong ProductId
        {
            get { return Product == null ? 0 : Product.ProductId; }
        }
    }
}

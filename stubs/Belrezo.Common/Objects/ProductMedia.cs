// Stand-in for Belrezo.Common.Objects.ProductMedia (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class ProductMedia
    {
        public MediaType Type { get; set; }
        public string MediaURI { get; set; }
    }
}

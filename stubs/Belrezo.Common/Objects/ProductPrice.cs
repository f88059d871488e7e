// Stand-in for Belrezo.Common.Objects.ProductPrice (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// The price of a product (the type of Product.Price).
    /// </summary>
    [Serializable]
    public class ProductPrice
    {
        public decimal RetailPrice { get; set; }
    }
}

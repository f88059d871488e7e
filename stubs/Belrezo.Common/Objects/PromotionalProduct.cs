// Stand-in for Belrezo.Common.Objects.PromotionalProduct (maker's library, not served by any registry): only the members the client uses.
using System;
using Belrezo.Common.Collections;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// A product as placed in a promotion, with the promotion's own texts and link.
    /// </summary>
    [Serializable]
    public class PromotionalProduct : Product
    {
        public PromotionalProductType PromotionalProductTypeId { get; set; }
        public string PromotionTitle { get; set; }
        public string PromotionSubtitle { get; set; }
        public string ProductTitle { get; set; }
        public string ProductDescription { get; set; }
        public string URL { get; set; }
    }
}

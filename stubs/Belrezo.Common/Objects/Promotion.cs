// Stand-in for Belrezo.Common.Objects.Promotion (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;
using Belrezo.Common.Collections;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class Promotion
    {
        public Promotion()
        {
            ProductList = new List<PromotionalProduct>();
        }

        public int PromotionId { get; set; }
        public string PromotionTitle { get; set; }
        public PromotionType PromotionTypeId { get; set; }
        public List<PromotionalProduct> ProductList { get; set; }
    }
}

// Stand-in for Belrezo.Common.Search.PromotionParameter (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;
using Belrezo.Common.Collections;

namespace Belrezo.Common.Search
{
    [Serializable]
    public class PromotionParameter
    {
        public PromotionParameter()
        {
            PromoTypeList = new List<PromotionType>();
        }

        public List<PromotionType> PromoTypeList { get; set; }
        public uint CategoryId { get; set; }
        public int PageNumber { get; set; }
        public int RecordsPerPage { get; set; }
    }
}

// Stand-in for Belrezo.Common.Objects.Coupon (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class Coupon
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string RedemptionCode { get; set; }
    }
}

// Stand-in for Belrezo.Common.Objects.PurchaseRequest (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class PurchaseRequest
    {
        public PurchaseRequest()
        {
            RequestedProducts = new List<ProductPurchaseRequest>();
            RequestedGifts = new List<Gift>();
            Coupons = new List<Coupon>();
        }

        public List<ProductPurchaseRequest> RequestedProducts { get; set; }
        public List<Gift> RequestedGifts { get; set; }
        public List<Coupon> Coupons { get; set; }
        public Customer Customer { get; set; }
        public CreditCard Card { get; set; }
        public bool IsPrePurchase { get; set; }
    }
}

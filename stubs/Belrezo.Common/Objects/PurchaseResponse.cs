// Stand-in for Belrezo.Common.Objects.PurchaseResponse (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class PurchaseResponse
    {
        public PurchaseResponse()
        {
            UnavailableProducts = new List<Product>();
        }

        public string ConfirmationNumber { get; set; }
        public DateTime DatePurchased { get; set; }
        public decimal SubTotal { get; set; }
        public decimal NonTaxedTotal { get; set; }
        public decimal Tax { get; set; }
        public decimal Discount { get; set; }
        public decimal Total { get; set; }
        public decimal CreditBeforePurchase { get; set; }
        public decimal CreditApplied { get; set; }
        public decimal AmountCharged { get; set; }
        public List<Product> UnavailableProducts { get; set; }
    }
}

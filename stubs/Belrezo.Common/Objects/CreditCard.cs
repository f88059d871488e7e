// Stand-in for Belrezo.Common.Objects.CreditCard (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class CreditCard
    {
        public string MerchantCardId { get; set; }
        public string CardName { get; set; }
        public string CardType { get; set; }
        public string CardNumber { get; set; }
        public string CardExpirationMonth { get; set; }
        public string CardExpirationYear { get; set; }
        public string CVV { get; set; }
        public string Address { get; set; }
        public string Zip { get; set; }
    }
}

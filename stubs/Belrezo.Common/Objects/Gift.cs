// Stand-in for Belrezo.Common.Objects.Gift (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// Products bought for another user, addressed by e-mail.
    /// </summary>
    [Serializable]
    public class Gift
    {
        public Gift()
        {
            GiftItems = new List<ProductPurchaseRequest>();
        }

        public Guid GiftId { get; set; }
        public string GiftEmail { get; set; }
        public string GiftMessage { get; set; }
        public string GiftCode { get; set; }
        public List<ProductPurchaseRequest> GiftItems { get; set; }

        /// <summary>
        /// Copies another gift into this one. The item list is a new list holding the same items.
        /// </summary>
        public void SetData(Gift other)
        {
            if (other == null)
            {
                return;
            }

            GiftId = other.GiftId;
            GiftEmail = other.GiftEmail;
            GiftMessage = other.GiftMessage;
            GiftCode = other.GiftCode;
            GiftItems = other.GiftItems == null
                ? new List<ProductPurchaseRequest>()
                : new List<ProductPurchaseRequest>(other.GiftItems);
        }
    }
}

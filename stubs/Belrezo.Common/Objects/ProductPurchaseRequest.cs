// Stand-in for Belrezo.Common.Objects.ProductPurchaseRequest (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// A product in the cart or in a purchase: the product data plus the quantity, the gift
    /// amount (gift cards) and the computer it is bought for.
    /// </summary>
    [Serializable]
    public class ProductPurchaseRequest : Product
    {
        public ProductPurchaseRequest()
        {
            Quantity = 1;
        }

        public ProductPurchaseRequest(Product product, Guid machineId)
            : this()
        {
            CopyProductFields(product, true, true, true);

            ProductPurchaseRequest request = product as ProductPurchaseRequest;
            if (request != null)
            {
                GiftAmount = request.GiftAmount;
                Quantity = request.Quantity;
            }

            ForMachineId = machineId;
        }

        public Guid ForMachineId { get; set; }
        public double? GiftAmount { get; set; }
        public int Quantity { get; set; }

        /// <summary>
        /// Fills this item (which may hold no more than ids, amount and quantity) with the data of
        /// the catalogue product. Quantity, gift amount and machine stay as they are.
        /// </summary>
        public void SetData(Product product, bool copyVersions, bool copyPrice, bool copyMedia)
        {
            CopyProductFields(product, copyVersions, copyPrice, copyMedia);
        }
    }
}

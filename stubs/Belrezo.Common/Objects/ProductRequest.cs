// Stand-in for Belrezo.Common.Objects.ProductRequest (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// Names one version of a product for a download or update request, for a given computer.
    /// </summary>
    [Serializable]
    public class ProductRequest
    {
        public ProductRequest()
        {
        }

        public ProductRequest(ulong productId, ulong productVersionId, Guid machineId)
        {
            ProductId = productId;
            ProductVersionId = productVersionId;
            MachineId = machineId;
        }

        public ulong ProductId { get; set; }
        public ulong ProductVersionId { get; set; }
        public Guid MachineId { get; set; }
    }
}

// Stand-in for Belrezo.Common.Objects.ProductReview (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class ProductReview
    {
        public ulong ProductReviewId { get; set; }
        public ulong ProductId { get; set; }
        public string UserName { get; set; }
        public bool UserIsOwner { get; set; }
        public uint Rating { get; set; }
        public string ReviewText { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateLastModified { get; set; }
    }
}

// Stand-in for Belrezo.Common.Search.ProductUpdateParameter (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;
using Belrezo.Common.Objects;

namespace Belrezo.Common.Search
{
    /// <summary>
    /// Asks the store which of the given installed versions have updates.
    /// </summary>
    [Serializable]
    public class ProductUpdateParameter
    {
        public ProductUpdateParameter()
        {
            RequestedUpdates = new List<ProductRequest>();
            Sort = new List<ProductSort>();
        }

        public List<ProductRequest> RequestedUpdates { get; set; }
        public UpdateType UpdateType { get; set; }
        public string FilterName { get; set; }
        public List<ProductSort> Sort { get; set; }
        public int PageNumber { get; set; }
        public int RecordsPerPage { get; set; }
    }
}

// Stand-in for Belrezo.Common.Search.ProductParameter (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;

namespace Belrezo.Common.Search
{
    /// <summary>
    /// Filter, sort and paging for store product searches. The hardware filters take the
    /// computer's values, so only products that run on it are returned.
    /// </summary>
    [Serializable]
    public class ProductParameter
    {
        public ProductParameter()
        {
            FilterProducts = new List<ulong>();
            FilterCategory = new List<uint>();
            Sort = new List<ProductSort>();
        }

        public string FilterName { get; set; }
        public List<ulong> FilterProducts { get; set; }
        public List<uint> FilterCategory { get; set; }
        public int? FilterOwnerTeam { get; set; }
        public int? FilterPromotionGroupId { get; set; }
        public bool? FilterPaidContentOnly { get; set; }

        public ulong FilterCPUSpeed { get; set; }
        public ulong FilterRAM { get; set; }
        public ulong FilterVideoCardMemory { get; set; }
        public ulong FilterMinDiskSpace { get; set; }
        public ulong FilterMinHorizontalScreenRes { get; set; }
        public ulong FilterMinVerticalScreenRes { get; set; }

        public List<ProductSort> Sort { get; set; }
        public int PageNumber { get; set; }
        public int RecordsPerPage { get; set; }

        /// <summary>
        /// The text shown for a sort order in the sort boxes.
        /// </summary>
        public static string GetProductSortName(ProductSort sort)
        {
            switch (sort)
            {
                case ProductSort.RelevanceAscending:
                    return "Relevance";
                case ProductSort.Popular:
                    return "Most Popular";
                case ProductSort.DateReleased:
                    return "Release Date";
                case ProductSort.DateModified:
                    return "Recently Updated";
                default:
                    return sort.ToString();
            }
        }
    }
}

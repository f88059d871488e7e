// Stand-in for Belrezo.Common.Search.ProductSort (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Search
{
    /// <summary>
    /// Sort orders for store product lists. Every value is offered in the sort boxes, in this
    /// order.
    /// </summary>
    public enum ProductSort
    {
        RelevanceAscending = 0,
        Popular = 1,
        DateReleased = 2,
        DateModified = 3
    }
}

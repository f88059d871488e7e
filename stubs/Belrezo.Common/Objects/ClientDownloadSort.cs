// Stand-in for Belrezo.Common.Objects.ClientDownloadSort (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Objects
{
    /// <summary>
    /// Sort orders for the local app lists. Every value is offered in the sort box, in this order.
    /// </summary>
    public enum ClientDownloadSort
    {
        ProductName = 0,
        Category = 1,
        LastPurchased = 2,
        LastLaunched = 3,
        DateLastUsed = 4,
        DateInstalled = 5,
        AddedToFolder = 6
    }
}

// Stand-in for Belrezo.Common.Collections.ProductType (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Collections
{
    public enum ProductType
    {
        General = 0,
        Application = 1,
        Movie = 2,
        Music = 3,
        GiftCard = 4,
        UpdatedVersion = 5
    }
}

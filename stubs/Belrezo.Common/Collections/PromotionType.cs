// Stand-in for Belrezo.Common.Collections.PromotionType (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Collections
{
    public enum PromotionType
    {
        Featured = 0,
        Promotion = 1,
        Community = 2,
        Advertising = 3,
        NewsBlip = 4,
        LargeView = 5,
        SmallView = 6,
        AppIcons = 7
    }
}

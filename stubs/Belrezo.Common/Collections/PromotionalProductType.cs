// Stand-in for Belrezo.Common.Collections.PromotionalProductType (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Collections
{
    public enum PromotionalProductType
    {
        ProductPage = 0,
        ExternalUrl = 1,
        // The same kind of link under the name one caller uses.
        WebURL = ExternalUrl,
        ScoutVideo = 2
    }
}

// Stand-in for Belrezo.Common.Collections.ESRBRatings (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Collections
{
    public enum ESRBRatings
    {
        Unspecified = 0,
        Mature = 1,
        AdultsOnly = 2
    }
}

// Stand-in for Belrezo.Common.Search.UpdateType (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Search
{
    public enum UpdateType
    {
        All = 0,
        Upgrades = 1
    }
}

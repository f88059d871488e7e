// Stand-in for Belrezo.Common.Collections.AccountStatus (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Collections
{
    public enum AccountStatus
    {
        // 0 is left for an account in good standing, so a fresh ClientUser is not NewInactive.
        NewInactive = 1
    }
}

// Stand-in for Belrezo.Common.Objects.LicenseMode (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Objects
{
    public enum LicenseMode
    {
        None = 0,
        // One license per computer; the client uses both names for it.
        Machine = 1,
        PerComputer = Machine
    }
}

// Stand-in for Belrezo.Common.Objects.DevelopmentStage (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Objects
{
    public enum DevelopmentStage
    {
        Stable = 0,
        Preview = 1
    }
}

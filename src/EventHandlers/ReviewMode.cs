/*
 * Whether a review is being created or edited, stored as a short.
 */
namespace Belrezo.AvenueClient.EventHandlers
{
    public enum ReviewMode : short
    {
        Create = 1,
        Edit = 2
    }
}

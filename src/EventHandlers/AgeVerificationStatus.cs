/*
 * Result of age verification: success, failure or cancellation.
 */
namespace Belrezo.AvenueClient.EventHandlers
{
    public enum AgeVerificationStatus
    {
        Success,
        Failed,
        Cancelled
    }
}

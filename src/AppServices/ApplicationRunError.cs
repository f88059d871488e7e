/*
 * Outcomes of trying to run an installed app: success or not found.
 */
namespace Belrezo.AvenueClient.AppServices
{
    public enum ApplicationRunError
    {
        Success,
        AppNotFound
    }
}

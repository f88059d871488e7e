// Stand-in for Twitterizer's RequestResult (third-party library, not served by any registry):
// Success, which the client checks, and the failure the stand-in reports.

namespace Twitterizer
{
    /// <summary>
    /// How a Twitter call ended.
    /// </summary>
    public enum RequestResult
    {
        Success,
        ConnectionFailure
    }
}

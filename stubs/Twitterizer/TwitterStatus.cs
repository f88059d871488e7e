// Stand-in for Twitterizer's TwitterStatus (third-party library, not served by any registry):
// only the members the client uses. It reaches no network: Update posts nothing and reports
// RequestResult.ConnectionFailure.

namespace Twitterizer
{
    /// <summary>
    /// A Twitter status (tweet).
    /// </summary>
    public class TwitterStatus
    {
        /// <summary>
        /// Posts nothing; the response's Result is RequestResult.ConnectionFailure and its
        /// ResponseObject is null.
        /// </summary>
        public static TwitterResponse<TwitterStatus> Update(OAuthTokens tokens, string text)
        {
            return new TwitterResponse<TwitterStatus>
            {
                Result = RequestResult.ConnectionFailure
            };
        }
    }
}

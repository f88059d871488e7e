// Stand-in for Twitterizer's OAuthUtility (third-party library, not served by any registry): only
// the members the client uses. It reaches no network, so no OAuth token can be obtained: both
// methods throw, which the client's callers catch and treat as a failed sign-in.
using System;

namespace Twitterizer
{
    /// <summary>
    /// Twitter OAuth token requests.
    /// </summary>
    public static class OAuthUtility
    {
        /// <summary>
        /// Always throws: a request token can only come from Twitter, which this stand-in does not
        /// contact.
        /// </summary>
        public static OAuthTokenResponse GetRequestToken(string consumerKey, string consumerSecret, string callbackAddress)
        {
            throw new InvalidOperationException("Twitter sign-in is not available: the Twitterizer stand-in reaches no network.");
        }

        /// <summary>
        /// Always throws: an access token can only come from Twitter, which this stand-in does not
        /// contact.
        /// </summary>
        public static OAuthTokenResponse GetAccessToken(string consumerKey, string consumerSecret, string requestToken, string verifier)
        {
            throw new InvalidOperationException("Twitter sign-in is not available: the Twitterizer stand-in reaches no network.");
        }
    }
}

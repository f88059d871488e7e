// Stand-in for Twitterizer's OAuthTokens (third-party library, not served by any registry): only
// the members the client uses.

namespace Twitterizer
{
    /// <summary>
    /// The consumer and access tokens that authorize a Twitter call.
    /// </summary>
    public class OAuthTokens
    {
        public string AccessToken { get; set; }

        public string AccessTokenSecret { get; set; }

        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }
    }
}

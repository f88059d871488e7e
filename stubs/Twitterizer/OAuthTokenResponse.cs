// Stand-in for Twitterizer's OAuthTokenResponse (third-party library, not served by any
// registry): only the members the client uses.

namespace Twitterizer
{
    /// <summary>
    /// A token pair returned by an OAuth token request.
    /// </summary>
    public class OAuthTokenResponse
    {
        public string Token { get; set; }

        public string TokenSecret { get; set; }
    }
}

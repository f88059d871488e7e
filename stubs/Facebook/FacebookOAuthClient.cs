// Stand-in for the Facebook C# SDK's FacebookOAuthClient (third-party library, not served by any
// registry): only the members the client uses. It only builds a URL and reaches no network.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook
{
    /// <summary>
    /// Builds Facebook OAuth URLs.
    /// </summary>
    public class FacebookOAuthClient
    {
        /// <summary>
        /// Returns https://www.facebook.com/logout.php with the given parameters (for example
        /// "next") as its query.
        /// </summary>
        public Uri GetLogoutUrl(IDictionary<string, object> parameters)
        {
            var builder = new UriBuilder("https://www.facebook.com/logout.php");
            if (parameters != null && parameters.Count > 0)
            {
                builder.Query = string.Join("&", parameters.Select(p =>
                    Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value) ?? string.Empty)));
            }

            return builder.Uri;
        }
    }
}

// Stand-in for the Facebook C# SDK's FacebookOAuthResult (third-party library, not served by any
// registry): only the members the client uses. It parses the OAuth redirect URL it is given and
// reaches no network.
using System;
using System.Collections.Generic;

namespace Facebook
{
    /// <summary>
    /// The outcome of a Facebook OAuth redirect, read from the URL's fragment and query.
    /// </summary>
    public sealed class FacebookOAuthResult
    {
        private FacebookOAuthResult(IDictionary<string, string> values)
        {
            string value;
            AccessToken = values.TryGetValue("access_token", out value) ? value : null;
            ErrorReason = values.TryGetValue("error_reason", out value) ? value : null;
            ErrorDescription = values.TryGetValue("error_description", out value) ? value : null;
            IsSuccess = !values.ContainsKey("error");
        }

        /// <summary>True when the redirect carries no "error" parameter.</summary>
        public bool IsSuccess { get; }

        /// <summary>The "access_token" parameter, or null.</summary>
        public string AccessToken { get; }

        /// <summary>The "error_description" parameter, or null.</summary>
        public string ErrorDescription { get; }

        /// <summary>The "error_reason" parameter, or null.</summary>
        public string ErrorReason { get; }

        /// <summary>
        /// Returns true when the URL is an OAuth redirect, that is when its fragment or query
        /// holds an access_token, a code or an error. Fragment values win over query values.
        /// </summary>
        public static bool TryParse(string url, out FacebookOAuthResult result)
        {
            result = null;
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return false;
            }

            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            AddParameters(values, uri.Fragment);
            AddParameters(values, uri.Query);
            if (!values.ContainsKey("access_token") && !values.ContainsKey("code") && !values.ContainsKey("error"))
            {
                return false;
            }

            result = new FacebookOAuthResult(values);
            return true;
        }

        private static void AddParameters(IDictionary<string, string> values, string part)
        {
            if (string.IsNullOrEmpty(part))
            {
                return;
            }

            foreach (string pair in part.TrimStart('#', '?').Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }

                int equals = pair.IndexOf('=');
                string name = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                string value = equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
                if (!values.ContainsKey(name))
                {
                    values[name] = value;
                }
            }
        }
    }
}

// Stand-in for the Facebook C# SDK's FacebookClient (third-party library, not served by any
// registry): only the members the client uses. It reaches no network: Get returns an empty
// profile and Post posts nothing.
using System;
using System.Collections.Generic;

namespace Facebook
{
    /// <summary>
    /// Graph API client for one access token. Nothing is sent anywhere.
    /// </summary>
    public class FacebookClient
    {
        public FacebookClient(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; }

        /// <summary>
        /// Returns an empty Graph object: a dictionary whose "name" is an empty string.
        /// </summary>
        public object Get(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            return new Dictionary<string, object> { { "name", string.Empty } };
        }

        /// <summary>
        /// Posts nothing and returns an empty Graph object.
        /// </summary>
        public object Post(string path, IDictionary<string, object> parameters)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            return new Dictionary<string, object>();
        }
    }
}

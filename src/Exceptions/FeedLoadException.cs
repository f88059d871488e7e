using System;

namespace Belrezo.AvenueClient.Exceptions
{
    /// <summary>
    /// Exception thrown when there is an error loading information available via a feed
    /// </summary>
    public class FeedLoadException : Exception
    {
        /// <summary>
        /// Null unless the three-argument constructor was used, because the other two constructors
        /// never set it.
        /// </summary>
        public string Url { get; private set; }

        public FeedLoadException(string message)
            : base(message)
        {

        }
        public FeedLoadException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        public FeedLoadException(string message, string url, Exception innerException)
            : base(message, innerException)
        {
            Url = url;
        }
    }
}

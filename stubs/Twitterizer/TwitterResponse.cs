// Stand-in for Twitterizer's TwitterResponse<T> (third-party library, not served by any
// registry): only the members the client uses.

namespace Twitterizer
{
    /// <summary>
    /// The result of a Twitter call.
    /// </summary>
    public class TwitterResponse<T>
        where T : class
    {
        public RequestResult Result { get; set; }

        public T ResponseObject { get; set; }
    }
}

// Stand-in for Belrezo.Util.Helpers.BitlyAPI (maker's library, not served by any registry): only the members the client uses.
namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// URL shortener. The shortening service is an outside web service that this stand-in does
    /// not call, so the long URL is handed back unchanged (it works the same as a link).
    /// </summary>
    public static class BitlyAPI
    {
        public static string ShortenUrl(string longUrl)
        {
            return longUrl;
        }
    }
}

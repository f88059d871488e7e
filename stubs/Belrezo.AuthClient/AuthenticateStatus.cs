// Stands in for the store client library's sign-in result enumeration.
namespace Belrezo.AuthClient
{
    /// <summary>
    /// Result of <see cref="AuthClientProxy.Authenticate"/>. The program's screens use different
    /// names for the same answer, so those names share one value.
    /// </summary>
    public enum AuthenticateStatus
    {
        Success = 0,
        SUCCESS = Success,
        AUTHENTICATED = Success,

        Failed = 1,
        NoConnection = Failed,
        ERROR_INTERNAL = Failed,

        BadLoginInfo = 2,
        BadCredentials = BadLoginInfo,
        INVALID_CREDENTIALS = BadLoginInfo,
        ERROR_AUTHENTICATE = BadLoginInfo,

        UNKNOWN_USER = 3
    }
}

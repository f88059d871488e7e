// Stand-in for Belrezo.Common.Objects.UserModifyStatus (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Objects
{
    /// <summary>
    /// Result of creating or updating a user. The registration and first-login forms name the
    /// same results differently; those names share a value.
    /// </summary>
    public enum UserModifyStatus
    {
        GeneralError = 0,

        SUCCESS = 1,
        Created = SUCCESS,

        EMAIL_EXISTS = 2,
        USER_ALREADY_EXISTED = EMAIL_EXISTS,

        EMAIL_INVALID = 3,
        INVALID_EMAIL = EMAIL_INVALID,

        PASSWORD_INVALID = 4,
        INVALID_PASSWORD = PASSWORD_INVALID,

        USERNAME_INVALID = 5,
        INVALID_USERNAME = USERNAME_INVALID,

        POST_DATA_INCOMPLETE = 6,
        REQUIRED_FIELD_MISSING = 7,
        INVALID_ZIP = 8,
        INVALID_PREFERENCE = 9
    }
}

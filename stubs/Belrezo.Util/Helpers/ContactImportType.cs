// Stand-in for Belrezo.Util.Helpers.ContactImportType (maker's library, not served by any registry): only the members the client uses.
namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// Source of imported contacts. The client creates credentials with the CONTACTS_* names and
    /// switches on the short names, so each pair shares one value.
    /// </summary>
    public enum ContactImportType
    {
        Facebook = 1,
        Google = 2,
        LinkedIn = 3,
        Outlook = 4,
        Twitter = 5,
        Manual = 6,

        CONTACTS_FACEBOOK = Facebook,
        CONTACTS_GMAIL = Google,
        CONTACTS_LINKEDIN = LinkedIn,
        CONTACTS_OUTLOOK = Outlook,
        CONTACTS_TWITTER = Twitter,
        CONTACTS_MANUAL = Manual
    }
}

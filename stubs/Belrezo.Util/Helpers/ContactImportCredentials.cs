// Stand-in for Belrezo.Util.Helpers.ContactImportCredentials (maker's library, not served by any registry): only the members the client uses.
using System.Collections.Generic;

namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// What one contact import needs: the source, its sign-in values, and for a manual import the
    /// contacts themselves.
    /// </summary>
    public class ContactImportCredentials
    {
        public ContactImportCredentials(ContactImportType importType, string userName, string password, List<ImportedContact> contacts)
        {
            ImportType = importType;
            UserName = userName;
            Password = password;
            Contacts = contacts;
        }

        public ContactImportType ImportType { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        public List<ImportedContact> Contacts { get; private set; }
    }
}

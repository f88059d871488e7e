using System.Collections.Generic;
using System.Linq;

using Belrezo.AuthClient;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Controls.Invite;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;
using Xunit;
using static Belrezo.AvenueClient.Tests.ServiceSupport;

namespace Belrezo.AvenueClient.Tests
{
    /// <summary>
    /// Account and home jobs below the user interface, against the stand-in store.
    /// </summary>
    public class AccountJobTests
    {
        [Fact]
        public void Invite_imports_contacts_by_the_credentials_pages_names_and_sends_them_only_when_signed_in()
        {
            // The credentials page names its sources CONTACTS_*; the worker switches on the short names.
            var gmail = new ContactImportWorker(new ContactImportCredentials(ContactImportType.CONTACTS_GMAIL, "me@example.org", "pw", null));
            gmail.DoWork();
            Assert.False(gmail.Successful);
            Assert.Equal("Failed to import contacts from: Google", gmail.ErrorMessage);

            var typed = new List<ImportedContact> { new ImportedContact { FirstName = "Bo", LastName = "Ng", Email = "bo@example.org" } };
            var manual = new ContactImportWorker(new ContactImportCredentials(ContactImportType.CONTACTS_MANUAL, null, null, typed));
            manual.DoWork();
            Assert.True(manual.Successful);

            // What the shell sends when the wizard finishes.
            List<UserReferral> referrals = manual.Contacts.Select(c => new UserReferral { Email = c.Email, FirstName = c.FirstName, LastName = c.LastName }).ToList();
            string err;
            Assert.False(AVClientManager.UserReferrals_Create(new AuthClientProxy(null), referrals, out err));
            Assert.NotEmpty(err);
            Assert.True(AVClientManager.UserReferrals_Create(SignedInProxy(), referrals, out err), err);
        }
    }
}

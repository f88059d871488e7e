// Stand-in for Belrezo.Util.Helpers.ImportUtils (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;
using Belrezo.Util.Logging;

namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// Contact import helpers. Mail and social sources are sign-in web services that this
    /// stand-in does not call: the Google import reports failure (null) and nothing is sent over
    /// the network. Outlook contacts are read from a locally installed Outlook when there is one.
    /// </summary>
    public class ImportUtils
    {
        private const int OutlookContactsFolder = 10;   // olFolderContacts
        private const int OutlookContactItemClass = 40; // olContact

        private volatile bool _cancelled;

        /// <summary>Twitter consumer key: none, as no sign-in service is reached.</summary>
        public static string TWITTER_CK
        {
            get { return string.Empty; }
        }

        /// <summary>Twitter consumer secret: none, as no sign-in service is reached.</summary>
        public static string TWITTER_CS
        {
            get { return string.Empty; }
        }

        /// <summary>Text put in front of the referral link in a wall post.</summary>
        public static string FACEBOOK_STRING
        {
            get { return "I just joined an app store for my PC. Sign up here: "; }
        }

        /// <summary>
        /// Stops an import that is running; the import then returns no contacts.
        /// </summary>
        public void Cancel()
        {
            _cancelled = true;
        }

        /// <summary>
        /// No sign-in dialog address: no sign-in service is reached, so the client opens no popup.
        /// </summary>
        public Uri Facebook_GetLoginUrl()
        {
            return null;
        }

        /// <summary>
        /// The wall post itself is made by the client from the login popup's token, so nothing is
        /// left to do here.
        /// </summary>
        public void Facebook_PostToWall()
        {
        }

        /// <summary>
        /// Google contacts need a sign-in to Google's web service, which this stand-in does not
        /// call: returns null, which the client reports as a failed import.
        /// </summary>
        public List<ImportedContact> GetGoogleContacts(string userName, string password)
        {
            return null;
        }

        /// <summary>
        /// Reads the contacts with an e-mail address from the local Outlook's default contacts
        /// folder. Returns null when Outlook is not installed, cannot be reached, or the import
        /// was cancelled.
        /// </summary>
        public List<ImportedContact> GetOutlookContacts()
        {
            Type outlookType = null;
            try
            {
                outlookType = Type.GetTypeFromProgID("Outlook.Application");
            }
            catch (Exception)
            {
            }
            if (outlookType == null)
            {
                return null;
            }

            try
            {
                List<ImportedContact> contacts = new List<ImportedContact>();
                dynamic outlook = Activator.CreateInstance(outlookType);
                dynamic session = outlook.GetNamespace("MAPI");
                dynamic folder = session.GetDefaultFolder(OutlookContactsFolder);
                dynamic items = folder.Items;
                int count = items.Count;
                for (int i = 1; i <= count; i++)
                {
                    if (_cancelled)
                    {
                        return null;
                    }
                    dynamic item = items[i];
                    if ((int)item.Class != OutlookContactItemClass)
                    {
                        continue;
                    }
                    AddOutlookAddress(contacts, item, (string)item.Email1Address);
                    AddOutlookAddress(contacts, item, (string)item.Email2Address);
                    AddOutlookAddress(contacts, item, (string)item.Email3Address);
                }
                return _cancelled ? null : contacts;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "Unable to read the Outlook contacts.");
                return null;
            }
        }

        private static void AddOutlookAddress(List<ImportedContact> contacts, dynamic item, string email)
        {
            if (string.IsNullOrEmpty(email) || !ValidationUtils.ValidateEmail(email))
            {
                return;
            }
            ImportedContact contact = new ImportedContact();
            contact.Email = email.Trim();
            contact.FirstName = (string)item.FirstName;
            contact.LastName = (string)item.LastName;
            contact.FullName = (string)item.FullName;
            contacts.Add(contact);
        }
    }
}

/*
 * Wizard page that collects credentials for the contact-import sources chosen in ImportSelection,
 * plus a list of contacts typed in by hand. A section is shown for each selected source. Each text
 * or password edit raises UserInputHandler with the current validity so the host can enable
 * navigation. On gaining focus the page clears the shared credential list and, if Twitter is
 * selected, gets an OAuth request token and opens the authorize page in a browser. On losing focus
 * it refills the caller-owned _creds list, clears the password boxes and kills that browser if it
 * is still running, so GotWizardFocus must run first for the Twitter token to exist.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Belrezo.AvenueClient.Base;
using System.Collections.ObjectModel;
using Belrezo.Common.Collections;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;
using Twitterizer;
using System.Diagnostics;

namespace Belrezo.AvenueClient.Controls.Invite
{
    /// <summary>
    /// Interaction logic for inviteusercredentials.xaml
    /// </summary>
    public partial class InviteUserCredentials : AVPageBase
    {       
        public delegate void UserInputEventHandler(object sender, UserInputCredsEventArgs e);
        public event UserInputEventHandler UserInputHandler;
        protected virtual void OnUserInput(UserInputCredsEventArgs e)
        {
            if (UserInputHandler != null)
                UserInputHandler(this, e);
        }
        /// <summary>
        /// Request token from the last successful GetTwitterLoginUrl call; a failed call leaves the
        /// previous value, or null if none succeeded.
        /// </summary>
        protected string _twitterToken;
        /// <summary>
        /// Browser opened on the authorize URL; killed in LostWizardFocus if still running.
        /// </summary>
        protected Process _twitterBrowser;

        

        /// <summary>
        /// Bound to icEmails; the constructor seeds one blank row so a manual-entry row is visible
        /// from the start.
        /// </summary>
        private ObservableCollection<ManualEmailAddresses> Emails
        { get; set; }
        ObservableCollection<ImportedContact> _contacts;
        ImportSelection _selection;

        /// <summary>
        /// Owned by the caller; this page only clears and refills it, which is how the results
        /// reach later wizard steps.
        /// </summary>
        List<ContactImportCredentials> _creds;
        public InviteUserCredentials(ObservableCollection<ImportedContact> contacts, ImportSelection selection, List<ContactImportCredentials> creds)
        {
            InitializeComponent();
            _twitterToken = null;
            _contacts = contacts;
            _selection = selection;
            _creds = creds;
            Emails = new ObservableCollection<ManualEmailAddresses>();
            Emails.Add(new ManualEmailAddresses());

            icEmails.ItemsSource = Emails;
            SetOptionVisibility();
        }

        public void SetOptionVisibility()
        {
            if (_selection.ImportFacebook)
                this.gdFacebook.Visibility = System.Windows.Visibility.Visible;
            else
                this.gdFacebook.Visibility = System.Windows.Visibility.Collapsed;

            if (_selection.ImportGmail)
                this.gdGmail.Visibility = System.Windows.Visibility.Visible;
            else
                this.gdGmail.Visibility = System.Windows.Visibility.Collapsed;

            if (_selection.ImportTwitter)
                this.gdTwitter.Visibility = System.Windows.Visibility.Visible;
            else
                this.gdTwitter.Visibility = System.Windows.Visibility.Collapsed;

            if (_selection.ImportLinkedin)
                this.gdLinkedin.Visibility = System.Windows.Visibility.Visible;
            else
                this.gdLinkedin.Visibility = System.Windows.Visibility.Collapsed;

            if (_selection.ImportOutlook)
                this.gdOutlook.Visibility = System.Windows.Visibility.Visible;
            else
                this.gdOutlook.Visibility = System.Windows.Visibility.Collapsed;

            if (_selection.ImportEmailManually)
                this.gdManual.Visibility = System.Windows.Visibility.Visible;
            else
                this.gdManual.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Only Gmail (email and password), Twitter (password box only) and LinkedIn (email and
        /// password) are checked; Facebook, Outlook and manual rows always pass. Example: Gmail
        /// selected with an email but an empty password gives false.
        /// </summary>
        public bool IsValid()
        {
            if (_selection.ImportGmail)
            {
                if (String.IsNullOrEmpty(this.tbGmailEmail.Text))
                    return false;
                else if (String.IsNullOrEmpty(this.pbGmailPassword.Password))
                    return false;
            }
            if (_selection.ImportTwitter)
            {
                if (String.IsNullOrEmpty(this.pbTwitterPassword.Password))
                    return false;
            }
            if (_selection.ImportLinkedin)
            {
                if (String.IsNullOrEmpty(this.tbLinkedinEmail.Text))
                    return false;
                else if (String.IsNullOrEmpty(this.pbLinkedinPassword.Password))
                    return false;
            }
            return true;
        }

        public override void GotWizardFocus()
        {
            // Clearing here means re-entering the page never shows stale entries; LostWizardFocus
            // rebuilds the list from scratch.
            _creds.Clear();
            SetOptionVisibility();
            if (_selection.ImportTwitter)
            {
                // A new request token is fetched on each entry, replacing _twitterToken.
                string url = GetTwitterLoginUrl();
                if (url != null)
                    _twitterBrowser = Process.Start(url);
            }
            // Only when Outlook and/or Facebook are selected and none of the sources with input
            // fields, the page has nothing to fill in and reports itself valid at once; manual
            // entry is not part of this test.
            if ( (_selection.ImportOutlook || _selection.ImportFacebook) && (!_selection.ImportGmail && !_selection.ImportTwitter && !_selection.ImportLinkedin))
                OnUserInput(new UserInputCredsEventArgs(true));
        }

        protected string GetTwitterLoginUrl()
        {
            try
            {
                // The callback "oob" asks for out-of-band OAuth verification instead of a
                // redirect. Any exception returns null, so no browser is started and _twitterToken
                // keeps its previous value.
                OAuthTokenResponse response = OAuthUtility.GetRequestToken(ImportUtils.TWITTER_CK, ImportUtils.TWITTER_CS, "oob");
                _twitterToken = response.Token;
                string url = "http://twitter.com/oauth/authorize?oauth_token=" + response.Token;
                return url;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public override void LostWizardFocus()
        {
            // Entries are added in the order Facebook, Gmail, LinkedIn, Twitter, Outlook, manual.
            // Gmail, LinkedIn and Twitter are added when their fields are non-empty, not by their
            // selection flags.
            _creds.Clear();

            //facebook
            if (_selection.ImportFacebook)
            {
                _creds.Add(new ContactImportCredentials(ContactImportType.CONTACTS_FACEBOOK, null, null, null));
            }

            //gmail
            if (!String.IsNullOrEmpty(this.tbGmailEmail.Text) && !String.IsNullOrEmpty(this.pbGmailPassword.Password))
            {
                _creds.Add(new ContactImportCredentials(ContactImportType.CONTACTS_GMAIL, this.tbGmailEmail.Text, this.pbGmailPassword.Password, null));
            }

            //linkedin
            if (!String.IsNullOrEmpty(this.tbLinkedinEmail.Text) && !String.IsNullOrEmpty(this.pbLinkedinPassword.Password))
            {
                _creds.Add(new ContactImportCredentials(ContactImportType.CONTACTS_LINKEDIN, this.tbLinkedinEmail.Text, this.pbLinkedinPassword.Password, null));
            }

            //twitter
            //since twitter uses oauth authorized tokens, we need to grab those before destroying this window
            if (!String.IsNullOrEmpty(this.pbTwitterPassword.Password))
            {
                _creds.Add(new ContactImportCredentials(ContactImportType.CONTACTS_TWITTER, _twitterToken, this.pbTwitterPassword.Password, null));
            }

            //outlook
            if (_selection.ImportOutlook)
            {
                _creds.Add(new ContactImportCredentials(ContactImportType.CONTACTS_OUTLOOK, null, null, null));
            }

            //clear credentials
            this.pbGmailPassword.Clear();
            // The password values have already been copied into _creds above; clearing them first
            // would store empty strings.
            this.pbLinkedinPassword.Clear();
            this.pbTwitterPassword.Clear();
            

            //close the twitter authorization window if necessary
            if (_twitterBrowser != null && !_twitterBrowser.HasExited)
            {
                // Process.Start can return null when the URL is handed to an already-running
                // program, which the null check above covers.
                _twitterBrowser.Kill();
            }
            //manual contact emails
            if (_selection.ImportEmailManually)
            {
                // Every row is converted, including blank ones. FullName joins with a space, so
                // "Ann" and "Lee" give "Ann Lee", and an empty last name leaves a trailing space.
                List<ImportedContact> cons = new List<ImportedContact>();
                foreach (ManualEmailAddresses em in Emails)
                {
                    ImportedContact ic = new ImportedContact();
                    ic.Email = em.Email;
                    ic.FirstName = em.FirstName;
                    ic.LastName = em.LastName;
                    ic.FullName = em.FirstName + " " + em.LastName;
                    cons.Add(ic);
                }
                _creds.Add(new ContactImportCredentials(ContactImportType.CONTACTS_MANUAL, null, null, cons));
            }
        }
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // Re-runs the full IsValid check on every keystroke rather than tracking the field
            // that changed.
            OnUserInput(new UserInputCredsEventArgs(IsValid()));
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            OnUserInput(new UserInputCredsEventArgs(IsValid()));
        }

        public override bool WizardPageValid()
        {
            return IsValid();
        }

        private void btnAddEmail_Click(object sender, RoutedEventArgs e)
        {
            if (this.Emails != null)
                this.Emails.Add(new ManualEmailAddresses());
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Emails != null)
                this.Emails.Remove((sender as Button).DataContext as ManualEmailAddresses);
        }
    }

    public class UserInputCredsEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the page's current IsValid result to UserInputHandler subscribers.
        /// </summary>
        public bool IsValid;
        public UserInputCredsEventArgs(bool isValid)
        {
            IsValid = isValid;
        }
    }
    public class ManualEmailAddresses
    {
        public string FirstName
        {
            get;
            set;
        }
        public string LastName
        {
            get;
            set;
        }
        public string Email
        {
            get;
            set;
        }

        /// <summary>
        /// Starts every field as empty rather than null, so bound text boxes and the FullName
        /// concatenation in LostWizardFocus never see null.
        /// </summary>
        public ManualEmailAddresses()
        {
            this.FirstName = string.Empty;
            this.LastName = string.Empty;
            this.Email = string.Empty;
        }
    }
}

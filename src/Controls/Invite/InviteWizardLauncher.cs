/*
 * Builds a five-page invite wizard on the AVWizardLauncher base. It passes the same contacts
 * collection, import selection and credentials list to the pages, so input entered on one page is
 * seen by the later ones. It also forwards the welcome, credentials and processing pages' events
 * as its own, with itself as sender.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using Belrezo.AvenueClient.Base;
using Belrezo.Util.Helpers;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Invite
{
    public class InviteWizardLauncher : AVWizardLauncher
    {
        public delegate void ImportSelectionEventHandler(object sender, EventArgs e);
        public delegate void UserCredentialInputEventHandler(object sender, UserInputCredsEventArgs e);
        public delegate void UserContactsLoadedEventHandler(object sender, EventArgs e);

        public event ImportSelectionEventHandler ImportSelectionChanged;
        public event UserCredentialInputEventHandler UserCredChanged;
        public event UserContactsLoadedEventHandler ContactsLoadedHandler;

        private ObservableCollection<ImportedContact> _contacts;
        private ImportSelection _import;

        /// <summary>
        /// Created empty here and handed to the credentials and processing pages, so credentials
        /// collected on one page are available to the other.
        /// </summary>
        private List<ContactImportCredentials> _creds;

        /// <summary>
        /// The sender argument is ignored; subscribers receive the launcher, not the page that
        /// raised the event.
        /// </summary>
        protected virtual void OnImportSelectionChanged(object sender, EventArgs e)
        {
            if (ImportSelectionChanged != null)
                ImportSelectionChanged(this, e);
        }

        protected virtual void OnUserCredChanged(object sender, UserInputCredsEventArgs e)
        {
            if (UserCredChanged != null)
                UserCredChanged(this, e);
        }

        protected virtual void OnContactsLoaded(object sender, EventArgs e)
        {
            if (ContactsLoadedHandler != null)
                ContactsLoadedHandler(this, e);
        }

        public InviteWizardLauncher(ObservableCollection<ImportedContact> contacts, ImportSelection i)
        {
            _contacts = contacts;
            _import = i;

            _creds = new List<ContactImportCredentials>();

            // Called in the constructor, so the pages and event hookups exist as soon as the
            // launcher is constructed.
            CreatePages();
        }

        /// <summary>
        /// Pages are added to WizardPages in this order: main, welcome, credentials, processing,
        /// final.
        /// </summary>
        protected void CreatePages()
        {
            InviteUsersMain firstPage = new InviteUsersMain();
            WizardPages.Add(firstPage);


            InviteUsersWelcome welcomePage = new InviteUsersWelcome(_contacts, _import);
            welcomePage.ImportSelectionChanged += new InviteUsersWelcome.ImportSelectionChangedEventHandler(welcomePage_ImportSelectionChanged);
            WizardPages.Add(welcomePage);

            InviteUserCredentials credsPage = new InviteUserCredentials(_contacts, _import, _creds);
            credsPage.UserInputHandler += new InviteUserCredentials.UserInputEventHandler(credsPage_UserInputHandler);
            WizardPages.Add(credsPage);

            InviteUserProcessing processingPage = new InviteUserProcessing(_contacts, _import, _creds);
            processingPage.ContactsLoadedEvent += new InviteUserProcessing.ContactsLoadedEventHandler(processingPage_ContactsLoadedEvent);
            WizardPages.Add(processingPage);

            InviteUsers lastPage = new InviteUsers(_contacts, _import);
            WizardPages.Add(lastPage);
        }

        private void processingPage_ContactsLoadedEvent(object sender, EventArgs e)
        {
            OnContactsLoaded(sender, e);
        }

        private void credsPage_UserInputHandler(object sender, UserInputCredsEventArgs e)
        {
            OnUserCredChanged(sender, e);
        }

        private void welcomePage_ImportSelectionChanged(object sender, EventArgs e)
        {
            OnImportSelectionChanged(sender, e);
        }
    }
}

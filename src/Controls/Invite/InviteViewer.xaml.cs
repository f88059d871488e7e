using System;
using System.Windows;
using System.Windows.Controls;
using Belrezo.AvenueClient.Base;
using System.Collections.Generic;
using Belrezo.Util.Helpers;
using System.Collections.ObjectModel;

namespace Belrezo.AvenueClient.Controls.Invite
{
    public partial class InviteViewer : AVPageBase
    {
        #region Events
        public delegate void RequestCloseEventHandler(object sender, InviteCloseEventArgs e);
        public event RequestCloseEventHandler RequestClose;

        public delegate void RequestCancelEventHandler(object sender, EventArgs e);
        public event RequestCancelEventHandler RequestCancel;
        #endregion


        #region Properties
        public InviteWizardLauncher Wizard { get { return _wizard; } }
        #endregion

        #region Variables
        protected InviteWizardLauncher _wizard;
        protected ObservableCollection<ImportedContact> _contacts;
        protected ImportSelection _importSelection;
        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        public InviteViewer()
        {
            InitializeComponent();

            // These are shared with the wizard. Its pages fill them, and this viewer reads them to
            // enable Next and when finishing.
            _contacts = new ObservableCollection<ImportedContact>();
            _importSelection = new ImportSelection();
            _wizard = new InviteWizardLauncher(_contacts, _importSelection);
            _wizard.ImportSelectionChanged += Wizard_ImportSelectionChanged;
            _wizard.UserCredChanged += Wizard_UserCredChanged;
            _wizard.ContactsLoadedHandler += Wizard_ContactsLoadedHandler;
            // The step list inside spWizardSteps binds against the wizard.
            spWizardSteps.DataContext = _wizard;
        }

        void Wizard_ContactsLoadedHandler(object sender, EventArgs e)
        {
            // Next is enabled once the wizard reports that contacts have loaded.
            BtnNext.IsEnabled = true;
        }

        /// <summary>
        /// catches the credentials changed event for the facebook/twitter/linked in signin.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Wizard_UserCredChanged(object sender, UserInputCredsEventArgs e)
        {
            //enable and disable based on valid state

            if (e.IsValid)
            {
                BtnNext.IsEnabled = true;
            }
            else
            {
                BtnNext.IsEnabled = false;
            }
        }

        /// <summary>
        /// invoked when the invite selection changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Wizard_ImportSelectionChanged(object sender, EventArgs e)
        {
            // Next is enabled once at least one import source is chosen, and disabled when none
            // is.
            if (_importSelection.ImportFacebook ||
                _importSelection.ImportGmail ||
                _importSelection.ImportLinkedin ||
                _importSelection.ImportOutlook ||
                _importSelection.ImportTwitter ||
                _importSelection.ImportEmailManually)
            {
                BtnNext.IsEnabled = true;
            }
            else
            {
                BtnNext.IsEnabled = false;
            }
        }


        
        /// <summary>
        /// This function handles when the user clicks 'Cancel' in a wizard
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">EventArgs</param>
        void Wizard_RequestCancel(object sender, EventArgs e)
        {
            // Forwarded to the host with this viewer as sender.
            OnRequestCancel(EventArgs.Empty);
        }


        #region Custom Event Triggers
        /// <summary>
        /// Raises the RequestClose event.
        /// </summary>
        /// <param name="e"></param>
        protected void OnRequestClose(InviteCloseEventArgs e)
        {
            if (RequestClose != null)
            {
                RequestClose(this, e);
            }
        }

        protected void OnRequestCancel(EventArgs e)
        {
            if (RequestCancel != null)
            {
                RequestCancel(this, e);
            }
        }
        #endregion


        #region Event Handlers
        /// <summary>
        /// Handles button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Next_Button_Click(object sender, RoutedEventArgs e)
        {
            // On the last page Next acts as FINISH. It copies the contacts into a plain list so
            // handlers get a snapshot apart from the wizard's collection. It only raises
            // RequestClose; closing is left to the host.
            if (Wizard.IsOnLastPage)
            {
                //put contacts into a list
                List<ImportedContact> contactList = new List<ImportedContact>(_contacts);
                
                // Trigger Request Close    
                OnRequestClose(new InviteCloseEventArgs(contactList));
            }
            else
            {
                // NextPage must run before LoadPage, because LoadPage reads the new CurrentPage.
                Wizard.NextPage();
                LoadPage();
            }
        }

        /// <summary>
        /// Handles button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Previous_Button_Click(object sender, RoutedEventArgs e)
        {
            // PreviousPage must run before LoadPage so the earlier page is shown.
            Wizard.PreviousPage();
            LoadPage();
        }


        /// <summary>
        /// Handles the click of the cancel button
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">EventArgs</param>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Wizard_RequestCancel(sender, EventArgs.Empty);
        }
        #endregion


        private void Content_Loaded(object sender, RoutedEventArgs e)
        {
            LoadPage();
        }


        /// <summary>
        /// Shows the wizard's current page and updates the navigation buttons.
        /// </summary>
        protected void LoadPage()
        {
            // Each page change resets Next from the page's own WizardPageValid. Later wizard
            // events can toggle it again.
            FrameContent.Content = Wizard.CurrentPage;
            if (Wizard.IsOnLastPage)
            {
                // This label matches Next_Button_Click, which finishes instead of advancing on the
                // last page.
                tbBtnNext.Text = "FINISH";
                tbBtnNextPost.Text = "";
            }
            else
            {
                tbBtnNext.Text = "NEXT ";
                tbBtnNextPost.Text = ">";
            }

            if (Wizard.IsOnFirstPage)
            {
                BtnBack.IsEnabled = false;
            }
            else
            {
                BtnBack.IsEnabled = true;
            }

            //putting the disabled key here so we dont have to write it for multiple pages.
            BtnNext.IsEnabled = Wizard.CurrentPage.WizardPageValid();

            //scroll to top when loading a new page.
            svContent.ScrollToTop();
        }
    }

    public class InviteCloseEventArgs : EventArgs
    {
        public List<ImportedContact> Contacts { get; set; }

        public InviteCloseEventArgs(List<ImportedContact> contacts)
        {
            this.Contacts = contacts;
        }

        /// <summary>
        /// Contacts stays null here, so RequestClose handlers must allow for a null list.
        /// </summary>
        public InviteCloseEventArgs()
        {
            this.Contacts = null;
        }
    }
}

/*
 * Wizard page that lists imported contacts and selects all of them each time the wizard gives it
 * focus. The collection passed to the constructor is bound directly, so items added to or removed
 * from it show in the list.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using Belrezo.Util.Helpers;

namespace Belrezo.AvenueClient.Controls.Invite
{
    /// <summary>
    /// Summary description for InviteUsers.
    /// </summary>
    public partial class InviteUsers : Base.AVPageBase
    {
        #region Data
        private ObservableCollection<ImportedContact> _contacts;
        private ImportSelection _import;
        #endregion

        #region Public Methods
        public ObservableCollection<ImportedContact> Contacts
        {
            get { return _contacts; }
            set { _contacts = value; }
        }
        #endregion

        public InviteUsers(ObservableCollection<ImportedContact> contacts, ImportSelection i)
        {
            // Required to initialize variables
            InitializeComponent();
            _import = i;
            _contacts = contacts;
            // Bound once here; assigning Contacts later changes the field but does not rebind
            // lvContacts.
            lvContacts.ItemsSource = Contacts;
        }

        /// <summary>
        /// Called when the wizard moves to this page, so every contact starts selected.
        /// </summary>
        public override void GotWizardFocus()
        {
            lvContacts.SelectAll();
        }
    }
}

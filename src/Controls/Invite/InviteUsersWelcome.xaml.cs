/*
 * A wizard page with one checkbox for each contact source keeps an ImportSelection object in step
 * with those checkboxes. The selection is handed in by the caller and written to here, so the
 * caller sees the user's choices without reading the checkboxes. Each change rewrites all six
 * flags and then raises ImportSelectionChanged. The page counts as valid once at least one source
 * is checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;

namespace Belrezo.AvenueClient.Controls.Invite
{
    /// <summary>
    /// Interaction logic for InviteUsersWelcome.xaml
    /// </summary>
    public partial class InviteUsersWelcome : AVPageBase
    {
        // delegate
        public delegate void ImportSelectionChangedEventHandler(object sender, EventArgs e);

        // event
        public event ImportSelectionChangedEventHandler ImportSelectionChanged;

        // data members
        private ObservableCollection<ImportedContact> _contacts;
        private ImportSelection _selection;

        protected virtual void OnImportSelectionChanged(EventArgs e)
        {
            var handler = ImportSelectionChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// A missing control or an indeterminate (null) IsChecked state both count as unchecked,
        /// and the five helpers below follow the same rule.
        /// </summary>
        protected bool IsFBChecked()
        {
            if (cbFacebook == null)
                return false;

            return (cbFacebook.IsChecked != null ? cbFacebook.IsChecked.Value : false);
        }

        protected bool IsGMailChecked()
        {
            if (cbGmail == null)
                return false;
            
            return (cbGmail.IsChecked != null ? cbGmail.IsChecked.Value : false);
        }

        public bool IsOutlookChecked()
        {
            if (cbOutlook == null)
                return false;

            return (cbOutlook.IsChecked != null ? cbOutlook.IsChecked.Value : false);
        }

        public bool IsTwitterChecked()
        {
            if (cbTwitter == null)
                return false;

            return (cbTwitter.IsChecked != null ? cbTwitter.IsChecked.Value : false);
        }

        public bool IsLinkedInChecked()
        {
            if (cbLinkedIn == null)
                return false;

            return (cbLinkedIn.IsChecked != null ? cbLinkedIn.IsChecked.Value : false);
        }

        public bool IsManualChecked()
        {
            if (cbManual == null)
                return false;
            
            return (cbManual.IsChecked != null ? cbManual.IsChecked.Value : false);
        }

        public InviteUsersWelcome(ObservableCollection<ImportedContact> contacts, ImportSelection selection)
        {
            InitializeComponent();
            _contacts = contacts;
            _selection = selection;

            // The initial checked states from the XAML are copied into the shared selection here,
            // because cb_Changed ignores events raised before initialization.
            _selection.ImportFacebook = IsFBChecked();
            _selection.ImportGmail = IsGMailChecked();
            _selection.ImportLinkedin = IsLinkedInChecked();
            _selection.ImportOutlook = IsOutlookChecked();
            _selection.ImportTwitter = IsTwitterChecked();
            _selection.ImportEmailManually = IsManualChecked();
        }

        private void cb_Changed(object sender, RoutedEventArgs e)
        {
            // Checkbox events raised during InitializeComponent are skipped, since _selection is
            // only assigned after that call.
            if (!IsInitialized)
                return;

            _selection.ImportFacebook = IsFBChecked();
            _selection.ImportGmail = IsGMailChecked();
            _selection.ImportLinkedin = IsLinkedInChecked();
            _selection.ImportOutlook = IsOutlookChecked();
            _selection.ImportTwitter = IsTwitterChecked();
            _selection.ImportEmailManually = IsManualChecked();
            OnImportSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// No flag from _selection is used here; the checkboxes are read directly, and all
        /// unchecked means the page cannot be completed.
        /// </summary>
        public override bool WizardPageValid()
        {
            return (IsFBChecked() || IsGMailChecked() || IsOutlookChecked() || IsTwitterChecked() || IsLinkedInChecked() || IsManualChecked());
        }
    }
}

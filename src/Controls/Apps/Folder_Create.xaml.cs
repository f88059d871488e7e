/*
 * A dialog page that creates a new top-level folder or renames an existing one, then reports the
 * outcome to its host through FolderCreated or FolderCancelled. The constructor that takes a
 * Folder decides the mode: a non-null folder is edited in place and its name is put in the text
 * box, while null means a new folder is built when OK is clicked.
 */
using System;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.EventHandlers;
using System.Windows;

namespace Belrezo.AvenueClient.Controls.Apps
{
    /// <summary>
    /// Interaction logic for Folder_Create.xaml
    /// </summary>
    public partial class Folder_Create : Base.AVPageBase
    {
        /// <summary>
        /// The folder being edited, or null in create mode; when it is set, btnOk_Click modifies
        /// this same object.
        /// </summary>
        private Folder _folder;

        public event FolderCreatedEventHandler FolderCreated;
        public event FolderCancelledEventHandler FolderCancelled;

        public Folder Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }

        public string FolderName
        {
            get { return txtFolder.Text; }
            set { txtFolder.Text = value; }
        }

        public Folder_Create()
        {
            InitializeComponent();

            txtFolder.Focus();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Folder_Create"/> class.
        /// </summary>
        /// <param name="f">existing folder to update, or null for a new folder</param>
        public Folder_Create(Folder f )
        {
            InitializeComponent();

            _folder = f;

            if (_folder != null)
            {
                txtFolder.Text = f.FolderName;
            }

            txtFolder.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // An empty name stops here with a dialog and raises no event, so the page stays open
            // for the user to correct it.
            if (string.IsNullOrEmpty(txtFolder.Text))
            {
                ShowMessageDialog("Folder Validation Error", "You must provide a name for this folder.");

                return;
            }

            // Both branches save through Folders_CreateOrUpdate. FolderCreated is then raised
            // whether or not the save succeeded, with !success as the second argument, which is
            // true when saving failed.
            Folder folder = null;
            bool success;

            // Edit mode changes the passed-in folder object itself, so the caller's reference sees
            // the new name and modified time even if saving fails.
            if (_folder != null)
            {
                //Update
                folder = _folder;
                folder.FolderName = txtFolder.Text;
                folder.DateLastModified = DateTime.Now;

                success = AppServices.ContentManager.Folders_CreateOrUpdate(folder);
            }
            else
            {
                //New Folder
                folder = new Folder();
                // A new folder gets a fresh GUID and a null parent, which places it at the top
                // level, and its created and modified times are set to now.
                folder.FolderId = Guid.NewGuid();
                folder.FolderName = txtFolder.Text;
                folder.DateCreated = DateTime.Now;
                folder.DateLastModified = DateTime.Now;
                folder.ParentFolderId = null;

                success = AppServices.ContentManager.Folders_CreateOrUpdate(folder);
            }

            //Raise event.
            OnFolderCreated(new FolderCreatedEventArgs(folder, !success));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            OnFolderCancelled(EventArgs.Empty);
        }

        protected virtual void OnFolderCreated(FolderCreatedEventArgs e)
        {
            if (FolderCreated != null)
            {
                FolderCreated(this, e);
            }
        }

        protected virtual void OnFolderCancelled(EventArgs e)
        {
            if (FolderCancelled != null)
            {
                FolderCancelled(this, e);
            }
        }

        public delegate void FolderCreatedEventHandler(object sender, FolderCreatedEventArgs e);
        public delegate void FolderCancelledEventHandler(object sender, EventArgs e);
    }
}

/*
 * Runs one contact import for a single set of credentials, either on the calling thread through
 * DoWork or on a new thread through DoWorkAsync, and reports the outcome through the LoadComplete
 * event. Callers supply credentials through the constructor or the Credentials property before
 * starting, subscribe to LoadComplete, and read Successful, ErrorMessage and Contacts once it
 * fires. Most fetching goes through the ImportUtils instance created at construction, which
 * CancelRequest also uses. When started through DoWorkAsync, LoadComplete is raised on the worker
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Belrezo.Common.Collections;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;
using Belrezo.Util.Logging;

namespace Belrezo.AvenueClient.Controls.Invite
{
    public class ContactImportWorker
    {

        #region Events

        public delegate void LoadCompleteEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised at the end of DoWork on whichever thread ran it, including the early exit for
        /// missing credentials, so listeners are not left waiting.
        /// </summary>
        public event LoadCompleteEventHandler LoadComplete;

        #endregion

        #region Members

        private Thread _thread;
        private bool _success;
        private string _errorMsg;
        private ContactImportCredentials _credentials;
        private List<ImportedContact> _contacts;
        private ImportUtils _import;

        #endregion

        #region Properties

        public Boolean Successful
        {
            get { return _success; }
        }

        public String ErrorMessage
        {
            get { return _errorMsg; }
        }

        public List<ImportedContact> Contacts
        {
            get { return _contacts; }
        }

        public ContactImportCredentials Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }

        public ImportUtils ImportUtil
        {
            get { return _import; }
        }

        #endregion

        #region Constructors

        public ContactImportWorker()
        {
            Init();
        }

        public ContactImportWorker(ContactImportCredentials credentials)
        {
            Init();
            _credentials = credentials;
        }

        private void Init()
        {
            _import = new ImportUtils();
        }

        #endregion

        #region Actions

        public void CancelRequest()
        {
            if (_import != null)
            {
                _import.Cancel();
            }
        }

        public void DoWork()
        {
            // Check credentials
            if (_credentials == null)
            {
                // Without credentials there is no import type to switch on, so the worker reports
                // failure at once.
                _success = false;
                _errorMsg = "Bad data passed to import worker.";
                OnLoadComplete(EventArgs.Empty);
                return;
            }

            // Import...
            try
            {
                // Each case stores its result in _contacts and jumps to the LinkedIn label, which
                // serves as the shared tail that turns _contacts into the success flag and the
                // error message.
                switch (_credentials.ImportType)
                {
                    case ContactImportType.Facebook:

                        // For Facebook the work is the wall post, and the list is empty, so
                        // success only means the post call returned without throwing.
                        _import.Facebook_PostToWall();
                        _contacts = new List<ImportedContact>();
                        goto case ContactImportType.LinkedIn;

                    case ContactImportType.Google:

                        _contacts = _import.GetGoogleContacts(_credentials.UserName,_credentials.Password);
                        goto case ContactImportType.LinkedIn;

                    case ContactImportType.Outlook:

                        _contacts = _import.GetOutlookContacts();
                        goto case ContactImportType.LinkedIn;

                    case ContactImportType.Twitter:

                        _contacts = new List<ImportedContact>();                        
                        goto case ContactImportType.LinkedIn;

                    case ContactImportType.Manual:

                        _contacts = _credentials.Contacts;
                        goto case ContactImportType.LinkedIn;

                    case ContactImportType.LinkedIn:

                        // Success only requires that a list exists, so an empty one still counts;
                        // for example, Twitter's new list gives true with zero contacts.
                        _success = (_contacts != null);
                        if (!_success) _errorMsg = String.Format("Failed to import contacts from: {0}", _credentials.ImportType);
                        break;

                    default:

                        throw new Exception("You have chosen to import an unsupported contact type.");
                }
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while callers see only a generic message
                // that names the source.
                EventLogger.LogException(ex, "An error occurred while trying to import contacts for: {0}", _credentials.ImportType);
                _success = false;
                _errorMsg = String.Format("An unknown error occurred while trying to process contacts for: {0}", _credentials.ImportType);
            }

            // marshal back to client...
            OnLoadComplete(EventArgs.Empty);
        }

        /// <summary>
        /// Returns at once; completion is signalled only through LoadComplete on the new thread, so
        /// handlers that touch UI must marshal back themselves.
        /// </summary>
        public void DoWorkAsync()
        {
            // start on seperate thread
            _thread = new Thread(new ThreadStart(DoWork));
            _thread.Start();
        }

        #endregion

        #region Event Methods

        protected virtual void OnLoadComplete(EventArgs e)
        {
            if (LoadComplete != null)
            {
                LoadComplete(this, e);
            }
        }

        #endregion

    }
}

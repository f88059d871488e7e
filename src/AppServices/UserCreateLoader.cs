/*
 * Creates a new user account through AVClientManager.User_Create, either on the caller's thread
 * with DoWork or on a BackgroundWorker with DoWorkAsync. User must be set before either call,
 * because DoWork passes it to the service. The result lands in OutCreateStatus plus the inherited
 * OutSuccess and OutErrorMsg. Only the asynchronous path raises UserCreateComplete.
 */
using System;

using System.ComponentModel;
using System.Windows;

using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.AppServices
{
    public class UserCreateLoader : AVClientInfo
    {
        // This class is used to create a new user on the background thread

        #region Public Events

        public delegate void UserCreateCompleteEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised after the background create ends, so handlers read the results here.
        /// </summary>
        public event UserCreateCompleteEventHandler UserCreateComplete;

        protected virtual void OnUserCreateComplete(EventArgs e)
        {
            if (UserCreateComplete != null)
            {
                UserCreateComplete(this, e);
            }
        }

        #endregion
        
        #region Private Variables

        private BackgroundWorker _worker;
        private ClientUser _user;
        private string _email;
        private string _oldPassword;
        private UserModifyStatus _outCreateStatus;

        #endregion

        #region Public Properties

        public ClientUser User
        {
            get { return _user; }
            set { _user = value; }
        }

        public UserModifyStatus OutCreateStatus
        {
            get { return _outCreateStatus; }
        }

        #endregion

        public UserCreateLoader()
        {
            // Starts as Created and is overwritten by the out parameter once DoWork runs.
            _outCreateStatus = UserModifyStatus.Created;
        }

        #region Background Worker

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {            
            DoWork();            
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Handlers run before the worker is disposed and cleared.
            OnUserCreateComplete(EventArgs.Empty);

            _worker.Dispose();
            _worker = null;
        }

        #endregion

        public void DoWorkAsync()
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        public void DoWork()
        {
            // Out parameters write straight into the status field and the inherited error message.
            OutSuccess = AVClientManager.User_Create(this.Proxy, _user, out _outCreateStatus, out OutErrorMsg);
        }

    }

}

/*
 * Runs a user account update through AVClientManager.User_Update, either directly via DoWork or on
 * a BackgroundWorker via DoWorkAsync. User, Email and OldPassword must be set before either call.
 * The results land in OutUpdateStatus and in the inherited OutSuccess and OutErrorMsg, which
 * callers read after DoWork returns or after UserUpdateComplete fires.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Controls.Spinners;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Primitives;

namespace Belrezo.AvenueClient.AppServices
{
    public class UserUpdateLoader : AVClientInfo
    {
        private BackgroundWorker _worker;
        private ClientUser _user;
        private string _email;
        private string _oldPassword;
        private UserModifyStatus _outUpdateStatus;

        public delegate void UserUpdateCompleteEventHandler(object sender, EventArgs e);
        public event UserUpdateCompleteEventHandler UserUpdateComplete;
        protected virtual void OnUserUpdateComplete(EventArgs e)
        {
            if (UserUpdateComplete != null)
                UserUpdateComplete(this, e);
        }

        public ClientUser User
        {
            get { return _user; }
            set { _user = value; }
        }

        public String Email
        {
            get { return _email; }
            set { _email = value; }
        }
        
        public String OldPassword
        {
            get { return _oldPassword; }
            set { _oldPassword = value; }
        }       

        public UserModifyStatus OutUpdateStatus
        {
            get { return _outUpdateStatus; }
        }

        /// <summary>
        /// The status reads SUCCESS until DoWork overwrites it through its out parameter.
        /// </summary>
        public UserUpdateLoader()
        {
            _outUpdateStatus = UserModifyStatus.SUCCESS;
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }

        /// <summary>
        /// BackgroundWorker raises this on the context that started it, so when started from the UI
        /// thread, UserUpdateComplete handlers run there. The worker is then disposed and released.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnUserUpdateComplete(EventArgs.Empty);
            _worker.Dispose();
            _worker = null;
        }

        /// <summary>
        /// Each call creates a new worker and replaces whatever _worker held.
        /// </summary>
        public void DoWorkAsync()
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        public void DoWork()
        {
            // The out parameters write straight into the fields, so the status and message are set
            // when this returns.
            OutSuccess = AVClientManager.User_Update(this.Proxy, _user, _email, _oldPassword, out _outUpdateStatus, out OutErrorMsg);
        }

    }
}

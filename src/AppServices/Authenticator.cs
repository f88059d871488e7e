/*
 * Runs a credential check on a BackgroundWorker and reports the result through OutSuccess,
 * OutErrorMsg and OutAuthStatus. Callers set ConnectionCache, subscribe to AuthenticateComplete
 * and call DoWorkAsync. The worker runs DoWork, which checks the cached email and password, reads
 * the hardware settings from the running App and passes all three to Proxy.Authenticate. The
 * completion handler replaces the outcome with a generic failure if DoWork threw, raises
 * AuthenticateComplete unless cancellation is pending, then disposes the worker.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;

using Belrezo.AuthClient;
using Belrezo.Util.Helpers;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.AppServices
{
    public class Authenticator : AVClientInfo
    {
        #region Members
        
        /// <summary>
        /// Each DoWorkAsync call replaces this with a new worker and never cancels the earlier one.
        /// </summary>
        private BackgroundWorker _worker;
        private ConnectionCache _connectionCache;
        /// <summary>
        /// Stays null until DoWork gets past the credential check.
        /// </summary>
        private HardwareSettings _hardwareSettings;
        private Action _successAction;
        /// <summary>
        /// Starts as Failed, so reading it before any run finishes reports a failure.
        /// </summary>
        private AuthenticateStatus _outAuthStatus;
        #endregion

        #region Events

        public delegate void AuthenticateCompleteEventHandler(object sender, EventArgs e);
        public event AuthenticateCompleteEventHandler AuthenticateComplete;
        #endregion

        #region Properties

        public ConnectionCache ConnectionCache
        {
            get { return _connectionCache; }
            set { _connectionCache = value;}
        }

        public HardwareSettings HardwareSettings
        {
            get { return _hardwareSettings; } 
        }

        public Action SuccessAction
        {
            get { return _successAction; }
            set { _successAction = value; } 
        }

        public AuthenticateStatus OutAuthStatus
        {
            get { return _outAuthStatus; }
            set { _outAuthStatus = value; } 
        }
        #endregion

        #region Constructor

        public Authenticator()
            : base()
        {
            _outAuthStatus = AuthenticateStatus.Failed;
        }

        #endregion

        #region Methods

        #region Event Handlers

        #region Worker

        

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }

        /// <summary>
        /// An exception thrown inside DoWork arrives here as e.Error, for example from the proxy
        /// call or from the App cast. Because this handler runs after DoWork, its generic message
        /// replaces whatever DoWork had set.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                OutSuccess = false;
                OutErrorMsg = "We could not connect to the Belrezo servers at this time.  Please try connecting again later.";
                _outAuthStatus = AuthenticateStatus.Failed;
            }

            // Remember to clean up!
            OnAuthenticateComplete(EventArgs.Empty);
            // The worker is disposed only after subscribers have run, so they still see a finished
            // worker.
            BackgroundWorker worker = (BackgroundWorker)sender;
            worker.Dispose();
            // This check stops a late-finishing older worker from clearing the reference to a
            // newer one.
            if (_worker == worker)
            {
                _worker = null;
            }
        }

        #endregion

        #endregion

        #region Silverlight Overrides

        /// <summary>
        /// Raises the AuthenticateComplete event unless the operation was cancelled.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnAuthenticateComplete(EventArgs e)
        {
            // Don't kick off the signaling action result method if the operation was canceled
            // or we will wind up killing it which is bad.
            if (CancellationPending)
            {
                return;
            }

            if (AuthenticateComplete != null)
            {
                AuthenticateComplete(this, e);
            }
        }

        #endregion

        #region DoWorkAsync

        /// <summary>
        /// CancellationPending is reset here, so a cancel requested for an earlier run does not
        /// suppress this run's work or its completion event.
        /// </summary>
        public void DoWorkAsync()
        {
            //Reinit the action and worker
            CancellationPending = false;

            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);

            _worker.RunWorkerAsync(); // Kick off the Worker
        }

        #endregion

        /// <summary>
        /// Authenticates the cached credentials together with the client's hardware settings
        /// and sets the out values with the result.
        /// </summary>
        public void DoWork()
        {
            // On cancellation, DoWork returns and leaves the Out values from the previous run in
            // place.
            if (CancellationPending)
            {
                return;
            }

            //Check for User Name or pass not initialized or ...
            if (_connectionCache == null || string.IsNullOrEmpty(_connectionCache.Email) 
                || string.IsNullOrEmpty(_connectionCache.Password))
            {
                // A missing cache, email or password fails at once, without a proxy call.
                OutSuccess = false;
                OutErrorMsg = "The connection cache must be initialized before attempting authenitcation.";
                _outAuthStatus = AuthenticateStatus.Failed;
                return;
            }

            //Get our hardware settings
            _hardwareSettings = (Application.Current as App).ClientHardwareSettings;

            // Make the Proxy Call to Authenticate
            _outAuthStatus = Proxy.Authenticate(_connectionCache.Email, _connectionCache.Password, _hardwareSettings);
            // Each status maps to one message. For example, BadLoginInfo gives OutSuccess false
            // and the invalid-login text, and any status not listed gets the unknown-error text.
            switch (_outAuthStatus)
            {
                case AuthenticateStatus.Success:
                    OutSuccess = true;
                    break;
                case AuthenticateStatus.Failed:
                    OutSuccess = false;
                    OutErrorMsg = "We could not connect to the Belrezo servers at this time.  Please try connecting again later.";
                    break;
                case AuthenticateStatus.BadLoginInfo:
                    OutSuccess = false;
                    OutErrorMsg = "Invalid user name or bad password.";
                    break;
                default:
                    OutSuccess = false;
                    OutErrorMsg = "An unknown error occurred.  Please try connecting again.";
                    break;
            }

            // Recomputes OutSuccess from the status, so it is true only for Success, whichever
            // branch ran above.
            OutSuccess = _outAuthStatus == AuthenticateStatus.Success;
        }
        #endregion
    }
}

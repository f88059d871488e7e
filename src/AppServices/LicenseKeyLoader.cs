/*
 * Authenticates when needed and then fetches a filtered set of license keys, either synchronously
 * through DoWork or on a BackgroundWorker through DoWorkAsync. Callers set UserName, Password and
 * LicenseParams before starting. The results come back through the inherited OutSuccess and
 * OutErrorMsg and through OutLicenses and OutTotalLicenseCount, read after DoWork returns or after
 * LicenseLoadComplete fires. NewSessionStarted tells the caller whether this run logged in by
 * itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Belrezo.Common.Objects;
using System.Windows;
using Belrezo.Common;
using Belrezo.AvenueClient;
using Sis = Belrezo.Common.Search;
using Belrezo.Util.Helpers;
using Belrezo.AuthClient;

namespace Belrezo.AvenueClient.AppServices
{
    public class LicenseKeyLoader : AVClientInfo
    {
        #region Private Fields

        /// <summary>
        /// Holds the worker only while an asynchronous load runs; the completion handler disposes
        /// it and sets it back to null.
        /// </summary>
        private BackgroundWorker _worker;

        private string _userName;
        private string _password;
        /// <summary>
        /// Created in the constructor, so LicenseParams is not null unless a caller assigns null.
        /// </summary>
        private Sis.LicenseKeyParameter _licParams;
        private bool _bindPager;
        private bool _newSessionStarted;

        /// <summary>
        /// Stays null until DoWork completes a license query, which fills it through an out
        /// argument.
        /// </summary>
        private List<LicenseKey> _outLicenses;
        private long _outTotalLicenseCount;

        #endregion

        #region Events

        public event LicenseLoadCompleteEventHandler LicenseLoadComplete;

        #endregion

        #region Public Properties

        public string UserName
        {
            set { _userName = value; }
            get { return _userName; }
        }

        public string Password
        {
            set { _password = value; }
            get { return _password; }
        }

        public bool NewSessionStarted
        {
            get { return _newSessionStarted; }
        }

        public Sis.LicenseKeyParameter LicenseParams
        {
            get { return _licParams; }
            set { _licParams = value; }
        }

        public bool BindPager
        {
            get { return _bindPager; }
            set { _bindPager = value; }
        }

        public List<LicenseKey> OutLicenses
        {
            get { return _outLicenses; }
        }

        public long OutTotalLicenseCount
        {
            get { return _outTotalLicenseCount; }
        }

        #endregion

        #region Constructor

        public LicenseKeyLoader()
            : base()
        {
            this._licParams = new Sis.LicenseKeyParameter();
            this._outTotalLicenseCount = 0;
            this._outLicenses = null;
        }

        #endregion

        #region Public Methods

        public void DoWork()
        {
            // Reset at the start so the flag reflects only this run: it becomes true only when
            // this call itself authenticated successfully.
            _newSessionStarted = false;

            if (!Proxy.IsLoggedIn)
            {
                // Authentication needs the client's hardware settings, which are taken from the
                // running App instance.
                HardwareSettings hw = ((App)Application.Current).ClientHardwareSettings;
                AuthenticateStatus authStatus = Proxy.Authenticate(_userName, _password, hw);

                switch (authStatus)
                {
                    case AuthenticateStatus.NoConnection:
                        this.OutSuccess = false;
                        this.OutErrorMsg = "We could not connect to the Belrezo servers at this time.  Please try again later.";
                        break;
                    case AuthenticateStatus.BadCredentials:
                        this.OutSuccess = false;
                        this.OutErrorMsg = "A bad username or password was supplied.";
                        break;
                    case AuthenticateStatus.Success:
                        this.OutSuccess = true;
                        _newSessionStarted = true;
                        break;
                }

                // Stops after a failed login so OutErrorMsg keeps the connection or credential
                // message instead of having it overwritten by the license query.
                if (!this.OutSuccess)
                {
                    return;
                }
            }

            // Runs whether the proxy was already logged in or has just authenticated, and passes
            // the credentials along again. The query's success flag, licenses, total count and
            // error message are written straight into this object's fields.
            this.OutSuccess = AVClientManager.LoadProducts_LicenseKeys(this._userName, this._password, this._licParams, Proxy, out this._outLicenses, out this._outTotalLicenseCount, out this.OutErrorMsg);
        }

        public void DoWorkAsync()
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        #endregion

        #region Event Handlers

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Fires the completion event from RunWorkerCompleted, which BackgroundWorker raises on
            // the starting thread's synchronization context (the UI thread for a WPF caller),
            // before the worker is released.
            OnLicenseLoadComplete(EventArgs.Empty);

            _worker.Dispose();
            _worker = null;
        }

        protected virtual void OnLicenseLoadComplete(EventArgs e)
        {
            if (LicenseLoadComplete != null)
            {
                LicenseLoadComplete(this, e);
            }
        }

        #region Event Handler Types

        public delegate void LicenseLoadCompleteEventHandler(object sender, EventArgs e);

        #endregion

        #endregion
    }
}

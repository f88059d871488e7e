/*
 * Event data carrying a ConnectionCache, a failure flag, an error message and an
 * AuthenticateStatus, all of which can be read and written after construction.
 */
using System;

using Belrezo.Common.Objects;
using Belrezo.AuthClient;


namespace Belrezo.AvenueClient.EventHandlers
{
    public class UserCreatedEventArgs : EventArgs
    {
        private string _errorMsg;

        private ConnectionCache _connectionCache;

        private bool _failed;

        /// <summary>
        /// Only the four-argument constructor sets this; the other two leave it at the enum's
        /// default value.
        /// </summary>
        private AuthenticateStatus _authStatus;

        public string ErrorMsg 
        { 
            get { return this._errorMsg; }
            set { this._errorMsg = value; }
        }

        public ConnectionCache ConnectionCache
        {
            get { return this._connectionCache; }
            set { this._connectionCache = value; }
        }

        public bool Failed
        {
            get { return this._failed; }
            set { this._failed = value; }
        }

        public AuthenticateStatus AuthStatus
        {
            get { return this._authStatus; }
            set { this._authStatus = value; }
        } 

        /// <summary>
        /// The error message defaults to String.Empty here, whereas the other constructors store
        /// whatever is passed, including null.
        /// </summary>
        public UserCreatedEventArgs (ConnectionCache conn, bool failed)
        {
            this._connectionCache = conn;
            this._failed = failed;
            this._errorMsg = String.Empty;
        }

        public UserCreatedEventArgs(ConnectionCache conn, bool failed, string errorMsg)
        {
            this._connectionCache = conn;
            this._failed = failed;
            this._errorMsg = errorMsg;
        }

        public UserCreatedEventArgs(ConnectionCache conn, bool failed, AuthenticateStatus authStatus, string errorMsg)
        {
            this._connectionCache = conn;
            this._failed = failed;
            this._authStatus = authStatus;
            this._errorMsg = errorMsg;
        } 

    }
}

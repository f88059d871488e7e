/*
 * Reports the outcome of a login to handlers: a failure flag, an optional failure message, a
 * ConnectionCache and an Action meant for the success case. Every property has a public setter, so
 * any handler can change these values after construction.
 */
using System;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class UserLoginEventArgs : EventArgs
    {
        private bool _failed;
        private string _failureMessage;
        private ConnectionCache _connectionCache;
        private Action _successAction;

        public bool Failed
        {
            get { return _failed; }
            set { _failed = value; }
        }

        public string FailureMessage
        {
            get { return _failureMessage; }
            set { _failureMessage = value; }
        }

        public ConnectionCache ConnectionCache
        {
            get { return _connectionCache; }
            set { _connectionCache = value; }
        }

        public Action SuccessAction
        {
            get { return _successAction; }
            set { _successAction = value; }
        }

        /// <summary>
        /// This overload leaves FailureMessage null; the four-argument overload below also sets it.
        /// </summary>
        public UserLoginEventArgs(bool failed, ConnectionCache conn, Action successAction)
        {
            _failed = failed;
            _connectionCache = conn;
            _successAction = successAction;
        }

        public UserLoginEventArgs(bool failed, string failureMessage, ConnectionCache conn, Action successAction)
        {
            _failed = failed;
            _failureMessage = failureMessage;
            _connectionCache = conn;
            _successAction = successAction;
        }
    }
}

/*
 * Holds an authentication client proxy and the time of the next check as plain mutable state with
 * no logic, so they stay null and DateTime.MinValue until a caller sets them.
 */
using Belrezo.AuthClient;
using Belrezo.Common.Objects;
using System;

namespace Belrezo.AvenueClient.AppServices
{
    public class AVAppStateInfo
    {
        #region Fields
        private AuthClientProxy _proxy;
        private DateTime _nextCheck;
        #endregion

        #region Properties
        public AuthClientProxy ClientProxy
        {
            get { return this._proxy; }
            set { this._proxy = value; }
        }
        public DateTime NextCheck
        {
            get { return this._nextCheck; }
            set { this._nextCheck = value; }
        }
        #endregion
        #region Constructors
        public AVAppStateInfo()
        {
        }
        #endregion
    }
}

/*
 * Holds a pair of credentials for one event. Both values are fixed by the constructor and can only
 * be read through getters.
 */
using System;

namespace Belrezo.AvenueClient.EventHandlers
{
    /// <summary>
    /// Carries the user name and password typed into UserLoginCheck.
    /// </summary>
    public class UserLoginCheckEventArgs : EventArgs
    {
        private string _userName;
        private string _password;
        public string UserName
        {
            get { return this._userName; }
        }
        public string Password
        {
            get { return this._password; }
        }

        /// <summary>
        /// Both strings are stored as given, with no trimming, null check or validation.
        /// </summary>
        public UserLoginCheckEventArgs(string userName, string password)
        {
            this._userName = userName;
            this._password = password;
        }
    }
}

/*
 * Carries the outcome of an age check: the status, the age required, the age given, and an action
 * supplied by whoever creates it. It does not derive from EventArgs and only stores these four
 * values.
 */
using System;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class AgeVerificationEventArgs
    {
        #region Private Vars

        /// <summary>
        /// The Failed default is always overwritten, because the only constructor sets this field.
        /// </summary>
        AgeVerificationStatus _verificationStatus = AgeVerificationStatus.Failed;
        int _ageRequired;
        int _ageProvided;
        Action _successfulAction;

        #endregion Private Vars

        #region Public Properties

        public AgeVerificationStatus VerificationStatus
        {
            get { return _verificationStatus; }
            set { _verificationStatus = value; }
        }

        public int AgeRequired
        {
            get { return _ageRequired; }
            set { _ageRequired = value; }
        }

        public int AgeProvided
        {
            get { return _ageProvided; }
            set { _ageProvided = value; }
        }

        /// <summary>
        /// This class only stores the delegate and never invokes it.
        /// </summary>
        public Action SuccessfulAction
        {
            get { return _successfulAction; }
            set { _successfulAction = value; }
        }

        #endregion Public Properties

        #region Constructor(s)

        public AgeVerificationEventArgs(AgeVerificationStatus verificationStatus, int ageRequired, int ageProvided, Action successfulAction)
        {
            _verificationStatus = verificationStatus;
            _ageRequired = ageRequired;
            _ageProvided = ageProvided;
            _successfulAction = successfulAction;
        }

        #endregion Constructor(s)
    }
}

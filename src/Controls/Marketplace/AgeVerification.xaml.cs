using System;
using System.Windows;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// Asks the buyer's date of birth and checks the age against AgeRequirement. Shown in a
    /// PopupFrame; OK or Cancel closes that window and raises AgeVerified with this control as
    /// sender, so the handler can read PurchaseRequest back.
    /// </summary>
    public partial class AgeVerification : Base.AVPageBase
    {
        private PurchaseRequest _purchaseRequest;
        private int _ageRequirement;

        public delegate void AgeVerifiedEventHandler(object sender, AgeVerificationEventArgs e);
        public event AgeVerifiedEventHandler AgeVerified;

        /// <summary>
        /// The purchase waiting on this check; carried through untouched.
        /// </summary>
        public PurchaseRequest PurchaseRequest
        {
            get { return _purchaseRequest; }
            set { _purchaseRequest = value; }
        }

        public int AgeRequirement
        {
            get { return _ageRequirement; }
            set { _ageRequirement = value; }
        }

        public AgeVerification()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (dpBirthDate.SelectedDate == null || dpBirthDate.SelectedDate.Value.Date > DateTime.Today)
            {
                ShowMessageDialog("Age Verification", "Please enter a valid date of birth.");
                return;
            }

            // Whole years completed, e.g. born 2000-06-15 gives 17 on 2018-06-14 and 18 a day later.
            DateTime birth = dpBirthDate.SelectedDate.Value.Date;
            int age = DateTime.Today.Year - birth.Year;
            if (birth > DateTime.Today.AddYears(-age))
                age--;

            Finish(age >= _ageRequirement ? AgeVerificationStatus.Success : AgeVerificationStatus.Failed, age);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Finish(AgeVerificationStatus.Cancelled, 0);
        }

        /// <summary>
        /// The popup is closed before the handlers run, so a purchase they continue with does not
        /// open behind this dialog.
        /// </summary>
        private void Finish(AgeVerificationStatus status, int ageProvided)
        {
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                win.Close();
            }

            OnAgeVerified(new AgeVerificationEventArgs(status, _ageRequirement, ageProvided, null));
        }

        protected virtual void OnAgeVerified(AgeVerificationEventArgs e)
        {
            if (AgeVerified != null)
            {
                AgeVerified(this, e);
            }
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Belrezo.AvenueClient.Base;

namespace Belrezo.AvenueClient.Controls.SignUp
{
    /// <summary>
    /// A page displayed the first time the user launches Avenue.
    /// </summary>
    public partial class OneTimeStart : AVPageBase
    {
        #region event implementation

        /// <summary>
        /// Raised when the user has successfully agreed to the license agreement.
        /// </summary>
        public event LicenseAgreementCompleteEventHandler LicenseAgreementComplete;

        /// <summary>
        /// Represents the method that will handle the LicenseAgreementComplete event for the OneTimeStart class.
        /// </summary>
        public delegate void LicenseAgreementCompleteEventHandler(object sender, EventArgs e);

        #endregion event implementation

        #region ctor

        /// <summary>
        /// Initializes a new instance of the OneTimeStart class.
        /// </summary>
        public OneTimeStart()
        {
            InitializeComponent();
        }

        #endregion ctor

        #region handlers

        /// <summary>
        /// Continues to the license agreement page.
        /// </summary>
        /// <param name="sender">The send of the request.</param>
        /// <param name="e">The event arguments.</param>
        private void btnGoToLicense_Click(object sender, RoutedEventArgs e)
        {
            // A new agreement page is built on every click, so each visit starts with a fresh
            // instance and a fresh subscription.
            LicenseAgreement agreement = new LicenseAgreement();
            // Subscribe before navigating so the completion is relayed from this page once the
            // user agrees.
            agreement.LicenseAgreementComplete += new LicenseAgreement.LicenseAgreementCompleteEventHandler(agreement_LicenseAgreementComplete);

            //continue to the license agreement page
            this.NavigationService.Navigate(agreement);
        }

        /// <summary>
        /// Raises the license agreement complete event on receipt of that event from the license agreement class.
        /// </summary>
        /// <param name="sender">The sender of the request.</param>
        /// <param name="e">The event arguments.</param>
        private void agreement_LicenseAgreementComplete(object sender, EventArgs e)
        {
            // The original sender is passed on unchanged, so listeners receive the
            // LicenseAgreement page rather than this page.
            this.OnLicenseAgreementComplete(sender, e);
        }

        /// <summary>
        /// Exits the application.
        /// </summary>
        /// <param name="sender">The send of the request.</param>
        /// <param name="e">The event arguments.</param>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // This ends the whole application. LicCheck is not written on this path, so the
            // first-run flow shows again on the next launch.
            Application.Current.Shutdown();
        }

        #endregion handlers

        #region helpers

        /// <summary>
        /// Raises the LicenseAgreementComplete event.
        /// </summary>
        /// <param name="sender">The request sender.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnLicenseAgreementComplete(object sender, EventArgs e)
        {
            // The event is null when nobody has subscribed, and invoking it then would throw
            // NullReferenceException.
            if (LicenseAgreementComplete != null)
                LicenseAgreementComplete(sender, e);
        }

        #endregion helpers
    }
}

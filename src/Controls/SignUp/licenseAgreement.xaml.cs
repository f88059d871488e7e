using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Belrezo.AvenueClient.Base;
using Belrezo.Util.Helpers;
using Belrezo.Util.Logging;


namespace Belrezo.AvenueClient.Controls.SignUp
{
    /// <summary>
    /// The license agreement page displayed when setting Avenue up for the first time.
    /// </summary>
    public partial class LicenseAgreement : AVPageBase
    {
        #region constants

        /// <summary>
        /// The leading slash is needed because this is appended directly to StartupPath, which has
        /// no trailing separator.
        /// </summary>
        private const string LICENSEFILE = @"/Docs/LicenseAgreement.txt";

        #endregion constants

        #region event implementation

        /// <summary>
        /// Raised when the user has successfully agreed to the Belrezo license agreement.
        /// </summary>
        public event LicenseAgreementCompleteEventHandler LicenseAgreementComplete;

        /// <summary>
        /// Represents the method that will handle the LicenseAgreementComplete event for the LicenseAgreement class.
        /// </summary>
        public delegate void LicenseAgreementCompleteEventHandler(object sender, EventArgs e);

        #endregion event implementation


        #region ctor

        /// <summary>
        /// Initializes a new instance of the LicenseAgreement class.
        /// </summary>
        public LicenseAgreement()
        {
            InitializeComponent();
            // This must run after InitializeComponent, since tbLicense does not exist until then.
            // The file is read once per page instance.
            this.ReadLicenseAgreement();
        }

        #endregion ctor

        #region helpers

        /// <summary>
        /// Reads the Avenue license agreement.
        /// </summary>
        private void ReadLicenseAgreement()
        {
            // A missing or unreadable file is logged and swallowed. The page still shows with an
            // empty license box, and I Agree stays usable.
            try
            {
                //read the license agreement
                string text = File.ReadAllText(System.Windows.Forms.Application.StartupPath + LICENSEFILE);
                this.tbLicense.Text = text;
            }
            catch (Exception ex)
            {
                //log the exception
                EventLogger.LogException(ex, "An error occurred while trying to read the license agreement.");
            }
        }

        #endregion helpers

        #region handlers

        /// <summary>
        /// Backs up to the previous page.
        /// </summary>
        /// <param name="sender">The send of the request.</param>
        /// <param name="e">The event arguments.</param>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            //go back to the previous page
            this.NavigationService.GoBack();
        }

        /// <summary>
        /// Agrees to the license agreement.
        /// </summary>
        /// <param name="sender">The send of the request.</param>
        /// <param name="e">The event arguments.</param>
        private void btnAgree_Click(object sender, RoutedEventArgs e)
        {
            //save the license check value to the registry so the user doesn't need to do this again
            RegistryUtils.WriteToRegistry("Avenue", "LicCheck", 1, RegistryValueKind.DWord);

            //raise the license agreement completion event
            this.OnLicenseAgreementComplete(EventArgs.Empty);
        }

        /// <summary>
        /// Exits the application.
        /// </summary>
        /// <param name="sender">The send of the request.</param>
        /// <param name="e">The event arguments.</param>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Like the welcome page's Exit, this skips the LicCheck registry write, so the
            // agreement is asked for again next time.
            Application.Current.Shutdown();
        }

        #endregion handlers

        #region helpers

        /// <summary>
        /// Raises the LicenseAgreementComplete event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnLicenseAgreementComplete(EventArgs e)
        {
            // The sender is always this page, and OneTimeStart relays it unchanged to its own
            // listeners.
            if (LicenseAgreementComplete != null)
                LicenseAgreementComplete(this, e);
        }

        #endregion helpers
    }
}

/*
 * Popup page that redeems a gift code. After checking the email and code fields, it starts an
 * asynchronous redemption request and shows a spinner meanwhile. On completion it either shows the
 * server's error or navigates to a confirmation page loaded with the returned gift. Cancel closes
 * the hosting window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using Belrezo.AvenueClient.AppServices;
using Belrezo.Util.Logging;
using Belrezo.Util.Helpers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// GiftRedeemPopup.xaml
    /// </summary>
    public partial class GiftRedeemPopup : AvenueClient.Base.AVPageBase
    {
        #region Class Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GiftRedeemPopup"/> class.
        /// </summary>
        public GiftRedeemPopup()
        {
            InitializeComponent();
        }
        #endregion



        #region Helper Methods
        /// <summary>
        /// Makes the spinner overlay visible and passes the text and flag to the loader.
        /// HideSpinner only collapses the overlay and does not touch the loader.
        /// </summary>
        public void ShowSpinner(string spinnerText, bool showSpinner)
        {
            gridSpinner.Visibility = Visibility.Visible;
            loader.Show(spinnerText, showSpinner);
        }
        public void HideSpinner()
        {
            gridSpinner.Visibility = Visibility.Collapsed;
        }
        #endregion



        #region Component Events
        private void btnRedeem_Click(object sender, RoutedEventArgs e)
        {
            #region Basic Validation
            // The email must be non-empty and pass the shared email check before the code is
            // looked at. Each failure shows a dialog and stops without contacting the server.
            if (string.IsNullOrEmpty(this.txtEmail.Text) || !ValidationUtils.ValidateEmail(this.txtEmail.Text))
            {
                ShowMessageDialog("VALIDATION ERROR", "You must enter a valid email address.");
                return;
            }
            if (string.IsNullOrEmpty(this.txtRedemptionCode.Text))
            {
                ShowMessageDialog("VALIDATION ERROR", "Please enter a redemption code to continue.");
                return;
            }
            #endregion

            try
            {
                ShowSpinner("Redeeming your gift...", true);

                // The completion handler is attached before DoWorkAsync starts the work. The
                // spinner stays up until that handler hides it or navigates away.
                GiftRedemptionRequestor giftRedeemRequestor = new GiftRedemptionRequestor();
                giftRedeemRequestor.Proxy = CurrentApp.ProxyClient;
                giftRedeemRequestor.Email = this.txtEmail.Text;
                giftRedeemRequestor.RedemptionCode = this.txtRedemptionCode.Text;
                giftRedeemRequestor.GiftRedemptionComplete += new GiftRedemptionRequestor.GiftRedemptionCompleteEventHandler(GiftRedemptionComplete);
                giftRedeemRequestor.DoWorkAsync();
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while building or starting the request land here. Errors
                // from the redemption itself come back through OutSuccess in the completion
                // handler.
                EventLogger.LogException(ex, "An error occurred while trying to process your gift redemption.  Error: " + ex.Message);
                ShowMessageDialog("GIFT REDEMPTION ERROR", "An error occurred while trying to process your gift redemption.  Please try redeeming a gift again, and if the problem continues, contact support.");

                HideSpinner();
            }
        }

        private void GiftRedemptionComplete(object sender, EventArgs e)
        {
            GiftRedemptionRequestor giftRedeemRequestor = sender as GiftRedemptionRequestor;
            // A sender that is not a GiftRedemptionRequestor returns at once and leaves the
            // spinner showing.
            if (giftRedeemRequestor == null)
                return;


            try
            {
                // On failure, the message shown is the requestor's own OutErrorMsg.
                if (!giftRedeemRequestor.OutSuccess)
                {
                    HideSpinner();
                    ShowMessageDialog("GIFT REDEMPTION ERROR", giftRedeemRequestor.OutErrorMsg);
                    return;
                }

                // On success the spinner is not hidden; navigation replaces this page with the
                // confirmation page.
                GiftRedeemConfirm giftConfirm = new GiftRedeemConfirm();
                giftConfirm.Load(giftRedeemRequestor.OutGift);
                this.NavigationService.Navigate(giftConfirm);
            }
            catch (Exception)
            {
                ShowMessageDialog("GIFT REDEMPTION ERROR", "An error occurred while processing your gift redemption.  Please try reloading the page and if the problem continues, contact support.");
                HideSpinner();
            }
        }

        #endregion

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;
using Belrezo.Util;
using Belrezo.Util.Helpers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    ///     Displays credit card payment information with validation and visual cues.  Allows user to enter
    ///     their card #, card type, expiration date, billing address and billing zip code for payment
    ///     verification.
    /// </summary>
    public partial class EditCCInfo : AVUserControlBase
    {
        #region EditCreditCard EventHandling

        /// <summary>
        /// Edit Credit Card Event - Raised when the user edits their credit card information.
        /// </summary>
        public event EditCCEventHandler EditCC;

        /// <summary>
        ///     EditCredit card event delegate.
        /// </summary>
        /// <param name="sender">The object that initiated the event call.</param>
        /// <param name="e">A PurchaseTransactionEventArgs object.</param>
        public delegate void EditCCEventHandler(object sender, PurchaseTransactionEventArgs e);

        /// <summary>
        ///     Fires the Edit Credit card event.
        /// </summary>
        /// <param name="e">The purchase transaction arguments.</param>
        protected virtual void OnEditCreditCard(PurchaseTransactionEventArgs e)
        {
            // Raised both by Cancel and after a successful save, each time with the args passed to
            // SetEditInfo.
            if (EditCC != null)
            {
                EditCC(this, e);
            }
        }

        #endregion

        #region Fields

        private PurchaseRequest _purchaseRequest;

        private PurchaseTransactionEventArgs _args;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="EditCCInfo" /> class.
        /// </summary>
        public EditCCInfo()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods

        /// <summary>
        ///     Initializes properties of the various input controls such as ComboBoxes.
        /// </summary>
        private void InitForm()
        {
            // Cleared first because SetEditInfo calls this on every edit, and the year list would
            // otherwise repeat.
            cbExpYear.Items.Clear();
            int yearStart = DateTime.Now.Year;

            // add card expiration years - 12 years from the given date
            var combobox = cbExpYear;
            if (combobox != null)
                for (var i = yearStart; i < (yearStart + 12); i++)
                {
                    var cbi = new ComboBoxItem { Content = i.ToString(), DataContext = i.ToString() };
                    combobox.Items.Add(cbi);
                }

            // Defaults to the first entry; SetEditInfo then overrides these from the card.
            cbExpYear.SelectedIndex = 0;
            cbExpMonth.SelectedIndex = 0;
            cbCardType.SelectedIndex = 0;
        }

        /// <summary>
        ///     Clears all fields of this control.
        /// </summary>
        private void ClearAllFields()
        {
            txtCardNumber.Text = string.Empty;
            txtBillingAddress.Text = string.Empty;
            txtBillingZip.Text = string.Empty;
            cbExpMonth.SelectedIndex = 0;

            // Only selects once years have been loaded.
            if (cbExpYear.Items.Count > 0)
                cbExpYear.SelectedIndex = 0;

            cbCardType.SelectedIndex = 0;
        }

        /// <summary>
        ///     Sets the edit information.
        /// </summary>
        /// <param name="e">The e.</param>
        public void SetEditInfo(PurchaseTransactionEventArgs e)
        {
            // InitForm runs before ClearAllFields so the year list exists when its index is reset.
            // Both run before the null check, so the form is reset even when an error is shown.
            InitForm();
            ClearAllFields();

            // On this path _args and _purchaseRequest keep whatever they held before.
            if (e == null || e.PurchaseRequest == null)
            {
                ShowMessageDialog("Payment Edit Error", "An error occurred while attempting to edit payment information.  Please reload the page and try again, and if the problem continues, contact support.");
                return;
            }

            _args = e;

            _purchaseRequest = e.PurchaseRequest;
            // Stored values must equal the DataContext strings in the XAML (for example "AX" or
            // "07"). A stored year before the current year is not among the loaded years, so it
            // will not match.
            cbCardType.SelectedValue = _purchaseRequest.Card.CardType;
            cbExpMonth.SelectedValue = _purchaseRequest.Card.CardExpirationMonth;
            cbExpYear.SelectedValue = _purchaseRequest.Card.CardExpirationYear;

            txtBillingAddress.Text = _purchaseRequest.Card.Address;
            txtBillingZip.Text = _purchaseRequest.Card.Zip;
            // The card number is never prefilled, so the full number must be entered again on
            // every edit.
            txtCardNumber.Text = string.Empty; //flush out card number
        }

        /// <summary>
        ///     Handles the Click event of the btnPayCancel control.  Navigates back to payment method view.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.
        /// </param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            OnEditCreditCard(_args);
        }

        /// <summary>
        ///     Validates the purchase pay fields.
        /// </summary>
        /// <returns></returns>
        private bool ValidatePurchasePayFields()
        {
            // validate CC number
            string cCardNum = txtCardNumber.Text;
            string cBillingAddr = txtBillingAddress.Text;
            string cBillingZip = txtBillingZip.Text;

            // Stops at the first failing field and focuses it. The length limits 19, 50 and 15
            // equal the MaxLength of the matching text boxes.
            if (!ValidationUtils.ValidateStringParameter(ref cCardNum, true, true, true, 19))
            {
                ShowMessageDialog("Validation Error", "Please provide a valid card number.");
                txtCardNumber.Focus();
                return false;
            }
            if (!ValidationUtils.ValidateStringParameter(ref cBillingAddr, true, true, false, 50))
            {
                ShowMessageDialog("Validation Error", "Please provide a billing address.");
                txtBillingAddress.Focus();
                return false;
            }

            if (!ValidationUtils.ValidateStringParameter(ref cBillingZip, true, true, true, 15))
            {
                ShowMessageDialog("Validation Error", "Please provide a valid billing zip code.");
                txtBillingZip.Focus();
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        ///     Handles the Click event of the btnPayOK control.  Saves this credit card's information and navigates back
        ///     to the macketplace information view.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.
        /// </param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A card number shorter than four characters makes the Substring below throw. That
                // lands in the catch and shows the generic error.
                if (!ValidatePurchasePayFields()) return;

                string msg;

                var btnVal = cbCardType.SelectedValue as string;
                // Any value other than "M", "DI" or "AX", including null, is labelled Visa.
                switch (btnVal)
                {
                    case "M":
                        _purchaseRequest.Card.CardName = "MasterCard";
                        break;
                    case "DI":
                        _purchaseRequest.Card.CardName = "Discover";
                        break;
                    case "AX":
                        _purchaseRequest.Card.CardName = "American Express";
                        break;
                    default:
                        _purchaseRequest.Card.CardName = "Visa";
                        break;
                }

                // For example, type "AX" with a number ending 1234 gives "American Express ending
                // in 1234".
                _purchaseRequest.Card.CardName += " ending in " + txtCardNumber.Text.Substring(txtCardNumber.Text.Length - 4, 4);
                _purchaseRequest.Card.CardNumber = txtCardNumber.Text;
                _purchaseRequest.Card.CardExpirationMonth = cbExpMonth.SelectedValue as string;
                _purchaseRequest.Card.CardExpirationYear = cbExpYear.SelectedValue as string;

                _purchaseRequest.Card.Address = txtBillingAddress.Text;
                _purchaseRequest.Card.Zip = txtBillingZip.Text;
                _purchaseRequest.Card.CardType = cbCardType.SelectedValue as string;
                // The request's card is changed before the service call. A failed save therefore
                // leaves these edits on it while the event is not raised.
                _args.PurchaseRequest = _purchaseRequest;

                if (!AVClientManager.Customer_EditCard(CurrentApp.ProxyClient, _purchaseRequest.Card, out msg))
                {
                    ShowMessageDialog("Payment Edit Error", msg);
                    return;
                }

            }
            catch (Exception)
            {
                ShowMessageDialog("Payment Edit Error", "An error occurred while attempting to edit payment information.  Please reload the page and attempt editing payment information, and if you continue having problems, contact support.");
                return;
            }

            // Reached only after validation and the service call both succeed; every early return
            // skips it.
            OnEditCreditCard(_args);
        }
    }
}

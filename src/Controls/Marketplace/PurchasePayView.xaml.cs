/*
 * Drives the payment step of a marketplace purchase. Load fills a customer and card form from a
 * PurchaseRequest. The user then either picks a saved card (read mode, where only the security
 * code is typed) or enters a new one (edit mode). The saved-card combo box keeps a "One Time
 * Purchase" entry at index 0 with no card, and each later item carries a CreditCard as
 * DataContext, so index 0 versus any higher index decides the mode throughout. btnOk_Click
 * validates the form, copies it into the shared request, optionally saves the customer and card
 * through an asynchronous loader, and raises PurchaseContinue. Card removal goes through a similar
 * loader, editing goes out through the EditCC event, and the completion handlers end the busy
 * state started with OnAsyncEventStart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class PurchasePayView : AVUserControlBase
    {
        #region Variables and Properties

        /// <summary>
        /// Backing field for the request the form reads from and writes into. Load assigns it
        /// directly, so the getter's lazy creation only matters when the property is read before
        /// any request was supplied.
        /// </summary>
        private PurchaseRequest _purchaseRequest;
        /// <summary>
        /// Never returns null: the first read creates an empty PurchaseRequest. The setter accepts
        /// null, and the next read then replaces it with a new empty request.
        /// </summary>
        public PurchaseRequest PurchaseRequest
        {
            get
            {
                if (this._purchaseRequest == null)
                    this._purchaseRequest = new PurchaseRequest();
                return this._purchaseRequest;
            }
            set { this._purchaseRequest = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Only builds the XAML controls; the form stays unpopulated until Load is called with a
        /// request.
        /// </summary>
        public PurchasePayView()
        {
            InitializeComponent();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Resets the combo boxes to their start state. The expiry years are the current year and
        /// the eleven after it (twelve entries), each with its year text as both content and
        /// DataContext. It selects the first month, year and card type, and rebuilds the saved-card
        /// list with only the one-time entry. It ends in edit mode with the edit links hidden, so
        /// Load only has to switch to read mode when saved cards exist.
        /// </summary>
        private void InitializeDropDowns()
        {
            // Cleared first so that repeated Load calls do not append a second run of years.
            this.cbExpYear.Items.Clear();
            //Add 12 years to the year list
            int currentYear = DateTime.Now.Year;
            for (int c = currentYear; c < (currentYear + 12); c++)
            {
                this.cbExpYear.Items.Add
                (
                    new ComboBoxItem
                    {
                        Content = c.ToString(),
                        DataContext = c.ToString()
                    }
                );
            }
            this.cbExpYear.SelectedIndex = 0;
            this.cbExpMonth.SelectedIndex = 0;
            this.cbCardType.SelectedIndex = 0;
            // Index 0 of the saved-card list is reserved for this entry, whose DataContext is
            // null. The rest of the class treats index 0 as a new card and every higher index as a
            // saved card.
            this.cbSavedCC.Items.Clear();
            this.cbSavedCC.Items.Add
            (
                new ComboBoxItem
                {
                    Content = "One Time Purchase",
                    DataContext = null
                }
            );
            this.cbSavedCC.SelectedIndex = 0;
            // Shows the edit tab for entering a new card and hides the edit and remove links,
            // which only apply to a saved card.
            this.tcPayment.SelectedValue = "edit";
            this.spEditLinks.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resets the contact fields; the state goes back to its first entry and the country to the
        /// value US.
        /// </summary>
        private void ClearCustomerFields()
        {
            this.txtFirstName.Text = string.Empty;
            this.txtLastName.Text = string.Empty;
            this.txtAddress.Text = string.Empty;
            this.txtCity.Text = string.Empty;
            this.cbState.SelectedIndex = 0;
            this.txtZip.Text = string.Empty;
            this.cbCountry.SelectedValue = "US";
            this.txtPhone.Text = string.Empty;
        }

        /// <summary>
        /// Empties the read-mode card display and its security code box.
        /// </summary>
        private void ClearReadFields()
        {
            this.tbBillingAddress.Text = string.Empty;
            this.tbBillingZip.Text = string.Empty;
            this.tbCardNumber.Text = string.Empty;
            this.tbExpiration.Text = string.Empty;
            this.pbCVV1.Password = string.Empty;
        }

        /// <summary>
        /// Empties the new-card inputs shown in edit mode.
        /// </summary>
        private void ClearEditFields()
        {
            this.txtCardNumber.Text = string.Empty;
            this.txtBillingAddress.Text = string.Empty;
            this.txtBillingZip.Text = string.Empty;
            this.pbCVV2.Password = string.Empty;
        }

        /// <summary>
        /// Load calls this after InitializeDropDowns so that no text from a previous request
        /// survives before the new request's values are filled in.
        /// </summary>
        private void ClearAllFields()
        {
            this.ClearCustomerFields();
            this.ClearReadFields();
            this.ClearEditFields();
        }

        #endregion

        #region Page-level Events

        /// <summary>
        /// Stores the request as the shared request, resets the form and fills the contact fields
        /// from the customer. With saved cards, it lists them after the one-time entry and switches
        /// to read mode showing the chosen card. Without saved cards, it stays in edit mode and
        /// clears the request's card. A null request is stored but leaves the form as it was, and a
        /// request without a customer only gets the reset.
        /// </summary>
        public void Load(PurchaseRequest req)
        {
            this._purchaseRequest = req;
            //Ensure a request exists to do work with
            if (this._purchaseRequest == null)
                return;

            this.InitializeDropDowns();
            this.ClearAllFields();

            //Prepopulate the form with all necessary fields
            if (req.Customer != null)
            {
                //Load the customer information
                this.txtFirstName.Text = req.Customer.FirstName;
                this.txtLastName.Text = req.Customer.LastName;
                this.txtAddress.Text = req.Customer.Address;
                this.txtAddress2.Text = req.Customer.Address2;
                this.txtCity.Text = req.Customer.City;
                this.cbState.SelectedValue = req.Customer.State;
                this.txtZip.Text = req.Customer.Zip;
                this.cbCountry.SelectedValue = req.Customer.Country;
                this.txtPhone.Text = req.Customer.Telephone;

                //Load the list of cards into the combo box
                if (req.Customer.Cards != null && req.Customer.Cards.Count > 0)
                {
                    //populate the list of cards
                    foreach (CreditCard card in req.Customer.Cards)
                    {
                        this.cbSavedCC.Items.Add
                        (
                            new ComboBoxItem
                            {
                                Content = card.CardName,
                                DataContext = card
                            }
                        );
                    }
                    // Saved cards exist, so the form opens in read mode, where the user only types
                    // the security code.
                    this.tcPayment.SelectedValue = "read";
                    this.spEditLinks.Visibility = Visibility.Visible;

                    //populate the read fields with the selected credit card or the first card
                    if (req.Card == null)
                    {
                        // No card on the request, so the first saved card (index 1, just after the
                        // one-time entry) is selected and becomes the request's card.
                        this.cbSavedCC.SelectedIndex = 1;
                        this._purchaseRequest.Card = (this.cbSavedCC.SelectedValue as ComboBoxItem).DataContext as CreditCard;
                    }
                    else
                    {
                        // Looks for the request's card among the listed items using ==. A match is
                        // selected; with no match, the first saved card is used as if none had
                        // been given.
                        bool found = false;
                        foreach (ComboBoxItem item in this.cbSavedCC.Items)
                        {
                            // The one-time item has a null DataContext, so it could only match a
                            // null card, which this branch excludes.
                            if ((item.DataContext as CreditCard) == this._purchaseRequest.Card)
                            {
                                found = true;
                                item.IsSelected = true;
                            }
                        }
                        if (!found)
                        {
                            this.cbSavedCC.SelectedIndex = 1;
                            this._purchaseRequest.Card = (this.cbSavedCC.SelectedValue as ComboBoxItem).DataContext as CreditCard;
                        }
                    }

                    //Load the card details in the read-only version
                    CreditCard selCard = (this.cbSavedCC.SelectedValue as ComboBoxItem).DataContext as CreditCard;
                    // Fills the read-only display from whichever card ended up selected. The
                    // expiration shows the year, a hyphen, then the month.
                    this.tbCardNumber.Text = selCard.CardNumber;
                    this.tbBillingAddress.Text = selCard.Address;
                    this.tbBillingZip.Text = selCard.Zip;
                    this.tbExpiration.Text = selCard.CardExpirationYear + "-" + selCard.CardExpirationMonth;

                    //Do not load the CSC for security reasons
                }
                else
                {
                    //Re-init as default
                    this.cbSavedCC.SelectedIndex = 0;
                    // A customer with no saved cards cannot have a preselected card, so any card
                    // on the request is dropped and the one-time entry stays selected.
                    req.Card = null;
                    this.tcPayment.SelectedValue = "edit";
                    this.spEditLinks.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region Events, Delegates, and Event Triggers
        //Custom events
        public delegate void PurchaseContinueEventHandler(object sender, PurchaseTransactionEventArgs e);
        /// <summary>
        /// Raised once the payment details are in the request and any requested save has succeeded;
        /// the argument carries the shared request.
        /// </summary>
        public event PurchaseContinueEventHandler PurchaseContinue;

        public delegate void EditCCEventHandler(object sender, PurchaseTransactionEventArgs e);
        /// <summary>
        /// Raised by lnkEditCard_Click with the request whose Card is the selected saved card.
        /// </summary>
        public event EditCCEventHandler EditCC;
        #endregion

        #region Control-level Events

        /// <summary>
        /// Checks the form in a fixed order and stops at the first failure, showing a message and
        /// focusing that control. The contact fields are always checked. With isRead true (a saved
        /// card is selected), only the read-mode security code follows. Otherwise it checks the new
        /// card's number, code, billing address and zip, then passes the number to
        /// VerifyCardNumber. Only local copies of the text go in by ref, so the boxes themselves
        /// are not changed here.
        /// </summary>
        private bool ValidatePurchasePayFields(bool isRead)
        {
            //Validate the purchase fields
            string firstName = this.txtFirstName.Text;
            string lastName = this.txtLastName.Text;
            string billAddress = this.txtAddress.Text;
            string city = this.txtCity.Text;
            string zip = this.txtZip.Text;
            string phone = this.txtPhone.Text;

            if (!ValidationUtils.ValidateStringParameter(ref firstName, true, true, true, 32))
            {
                ShowMessageDialog("Validation Error", "Please provide a valid first name.");
                this.txtFirstName.Focus();
                return false;
            }
            if (!ValidationUtils.ValidateStringParameter(ref lastName, true, true, true, 32))
            {
                ShowMessageDialog("Validation Error", "Please provide a valid last name.");
                this.txtLastName.Focus();
                return false;
            }
            if (!ValidationUtils.ValidateStringParameter(ref billAddress, true, true, false, 50))
            {
                ShowMessageDialog("Validation Error", "Please provide a billing address.");
                this.txtAddress.Focus();
                return false;
            }
            if (!ValidationUtils.ValidateStringParameter(ref city, true, true, false, 50))
            {
                ShowMessageDialog("Validation Error", "Please provide a valid city.");
                this.txtCity.Focus();
                return false;
            }
            if (!ValidationUtils.ValidateStringParameter(ref zip, true, true, true, 15))
            {
                ShowMessageDialog("Validation Error", "Please provide a valid billing zip code.");
                this.txtZip.Focus();
                return false;
            }
            // The phone check passes false for the first two flags, where every other field passes
            // true, so phone is handled differently from the other fields.
            if (!ValidationUtils.ValidateStringParameter(ref phone, false, false, true, 20))
            {
                ShowMessageDialog("Validation Error", "Please provide a valid phone number format.");
                this.txtPhone.Focus();
                return false;
            }
            if (isRead)
            {
                string cvv = pbCVV1.Password;
                if (!ValidationUtils.ValidateStringParameter(ref cvv, true, true, true, 4))
                {
                    ShowMessageDialog("Validation Error", "Please provide a valid security code.");
                    this.pbCVV1.Focus();
                    return false;
                }
            }
            else
            {
                //Validate the new card info
                string address = this.txtBillingAddress.Text;
                string billZip = this.txtBillingZip.Text;
                string cardNumber = this.txtCardNumber.Text;
                string cvv = this.pbCVV2.Password;

                if (!ValidationUtils.ValidateStringParameter(ref cardNumber, true, true, true, 19))
                {
                    ShowMessageDialog("Validation Error", "Please provide a valid card number.");
                    this.txtCardNumber.Focus();
                    return false;
                }
                if (!ValidationUtils.ValidateStringParameter(ref cvv, true, true, true, 4))
                {
                    ShowMessageDialog("Validation Error", "Please provide a valid security code.");
                    this.pbCVV2.Focus();
                    return false;
                }
                if (!ValidationUtils.ValidateStringParameter(ref address, true, true, false, 50))
                {
                    ShowMessageDialog("Validation Error", "Please provide a billing address.");
                    this.txtBillingAddress.Focus();
                    return false;
                }
                if (!ValidationUtils.ValidateStringParameter(ref billZip, true, true, true, 15))
                {
                    ShowMessageDialog("Validation Error", "Please provide a valid billing zip code.");
                    this.txtBillingZip.Focus();
                    return false;
                }
                // Runs after the length checks, so VerifyCardNumber only sees a number that
                // already passed ValidateStringParameter.
                if (!ValidationUtils.VerifyCardNumber(cardNumber))
                {
                    ShowMessageDialog("Validation Error", "Please provide a valid card number.");
                    this.txtCardNumber.Focus();
                    return false;
                }
                // Sets cbCardType from the number, so btnOk_Click, which reads that combo for the
                // new card, gets a matching type even if the number box never lost focus.
                this.SetCardType(cardNumber);
            }

            return true;
        }

        /// <summary>
        /// Index 0 means a new card, so validation runs in edit mode; any saved card runs it in
        /// read mode. The trimmed contact fields and the signed-in user's email are then copied
        /// into the request's customer, created if missing. The request's card becomes either a new
        /// CreditCard built from the edit fields or the selected saved card with the typed security
        /// code.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!this.ValidatePurchasePayFields(this.cbSavedCC.SelectedIndex != 0))
                return;

            // Starts the busy state; it is ended in CustomerInfoSaveComplete's finally block when
            // a save runs, or in the catch below if anything here throws.
            this.OnAsyncEventStart(new MessageEventArgs("Validating customer information..."));
            try
            {
                if (this._purchaseRequest.Customer == null)
                    this._purchaseRequest.Customer = new Customer();
                this._purchaseRequest.Customer.FirstName = this.txtFirstName.Text.Trim();
                this._purchaseRequest.Customer.LastName = this.txtLastName.Text.Trim();
                this._purchaseRequest.Customer.Email = CurrentApp.UserEmail;
                this._purchaseRequest.Customer.Address = this.txtAddress.Text.Trim();
                this._purchaseRequest.Customer.Address2 = this.txtAddress2.Text.Trim();
                this._purchaseRequest.Customer.City = this.txtCity.Text.Trim();
                this._purchaseRequest.Customer.State = this.cbState.SelectedValue as string;
                this._purchaseRequest.Customer.Zip = this.txtZip.Text.Trim();
                this._purchaseRequest.Customer.Country = this.cbCountry.SelectedValue as string;
                this._purchaseRequest.Customer.Telephone = this.txtPhone.Text.Trim();

                CreditCard ccFirstTime = null;
                //Setup the credit card object (for possible save) or create the existing one to use for the transaction
                if (this.cbSavedCC.SelectedIndex == 0)
                {
                    //If the card is selected for save, save to server first
                    ccFirstTime = new CreditCard();
                    ccFirstTime.CardType = this.cbCardType.SelectedValue as string;
                    // The name is the card type item's content, then " ending in ", then the last
                    // four characters of the trimmed number. For example, a 16-character number
                    // ending in 1111 gives Substring(12, 4) = "1111". A number shorter than four
                    // characters would make Substring throw and land in the catch.
                    ccFirstTime.CardName = ((this.cbCardType.SelectedItem as ComboBoxItem).Content as string) + " ending in " + this.txtCardNumber.Text.Trim().Substring(this.txtCardNumber.Text.Trim().Length - 4, 4);
                    ccFirstTime.CardNumber = this.txtCardNumber.Text.Trim();
                    ccFirstTime.Address = this.txtBillingAddress.Text.Trim();
                    ccFirstTime.Zip = this.txtBillingZip.Text.Trim();
                    ccFirstTime.CardExpirationMonth = this.cbExpMonth.SelectedValue.ToString();
                    ccFirstTime.CardExpirationYear = this.cbExpYear.SelectedValue.ToString();
                    ccFirstTime.CVV = this.pbCVV2.Password;

                    this._purchaseRequest.Card = ccFirstTime;
                }
                else
                {
                    // A saved card's security code comes from the read-mode box on each purchase
                    // and is written onto the saved card object itself.
                    this._purchaseRequest.Card = (this.cbSavedCC.SelectedItem as ComboBoxItem).DataContext as CreditCard;
                    this._purchaseRequest.Card.CVV = this.pbCVV1.Password;
                }

                //Save customer - If this is a new card and it is checked to save, save and when response comes back, notify that save was successful and continue
                if (this.chkSaveCC.IsChecked != null && this.chkSaveCC.IsChecked.Value)
                {
                    // With the save box ticked, continuing waits for the server:
                    // CustomerInfoSaveComplete raises PurchaseContinue only after a successful
                    // save. The box is read whichever card is selected, so a saved card is handed
                    // to the loader as well.
                    CustomerInfoSaveLoader loader = new CustomerInfoSaveLoader();
                    loader.Proxy = CurrentApp.ProxyClient;
                    loader.Customer = this._purchaseRequest.Customer;
                    loader.Card = this._purchaseRequest.Card;
                    loader.CustomerInfoSaveComplete += new CustomerInfoSaveLoader.CustomerInfoSaveCompleteEventHandler(this.CustomerInfoSaveComplete);
                    loader.DoWorkAsync();
                }
                else
                {
                    // Without a save, the purchase continues at once with the request as filled in
                    // above.
                    this.OnPurchaseContinue(new PurchaseTransactionEventArgs(this._purchaseRequest, null));
                }
            }
            catch (Exception)
            {
                // Shows a generic error and ends the busy state started above.
                this.ShowMessageDialog("Purchase Error", 
                "An unexpected error occurred while trying to continue your purchase.  "
                + "Please reload the page and try again, and if the problem continues, contact support.");
                this.OnAsyncEventEnd(new MessageEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// Completion callback of the save loader, which casts the sender to that loader. On
        /// failure, the loader's message is shown and the purchase stops. On success, the card
        /// returned by the loader is added to the customer's card list and its MerchantCardId is
        /// copied onto the request's card. The finally block ends the busy state on every path,
        /// including the early return.
        /// </summary>
        private void CustomerInfoSaveComplete(object sender, EventArgs e)
        {
            try
            {
                CustomerInfoSaveLoader loader = sender as CustomerInfoSaveLoader;
                if (!loader.OutSuccess)
                {
                    this.ShowMessageDialog("Application Error", loader.OutErrorMsg);
                    return;
                }

                //Set the new card to the new customer cards list and continue with purchase
                if (loader.Card != null) //should not be null...
                {
                    this._purchaseRequest.Customer.Cards.Add(loader.Card);
                    this._purchaseRequest.Card.MerchantCardId = loader.Card.MerchantCardId;
                }

                this.OnPurchaseContinue(new PurchaseTransactionEventArgs(this._purchaseRequest, null));
            }
            catch (Exception)
            {
                this.ShowMessageDialog("Purchase Error", 
                "An unexpected error occurred while trying to continue your purchase.  "
                + "Please reload the page and try again, and if the problem continues, contact support.");
            }
            finally
            {
                this.OnAsyncEventEnd(new MessageEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached to PurchaseContinue.
        /// </summary>
        protected virtual void OnPurchaseContinue(PurchaseTransactionEventArgs e)
        {
            if (this.PurchaseContinue != null)
                this.PurchaseContinue(this, e);
        }

        /// <summary>
        /// Opens the security code help as a modal popup owned by this control's window; ShowDialog
        /// blocks until the popup is closed.
        /// </summary>
        private void lnkAboutCVV_Click(object sender, RoutedEventArgs e)
        {
            //Go to the help form
            CSCHelpForm form = new CSCHelpForm();
            form.HelpFormClosed += new CSCHelpForm.HelpFormClosedEventHandler(this.HelpFormClosed);

            //Display the form...
            PopupFrame frame = new PopupFrame("Card Security Code Help", form, Window.GetWindow(this));
            frame.AllowScroll = false;
            frame.ShowDialog();
        }

        /// <summary>
        /// Casts the sender to Page and closes the window that hosts it.
        /// </summary>
        private void HelpFormClosed(object sender, EventArgs e)
        {
            //Close the popup frame
            Window win = Window.GetWindow(sender as Page);
            win.Close();
        }

        /// <summary>
        /// Keeps the mode, the edit links and the request's card in step with the saved-card
        /// selection. The IsInitialized check skips events raised while the XAML is still loading,
        /// and the null check skips the moment when the list is emptied. Index 0 switches to edit
        /// mode and clears the request's card. Any other index shows that card in read mode and
        /// makes it the request's card, leaving the security code box as it was.
        /// </summary>
        private void cbSavedCC_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Cascade updates to read fields
            if (this.IsInitialized && this.cbSavedCC.SelectedItem != null)
            {
                if (this.cbSavedCC.SelectedIndex == 0) //One time purchase
                {
                    this.tcPayment.SelectedValue = "edit";
                    this.spEditLinks.Visibility = Visibility.Collapsed;
                    this._purchaseRequest.Card = null;
                }
                else
                {
                    this.tcPayment.SelectedValue = "read";
                    this.spEditLinks.Visibility = Visibility.Visible;
                    CreditCard card = (this.cbSavedCC.SelectedItem as ComboBoxItem).DataContext as CreditCard;
                    this.tbBillingAddress.Text = card.Address;
                    this.tbBillingZip.Text = card.Zip;
                    this.tbCardNumber.Text = card.CardNumber;
                    this.tbExpiration.Text = card.CardExpirationYear + "-" + card.CardExpirationMonth;

                    //Do not populate CVV for security reasons
                    this._purchaseRequest.Card = card;
                }
            }
        }

        /// <summary>
        /// Only a saved card can be edited, and only when the request has a customer; otherwise the
        /// click does nothing.
        /// </summary>
        private void lnkEditCard_Click(object sender, RoutedEventArgs e)
        {
            //Start the update process
            if (this._purchaseRequest.Customer == null || this.cbSavedCC.SelectedIndex == 0)
                return;

            this._purchaseRequest.Card = (this.cbSavedCC.SelectedItem as ComboBoxItem).DataContext as CreditCard;
            this.OnEditCreditCard(new PurchaseTransactionEventArgs(this._purchaseRequest, null));
        }

        /// <summary>
        /// Combo index n stands for card n-1. For example, with two cards the combo has three
        /// items: index 2 maps to card 1 and passes, while an index past the list is rejected. The
        /// one-time entry passes with index 0, but its null DataContext is stopped by the selCard
        /// check below.
        /// </summary>
        private void lnkRemoveCard_Click(object sender, RoutedEventArgs e)
        {
            if (this._purchaseRequest.Customer.Cards.Count <= 0 ||
               this.cbSavedCC.SelectedIndex - 1 >= this._purchaseRequest.Customer.Cards.Count)
            {
                this.ShowMessageDialog("Card Removal Error", 
                "Unable to remove selected credit card. Try removing the card again "
                + "and if the problem continues, contact support.");
                return;
            }

            try
            {
                CreditCard selCard = (this.cbSavedCC.SelectedItem as ComboBoxItem).DataContext as CreditCard;
                if (selCard == null)
                {
                    this.ShowMessageDialog("Card Removal Error",
                        "Unable to remove selected credit card.  " +
                        "Refresh your page and try removing the card again.  " +
                        "If the problem continues, refresh your page" +
                        "contact support.");
                    return;
                }

                //Confirm the user wants to remove the card
                bool? removeConfirm = this.ShowMessageConfirmDialog("Remove Payment Method",
                    "Are you sure you want to remove '" + selCard.CardName + "'?");
                // Dismissing the dialog, which returns null, is treated like answering no.
                if (removeConfirm == null || !removeConfirm.Value)
                    return;

                this.OnAsyncEventStart(new MessageEventArgs("Removing payment method..."));

                // Finds the card in the customer's own list by MerchantCardId rather than by
                // reference, and the id sent to the server is taken from that entry.
                CreditCard internalCard = this._purchaseRequest.Customer.Cards.FirstOrDefault(ccItem => ccItem.MerchantCardId == selCard.MerchantCardId);
                if (internalCard == null)
                {
                    this.ShowMessageDialog("Card Removal Error",
                        "Unable to remove selected credit card.  " +
                        "Refresh your page and try removing the card again.  " +
                        "If the problem continues, refresh your page" +
                        "contact support.");
                    return;
                }

                // The loader gets only the id; CustomerCardRemovalComplete matches the combo item
                // by that same id once the server answers.
                CustomerCardRemovalLoader loader = new CustomerCardRemovalLoader(internalCard.MerchantCardId);
                loader.Proxy = CurrentApp.ProxyClient;
                loader.CustomerCardRemovalComplete += new CustomerCardRemovalLoader.CustomerCardRemovalLoadCompleteEventHandler(this.CustomerCardRemovalComplete);
                loader.DoWorkAsync();
            }
            catch (Exception)
            {
                this.ShowMessageConfirmDialog("Card Removal Error", 
                "An unexpected error occurred while trying to remove your payment method.  "
                + "Please try removing the payment method again, and if the problem continues, contact support.");
                this.OnAsyncEventEnd(new MessageEventArgs("An error occurred while trying to remove your payment method."));
            }
        }

        /// <summary>
        /// Completion callback of the removal loader. On failure, the message is shown and nothing
        /// changes. On success, the first combo item from index 1 whose card has the removed id is
        /// taken out of both the customer's list and the combo. Then the first remaining saved card
        /// is selected in read mode, or the one-time entry in edit mode when none remain. The
        /// finally block ends the busy state on every path.
        /// </summary>
        private void CustomerCardRemovalComplete(object sender, EventArgs e)
        {
            try
            {
                CustomerCardRemovalLoader loader = sender as CustomerCardRemovalLoader;
                if (!loader.OutSuccess)
                {
                    this.ShowMessageDialog("Card Removal Error", loader.OutErrorMsg);
                    return;
                }

                //Locate the card and remove it
                for (int c = 1; c < this.cbSavedCC.Items.Count; c++)
                {
                    CreditCard internalCard = (this.cbSavedCC.Items[c] as ComboBoxItem).DataContext as CreditCard;
                    if (internalCard != null && internalCard.MerchantCardId == loader.CustomerCardId)
                    {
                        this._purchaseRequest.Customer.Cards.Remove((this.cbSavedCC.Items[c] as ComboBoxItem).DataContext as CreditCard);
                        this.cbSavedCC.Items.Remove(this.cbSavedCC.Items[c]);
                        break;
                    }
                }

                // Both the customer's list and the combo are checked before picking index 1, since
                // either could be empty of cards after the removal.
                if (this._purchaseRequest.Customer.Cards.Count > 0 && this.cbSavedCC.Items.Count > 1)
                {
                    this.cbSavedCC.SelectedIndex = 1;
                    this.tcPayment.SelectedValue = "read";
                    this.spEditLinks.Visibility = Visibility.Visible;
                    this._purchaseRequest.Card = (this.cbSavedCC.SelectedItem as ComboBoxItem).DataContext as CreditCard;
                }
                else
                {
                    this.cbSavedCC.SelectedIndex = 0;
                    this.tcPayment.SelectedValue = "edit";
                    this.spEditLinks.Visibility = Visibility.Collapsed;
                    this._purchaseRequest.Card = null;
                }
                // Shows the saved-card grid whenever the combo has any item.
                this.gridSavedCC.Visibility = this.cbSavedCC.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
                this.ShowMessageDialog("Card Removal Error", 
                "An unexpected error occurred while trying to remove the payment method.  "
                + "Please try reloading the page and if the problem continues, contact support.");
            }
            finally
            {
                this.OnAsyncEventEnd(new MessageEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached to EditCC.
        /// </summary>
        protected virtual void OnEditCreditCard(PurchaseTransactionEventArgs e)
        {
            if (this.EditCC != null)
                this.EditCC(this, e);
        }

        /// <summary>
        /// Ticking the box copies the contact address into the billing fields and locks them. The
        /// same handler is attached to the address, second address line and zip boxes, so later
        /// edits there are copied too. Unticking detaches the handler and unlocks the fields but
        /// leaves the last copied text. Removing a new delegate instance works because delegates
        /// for the same method and target compare equal.
        /// </summary>
        private void chkSameBillingInfo_Click(object sender, RoutedEventArgs e)
        {
            if (this.chkSameBillingInfo.IsChecked != null && this.chkSameBillingInfo.IsChecked.Value)
            {
                //Register the event to keep the two in sync
                this.txtAddress.TextChanged += new TextChangedEventHandler(this.txtAddress_TextChanged);
                this.txtAddress2.TextChanged += new TextChangedEventHandler(this.txtAddress_TextChanged);
                this.txtZip.TextChanged += new TextChangedEventHandler(this.txtAddress_TextChanged);
                //use the current values
                string address2 = this.txtAddress2.Text.Trim();
                // For example, "12 Main St" and "Apt 4" give "12 Main St, Apt 4"; an empty second
                // line adds no comma.
                this.txtBillingAddress.Text = this.txtAddress.Text.Trim() + (!string.IsNullOrEmpty(address2) ? ", " + address2 : string.Empty);
                this.txtBillingZip.Text = this.txtZip.Text.Trim();
                //lock the billing fields
                this.txtBillingAddress.IsEnabled = false;
                this.txtBillingZip.IsEnabled = false;
            }
            else
            {
                this.txtAddress.TextChanged -= new TextChangedEventHandler(this.txtAddress_TextChanged);
                this.txtAddress2.TextChanged -= new TextChangedEventHandler(this.txtAddress_TextChanged);
                this.txtZip.TextChanged -= new TextChangedEventHandler(this.txtAddress_TextChanged);
                this.txtBillingAddress.IsEnabled = true;
                this.txtBillingZip.IsEnabled = true;
            }
        }

        /// <summary>
        /// Recomputes both billing fields from the contact fields on every text change in any of
        /// the three subscribed boxes, using the same joining rule as chkSameBillingInfo_Click.
        /// </summary>
        private void txtAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            string address2 = this.txtAddress2.Text.Trim();
            this.txtBillingAddress.Text = this.txtAddress.Text.Trim() + (!string.IsNullOrEmpty(address2) ? ", " + address2 : string.Empty);
            this.txtBillingZip.Text = this.txtZip.Text.Trim();
        }

        /// <summary>
        /// Sets the card type as soon as the user leaves the number box, ahead of the same call
        /// made during validation.
        /// </summary>
        private void txtCardNumber_LostFocus(object sender, RoutedEventArgs e)
        {
            string cardNum = this.txtCardNumber.Text.Trim();
            this.SetCardType(cardNum);
        }

        /// <summary>
        /// Maps the detected type to a fixed position in cbCardType: Amex 0, Discover 1, MasterCard
        /// 2, Visa 3. Those positions must match the order of the items in that combo. Any other
        /// result leaves the current selection unchanged.
        /// </summary>
        private void SetCardType(string cardNum)
        {
            CardType type = ValidationUtils.DetermineCardType(cardNum);
            switch (type)
            {
                case CardType.Amex:
                    {
                        this.cbCardType.SelectedIndex = 0;
                        break;
                    }
                case CardType.Discover:
                    {
                        this.cbCardType.SelectedIndex = 1;
                        break;
                    }
                case CardType.MasterCard:
                    {
                        this.cbCardType.SelectedIndex = 2;
                        break;
                    }
                case CardType.Visa:
                    {
                        this.cbCardType.SelectedIndex = 3;
                        break;
                    }
            }
        }

        #endregion
    }
}

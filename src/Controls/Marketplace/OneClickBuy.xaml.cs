/*
 * Runs a one-click purchase page. LoadProduct starts an asynchronous customer load. Its completion
 * either fills the card list and item view, or hands the request to payment editing when there is
 * no card. The get-now button copies the chosen card and CVV into the shared purchase request and
 * starts an asynchronous purchase. That purchase's completion either queues downloads and raises
 * GetItNowComplete, or offers to drop unavailable products and continue. Every step reads or
 * changes _purchaseRequest, so LoadProduct must run before the buttons are used.
 */
namespace Belrezo.AvenueClient.Controls.Marketplace {
    using Belrezo.AvenueClient.AppServices;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Belrezo.AvenueClient.Base;
    using Belrezo.AvenueClient.Controls.Spinners;
    using Belrezo.AvenueClient.EventHandlers;
    using Belrezo.AvenueClient.MasterTemplates;
    using Belrezo.Common.Objects;
    using Belrezo.Util.Logging;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Interaction logic for OneClickBuy.xaml
    /// </summary>
    public partial class OneClickBuy : AVPageBase {
        /// <summary>
        /// Raised with the server's purchase response after a successful purchase, just before the
        /// window closes.
        /// </summary>
        public delegate void GetItNowCompleteEventHandler(object sender, PurchaseResponse e);
        public event GetItNowCompleteEventHandler GetItNowComplete;

        /// <summary>
        /// Raised with the pending request when the customer has no card or chooses to edit
        /// payment; the window closes right after.
        /// </summary>
        public delegate void EditPaymentInfoEventHandler(object sender, PurchaseRequest e);
        public event EditPaymentInfoEventHandler EditPaymentInfo;

        /// <summary>
        /// The request built up across the customer load, card choice and product removal steps;
        /// set by LoadProduct.
        /// </summary>
        PurchaseRequest _purchaseRequest;
        /// <summary>
        /// Holds the response from the last successful purchase, which is passed to
        /// GetItNowComplete.
        /// </summary>
        PurchaseResponse _purchaseResponse;

        public OneClickBuy() {
            InitializeComponent();
        }

        /// <summary>
        /// Makes the overlay grid visible and passes the text and flag on to the loader control;
        /// HideSpinner collapses only the grid.
        /// </summary>
        public void ShowSpinner(string spinnerText, bool showSpinner) {
            gridSpinner.Visibility = Visibility.Visible;
            loader.Show(spinnerText, showSpinner);
        }

        public void HideSpinner() {
            gridSpinner.Visibility = Visibility.Collapsed;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000")]
        public void LoadProduct(PurchaseRequest req) {
            try {
                ShowSpinner("Loading customer data...", true);
                _purchaseRequest = req;
                // Clearing the card list first keeps a repeated load from appending the same cards
                // twice.
                cbCards.Items.Clear();
                CustomerInfoLoader cil = new CustomerInfoLoader();
                cil.Proxy = CurrentApp.ProxyClient;
                cil.CustomerInfoLoadComplete += new CustomerInfoLoader.CustomerInfoLoadCompleteEventHandler(CustomerInfoLoadComplete);
                // Returns at once; the result arrives through CustomerInfoLoadComplete, and only
                // exceptions raised while starting the load reach the catch below.
                cil.DoWorkAsync();
            }
            catch (Exception ex) {
                EventLogger.LogException(ex, "An error occurred while trying to retrieve customer information.");
                ShowMessageDialog("PURCHASE ERROR", "An error occurred while trying to load customer information.  Please reload this page.");
                HideSpinner();
            }
        }

        private void CustomerInfoLoadComplete(object sender, EventArgs e) {
            try {
                CustomerInfoLoader cil = sender as CustomerInfoLoader;

                // On a failed load the request's customer is set to null and the card list stays
                // empty.
                if (!cil.OutSuccess) {
                    HideSpinner();
                    ShowMessageDialog("Customer Load Error", "An error occurred while loading your customer information.  Please try reloading the page and if the problem continues, contact support.");
                    _purchaseRequest.Customer = null;
                    return;
                }

                _purchaseRequest.Customer = cil.OutCustomer;

                //If customer null or doesn't have a card, then load into the edit payment form
                if(_purchaseRequest.Customer == null || _purchaseRequest.Customer.Cards.Count <= 0){
                    // With no customer or no cards there is nothing to pick, so the request goes
                    // to the payment editor and this window closes.
                    OnEditPaymentInfo(_purchaseRequest);
                    Window.GetWindow(this).Close();
                    return;
                }

                //Load their credit card info
                foreach (CreditCard card in cil.OutCustomer.Cards) {
                    // Each item shows the card name, carries the card type as its data context and
                    // keeps the card itself in Tag, which btnGetNow_Click reads back.
                    cbCards.Items.Add(new ComboBoxItem() {
                        Content = card.CardName,
                        DataContext = card.CardType,
                        Tag = card
                    });
                }

                //Load purchase info
                pivItems.Load(_purchaseRequest);
            }
            catch (Exception) {
                ShowMessageDialog("Customer Load Error", "An error occurred while loading your customer information.  Please try reloading the page and if the problem continues, contact support.");
                HideSpinner();
            }
        }

        private void btnEditPayment_Click(object sender, RoutedEventArgs e) {
            OnEditPaymentInfo(_purchaseRequest);
            Window.GetWindow(this).Close();
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000")]
        private void btnGetNow_Click(object sender, RoutedEventArgs e) {
            ShowSpinner("Please wait while we process your purchase...", true);

            try {
                ComboBoxItem selectedCard = cbCards.SelectedItem as ComboBoxItem;
                // A missing selection and a Tag that isn't a CreditCard both leave Card null.
                _purchaseRequest.Card = selectedCard == null ? null : selectedCard.Tag as CreditCard;

                if (_purchaseRequest.Card == null) {
                    ShowMessageDialog("TRANSACTION ERROR", "An unexpected error occurred while trying to complete your purchase.  Please close this window and attempt your purchase again.");
                    return;
                }

                // The CVV is read from the password box at click time and stored on the selected
                // card object.
                _purchaseRequest.Card.CVV = pbCVV.Password;
                _purchaseRequest.IsPrePurchase = false;

                ProductPurchaser pp = new ProductPurchaser();
                pp.Proxy = CurrentApp.ProxyClient;
                pp.PurchaseRequest = _purchaseRequest;
                pp.ProductPurchaseComplete += new ProductPurchaser.ProductPurchaseCompleteEventHandler(ProductPurchaseComplete);
                // Completion is handled in ProductPurchaseComplete, whose finally block hides the
                // spinner.
                pp.DoWorkAsync();
            }
            catch (Exception ex) {
                EventLogger.LogException(ex, "An error occurred while trying to complete a download purchase.");
                HideSpinner();
                ShowMessageDialog("Transaction Error", "An unexpected error occurred during your purchase.  Please attempt your purchase again and if the problem continues, contact support.");
            }
        }

        private void ProductPurchaseComplete(object sender, EventArgs e) {
            try {
                ProductPurchaser pp = sender as ProductPurchaser;

                if (pp == null) {
                    return;
                }

                if (!pp.OutSuccess) {

                    //Check if outage or bad product
                    if (pp.PurchaseResponse.UnavailableProducts != null && pp.PurchaseResponse.UnavailableProducts.Count > 0) {

                        // If every requested product came back unavailable there is nothing left
                        // to buy, for example 3 requested and 3 unavailable, so only an error is
                        // shown.
                        if (_purchaseRequest.RequestedProducts.Count == pp.PurchaseResponse.UnavailableProducts.Count) {
                            ShowMessageDialog("License Generation Error", "A license could not be generated for your products at this time.  Please check back later.");
                            return;
                        }

                        // Otherwise the unavailable products are matched by ProductId back to
                        // their request entries, skipping any with no match; with 3 requested and
                        // 1 unavailable, one entry is offered for removal.
                        List<ProductPurchaseRequest> prs = new List<ProductPurchaseRequest>();
                        ProductPurchaseRequest pr;

                        foreach (Product prod in pp.PurchaseResponse.UnavailableProducts) {
                            pr = _purchaseRequest.RequestedProducts.FirstOrDefault(curr => curr.ProductId == prod.ProductId);

                            if (pr != null) {
                                prs.Add(pr);
                            }
                        }

                        PurchaseProductRemoval ppr = new PurchaseProductRemoval();
                        ppr.LoadProducts(prs);
                        ppr.ContinuePurchase += new PurchaseProductRemoval.ContinuePurchaseEventHandler(ContinuePurchase);
                        ppr.CancelPurchase += new PurchaseProductRemoval.CancelPurchaseEventHandler(CancelPurchase);

                        // The removal form runs modally. Its ContinuePurchase handler redraws the
                        // remaining items, and its CancelPurchase handler closes the window.
                        PopupFrame popUp = new PopupFrame("License Generation Error", ppr, Window.GetWindow(this));
                        popUp.ShowDialog();
                    }
                    else {
                        // A failure with no unavailable products shows the purchaser's own error
                        // message.
                        ShowMessageDialog("Transaction Error", pp.OutErrorMsg);
                    }

                    return;
                }

                //Queue downloads
                foreach (ProductPurchaseRequest prod in _purchaseRequest.RequestedProducts) {
                    // Only the first version of each product is queued, and products with no
                    // versions are skipped.
                    if (prod.Versions != null && prod.Versions.Count > 0 && prod.Versions[0] != null) {
                        CurrentApp.QueueDownload(prod, prod.Versions[0]);
                    }
                }

                //Content complete
                _purchaseResponse = pp.PurchaseResponse;
                // Listeners are notified before the window closes.
                OnGetItNowComplete(_purchaseResponse);

                //Close window
                Window.GetWindow(this).Close();

            }
            catch (Exception ex) {
                EventLogger.LogException(ex, "An error occurred while trying to process a transaction by the user.");
                ShowMessageDialog("Transaction Error", "An unexpected error occurred while trying to process your transaction.  Error: " + ex.Message);
            }
            finally {
                // Runs on every exit path, including the early returns above.
                HideSpinner();
            }
        }

        private void CancelPurchase(object sender, EventArgs e) {
            Window.GetWindow(this).Close();
        }

        private void ContinuePurchase(object sender, ProductPurchaseEventArgs e) {

            //Remove products from request
            foreach (ProductPurchaseRequest p in e.Products) {
                // The index steps back after each removal so the element shifted into slot i is
                // checked too. For example, removing B from [A, B, B] deletes index 1, resets i to
                // 0, then finds the second B at index 1, so every matching entry goes.
                for (int i = 0; i < _purchaseRequest.RequestedProducts.Count; i++) {
                    if (_purchaseRequest.RequestedProducts[i].ProductId == p.ProductId) {
                        _purchaseRequest.RequestedProducts.RemoveAt(i);
                        i--;
                    }
                }
            }

            //Redraw
            pivItems.Load(_purchaseRequest);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            Window.GetWindow(this).Close();
        }

        private void AsyncEventStart(object sender, MessageEventArgs e) {
            // Shows the spinner with the message carried by the event.
            ShowSpinner(e.Message, true);
        }

        private void AsyncEventEnd(object sender, MessageEventArgs e) {
            HideSpinner();
        }

        protected virtual void OnGetItNowComplete(PurchaseResponse e) {
            // Raises GetItNowComplete only when a handler is attached.
            if (GetItNowComplete != null) {
                GetItNowComplete(this, e);
            }
        }

        protected virtual void OnEditPaymentInfo(PurchaseRequest e) {
            if (EditPaymentInfo != null) {
                EditPaymentInfo(this, e);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000")]
        private void lnkAboutCVV2_Click(object sender, RoutedEventArgs e) {
            CSCHelpForm csc = new CSCHelpForm();
            csc.HelpFormClosed += new CSCHelpForm.HelpFormClosedEventHandler(HelpFormClosed);

            //Show popup
            PopupFrame popUp = new PopupFrame("Card Security Code Help", csc, Window.GetWindow(this));
            // Scrolling is turned off for the help popup, which is shown modally over this page's
            // window.
            popUp.AllowScroll = false;
            popUp.ShowDialog();
        }

        private void HelpFormClosed(object sender, EventArgs e) {
            // Closes the window hosting the page that raised the event, which is the help popup
            // rather than this page's window.
            Window w = Window.GetWindow(sender as Page);
            w.Close();
        }

        private void TransactionCancelled(object sender, EventArgs e) {
            // Closes this page's window when a transaction is cancelled.
            Window.GetWindow(this).Close();
        }
    }
}

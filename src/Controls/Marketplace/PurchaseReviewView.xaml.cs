/*
 * Shows a pending purchase for final review and submits it. SetTransactionInfo must run first: it
 * stores the request, fills the item list and the card, address and phone text, and later handlers
 * read and change that stored request. The OK button checks the terms checkbox, starts a busy
 * state and sends the request through ProductPurchaser. ProductPurchaseComplete ends the busy
 * state, then either reports the failure or raises PurchaseProcessed and queues downloads. When
 * only some products fail licensing, a removal popup lets the user drop them from the stored
 * request or navigate back.
 */
namespace Belrezo.AvenueClient.Controls.Marketplace
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Navigation;
    using Belrezo.AvenueClient.AppServices;
    using Belrezo.AvenueClient.Base;
    using Belrezo.AvenueClient.Controls.SignUp;
    using Belrezo.AvenueClient.EventHandlers;
    using Belrezo.AvenueClient.MasterTemplates;
    using Belrezo.Common.Objects;
    using Belrezo.Util.Logging;

    /// <summary>
    /// Interaction logic for PurchaseReviewView.xaml
    /// </summary>
    public partial class PurchaseReviewView : AVUserControlBase
    {
        #region Delegates/Events

        /// <summary>
        /// Raised through OnChangePaymentInfo when the change link is clicked; the host decides how
        /// payment details are edited.
        /// </summary>
        public delegate void ChangePaymentInfoHandler(object sender, EventArgs e);
        public event ChangePaymentInfoHandler ChangePaymentInfo;

        /// <summary>
        /// Raised only after a successful purchase, before the purchased products are queued for
        /// download, and carries both the request and the service response.
        /// </summary>
        public delegate void PurchaseProcessedHandler(object sender, PurchaseTransactionEventArgs e);
        public event PurchaseProcessedHandler PurchaseProcessed;

        #endregion

        #region Class Variables

        /// <summary>
        /// The request under review. Handlers edit its RequestedProducts in place, so removals here
        /// change what a later OK click submits.
        /// </summary>
        private PurchaseRequest _purchaseRequest = null;

        #endregion

        #region Constructor
               
        public PurchaseReviewView()
        {                
                InitializeComponent();                
        }

        #endregion

        #region Public Members

        public void SetTransactionInfo(PurchaseRequest req)
        {
            // Because && binds tighter than ||, this returns when req is null or when both the
            // product and gift lists are null or empty; a request with zero products and one gift
            // passes.
            if (req == null || (req.RequestedProducts == null || req.RequestedProducts.Count <= 0) && (req.RequestedGifts == null || req.RequestedGifts.Count <= 0))
            {
                return;
            }

            // Each failed guard returns silently and leaves any earlier stored request and
            // displayed text unchanged.
            if (req.Customer == null)
            {
                return;
            }

            if (req.Card == null)
            {
                return;
            }

            _purchaseRequest = req;

            pivItems.Load(_purchaseRequest);

            tbPaymentInfo.Text = req.Card.CardName;

            // Address2 carries its own trailing newline inside placeholder {3}, so an empty
            // Address2 adds no blank line. With Address2 "Suite 4" the text has five lines (name,
            // street, Suite 4, city/state/zip, country); with it empty, four.
            tbAddress.Text = string.Format("{0} {1}\n{2}\n{3}{4}, {5} {6}\n{7}", req.Customer.FirstName,
                                                                                       req.Customer.LastName,
                                                                                       req.Customer.Address,
                                                                                       string.IsNullOrEmpty(req.Customer.Address2) ? string.Empty : req.Customer.Address2 + "\n",
                                                                                       req.Customer.City,
                                                                                       req.Customer.State,
                                                                                       req.Customer.Zip,
                                                                                       req.Customer.Country);

            tbPhone.Text = req.Customer.Telephone;
        }

        #endregion

        #region Private Members

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            
                // IsChecked is a nullable bool, so a null state counts as not agreed.
                if (chkAgree.IsChecked == null || !chkAgree.IsChecked.Value)
                {
                    ShowMessageDialog("Validation Error", "You must agree to the Belrezo Terms of Service to continue with your purchase.");
                    return;
                }

                // The busy state begun here ends in ProductPurchaseComplete's finally block, or in
                // the catch below if the purchase cannot be started.
                OnAsyncEventStart(new MessageEventArgs("Please wait while we process your purchase..."));

                try
                {
                    // Marks the request as the real purchase before it is handed to the purchaser.
                    _purchaseRequest.IsPrePurchase = false;
                    ProductPurchaser client = new ProductPurchaser();
                    client.Proxy = CurrentApp.ProxyClient;
                    client.PurchaseRequest = _purchaseRequest;
                    // The handler is attached before DoWorkAsync starts, so the completion cannot
                    // arrive unobserved.
                    client.ProductPurchaseComplete += new ProductPurchaser.ProductPurchaseCompleteEventHandler(ProductPurchaseComplete);
                    client.DoWorkAsync();
                }
                catch (Exception ex)
                {
                    EventLogger.LogException(ex, "An error occurred while trying to complete a download purchase.");
                    OnAsyncEventEnd(null);
                    ShowMessageDialog("Transaction Error", "An unexpected error occurred during your purchase.  Please attempt your purchase again and if the problem continues, contact support.");
                }
                        
        }


        private void ProductPurchaseComplete(object sender, EventArgs e)
        {
            

            try
            {
                ProductPurchaser client = sender as ProductPurchaser;

                // Any return inside this try, including this one, still runs the finally block
                // that clears the busy state.
                if (client == null)
                {
                    return;
                }

                if (!client.OutSuccess)
                {
                    if (client.PurchaseResponse.UnavailableProducts != null && client.PurchaseResponse.UnavailableProducts.Count > 0)
                    {
                        // Compares counts only. When the number of unavailable products equals the
                        // number requested, the error is shown and nothing is offered for removal;
                        // with 3 requested and 1 unavailable, the removal popup is shown instead.
                        if (_purchaseRequest.RequestedProducts.Count == client.PurchaseResponse.UnavailableProducts.Count)
                        {
                            ShowMessageDialog("LICENSE ERROR", client.OutErrorMsg);
                        }
                        
                        else
                        {
                            // Maps each unavailable product back to the request entry with the
                            // same ProductId, so the popup gets the same objects ContinuePurchase
                            // later matches against; unmatched ids are skipped.
                            List<ProductPurchaseRequest> prodList = new List<ProductPurchaseRequest>();
                            foreach (Product p1 in client.PurchaseResponse.UnavailableProducts)
                            {
                                ProductPurchaseRequest prod = _purchaseRequest.RequestedProducts.FirstOrDefault(curr => (curr as Product).ProductId == p1.ProductId);

                                if (prod != null)
                                {
                                    prodList.Add(prod);
                                }
                            }

                            PurchaseProductRemoval prodRemoval = new PurchaseProductRemoval();
                            prodRemoval.LoadProducts(prodList);
                            prodRemoval.ContinuePurchase += new PurchaseProductRemoval.ContinuePurchaseEventHandler(ContinuePurchase);
                            prodRemoval.CancelPurchase += new PurchaseProductRemoval.CancelPurchaseEventHandler(CancelPurchase);

                            PopupFrame frm = new PopupFrame("License Generation Error", prodRemoval, Window.GetWindow(this));
                            // ShowDialog blocks until the popup closes, by which time
                            // ContinuePurchase or CancelPurchase may already have run.
                            frm.ShowDialog();
                        }
                    }
                    else
                    {
                        ShowMessageDialog("TRANSACTION ERROR", client.OutErrorMsg);
                    }
                    // Failure paths end here, so no downloads are queued.
                    return;
                }

                else
                {
                    OnPurchaseProcessed(new PurchaseTransactionEventArgs(client.PurchaseRequest, client.PurchaseResponse));
                }

                // Handle the download queue                
                {
                    try
                    {
                        // Only entries with a positive ProductId and a non-null first version are
                        // queued, and only that first version is downloaded.
                        foreach (ProductPurchaseRequest req in _purchaseRequest.RequestedProducts)
                        {
                            if (req.ProductId > 0 && req.Versions != null && req.Versions.Count > 0 && req.Versions[0] != null)
                            {
                                CurrentApp.QueueDownload(req as Product, req.Versions[0]);
                            }
                        }                        
                    }
                    catch (Exception)
                    {
                        // A download failure stops the remaining queueing but does not undo the
                        // purchase, which PurchaseProcessed has already reported.
                        ShowMessageDialog("Download Error", "Your purchase was processed successfully, but there was a problem starting the download for one or more products.  Please go to your download history and attempt to re-download the product, and if you continue to experience problems, contact support.");
                    }                    
                }

            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to process a transaction by the user.");
                ShowMessageDialog("Transaction Error", "An unexpected error occurred while trying to process your transaction.  Error: " + ex.Message);
            }
            finally
            {
                OnAsyncEventEnd(new MessageEventArgs(string.Empty));
            }      
        }


        private void CancelPurchase(object sender, EventArgs e)
        {
            // Navigates back only when the hosting navigation has history; otherwise the view
            // stays as it is.
            NavigationService nav = NavigationService.GetNavigationService(this);

            if (nav.CanGoBack)
            {
                nav.GoBack();
            }
        }

        private void ContinuePurchase(object sender, ProductPurchaseEventArgs e)
        {
            foreach (ProductPurchaseRequest prod in e.Products)
            {
                // Removes every entry with the matching ProductId; i-- re-checks the same index
                // after RemoveAt shifts the list. With ids [5, 5, 7] and 5 removed, index 0 is
                // removed twice, leaving [7].
                for (int i = 0; i < _purchaseRequest.RequestedProducts.Count; i++)
                {
                    if ((_purchaseRequest.RequestedProducts[i] as Product).ProductId == prod.ProductId)
                    {
                        _purchaseRequest.RequestedProducts.RemoveAt(i);
                        i--;
                    }
                }
            }

            // Reloads the item list so it matches the shortened request; the user must press OK
            // again to resubmit.
            pivItems.Load(_purchaseRequest);
        }

        

        private void lnkChange_Click(object sender, RoutedEventArgs e)
        {            
            
                OnChangePaymentInfo(EventArgs.Empty);
            
                       
        }

        private void lnkAgreement_Click(object sender, RoutedEventArgs e)
        {
            TOSAgreement ag = new TOSAgreement(DocumentType.TermsOfService);

            PopupFrame frm = new PopupFrame("Belrezo Terms Of Service", ag, Window.GetWindow(this));
            // Subscribed before ShowDialog blocks. Accepting the terms ticks the agreement box and
            // closes the popup captured in this closure.
            ag.LicenseOk += delegate { chkAgree.IsChecked = true; frm.Close(); };
            frm.AllowScroll = false;
            frm.ShowDialog();            
        }

        private void PivItems_ProductRemoved(object sender, ProductPurchaseEventArgs e)
        {
            
            // Null or empty lists are ignored.
            if (e.Products == null || e.Products.Count <= 0)
            {
                return;
            }


            // Drops the items removed in the list from the stored request, so a later OK click
            // leaves them out.
            foreach (ProductPurchaseRequest req in e.Products)
            {
                _purchaseRequest.RequestedProducts.Remove(req);
            }            
        }

        private void PivItems_TransactionCancelled(object sender, EventArgs e)
        {
                NavigationService nav = NavigationService.GetNavigationService(this);

                if (nav.CanGoBack)
                {
                    nav.GoBack();
                }            
        }

        #endregion

        #region Event Raising

        protected virtual void OnChangePaymentInfo(EventArgs e)
        {
            if (ChangePaymentInfo != null)
            {
                ChangePaymentInfo(this, e);
            }
        }

        protected virtual void OnPurchaseProcessed(PurchaseTransactionEventArgs e)
        {
            if (PurchaseProcessed != null)
            {
                PurchaseProcessed(this, e);
            }
        }

        #endregion

        #region PUBLIC PROPERTIES

        public PurchaseRequest PurchaseRequest
        {
            get
            {
                // Never returns null: with no stored request the getter creates and stores an
                // empty one, which later handlers then use.
                if (_purchaseRequest == null)
                {
                    _purchaseRequest = new PurchaseRequest();
                }

                return _purchaseRequest;
            }
            set
            {
                _purchaseRequest = value;
            }
        }

        #endregion

        #region asyncevents
        /// <summary>
        /// Relays the item list's busy-state events through this view's own events, so listeners of
        /// this view see them too.
        /// </summary>
        private void pivItems_AsyncEventStart(object sender, MessageEventArgs e)
        {
            OnAsyncEventStart(e);

        }

        private void pivItems_AsyncEventEnd(object sender, MessageEventArgs e)
        {
            OnAsyncEventEnd(e);
        
        }
        #endregion
    }
}

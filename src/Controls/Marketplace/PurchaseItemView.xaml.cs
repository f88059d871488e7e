/*
 * A WPF purchase review panel that keeps one PurchaseRequest and mirrors its products and gifts
 * into two observable collections bound to list boxes. Every change to items, gifts or coupons is
 * sent first to the ContentManager shopping cart and then re-priced by CalculatePurchaseTotals.
 * That method rebuilds the request from the collections and starts an asynchronous pre-purchase
 * call, and ProductPurchaseComplete writes the returned totals into the text blocks. Load must run
 * before any handler that recalculates, because the request field stays null until then. Removing
 * the last remaining item raises TransactionCancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.Linq;
using Belrezo.Util.Logging;
using Belrezo.Common.Objects;


using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class PurchaseItemView : AVUserControlBase
    {
        #region Variables

        /// <summary>
        /// Set by Load and changed in place afterwards. CalculatePurchaseTotals replaces its
        /// product and gift lists and sets IsPrePurchase, and the coupon handlers replace its
        /// coupons.
        /// </summary>
        private PurchaseRequest _purchaseRequest;
        /// <summary>
        /// Starts as an empty response from the constructor. It is replaced only when a
        /// pre-purchase call succeeds with a non-null response, and every total shown on screen is
        /// read from it.
        /// </summary>
        private PurchaseResponse _purchaseResponse;
        
        #endregion Variables

        #region Properties

        #region Dependency Properties

        #region Products
        // Using a DependencyProperty as the backing store for Products.  This enables animation, styling, binding, etc...
        public new static readonly DependencyProperty ProductsProperty =
            DependencyProperty.Register("Products", typeof(ObservableCollection<ProductPurchaseRequest>), typeof(PurchaseItemView));

        /// <summary>
        /// The getter creates and stores an empty collection on first read, so callers always get a
        /// non-null instance and their additions land in the stored one. XAML and bindings set the
        /// dependency property directly and skip this setter, so only assignments made in code
        /// trigger the recalculation.
        /// </summary>
        public ObservableCollection<ProductPurchaseRequest> Products
        {
            get
            {
                ObservableCollection<ProductPurchaseRequest> values = GetValue(PurchaseItemView.ProductsProperty) as ObservableCollection<ProductPurchaseRequest>;
                if (values == null)
                {
                    values = new ObservableCollection<ProductPurchaseRequest>();
                    SetValue(PurchaseItemView.ProductsProperty, values);
                }
                return values;
            }
            set
            {
                SetValue(PurchaseItemView.ProductsProperty, value);
                this.RefreshTotals();
                OnPropertyChanged("Products");
            }
        }
        #endregion Products

        #region Gifts
        // Using a DependencyProperty as the backing store for Gifts.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GiftsProperty =
            DependencyProperty.Register("Gifts", typeof(ObservableCollection<Gift>), typeof(PurchaseItemView));

        /// <summary>
        /// Works like Products: it is created lazily so it is never null, and an assignment in code
        /// recalculates the totals and raises the change notification.
        /// </summary>
        public ObservableCollection<Gift> Gifts
        {
            get
            {
                ObservableCollection<Gift> values = GetValue(PurchaseItemView.GiftsProperty) as ObservableCollection<Gift>;
                if (values == null)
                {
                    values = new ObservableCollection<Gift>();
                    SetValue(PurchaseItemView.GiftsProperty, values);
                }
                return values;
            }
            set
            {
                SetValue(PurchaseItemView.GiftsProperty, value);
                this.RefreshTotals();
                OnPropertyChanged("Gifts");
            }
        }
        #endregion Gifts

        #endregion Dependency Properties

        #endregion Properties

        #region Events

        #region ProductRemoved
        public delegate void ProductRemovedHandler(object sender, ProductPurchaseEventArgs e);

        /// <summary>
        /// This backing delegate holds the subscribers added through the explicit add and remove
        /// accessors below, and OnProductRemoved invokes it.
        /// </summary>
        private ProductRemovedHandler ProductRemovedEvent;
        public event ProductRemovedHandler ProductRemoved
        {
            add { ProductRemovedEvent += value; }
            remove { ProductRemovedEvent -= value; }
        }

        /// <summary>
        /// btnRemove_Click raises this only when at least one product or gift is left after a
        /// removal. The event arguments carry a one-element list holding the removed product.
        /// </summary>
        protected virtual void OnProductRemoved(ProductPurchaseEventArgs e)
        {
            if (ProductRemovedEvent != null)
                ProductRemovedEvent(this, e);
        }
        #endregion ProductRemoved

        #region TransactionCancelled
        public delegate void TransactionCancelledEventHandler(object sender, EventArgs e);

        private TransactionCancelledEventHandler TransactionCancelledEvent;
        public event TransactionCancelledEventHandler TransactionCancelled
        {
            add { TransactionCancelledEvent += value; }
            remove { TransactionCancelledEvent -= value; }
        }

        /// <summary>
        /// Each of the three removal handlers raises this instead of ProductRemoved once no
        /// products and no gift items remain.
        /// </summary>
        protected virtual void OnTransactionCancelled(EventArgs e)
        {
            if (TransactionCancelledEvent != null)
                TransactionCancelledEvent(this, e);
        }
        #endregion TransactionCancelled

        #endregion Events

        #region Constructor/Start up Methods
        public PurchaseItemView()
        {
            InitializeComponent();
            // Fills the response field so it is never null before the first pre-purchase call
            // completes.
            this._purchaseResponse = new PurchaseResponse();
        }

        public void RefreshTotals()
        {
            CalculatePurchaseTotals();
        }

        /// <summary>
        /// Clearing each collection first means that calling Load again replaces the contents
        /// rather than appending to them. After the recalculation at the end, the collections are
        /// the source of truth: CalculatePurchaseTotals copies them back into the request on every
        /// call.
        /// </summary>
        public void Load(PurchaseRequest req)
        {
            this._purchaseRequest = req;
            this.Products.Clear();
            foreach (ProductPurchaseRequest ppr in _purchaseRequest.RequestedProducts)
            {
                this.Products.Add(ppr);
            }

            this.Gifts.Clear();
            foreach (Gift g in _purchaseRequest.RequestedGifts)
            {
                this.Gifts.Add(g);
            }

            this.RefreshTotals();
        }

        #endregion Constructor/Start up Methods

        #region Purchase Totals

        /// <summary>
        /// The busy indicator started here is ended in ProductPurchaseComplete's finally block, or
        /// in the catch block below if the setup throws, for example when Load has not yet set the
        /// request. A new ProductPurchaser is created on every call and the handler is attached to
        /// that instance, so each completion receives its own purchaser as the sender.
        /// </summary>
        private void CalculatePurchaseTotals()
        {
            try
            {
                OnAsyncEventStart(new MessageEventArgs("Processing purchase information..."));

                this._purchaseRequest.IsPrePurchase = true;

                ProductPurchaser purchase = new ProductPurchaser();
                purchase.Proxy = CurrentApp.ProxyClient;
                purchase.PurchaseRequest = this._purchaseRequest;

                // Clearing and refilling both request lists from the bound collections means the
                // request always prices exactly what is on screen. Edits made to Products or Gifts
                // reach the request only here.
                purchase.PurchaseRequest.RequestedProducts.Clear();
                purchase.PurchaseRequest.RequestedProducts.AddRange(Products);

                purchase.PurchaseRequest.RequestedGifts.Clear();
                purchase.PurchaseRequest.RequestedGifts.AddRange(Gifts);
                
                purchase.ProductPurchaseComplete += this.ProductPurchaseComplete;
                purchase.DoWorkAsync();
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to process purchase information.");
                OnAsyncEventEnd(new MessageEventArgs(string.Empty));
                ShowMessageDialog("Transaction Error", "An unexpected error occurred while setting up your purchase review.  Please attempt your purchase again and if the problem continues, contact support.");
            }
        }

        /// <summary>
        /// If the sender is not a ProductPurchaser, the method returns before the try block. On a
        /// failure flag or a null response it shows a message and leaves the previous totals on
        /// screen. The finally block ends the busy indicator on every path that enters the try.
        /// </summary>
        private void ProductPurchaseComplete(object sender, EventArgs e)
        {
            ProductPurchaser purchase = sender as ProductPurchaser;
            if (purchase == null)
                return;

            try
            {
                if (!purchase.OutSuccess)
                {
                    ShowMessageDialog("TRANSACTION ERROR", purchase.OutErrorMsg);
                    return;
                }

                if (purchase.PurchaseResponse == null)
                {
                    ShowMessageDialog("Transaction Error", "An unexpected error occurred while setting up your purchase review.  Please attempt your purchase again and if the problem continues, contact support.");
                    return;
                }

                this._purchaseResponse = purchase.PurchaseResponse;
                
                // Both list boxes are bound here, after the first successful response, and then
                // rebound to the same collection instances on each later call.
                lbProducts.ItemsSource = this.Products;
                lbGifts.ItemsSource = this.Gifts;

                // This chained assignment gives the separator and the four store-credit text
                // blocks one shared visibility. For example, a CreditApplied of 0 collapses all
                // five, and 4.00 shows them.
                this.sepCredit.Visibility = this.tbStoreCreditTotal.Visibility = this.tbStoreCreditTotalLabel.Visibility = this.tbStoreCreditApplied.Visibility = this.tbStoreCreditAppliedLabel.Visibility = this._purchaseResponse.CreditApplied > 0 ? Visibility.Visible : Visibility.Collapsed;

                // The discount rows follow the request's coupon list, not the response. Only the
                // first coupon is shown; CouponLoadComplete clears the list before adding, which
                // keeps it at one coupon or none.
                if (_purchaseRequest.Coupons.Count > 0)
                {
                    this.tbDiscount.Visibility = this.grdDiscount.Visibility = Visibility.Visible;

                    Coupon coupon = _purchaseRequest.Coupons[0];
                    tbDiscountDesc.Text = coupon.Name;
                    tbDiscountCode.Text = "Redemption Code: " + coupon.RedemptionCode;
                    if (!string.IsNullOrEmpty(coupon.Description))
                    {
                        tbDiscountTerms.Text = coupon.Description;
                        tbDiscountTerms.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        tbDiscountTerms.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    this.tbDiscount.Visibility = this.grdDiscount.Visibility = Visibility.Collapsed;
                }

                // The non-taxed label and its amount are shown only when that total is positive.
                this.tbNonTaxedLbl.Visibility = this.tbNonTaxed.Visibility = _purchaseResponse.NonTaxedTotal > 0 ? Visibility.Visible : Visibility.Collapsed;
                // "{0:C}" formats with the current culture's currency. In an en-US culture, 12.5
                // becomes "$12.50", and the "- " prefixed fields render a discount of 3 as "-
                // $3.00".
                this.tbSubTotal.Text = string.Format("{0:C}", _purchaseResponse.SubTotal);
                this.tbDiscount.Text = string.Format("- {0:C}", _purchaseResponse.Discount);
                this.tbTax.Text = string.Format("{0:C}", _purchaseResponse.Tax);
                this.tbNonTaxed.Text = string.Format("{0:C}", _purchaseResponse.NonTaxedTotal);
                this.tbTotalRetail.Text = string.Format("{0:C}", _purchaseResponse.Total);
                this.tbStoreCreditTotal.Text = string.Format("{0:C}", _purchaseResponse.CreditBeforePurchase);
                this.tbStoreCreditApplied.Text = string.Format("- {0:C}", _purchaseResponse.CreditApplied);
                this.tbTotal.Text = string.Format("{0:C}", _purchaseResponse.AmountCharged);
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to process purchase information.");
                ShowMessageDialog("Transaction Error", "An unexpected error occurred while setting up your purchase review.  Please attempt your purchase again and if the problem continues, contact support.");
            }
            finally
            {
                OnAsyncEventEnd(new MessageEventArgs(string.Empty));
            }
        }
        #endregion Purchase Totals

        #region Product Button Event Handlers
        /// <summary>
        /// When this is the only product and there are no gifts, the confirmation asks to cancel
        /// the transaction instead. The cart removal must succeed before the collection and the
        /// request are changed. The totals are recalculated even on the cancelling path, and only
        /// then is one of the two events raised.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            ProductPurchaseRequest prod = b.DataContext as ProductPurchaseRequest;
            if (prod == null)
                return;

            string msg, title;
            if (Products.Count > 1 || Gifts.Count > 0)
            {
                title = "Remove Product";
                msg = "Are you sure you want to remove \"" + prod.Name + "\" from your purchase?";
            }
            else
            {
                title = "Cancel Transaction";
                msg = "Are you sure you want to cancel this transaction?";
            }
            bool? confirm = ShowMessageConfirmDialog(title, msg);
            // A null result, meaning the dialog closed without an answer, is treated the same as
            // "no".
            if (!confirm.HasValue || confirm.Value == false)
                return;

            if (!ContentManager.ShoppingCart_Remove(prod))
            {
                ShowMessageDialog("Error", string.Concat("We could not remove \"", prod.Name, "\" at this time.  Please try removing it again, and if the problem continues, contact support."));
                return;
            }

            Products.Remove(prod);
            // The removal from the request's list has no lasting effect on pricing, because
            // CalculatePurchaseTotals rebuilds that list from Products straight after.
            this._purchaseRequest.RequestedProducts.Remove(prod);

            CalculatePurchaseTotals();

            if (Products.Count <= 0 && Gifts.Count <= 0)
                OnTransactionCancelled(new EventArgs());
            else
                OnProductRemoved(new ProductPurchaseEventArgs(new List<ProductPurchaseRequest>() { prod }));
        }

        /// <summary>
        /// An empty code is rejected without starting any work. The busy indicator started below is
        /// ended in CouponLoadComplete, or in this method's catch block if starting the loader
        /// throws.
        /// </summary>
        private void btnApplyCoupon_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtCouponCode.Text))
            {
                ShowMessageDialog("Coupon Code Required", "You must enter a coupon code.");
                return;
            }

            try
            {
                OnAsyncEventStart(new MessageEventArgs("Retrieving coupon..."));

                CouponLoader coupon = new CouponLoader();
                coupon.Proxy = CurrentApp.ProxyClient;
                coupon.CouponCode = this.txtCouponCode.Text;
                coupon.CouponLoadComplete += this.CouponLoadComplete;
                coupon.DoWorkAsync();
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to load coupon code");
                OnAsyncEventEnd(null);
            }
        }

        /// <summary>
        /// On success, the coupon box is cleared and any loaded coupon replaces the existing
        /// coupons, so at most one is kept. The totals are then recalculated, and the busy
        /// indicator stays up until ProductPurchaseComplete ends it. If the load succeeds without a
        /// coupon, the previous coupon stays and the totals are still recalculated.
        /// </summary>
        private void CouponLoadComplete(object sender, EventArgs e)
        {
            try
            {
                CouponLoader loader = sender as CouponLoader;
                if (loader == null)
                {
                    OnAsyncEventEnd(null);
                    return;
                }

                if (!loader.OutSuccess)
                {
                    ShowMessageDialog("Coupon Retrieval Error", loader.OutErrorMsg);
                    OnAsyncEventEnd(null);
                    return;
                }

                this.txtCouponCode.Text = string.Empty;

                if (loader.OutCoupon != null)
                {
                    _purchaseRequest.Coupons.Clear();
                    _purchaseRequest.Coupons.Add(loader.OutCoupon);
                }
                
                this.CalculatePurchaseTotals();
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to load coupon code");
                OnAsyncEventEnd(null);
                ShowMessageDialog("Coupon Retrieval Error", "We failed to retrieve the coupon you requested.  Try applying your coupon again, or enter another coupon code, and if the problem continues, contact support.");
            }
        }

        #endregion Product Button Event Handlers

        #region Discount Button Event Handlers
        /// <summary>
        /// Returns before asking for confirmation when there is no coupon to remove.
        /// CalculatePurchaseTotals catches its own exceptions, so this catch only sees failures
        /// from clearing the list.
        /// </summary>
        private void btnRemoveCoupon_Click(object sender, RoutedEventArgs e)
        {
            if (_purchaseRequest == null || _purchaseRequest.Coupons == null || _purchaseRequest.Coupons.Count <= 0)
                return;

            bool? confirm = ShowMessageConfirmDialog("Remove Coupon", "Are you sure you want to remove this coupon from your order?");
            if (!confirm.HasValue || confirm.Value == false)
                return;

            try
            {
                _purchaseRequest.Coupons.Clear();
                CalculatePurchaseTotals();
            }
            catch
            {
                ShowMessageDialog("Transaction Error", "An error occurred while trying to remove your discount code.  Please try running your purchase again, and if the problem continues, contact support.");
            }
        }
        #endregion Discount Button Event Handlers

        #region Text Box Handlers

        /// <summary>
        /// Pressing Return in the coupon box invokes the apply button through its automation peer's
        /// Invoke pattern. This raises the button's Click as if the user had pressed it, so the
        /// empty-code check and the loading logic are not duplicated here.
        /// </summary>
        private void txtCouponCode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                System.Windows.Automation.Peers.AutomationPeer buttonPeer = System.Windows.Automation.Peers.UIElementAutomationPeer.CreatePeerForElement(btnApplyCoupon);
                System.Windows.Automation.Provider.IInvokeProvider invokeProvider = buttonPeer.GetPattern(System.Windows.Automation.Peers.PatternInterface.Invoke) as System.Windows.Automation.Provider.IInvokeProvider;
                invokeProvider.Invoke();
            }
        }
        #endregion Text Box Handlers

        #region Gifting
        /// <summary>
        /// The cancel wording is used only when there are no products and a single gift holding a
        /// single item. For example, with no products and one gift of two items, the dialog offers
        /// "Remove Product". The item is located by reference among the gifts' item lists.
        /// </summary>
        private void btnRemoveGiftItem_Click(object sender, RoutedEventArgs e)
        {            
            Button b = sender as Button;
            ProductPurchaseRequest prod = b.DataContext as ProductPurchaseRequest;
            if (prod == null)
                return;

            string msg, title;
            if (Products.Count > 0 || (Gifts.Count > 1 || (Gifts.Count == 1 && Gifts[0].GiftItems.Count > 1)))
            {
                title = "Remove Product";
                msg = "Are you sure you want to remove \"" + prod.Name + "\" from your purchase?";
            }
            else
            {
                title = "Cancel Transaction";
                msg = "Are you sure you want to cancel this transaction?";
            }

            bool? confirm = ShowMessageConfirmDialog(title, msg);
            if (!confirm.HasValue || confirm.Value == false)
                return;

            Gift gift = null;
            int giftLocationPosition = 0;
            for (int i = 0; i < this.Gifts.Count; i++)
            {
                Gift gft = this.Gifts[i];
                List<ProductPurchaseRequest> giftItems = gft.GiftItems;
                if (giftItems.FirstOrDefault(gi => gi == prod) != null)
                {
                    // When this is the gift's last item, the whole gift is removed from the cart;
                    // otherwise only this item is removed from that gift. Either failure stops the
                    // method before anything local changes.
                    if (gft.GiftItems.Count == 1)
                    {
                        if (!ContentManager.ShoppingCart_Remove(new List<Gift>() { gft }))
                        {
                            ShowMessageDialog("SHOPPING CART ERROR", "An unexpected error occurred while trying to remove your gift item.  Please try removing the item again, and if the problem continues, contact support.");
                            return;
                        }
                    }
                    else if (!ContentManager.ShoppingCart_Remove(gft.GiftId, prod))
                    {
                        ShowMessageDialog("SHOPPING CART ERROR", "An unexpected error occurred while trying to remove your gift item.  Please try removing the item again, and if the problem continues, contact support.");
                        return;
                    }

                    gift = gft;
                    giftLocationPosition = i;
                    gft.GiftItems.Remove(prod);
                    break;
                }
            }

            // GiftItems is a plain List and raises no change notification. Swapping in a new Gift
            // filled by SetData, at the same index, makes the observable collection report the
            // change so the list redraws. A gift left with no items is not reinserted.
            if (gift != null)
            {
                this.Gifts.Remove(gift);
                
                Gift g = new Gift();
                g.SetData(gift);
                if (g.GiftItems.Count > 0)
                {
                    this.Gifts.Insert(giftLocationPosition, g);
                }
            }

            // With no products left and no gift items left, the transaction is cancelled and no
            // recalculation is done. Because an emptied gift is dropped above, this case usually
            // appears as Gifts.Count being 0.
            if (Products.Count <= 0)
            {
                if (Gifts.Count == 0 || ((Gifts.Count == 1 && Gifts[0].GiftItems.Count <= 0)))
                {
                    OnTransactionCancelled(new EventArgs());
                    return;
                }
            }

            CalculatePurchaseTotals();
        }

        /// <summary>
        /// The edit popup is loaded with the clicked gift, taken from the DataContext of either a
        /// Button or a Hyperlink. The check compares the exact runtime type. ShowDialog blocks
        /// until the popup closes, and any update arrives through Gifting_UpdateGift.
        /// </summary>
        private void hlEditGift_Click(object sender, RoutedEventArgs e)
        {
            GiftAddPopup gsrp = new GiftAddPopup(true);
            gsrp.UpdateGift += new GiftAddPopup.UpdateGiftEventHandler(Gifting_UpdateGift);
            if (sender.GetType() == typeof(Button))
                gsrp.Load((sender as Button).DataContext as Gift);
            else
                gsrp.Load((sender as Hyperlink).DataContext as Gift);

            PopupFrame pf = new PopupFrame("EDIT GIFT INFORMATION", gsrp, Window.GetWindow(this));
            pf.SizeToContent = SizeToContent.WidthAndHeight;
            pf.ShowDialog();
        }

        /// <summary>
        /// The cancel wording is used only when there are no products and this is the only gift.
        /// The gift is removed locally and from the request before the cart call. The method then
        /// either cancels the transaction or recalculates.
        /// </summary>
        private void btnRemoveGift_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            Gift g = b.DataContext as Gift;

            string msg, title;
            if (Products.Count > 0 || Gifts.Count > 1)
            {
                title = "Remove Gift";
                msg = "Are you sure you want to remove the gift to " + g.GiftEmail + "?";
            }
            else
            {
                title = "Cancel Transaction";
                msg = "Are you sure you want to cancel this transaction?";
            }

            bool? confirm = ShowMessageConfirmDialog(title, msg);
            if (!confirm.HasValue || confirm.Value == false)
                return;

            this.Gifts.Remove(g);
            this._purchaseRequest.RequestedGifts.Remove(g);

            ContentManager.ShoppingCart_Remove(new List<Gift>() { g });

            if (Products.Count <= 0 && Gifts.Count <= 0)
                OnTransactionCancelled(new EventArgs());
            else
                CalculatePurchaseTotals();
        }

        /// <summary>
        /// The gift is matched by GiftId rather than by reference, because the popup supplies its
        /// own Gift instance. The cart must accept the update before the new instance replaces the
        /// old one at the same index.
        /// </summary>
        private void Gifting_UpdateGift(object sender, GiftEventArgs e)
        {
            Gift g = this.Gifts.FirstOrDefault(gft => gft.GiftId == e.Gift.GiftId);
            if (g == null)
                return;

            if (!ContentManager.ShoppingCart_InsertOrUpdate(e.Gift))
            {
                ShowMessageDialog("SHOPPING CART ERROR", "There was a problem adding this item as a gift.  Please re-try adding the item as a gift, and if the problem continues, contact support.");
                return;
            }

            int giftItemPosition = this.Gifts.IndexOf(g);
            this.Gifts.Remove(g);
            this.Gifts.Insert(giftItemPosition, e.Gift);

            CalculatePurchaseTotals();
        }
        #endregion Gifting

        /// <summary>
        /// Checking the box selects every product and unchecking it clears the selection. Because
        /// the selection handler below also sets the box, the box ends up checked whenever anything
        /// is selected.
        /// </summary>
        private void chkSelAll_Click(object sender, RoutedEventArgs e)
        {
            if (chkSelAll.IsChecked == true)
            {
                this.lbProducts.SelectAll();
            }
            else
            {
                this.lbProducts.UnselectAll();
            }
        }

        /// <summary>
        /// For example, selecting one row checks the box, and a click on the box then unchecks it
        /// and clears every selection.
        /// </summary>
        private void lbProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            chkSelAll.IsChecked = lbProducts.SelectedItems.Count > 0;
        }

        /// <summary>
        /// This single-item version of the gift popup shares its completion handler,
        /// Gifting_SendItemAsGift, with the multi-select button.
        /// </summary>
        private void btnSendGiftItem_Click(object sender, RoutedEventArgs e)
        {
            GiftAddPopup gsrp = new GiftAddPopup(true);
            gsrp.UpdateGift += new GiftAddPopup.UpdateGiftEventHandler(Gifting_SendItemAsGift);
            gsrp.Load((sender as Button).DataContext as ProductPurchaseRequest);

            PopupFrame pf = new PopupFrame("GIFT A FRIEND", gsrp, Window.GetWindow(this));
            pf.SizeToContent = SizeToContent.WidthAndHeight;
            pf.ShowDialog();
        }

        /// <summary>
        /// Recipients are compared by trimmed, upper-cased email, so addresses that differ only in
        /// case or surrounding spaces merge into one gift. If any incoming item's ProductId is
        /// already in that gift, the whole move is rejected before the cart is touched.
        /// </summary>
        private void Gifting_SendItemAsGift(object sender, GiftEventArgs e)
        {
            Gift existingGift = this.Gifts.FirstOrDefault(g => g.GiftEmail.Trim().ToUpper() == e.Gift.GiftEmail.Trim().ToUpper());

            if (existingGift != null)
            {
                foreach (ProductPurchaseRequest ppr in existingGift.GiftItems)
                {
                    ProductPurchaseRequest pProd = e.Gift.GiftItems.FirstOrDefault(dup => dup.ProductId == ppr.ProductId);
                    if (pProd != null)
                    {
                        ShowMessageDialog("SHOPPING CART ERROR", "The item you are trying to send as a gift has already been added to the gift selected.");
                        return;
                    }
                }
            }

            // Only after the cart accepts the move are the items taken out of Products and added
            // to a gift.
            if (!ContentManager.ShoppingCart_MoveItemsToGift(e.Gift))
            {
                ShowMessageDialog("SHOPPING CART ERROR", "There was a problem adding this item as a gift.  Please re-try adding the item as a gift, and if the problem continues, contact support.");
                return;
            }

            foreach (ProductPurchaseRequest ppr in e.Gift.GiftItems)
                this.Products.Remove(ppr);

            // For a merge, the recipient and message are overwritten with the popup's values and
            // the items are appended. The gift is then replaced at its index by a new Gift filled
            // from it, so the list redraws. A new recipient's gift is appended at the end.
            if (existingGift != null)
            {
                existingGift.GiftEmail = e.Gift.GiftEmail;
                existingGift.GiftMessage = e.Gift.GiftMessage;
                existingGift.GiftItems.AddRange(e.Gift.GiftItems);

                Gift g = new Gift();
                g.SetData(existingGift);

                int giftItemPosition = this.Gifts.IndexOf(existingGift);
                this.Gifts.Remove(existingGift);
                this.Gifts.Insert(giftItemPosition, g);
            }
            else
                this.Gifts.Add(e.Gift);

            CalculatePurchaseTotals();
        }

        /// <summary>
        /// The selected items are copied into a separate list before the popup opens. This keeps
        /// the list fixed while later removals from Products change what the list box has selected.
        /// </summary>
        private void btnSendGiftSelection_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbProducts.SelectedItems.Count <= 0)
            {
                ShowMessageDialog("GIFT OPTIONS WARNING", "You must select at least one item in your cart to review gift options.");
                return;
            }

            List<ProductPurchaseRequest> selectedItems = new List<ProductPurchaseRequest>();
            foreach (ProductPurchaseRequest ppr in this.lbProducts.SelectedItems)
                selectedItems.Add(ppr);

            GiftAddPopup gsrp = new GiftAddPopup(true);
            gsrp.UpdateGift += new GiftAddPopup.UpdateGiftEventHandler(Gifting_SendItemAsGift);
            gsrp.Load(selectedItems);

            PopupFrame pf = new PopupFrame("GIFT A FRIEND", gsrp, Window.GetWindow(this));
            pf.SizeToContent = SizeToContent.WidthAndHeight;
            pf.ShowDialog();
        }

        /// <summary>
        /// A gift item is moved back into the buyer's own products, and the move is rejected if a
        /// product with the same ProductId is already there. The item is removed from its gift in
        /// the cart (the whole gift if it is the last item) and then inserted as the buyer's own
        /// item. Each step stops with a message if it fails.
        /// </summary>
        private void btnPurchaseForMyself_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            ProductPurchaseRequest prod = button.DataContext as ProductPurchaseRequest;
            if (prod == null)
                return;

            ProductPurchaseRequest existingProduct = this.Products.FirstOrDefault(pro => pro.ProductId == prod.ProductId);
            if (existingProduct != null)
            {
                ShowMessageDialog("DUPLICATE ITEM", "This item is already in your cart.");
                return;
            }

            Gift gift = null;
            int giftLocationPosition = 0;
            for (int i = 0; i < this.Gifts.Count; i++)
            {
                Gift gft = this.Gifts[i];
                List<ProductPurchaseRequest> giftItems = gft.GiftItems;
                if (giftItems.FirstOrDefault(gi => gi == prod) != null)
                {
                    if (gft.GiftItems.Count <= 1)
                    {
                        if (!ContentManager.ShoppingCart_Remove(new List<Gift>() { gft }))
                        {
                            ShowMessageDialog("SHOPPING CART ERROR", "An unexpected error occurred while trying to add an item to your purchase.  Please try removing the item again, and if the problem continues, contact support.");
                            return;
                        }
                    }
                    else if (!ContentManager.ShoppingCart_Remove(gft.GiftId, prod))
                    {
                        ShowMessageDialog("SHOPPING CART ERROR", "An unexpected error occurred while trying to add an item to your purchase.  Please try removing the item again, and if the problem continues, contact support.");
                        return;
                    }

                    if (!ContentManager.ShoppingCart_InsertOrUpdate(prod))
                    {
                        ShowMessageDialog("SHOPPING CART ERROR", "An unexpected error occurred while trying to add an item to your purchase.  Please try removing the item again, and if the problem continues, contact support.");
                        return;
                    }

                    gift = gft;
                    giftLocationPosition = i;
                    gft.GiftItems.Remove(prod);
                    this.Products.Add(prod);
                    break;
                }
            }

            // The gift is replaced with a new instance, or dropped if empty, just as in
            // btnRemoveGiftItem_Click. The recalculation below runs even when no gift contained
            // the item.
            if (gift != null)
            {
                this.Gifts.Remove(gift);

                Gift g = new Gift();
                g.SetData(gift);
                if (g.GiftItems.Count > 0)
                {
                    this.Gifts.Insert(giftLocationPosition, g);
                }
            }
            
            
            CalculatePurchaseTotals();
        }

    }
}

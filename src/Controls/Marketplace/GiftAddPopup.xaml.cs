/*
 * Popup form for gifting one or more products. The user enters a recipient email and message, or
 * picks a recipient from earlier gifts, and then buys now, adds to the cart, or updates an
 * existing gift. A Load overload sets up the Gift held in DataContext and fills the
 * recent-recipients list from the shopping cart. Each action button trims and validates the text
 * boxes, copies them into Gift, raises its matching event and closes the hosting window. The
 * constructor flag decides whether the purchase buttons or the single OK button are shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class GiftAddPopup : AVPageBase
    {
        #region Events / EventHandlers
        public delegate void GetItNowEventHandler(object sender, GiftEventArgs e);
        public event GetItNowEventHandler GetItNow;
        public delegate void AddToCartEventHandler(object sender, GiftEventArgs e);
        public event AddToCartEventHandler AddToCart;
        public delegate void UpdateGiftEventHandler(object sender, GiftEventArgs e);
        public event UpdateGiftEventHandler UpdateGift;
        #endregion

        #region Bindable Methods / Properties
        /// <summary>
        /// The mode is kept only in control visibility: update mode hides the purchase options and
        /// shows OK, and the getter reads the mode back from spPurchaseOptions.
        /// </summary>
        public bool IsGiftUpdate
        {
            get { return spPurchaseOptions.Visibility != Visibility.Visible; }
            set
            {
                if (value)
                {
                    spPurchaseOptions.Visibility = Visibility.Collapsed;
                    btnOk.Visibility = Visibility.Visible;
                }
                else
                {
                    spPurchaseOptions.Visibility = Visibility.Visible;
                    btnOk.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Never returns null: if DataContext holds no Gift, a new empty one is created and stored
        /// as DataContext before it is returned.
        /// </summary>
        public Gift Gift
        {
            get
            {
                Gift g = DataContext as Gift;
                if (g == null)
                    g = new Gift();

                DataContext = g;
                return g;
            }
            set
            {
                DataContext = value;
                OnPropertyChanged("Gift");
            }
        }
        #endregion

        #region Constructor
        public GiftAddPopup() : this(false) { }

        public GiftAddPopup(bool isGiftUpdate)
        {
            InitializeComponent();
            IsGiftUpdate = isGiftUpdate;
        }
        #endregion

        #region Public
        /// <summary>
        /// Starts a fresh gift holding one purchase request for p tied to this machine's MachineId.
        /// </summary>
        public void Load(Product p)
        {
            Gift g = new Gift();
            // The new Gift becomes DataContext before its fields are set; Gift is read again later
            // from DataContext, so the same object is filled in.
            Gift = g;
            g.GiftEmail = string.Empty;
            g.GiftMessage = string.Empty;
            g.GiftCode = string.Empty;
            g.GiftId = Guid.Empty;
            g.GiftItems.Clear();
            g.GiftItems.Add(new ProductPurchaseRequest(p, CurrentApp.ClientHardwareSettings.MachineId));

            List<Gift> gifts;
            List<ProductPurchaseRequest> items;
            // Only the list of earlier gifts is used, for the recipients dropdown; the item list
            // that comes back is ignored.
            ContentManager.ShoppingCart_GetGifts(out gifts, out items);

            lbGiftEmails.ItemsSource = gifts;
            // The no-gifts notice shows when the list is null or empty.
            bNoGifts.Visibility = gifts != null && gifts.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

            spDevInfo.Visibility = tbVersion.Visibility = Visibility.Visible;
        }

        public void Load(ProductPurchaseRequest p)
        {
            Gift g = new Gift();
            Gift = g;
            g.GiftEmail = string.Empty;
            g.GiftMessage = string.Empty;
            g.GiftCode = string.Empty;
            g.GiftId = Guid.Empty;
            g.GiftItems.Clear();
            g.GiftItems.Add(p);

            List<Gift> gifts;
            List<ProductPurchaseRequest> items;
            ContentManager.ShoppingCart_GetGifts(out gifts, out items);

            lbGiftEmails.ItemsSource = gifts;
            bNoGifts.Visibility = gifts != null && gifts.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

            spDevInfo.Visibility = tbVersion.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Version and developer details show only for a single item. Example: three items give
        /// Count 3 &gt; 1, so both are collapsed.
        /// </summary>
        public void Load(List<ProductPurchaseRequest> giftItems)
        {
            Gift g = new Gift();
            Gift = g;
            g.GiftEmail = string.Empty;
            g.GiftMessage = string.Empty;
            g.GiftCode = string.Empty;
            g.GiftId = Guid.Empty;
            g.GiftItems.Clear();
            g.GiftItems.AddRange(giftItems);

            List<Gift> gifts;
            List<ProductPurchaseRequest> items;
            ContentManager.ShoppingCart_GetGifts(out gifts, out items);

            lbGiftEmails.ItemsSource = gifts;
            bNoGifts.Visibility = gifts != null && gifts.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

            spDevInfo.Visibility = tbVersion.Visibility = giftItems.Count > 1 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Editing an existing gift: the text boxes are filled from it because the buttons read the
        /// recipient and message from the text boxes, not from the Gift.
        /// </summary>
        public void Load(Gift g)
        {
            Gift = g;
            txtEmail.Text = g.GiftEmail;
            txtMessage.Text = g.GiftMessage;

            List<Gift> gifts;
            List<ProductPurchaseRequest> items;
            ContentManager.ShoppingCart_GetGifts(out gifts, out items);

            lbGiftEmails.ItemsSource = gifts;
            bNoGifts.Visibility = gifts != null && gifts.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

            spDevInfo.Visibility = tbVersion.Visibility = g.GiftItems.Count > 1 ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion

        #region Private
        /// <summary>
        /// Only the email is validated; an empty message passes.
        /// </summary>
        private bool PerformValidations(out string errMsg)
        {
            errMsg = string.Empty;

            // Validate form entries
            if (!ValidationUtils.ValidateEmail(txtEmail.Text))
            {
                errMsg = "The email address you provided is not in the proper format.  Please check that your email address is in the right format (i.e. example@domain.com).";
                return false;
            }

            return true;
        }
        #endregion

        #region Events
        private void AVPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmail.Focus();
        }

        /// <summary>
        /// Text is trimmed back into the boxes before validation, so the user sees the trimmed
        /// values if validation fails.
        /// </summary>
        private void btnGetNow_Click(object sender, RoutedEventArgs e)
        {
            txtEmail.Text = txtEmail.Text.Trim();
            txtMessage.Text = txtMessage.Text.Trim();

            string errMsg;
            if (!PerformValidations(out errMsg))
            {
                ShowMessageDialog("VALIDATION ERROR", errMsg);
                return;
            }

            Gift.GiftEmail = txtEmail.Text;
            Gift.GiftMessage = txtMessage.Text;
            // The event is raised before the window closes, so handlers run while the popup is
            // still open.
            OnGetItNow(new GiftEventArgs(Gift, false));
            Window.GetWindow(this).Close();
        }

        private void btnAddCart_Click(object sender, RoutedEventArgs e)
        {
            txtEmail.Text = txtEmail.Text.Trim();
            txtMessage.Text = txtMessage.Text.Trim();

            string errMsg;
            if (!PerformValidations(out errMsg))
            {
                ShowMessageDialog("VALIDATION ERROR", errMsg);
                return;
            }

            Gift.GiftEmail = txtEmail.Text;
            Gift.GiftMessage = txtMessage.Text;
            OnAddToCart(new GiftEventArgs(Gift, false));

            Window.GetWindow(this).Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            txtEmail.Text = txtEmail.Text.Trim();
            txtMessage.Text = txtMessage.Text.Trim();

            string errMsg;
            if (!PerformValidations(out errMsg))
            {
                ShowMessageDialog("VALIDATION ERROR", errMsg);
                return;
            }

            Gift.GiftEmail = txtEmail.Text;
            Gift.GiftMessage = txtMessage.Text;
            OnUpdateGift(new GiftEventArgs(Gift, false));

            Window.GetWindow(this).Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Picking an earlier gift closes the dropdown and copies that gift's email and message
        /// into the form; an empty or non-Gift selection changes nothing else.
        /// </summary>
        private void lbGiftEmails_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Collapse the recents list
            ddlTo.IsOpen = false;

            if (e.AddedItems == null || e.AddedItems.Count <= 0)
                return;

            Gift g = e.AddedItems[0] as Gift;
            if (g == null)
                return;

            txtEmail.Text = g.GiftEmail;
            txtMessage.Text = g.GiftMessage;
        }

        private void ddlTo_Click(object sender, RoutedEventArgs e)
        {
            ddlTo.IsOpen = true;
        }
        #endregion

        #region Custom Events
        protected virtual void OnGetItNow(GiftEventArgs e)
        {
            if (GetItNow != null)
            {
                GetItNow(this, e);
            }
        }

        protected virtual void OnAddToCart(GiftEventArgs e)
        {
            if (AddToCart != null)
            {
                AddToCart(this, e);
            }
        }

        protected virtual void OnUpdateGift(GiftEventArgs e)
        {
            if (UpdateGift != null)
            {
                UpdateGift(this, e);
            }
        }
        #endregion
    }
}

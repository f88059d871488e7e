/*
 * Popup page for setting up a gift card. The user picks a preset amount (100, 50 or 25) or a
 * custom one, chooses whether it is for themselves or a friend, and can enter a recipient email
 * and message. When the user confirms, the page raises one event carrying the Gift and closes its
 * window. The Gift being edited is kept in the page's DataContext. The Load overloads either reset
 * it or replace it, then call SetupCardUI so the amount controls match its first item. The three
 * confirm handlers share the same steps (trim, validate, copy the form into the Gift, make sure
 * there is one item) and differ only in which event they raise.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;

using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.Common.Collections;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class GiftCardAddPopup : AVPageBase
    {
        #region Events
    
        /// <summary>
        /// Each event is raised by exactly one button handler, just before the window closes.
        /// Subscribers receive the Gift instance held in DataContext together with the IsForMe
        /// flag.
        /// </summary>
        public delegate void GetItNowEventHandler(object sender, GiftEventArgs e);
        public event GetItNowEventHandler GetItNow;
        public delegate void AddToCartEventHandler(object sender, GiftEventArgs e);
        public event AddToCartEventHandler AddToCart;
        public delegate void UpdateGiftEventHandler(object sender, GiftEventArgs e);
        public event UpdateGiftEventHandler UpdateGift;

        #endregion

        #region Properties

        /// <summary>
        /// Reads only rbForMe, so a null (indeterminate) IsChecked counts as not for me. Setting
        /// false checks rbForFriend rather than unchecking rbForMe. Setting IsChecked from code
        /// raises no Click event, so this setter does not animate gridFriendInfo.
        /// </summary>
        public bool IsForMe
        {
            get
            {
                if (rbForMe.IsChecked != null)
                    return rbForMe.IsChecked.Value;
                else
                    return false;
            }
            set
            {
                if (value)
                    rbForMe.IsChecked = true;
                else
                    rbForFriend.IsChecked = true;
            }
        }

        /// <summary>
        /// Has no backing field and is derived from spPurchaseOptions visibility. Update mode hides
        /// the purchase buttons and shows btnOk, and the reverse otherwise. Hidden keeps the hidden
        /// control's layout space, unlike Collapsed.
        /// </summary>
        public bool IsGiftUpdate
        {
            get{ return !spPurchaseOptions.Visibility.Equals(Visibility.Visible); }
            set
            {
                if (value)
                {
                    spPurchaseOptions.Visibility = Visibility.Hidden;
                    btnOk.Visibility = Visibility.Visible;
                }
                else
                {
                    spPurchaseOptions.Visibility = Visibility.Visible;
                    btnOk.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// The getter lazily creates an empty Gift and stores it in DataContext, so repeated reads
        /// return the same instance. The button handlers read Gift several times in a row and
        /// depend on this.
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
                this.DataContext = value;
                OnPropertyChanged("Gift");
            }
        }

        #endregion

        public GiftCardAddPopup() : this(false) {}

        /// <summary>
        /// InitializeComponent must run before IsGiftUpdate, because the setter touches named
        /// controls. Gifts already in the cart fill the recipient drop-down, and the second list
        /// returned by ShoppingCart_GetGifts is not used. bNoGifts is shown when that list is null
        /// or empty.
        /// </summary>
        public GiftCardAddPopup(bool isGiftUpdate)
        {
            InitializeComponent();
            IsGiftUpdate = isGiftUpdate;
            List<Gift> sentGifts;
            List<ProductPurchaseRequest> giftItems;

            ContentManager.ShoppingCart_GetGifts(out sentGifts, out giftItems);
            lbGiftEmails.ItemsSource = sentGifts;
            bNoGifts.Visibility = (sentGifts != null && sentGifts.Count > 0) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Reuses the current Gift, clears its fields and items, then wraps the product in a
        /// purchase request for this machine. Item 0 is the one SetupCardUI reads and the confirm
        /// buttons update.
        /// </summary>
        public void Load(Product p)
        {
            var g = Gift;
            g.GiftEmail = string.Empty;
            g.GiftMessage = string.Empty;
            g.GiftCode = string.Empty;
            g.GiftId = Guid.Empty;
            g.GiftItems.Clear();
            g.GiftItems.Add(new ProductPurchaseRequest(p, CurrentApp.ClientHardwareSettings.MachineId));

            SetupCardUI(g.GiftItems[0]);

            IsForMe = true;

            // Placeholder shown in the preview until txtEmail_TextChanged replaces it with typed
            // text.
            tbDisplayEmail.Text = "[Enter Email]";
        }

        /// <summary>
        /// Same reset as the Product overload, but adds the given request as the single item.
        /// </summary>
        public void Load(ProductPurchaseRequest p)
        {
            var g = Gift;
            g.GiftEmail = string.Empty;
            g.GiftMessage = string.Empty;
            g.GiftCode = string.Empty;
            g.GiftId = Guid.Empty;
            g.GiftItems.Clear();
            g.GiftItems.Add(p);

            SetupCardUI(p);

            IsForMe = true;

            tbDisplayEmail.Text = "[Enter Email]";
        }

        /// <summary>
        /// Replaces DataContext with the caller's Gift and fills the text boxes from it. g must be
        /// non-null and have at least one item, because GiftItems[0] is read. IsForMe is set to
        /// false because a loaded gift carries a recipient email.
        /// </summary>
        public void Load(Gift g)
        {
            Gift = g;
            txtEmail.Text = g.GiftEmail;
            txtMessage.Text= g.GiftMessage;

            SetupCardUI(g.GiftItems[0]);

            IsForMe = false;

            tbDisplayEmail.Text = g.GiftEmail;
        }

        /// <summary>
        /// Maps the amount onto the combo box as index 0 for 100, 1 for 50, 2 for 25 and 3 for any
        /// other value. A null request or an amount of zero or less falls back to 100 and leaves
        /// spGiftOther untouched. The switch truncates to long, so 25.5 matches the 25 preset and
        /// shows "$25". An amount of 40.75 takes the default branch, which puts "40" in txtAmount
        /// but "$40.75" in the preview. SelectedIndex is set before txtAmount.Text so that text set
        /// here overrides what cbGiftOptions_SelectionChanged writes.
        /// </summary>
        private void SetupCardUI(ProductPurchaseRequest p)
        {
            if (p == null || (p.GiftAmount == null || p.GiftAmount <= 0))
            {
                cbGiftOptions.SelectedIndex = 0;
                txtAmount.Text = "100";
                tbDisplayAmount.Text = "$" + txtAmount.Text;
                return;
            }

            switch ((long)p.GiftAmount.Value)
            {
                case 25:
                    cbGiftOptions.SelectedIndex = 2;
                    txtAmount.Text = "25";
                    tbDisplayAmount.Text = "$25";
                    spGiftOther.Visibility = Visibility.Hidden;
                    break;
                case 50:
                    cbGiftOptions.SelectedIndex = 1;
                    txtAmount.Text = "50";
                    tbDisplayAmount.Text = "$50";
                    spGiftOther.Visibility = Visibility.Hidden;
                    break;
                case 100:
                    cbGiftOptions.SelectedIndex = 0;
                    txtAmount.Text = "100";
                    tbDisplayAmount.Text = "$100";
                    spGiftOther.Visibility = Visibility.Hidden;
                    break;
                default:
                    cbGiftOptions.SelectedIndex = 3;
                    txtAmount.Text = ((long)p.GiftAmount.Value).ToString();
                    tbDisplayAmount.Text = string.Format("${0}", p.GiftAmount.Value);
                    spGiftOther.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Returns false with the first failing message, or true with an empty errMsg. The email is
        /// checked only when the gift is for a friend. The amount must parse as a double in the
        /// current culture and be greater than zero. No upper bound is checked.
        /// </summary>
        private bool PerformValidations(out string errMsg)
        {
            errMsg = string.Empty;

            if (!IsForMe)
            {
                if (!ValidationUtils.ValidateEmail(txtEmail.Text))
                {
                    errMsg = @"The email address you provided is not in the proper format.  Please check that your email address is in the right format (i.e. example@domain.com).";
                    return false;
                }
            }

            double amt;
            if (!Double.TryParse(txtAmount.Text, out amt))
            {
                errMsg = @"You must provide a valid gift card amount.";
                return false;
            }

            if (amt <= 0d)
            {
                errMsg = @"You must provide a valid gift card amount.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Puts the cursor in the email box when the page loads.
        /// </summary>
        private void AVPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmail.Focus();
        }

        /// <summary>
        /// Trimming happens first so that validation and the stored values see the same text. On a
        /// validation failure, a dialog is shown and the window stays open with the user's input.
        /// </summary>
        private void btnGetNow_Click(object sender, RoutedEventArgs e)
        {
            txtEmail.Text = txtEmail.Text.Trim();
            txtMessage.Text = txtMessage.Text.Trim();
            txtAmount.Text = txtAmount.Text.Trim();

            string errMsg;
            if (!PerformValidations(out errMsg))
            {
                ShowMessageDialog("VALIDATION ERROR", errMsg);
                return;
            }

            Gift.GiftEmail = txtEmail.Text;
            Gift.GiftMessage = txtMessage.Text;

            if (Gift.GiftItems.Count > 0)
            {
                // Only the first item's amount is updated. For example, typing "75" sets
                // GiftItems[0].GiftAmount to 75. Double.Parse cannot fail here because
                // PerformValidations already parsed the same trimmed text.
                Gift.GiftItems[0].GiftAmount = Double.Parse(txtAmount.Text);
            }
            else
            {
                // Reached only when the Gift has no items, for example after Load was never
                // called. It builds a stand-alone gift card request with product id 0 for this
                // machine.
                var giftingItem = new ProductPurchaseRequest();
                giftingItem.ProductId = 0;
                giftingItem.ProductTypeId = ProductType.GiftCard;
                giftingItem.GiftAmount = double.Parse(txtAmount.Text);
                giftingItem.ForMachineId = CurrentApp.ClientHardwareSettings.MachineId;
                giftingItem.DateAvailable = DateTime.MinValue;
                giftingItem.DateCreated = DateTime.MinValue;
                giftingItem.DateDownloadable = DateTime.MinValue;
                giftingItem.Description = @"You can easily gift other users a set amount of money to spend in the Avenue store.  Your recipient can redeem the gift for a download any time.  We're always open!";
                giftingItem.Name = @"Avenue Gift Card";
                giftingItem.OwnerTeamId = 1;
                giftingItem.OwnerTeamName = @"Belrezo";
                // The retail price mirrors the gift amount converted to decimal, so 75.0 becomes
                // 75m.
                giftingItem.Price.RetailPrice = (decimal)giftingItem.GiftAmount.Value;
                giftingItem.IconPathSmall = giftingItem.IconPathLarge =  @"/Images/avenue_giftcard.png";
                
                Gift.GiftItems.Add(giftingItem);
            }

            // The event is raised before Close, so subscribers run while the popup is still open.
            // Window.GetWindow needs this page to be hosted in a Window.
            OnGetItNow(new GiftEventArgs(Gift, IsForMe));
            Window.GetWindow(this).Close();            
        }

        /// <summary>
        /// Follows the same steps as btnGetNow_Click, but raises AddToCart.
        /// </summary>
        private void btnAddCart_Click(object sender, RoutedEventArgs e)
        {
            txtEmail.Text = txtEmail.Text.Trim();
            txtMessage.Text = txtMessage.Text.Trim();
            txtAmount.Text = txtAmount.Text.Trim();

            string errMsg;
            if (!PerformValidations(out errMsg))
            {
                ShowMessageDialog("VALIDATION ERROR", errMsg);
                return;
            }

            Gift.GiftEmail = txtEmail.Text;
            Gift.GiftMessage = txtMessage.Text;

            if (Gift.GiftItems.Count > 0)
            {
                Gift.GiftItems[0].GiftAmount = Double.Parse(txtAmount.Text);
            }
            else
            {
                var giftingItem = new ProductPurchaseRequest();
                giftingItem.ProductId = 0;
                giftingItem.ProductTypeId = ProductType.GiftCard;
                giftingItem.GiftAmount = double.Parse(txtAmount.Text);
                giftingItem.ForMachineId = CurrentApp.ClientHardwareSettings.MachineId;
                giftingItem.DateAvailable = DateTime.MinValue;
                giftingItem.DateCreated = DateTime.MinValue;
                giftingItem.DateDownloadable = DateTime.MinValue;
                giftingItem.Description = @"You can easily gift other users a set amount of money to spend in the Avenue store.  Your recipient can redeem the gift for a download any time.  We're always open!";
                giftingItem.Name = @"Avenue Gift Card";
                giftingItem.OwnerTeamId = 1;
                giftingItem.OwnerTeamName = @"Belrezo";
                giftingItem.Price.RetailPrice = (decimal)giftingItem.GiftAmount.Value;
                giftingItem.IconPathSmall = giftingItem.IconPathLarge = @"/Images/avenue_giftcard.png";

                Gift.GiftItems.Add(giftingItem);
            }

            OnAddToCart(new GiftEventArgs(Gift, IsForMe));
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Follows the same steps again but raises UpdateGift. btnOk is visible only in update
        /// mode.
        /// </summary>
        private void btnOk_Click (object sender, RoutedEventArgs e)
        {
            txtEmail.Text = txtEmail.Text.Trim();
            txtMessage.Text = txtMessage.Text.Trim();
            txtAmount.Text = txtAmount.Text.Trim();

            string errMsg;
            if (!PerformValidations(out errMsg))
            {
                ShowMessageDialog("VALIDATION ERROR", errMsg);
                return;
            }

            Gift.GiftEmail = txtEmail.Text;
            Gift.GiftMessage = txtMessage.Text;

            if (Gift.GiftItems.Count > 0)
            {
                Gift.GiftItems[0].GiftAmount = Double.Parse(txtAmount.Text);
            }
            else
            {
                var giftingItem = new ProductPurchaseRequest();
                giftingItem.ProductId = 0;
                giftingItem.ProductTypeId = ProductType.GiftCard;
                giftingItem.GiftAmount = double.Parse(txtAmount.Text);
                giftingItem.ForMachineId = CurrentApp.ClientHardwareSettings.MachineId;
                giftingItem.DateAvailable = DateTime.MinValue;
                giftingItem.DateCreated = DateTime.MinValue;
                giftingItem.DateDownloadable = DateTime.MinValue;
                giftingItem.Description = @"You can easily gift other users a set amount of money to spend in the Avenue store.  Your recipient can redeem the gift for a download any time.  We're always open!";
                giftingItem.Name = @"Avenue Gift Card";
                giftingItem.OwnerTeamId = 1;
                giftingItem.OwnerTeamName = @"Belrezo";
                giftingItem.Price.RetailPrice = (decimal)giftingItem.GiftAmount.Value;
                giftingItem.IconPathSmall = giftingItem.IconPathLarge = @"/Images/avenue_giftcard.png";

                Gift.GiftItems.Add(giftingItem);
            }

            OnUpdateGift(new GiftEventArgs(Gift, IsForMe));
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Closes without raising an event. The form values were never copied into Gift, so it
        /// keeps the values it had when the popup opened.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// The drop-down closes on every selection change, including when the selection is cleared.
        /// Picking a previously sent gift copies its email and message into the form. IsForMe is
        /// not changed, so the email is only validated when the friend option is selected.
        /// </summary>
        private void lbGiftEmails_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ddlTo.IsOpen = false;
            
            if (e.AddedItems == null || e.AddedItems.Count <= 0)
                return;

            Gift gift = e.AddedItems[0] as Gift;
            if (gift == null)
                return;

            txtEmail.Text = gift.GiftEmail;
            txtMessage.Text = gift.GiftMessage;
        }

        /// <summary>
        /// Opens the drop-down that holds lbGiftEmails.
        /// </summary>
        private void ddlTo_Click(object sender, RoutedEventArgs e)
        {
            ddlTo.IsOpen = true;
        }

        /// <summary>
        /// Does nothing when there are no subscribers. These raisers are protected virtual so
        /// subclasses can intercept the event.
        /// </summary>
        protected virtual void OnGetItNow(GiftEventArgs e)
        {
            if (GetItNow != null)
                GetItNow(this, e);
        }

        protected virtual void OnAddToCart(GiftEventArgs e)
        {
            if (AddToCart != null)
                AddToCart(this, e);
        }

        protected virtual void OnUpdateGift(GiftEventArgs e)
        {
            if (UpdateGift != null)
                UpdateGift(this, e);
        }

        /// <summary>
        /// The IsInitialized check ignores changes made while XAML is still loading, before the
        /// other named controls are ready. An empty AddedItems (a pure deselection) leaves the
        /// amount unchanged.
        /// </summary>
        private void cbGiftOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!cbGiftOptions.IsInitialized)
                return;

            if (e.AddedItems.Count <= 0)
                return;

            switch (cbGiftOptions.SelectedIndex)
            {
                case 0: //100
                case 1: //50
                case 2: //25
                    // Each preset ComboBoxItem carries its amount as a string in its DataContext.
                    txtAmount.Text = (e.AddedItems[0] as ComboBoxItem).DataContext as string;
                    spGiftOther.Visibility = Visibility.Hidden;
                    break;
                case 3: //other...
                    // Focusing and selecting all of txtAmount lets typing replace the old amount
                    // straight away.
                    spGiftOther.Visibility = Visibility.Visible;
                    txtAmount.Focus();
                    txtAmount.SelectAll();
                    break;
            }

            tbDisplayAmount.Text = string.Format("${0}", txtAmount.Text);
        }

        /// <summary>
        /// Mirrors the raw text without validating it, so typing "abc" shows "$abc" until the user
        /// presses a confirm button.
        /// </summary>
        private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            tbDisplayAmount.Text = string.Format("${0}", txtAmount.Text);
        }

        /// <summary>
        /// Keeps the preview's recipient line in step with the email box.
        /// </summary>
        private void txtEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            tbDisplayEmail.Text = txtEmail.Text;
        }

        /// <summary>
        /// Opens the gifting information page with the system's default handler. Any exception,
        /// such as having no registered browser, is swallowed so the popup keeps running.
        /// </summary>
        private void hfGiftingMoreInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(@"https://www.giftstore.example/about/gifting");
            }
            catch { }
        }

        /// <summary>
        /// Choosing a friend expands the recipient section.
        /// </summary>
        private void rbForFriend_Click(object sender, RoutedEventArgs e)
        {
            ShowFeatures(true);
        }

        /// <summary>
        /// Choosing yourself collapses the recipient section.
        /// </summary>
        private void rbForMe_Click(object sender, RoutedEventArgs e)
        {
            ShowFeatures(false);
        }

        /// <summary>
        /// Animates gridFriendInfo.Height from its current value to 200 (show) or 0 (hide) over 200
        /// ms, accelerating for the first 70% of that time. Because the storyboard holds its final
        /// value, the height stays put after the animation ends. The IsForMe setter does not call
        /// this method, so code that sets IsForMe must call it separately to match the height.
        /// </summary>
        public void ShowFeatures(bool bShow)
        {
            var da = new DoubleAnimation();
            da.AccelerationRatio = 0.7;
            da.Duration = TimeSpan.FromMilliseconds(200.0);
            if (bShow)
            {
                da.From = gridFriendInfo.Height;
                da.To = 200.0;
            }
            else
            {
                da.From = gridFriendInfo.Height;
                da.To = 0.0;
            }
            var board = new Storyboard();
            Storyboard.SetTarget(da, gridFriendInfo);
            Storyboard.SetTargetProperty(da, new PropertyPath(Grid.HeightProperty));
            board.Children.Add(da);
            board.Begin(this);
        }
    }
}

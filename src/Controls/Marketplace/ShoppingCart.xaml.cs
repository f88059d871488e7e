/*
 * Shows a shopping cart split into items bought for the user (Products) and gift bundles (Gifts),
 * each holding its own GiftItems. A load starts with LoadShoppingCartItems, which runs a
 * ShoppingCartLoader asynchronously; its completion fills both collections and calls UpdateTotals.
 * UpdateTotals clears the list boxes and totals, then sends a pre-purchase request whose
 * completion, PrePurchaseComplete, refills the list boxes on the dispatcher and writes the totals.
 * The counter _sessionId lets queued list-box adds detect that a newer load or pre-purchase has
 * started. Gift and item edits mostly go through ContentManager first, then change the local
 * collections, then call UpdateTotals.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Belrezo.AuthClient;
using Belrezo.AvenueClient.AppServices;
using TelerikControls = Telerik.Windows.Controls;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;
using Belrezo.Util.Logging;
using Belrezo.AvenueClient.MasterTemplates;

namespace Belrezo.AvenueClient.Controls.Marketplace {
  /// <summary>
  /// Interaction logic for ShoppingCart.xaml
  /// </summary>
  public partial class ShoppingCart : Belrezo.AvenueClient.Base.AVPageBase {
    public delegate void ShoppingCartItemSelectedHandler(object sender, ProductClickEventArgs e);
    public event ShoppingCartItemSelectedHandler ShoppingCartItemSelected;

    public delegate void NavigateToStoreHandler(object sender, EventArgs e);
    public event NavigateToStoreHandler NavigateToStore;

    /// <summary>
    /// Incremented by each load completion and each pre-purchase completion. Queued list-box adds
    /// capture its value and do nothing if it has changed by the time they run.
    /// </summary>
    private int _sessionId = 0;
    private ObservableCollection<ProductPurchaseRequest> _products = null;
    /// <summary>
    /// Created empty on first read, so it never returns null through the getter. Assigning null
    /// makes the next read create a fresh empty collection.
    /// </summary>
    public ObservableCollection<ProductPurchaseRequest> Products
    {
      get
      {
        if (_products == null) {
          _products = new ObservableCollection<ProductPurchaseRequest>();
        }
        return _products;
      }
      set { _products = value; }
    }

    private ObservableCollection<Gift> _gifts = null;
    /// <summary>
    /// Same lazy creation as Products. A gift counts as non-empty only when its GiftItems list has
    /// at least one entry.
    /// </summary>
    public ObservableCollection<Gift> Gifts
    {
      get
      {
        if (_gifts == null) {
          _gifts = new ObservableCollection<Gift>();
        }
        return _gifts;
      }
      set { _gifts = value; }
    }

    public ShoppingCart() {
      InitializeComponent();
    }

    /// <summary>
    /// Also serves as the error overlay: with showSpinner false the message stays on screen without
    /// a spinner until HideSpinner runs.
    /// </summary>
    public void ShowSpinner(string msg, bool showSpinner)
    {
      gridLoader.Visibility = Visibility.Visible;
      loader.Show(msg, showSpinner);
    }

    public void HideSpinner()
    {
      gridLoader.Visibility = Visibility.Collapsed;
      loader.Hide();
    }

    #region Events

    /// <summary>
    /// Returns true once the async load has started, not when it has finished. It returns false
    /// only if this setup throws. Check-out stays disabled until PrePurchaseComplete re-enables it.
    /// </summary>
    public bool LoadShoppingCartItems()
    {
      try {
        ShowSpinner("Loading shopping cart...", true);

        svMain.ScrollToTop();
        btnCheckOut.IsEnabled = false;

        ShoppingCartLoader cartloader = new ShoppingCartLoader();
        cartloader.Proxy = CurrentApp.ProxyClient;
        // Subscribed before DoWorkAsync so that the completion event cannot fire before a handler
        // is attached.
        cartloader.ShoppingCartLoadComplete += LoadShoppingCartItems_Complete;
        cartloader.DoWorkAsync();
        return true;
      } catch {
        ShowSpinner("An error occurred while trying to retrieve shopping cart items.  Please try reloading the page and if your problem continues, contact support.", false);
        return false;
      }
    }

    public void LoadShoppingCartItems_Complete(object sender, EventArgs e)
    {
      try {
        HideSpinner();

        // Both collections are cleared before the success check, so a failed load leaves the cart
        // empty behind the error overlay.
        Products.Clear();
        Gifts.Clear();

        // If sender is not a ShoppingCartLoader, cartLoader is null and the next line throws into
        // the catch below, which shows the generic message.
        ShoppingCartLoader cartLoader = sender as ShoppingCartLoader;
        if (!cartLoader.OutSuccess) {
          ShowSpinner("An error occurred while loading your shopping cart.  Error: " + cartLoader.OutErrorMsg, false);
          return;
        }
        // Invalidates list-box adds still queued by an earlier PrePurchaseComplete, so old rows
        // cannot appear after this reload.
        _sessionId++;
        foreach (ProductPurchaseRequest ppr in cartLoader.OutProducts) {
          Products.Add(ppr);
        }
        foreach (Gift gift in cartLoader.OutGifts) {
          Gifts.Add(gift);
        }

        UpdateTotals();
      }
      catch
      {
        ShowSpinner("An error occurred while trying to retrieve shopping cart items.  Please try reloading the page and if the problem continues, contact support.", false);
      }
    }

    /// <summary>
    /// Raised by an item view after it tries to remove a product. On success the product leaves
    /// both the collection and the list box. UpdateTotals runs on both success and failure.
    /// </summary>
    private void ShopCartView_ItemRemoved(object sender, ShoppingCartItemEventArgs e)
    {
      if (!e.Failed) {
        Products.Remove(e.Product);
        lbProducts.Items.Remove(e.Product);

        if (Products.Count <= 0) {
          // The empty-cart message appears when no gift exists or no gift has items. Example: no
          // products and one gift with zero GiftItems shows "There are no items in your cart."
          if (Gifts.Count <= 0 || (Gifts.Count > 0 && Gifts.FirstOrDefault(g => g.GiftItems.Count > 0) == null)) {
            ShowSpinner("There are no items in your cart.", false);
          } else {
            HideSpinner();
          }
        } else {
          HideSpinner();
        }
      }
      else {
        // Gets the display name by casting the event's product to Product; a null product gives
        // the text "an unknown product".
        ShowSpinner(String.Format("An unexpected error occurred while trying to remove {0} from your shopping cart.  Please try removing the item again, and if the problem continues, contact support.", e.Product == null ? "an unknown product" : ((Product)e.Product).Name), false);
      }

      UpdateTotals();
    }

    /// <summary>
    /// Resets the view to empty list boxes and "n/a" totals, then rebuilds it from a priced
    /// pre-purchase. When the cart holds nothing it returns at once, leaving check-out and the
    /// overlay as the caller left them.
    /// </summary>
    private void UpdateTotals()
    {
      try {
        lbProducts.Items.Clear();
        lbGifts.Items.Clear();
        ClearTotals();
        if (Products.Count <= 0 && (Gifts.Count <= 0 || Gifts.FirstOrDefault(g => g.GiftItems.Count > 0) == null)) {
          // Nothing in cart
          return;
        }

        ShowSpinner("Processing purchase information...", true);

        ProductPurchaser purchaser = new ProductPurchaser();
        purchaser.Proxy = CurrentApp.ProxyClient;

        purchaser.PurchaseRequest = new PurchaseRequest();
        // Marks the request as a preview used for pricing; btnCheckOut_Click sends the real
        // request without this flag.
        purchaser.PurchaseRequest.IsPrePurchase = true;
        // Clearing before AddRange makes the request carry exactly the current products and gifts.
        purchaser.PurchaseRequest.RequestedProducts.Clear();
        purchaser.PurchaseRequest.RequestedProducts.AddRange(this.Products);
        purchaser.PurchaseRequest.RequestedGifts.Clear();
        purchaser.PurchaseRequest.RequestedGifts.AddRange(this.Gifts);
        purchaser.ProductPurchaseComplete += PrePurchaseComplete;
        purchaser.DoWorkAsync();

      }
      catch (Exception ex) {
        EventLogger.LogException(ex, "An error occurred while trying to process purchase information.");
        ShowMessageDialog("SHOPPING CART ERROR", "An unexpected error occurred while processing purchase information.  Please reload the page and if the problem continues, contact support.");
      }
    }

    /// <summary>
    /// Completion of the pre-purchase started by UpdateTotals. On failure the list boxes stay empty
    /// and the totals stay "n/a" behind the error message.
    /// </summary>
    private void PrePurchaseComplete(object sender, EventArgs e)
    {
      ProductPurchaser purchaser = sender as ProductPurchaser;
      if (purchaser == null)
        return;

      if (!purchaser.OutSuccess) {
        ShowSpinner(purchaser.OutErrorMsg, false);
      }
      else {
        PurchaseResponse pr = purchaser.PurchaseResponse;
        if (pr == null) {
          ShowSpinner("An unexpected error occurred while setting up your purchase review.  Please attempt your purchase again and if the problem continues, contact support.", false);
          return;
        }

        try {
          // Each queued add captures the session value current at queue time. Example: adds queued
          // with sId 3 run after a reload has raised _sessionId to 4, so 3 differs from 4 and they
          // skip.
          _sessionId++;
          foreach (ProductPurchaseRequest request in this.Products) {
            // A per-iteration local so each lambda keeps its own item rather than a shared loop
            // variable.
            ProductPurchaseRequest copy = request;
            int sId = _sessionId;
            this.Dispatcher.BeginInvoke(new Action(() => {
              if (sId == _sessionId) {
                lbProducts.Items.Add(copy);
              }
            }), System.Windows.Threading.DispatcherPriority.Background);
          }
          foreach (Gift gift in this.Gifts) {
            Gift copy = gift;
            int sId = _sessionId;
            this.Dispatcher.BeginInvoke(new Action(() => {
              if (sId == _sessionId) {
                lbGifts.Items.Add(copy);
              }
            }), System.Windows.Threading.DispatcherPriority.Background);
          }

          // GIFTS shows the number of gift bundles, not the number of items inside them.
          tbCount.Text = string.Format("SHOPPING CART (FOR ME: {0}, GIFTS: {1})", Products.Count, Gifts.Count);

          // The {0:C} format writes each amount as currency in the current culture.
          tbSubTotal.Text = String.Format("{0:C}", pr.SubTotal);
          tbTax.Text = String.Format("{0:C}", pr.Tax);
          tbNonTaxed.Text = String.Format("{0:C}", pr.NonTaxedTotal);
          tbStoreCreditTotal.Text = String.Format("{0:C}", pr.CreditBeforePurchase);
          tbTotal.Text = String.Format("{0:C}", pr.AmountCharged);
          // Same emptiness rule as UpdateTotals: check-out needs at least one own product or one
          // gift with items.
          btnCheckOut.IsEnabled = Products.Count > 0 || (Gifts.Count > 0 && Gifts.FirstOrDefault(g => g.GiftItems.Count > 0) != null);
        }
        catch (Exception ex) {
          EventLogger.LogException(ex, "An error occurred while trying to process purchase information.");
          ShowMessageDialog("SHOPPING CART ERROR", "An unexpected error occurred while setting up your purchase review.  Please attempt your purchase again and if the problem continues, contact support.");
        }
        finally {
          // Runs after both success and the error dialog, so the processing overlay does not stay
          // on screen.
          HideSpinner();
        }
      }
    }

    private void ClearTotals()
    {
      tbSubTotal.Text = "n/a";
      tbTax.Text = "n/a";
      tbNonTaxed.Text = "n/a";
      tbStoreCreditTotal.Text = "n/a";
      tbTotal.Text = "n/a";
    }

    /// <summary>
    /// Sends every product and gift as a real purchase. CurrentApp calls back into
    /// ProductPurchaseStart and ProductPurchaseComplete, which show and hide the overlay.
    /// </summary>
    private void btnCheckOut_Click(object sender, RoutedEventArgs e)
    {
      PurchaseRequest pr = new PurchaseRequest();
      pr.RequestedProducts.AddRange(this.Products);
      pr.RequestedGifts.AddRange(this.Gifts);
      CurrentApp.PerformPurchase(pr, true, false, ProductPurchaseStart, ProductPurchaseComplete);
    }
    private void ProductPurchaseStart(object sender, EventArgs e)
    {
      ShowSpinner("Please wait while we process your transaction...", true);
    }

    private void ProductPurchaseComplete(object sender, EventArgs e)
    {
      HideSpinner();
    }

    private void btnContinueShopping_Click(object sender, RoutedEventArgs e)
    {
      OnNavigateToStore();
    }

    private void ShoppingCartItemView_ProductClick(object sender, ProductClickEventArgs e)
    {
      OnShoppingCartItemSelected(e);
    }

    /// <summary>
    /// Opens a modal gift popup for one product. The popup's UpdateGift event is handled by
    /// Gifting_SendItemAsGift.
    /// </summary>
    private void ShoppingCart_ItemGifted(object sender, ShoppingCartItemEventArgs e)
    {
      GiftAddPopup gift = new GiftAddPopup(true);
      gift.UpdateGift += Gifting_SendItemAsGift;
      gift.Load(e.Product);
      var win = Window.GetWindow(this);
      PopupFrame popup = new PopupFrame("GIFT A FRIEND", gift, win) { SizeToContent = System.Windows.SizeToContent.WidthAndHeight };
      popup.ShowDialog();
      
    }

    /// <summary>
    /// A gift is matched to an existing one by recipient email after trimming and upper-casing, so
    /// differences in case or surrounding spaces still match. A duplicate ProductId in that gift
    /// stops the move before ContentManager is called.
    /// </summary>
    private void Gifting_SendItemAsGift(object sender, GiftEventArgs e)
    {
      Gift existingGift = Gifts.FirstOrDefault(g => g.GiftEmail.Trim().ToUpper() == e.Gift.GiftEmail.Trim().ToUpper());
      if (existingGift != null) {
        foreach (ProductPurchaseRequest ppr in existingGift.GiftItems) {
          ProductPurchaseRequest duplicate = e.Gift.GiftItems.FirstOrDefault(dup => dup.ProductId == ppr.ProductId);
          if (duplicate != null) {
            ShowMessageDialog("SHOPPING CART ERROR", "The item you are trying to send as a gift has already been added to the gift selected.");
            return;
          }
        }
      }
      if (!ContentManager.ShoppingCart_MoveItemsToGift(e.Gift)) {
        ShowMessageDialog("SHOPPING CART ERROR", "There was a problem adding this item as a gift.  Please re-try adding the item as a gift, and if the problem continues, contact support.");
        return;
      }
      // The moved items leave the own-purchase list only after ContentManager has accepted the
      // move.
      foreach (ProductPurchaseRequest ppr in e.Gift.GiftItems) {
        Products.Remove(ppr);
      }
      if (existingGift != null) {
        existingGift.GiftEmail = e.Gift.GiftEmail;
        existingGift.GiftMessage = e.Gift.GiftMessage;
        existingGift.GiftItems.AddRange(e.Gift.GiftItems);
        // The merged gift is copied into a new Gift and put back at the same index, so the
        // collection raises remove and insert notifications at that position.
        Gift gift = new Gift();
        gift.SetData(existingGift);
        int idx = Gifts.IndexOf(existingGift);
        Gifts.Remove(existingGift);
        Gifts.Insert(idx, gift);
      } else {
        Gifts.Add(e.Gift);
      }
      UpdateTotals();
    }
    /// <summary>
    /// Raises the event only when a handler is subscribed, with this control as sender.
    /// </summary>
    protected virtual void OnShoppingCartItemSelected(ProductClickEventArgs e)
    {
      if (ShoppingCartItemSelected != null)
        ShoppingCartItemSelected(this, e);
    }

    protected virtual void OnNavigateToStore()
    {
      if (NavigateToStore != null)
        NavigateToStore(this, EventArgs.Empty);
    }
    #endregion

    #region control events

    /// <summary>
    /// Asks for confirmation, then clears the cart on the server first. If that fails, nothing
    /// changes locally and no message is shown. UpdateTotals then takes its empty-cart path.
    /// </summary>
    private void lnkRemoveAll_Click(object sender, RoutedEventArgs e)
    {
      bool? removeAllResult = ShowMessageConfirmDialog("Remove All Products?", "Are you sure you want to remove all products from your shopping cart?");
      if (removeAllResult.HasValue && removeAllResult.Value) {
        if (!ContentManager.ShoppingCart_RemoveAll())
          return;

        Products.Clear();
        lbProducts.Items.Clear();
        
        Gifts.Clear();
        lbGifts.Items.Clear();

        UpdateTotals();
      }
    }
    /// <summary>
    /// Queues the product's first version, so Versions must hold at least one entry.
    /// </summary>
    private void BeginDownload(Product p)
    {
      CurrentApp.QueueDownload(p, p.Versions[0]);
    }

    /// <summary>
    /// An indeterminate (null) IsChecked is treated as unchecked and clears the selection.
    /// </summary>
    private void chkSelAll_Click(object sender, RoutedEventArgs e)
    {
      if (chkSelAll.IsChecked != null && chkSelAll.IsChecked.Value)
        lbProducts.SelectAll();
      else
        lbProducts.UnselectAll();
    }

    private void btnSendGiftSelection_Click(object sender, RoutedEventArgs e)
    {
      if (lbProducts.SelectedItems.Count <= 0) {
        ShowMessageDialog("GIFT OPTIONS WARNING", "You must select at least one item in your cart to review gift options.");
        return;
      }
      // Copies the selected items into a list before the popup opens, so the popup works from this
      // snapshot.
      List<ProductPurchaseRequest> selItems = new List<ProductPurchaseRequest>();
      foreach (ProductPurchaseRequest item in lbProducts.SelectedItems) {
        selItems.Add(item);
      }

      GiftAddPopup gift = new GiftAddPopup(true);
      gift.UpdateGift += Gifting_SendItemAsGift;
      gift.Load(selItems);
      var win = Window.GetWindow(this);
      PopupFrame popup = new PopupFrame("GIFT A FRIEND", gift, win) { SizeToContent = System.Windows.SizeToContent.WidthAndHeight };
      popup.ShowDialog();
      
    }

    /// <summary>
    /// Removes one item from the first gift that holds it, compared with ==. A gift with only this
    /// item is removed on the server as a whole; otherwise only the item is removed. Local changes
    /// happen only after the server call succeeds.
    /// </summary>
    private void btnRemoveGiftItem_Click(object sender, RoutedEventArgs e)
    {
      Button btn = sender as Button;
      ProductPurchaseRequest ppr = btn.DataContext as ProductPurchaseRequest;
      if (ppr == null)
        return;

      string title = "Remove Product";
      string msg = "Are you sure you want to remove \"" + ppr.Name + "\" from your purchase?";

      bool? removeGiftResult = ShowMessageConfirmDialog(title, msg);
      if (!removeGiftResult.HasValue || !removeGiftResult.Value) {
        return;
      }

      Gift emptyGift = null;
      int idx = 0;
      for (int i = 0; i < Gifts.Count; i++) {
        Gift gift = Gifts[i];
        ProductPurchaseRequest gppr = gift.GiftItems.FirstOrDefault(gi => gi == ppr);
        if (gppr != null) {
          if (gift.GiftItems.Count == 1) {
            if (!ContentManager.ShoppingCart_Remove(new List<Gift>() { gift })) {
              ShowMessageDialog("SHOPPING CART ERROR", "An unexpected error occurred while trying to remove your gift item.  Please try removing the item again, and if the problem continues, contact support.");
              return;
            }
          } else {
            if (!ContentManager.ShoppingCart_Remove(gift.GiftId, ppr)) {
              ShowMessageDialog("SHOPPING CART ERROR", "An unexpected error occurred while trying to remove your gift item.  Please try removing the item again, and if the problem continues, contact support.");
              return;
            }
          }
          emptyGift = gift;
          idx = i;
          gift.GiftItems.Remove(ppr);
          break;
        }
      }
      // The gift is rebuilt through SetData and put back at its old index only if items remain, so
      // a gift emptied by this removal disappears.
      if (emptyGift != null) {
        Gifts.Remove(emptyGift);
        Gift gift = new Gift();
        gift.SetData(emptyGift);
        if (gift.GiftItems.Count > 0)
          Gifts.Insert(idx, gift);
      }
      UpdateTotals();
    }

    /// <summary>
    /// The sender may be a Button or a Hyperlink; either way its DataContext is the gift to edit,
    /// and saved changes go to Gifting_UpdateGift.
    /// </summary>
    private void hlEditGift_Click(object sender, RoutedEventArgs e)
    {
      GiftAddPopup gift = new GiftAddPopup(true);
      gift.UpdateGift += Gifting_UpdateGift;
      if (sender.GetType() == typeof(Button))
        gift.Load((sender as Button).DataContext as Gift);
      else
        gift.Load((sender as Hyperlink).DataContext as Gift);
      var win = Window.GetWindow(this);
      PopupFrame popup = new PopupFrame("EDIT GIFT INFORMATION", gift, win) { SizeToContent = System.Windows.SizeToContent.WidthAndHeight };
      popup.ShowDialog();
    }

    /// <summary>
    /// Matches by GiftId and ignores gifts no longer in the cart. After a successful server update,
    /// the popup's Gift object replaces the old one at the same index.
    /// </summary>
    private void Gifting_UpdateGift(object sender, GiftEventArgs e)
    {
      Gift existingGift = Gifts.FirstOrDefault(g => g.GiftId == e.Gift.GiftId);
      if (existingGift == null)
        return;
      if (!ContentManager.ShoppingCart_InsertOrUpdate(e.Gift))
      {
        ShowMessageDialog("SHOPPING CART ERROR", "There was a problem adding this item as a gift.  Please re-try adding the item as a gift, and if the problem continues, contact support.");
        return;
      }
      int idx = Gifts.IndexOf(existingGift);
      Gifts.Remove(existingGift);
      Gifts.Insert(idx, e.Gift);

      UpdateTotals();
    }

    /// <summary>
    /// Asks for confirmation, drops the gift locally and through ContentManager, then recalculates
    /// the totals.
    /// </summary>
    private void btnRemoveGift_Click(object sender, RoutedEventArgs e)
    {
      Button btn = sender as Button;
      Gift gift = btn.DataContext as Gift;
      string title = "Remove Gift";
      string msg = String.Format("Are you sure you want to remove the gift to {0}?", gift.GiftEmail);
      bool? removeGiftResult = ShowMessageConfirmDialog(title, msg);
      if (!removeGiftResult.HasValue || !removeGiftResult.Value)
        return;

      Gifts.Remove(gift);
      ContentManager.ShoppingCart_Remove(new List<Gift>() { gift });
      UpdateTotals();
    }

    #endregion
    
    /// <summary>
    /// The select-all box shows checked whenever any item is selected, not only when all are.
    /// </summary>
    private void lbProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      chkSelAll.IsChecked = lbProducts.SelectedItems.Count > 0;
    }

    /// <summary>
    /// Moves a gift item back to the user's own purchases. It is rejected if an own item already
    /// has the same ProductId.
    /// </summary>
    private void btnPurchaseForMyself_Click(object sender, RoutedEventArgs e)
    {
      Button btn = sender as Button;
      ProductPurchaseRequest ppr = btn.DataContext as ProductPurchaseRequest;
      if (ppr == null)
        return;

      ProductPurchaseRequest existingMyItem = Products.FirstOrDefault(pro => pro.ProductId == ppr.ProductId);
      if (existingMyItem != null) {
        ShowMessageDialog("DUPLICATE ITEM", "This item is already in your cart.");
        return;
      }

      Gift emptyGift = null;
      int idx = 0;
      for (int i = 0; i < Gifts.Count; i++) {
        Gift gift = Gifts[i];
        ProductPurchaseRequest gppr = gift.GiftItems.FirstOrDefault(gi => gi == ppr);
        if (gppr != null) {
          // A gift with one item (or none) is removed whole; otherwise only this item leaves it.
          // The item is then added as an own purchase through InsertOrUpdate.
          if (gift.GiftItems.Count <= 1) {
            if (!ContentManager.ShoppingCart_Remove(new List<Gift>() { gift })) {
              ShowMessageDialog("SHOPPING CART ERROR", "An unexpected error occurred while trying to add an item to your purchase.  Please try removing the item again, and if the problem continues, contact support.");
              return;
            }
          } else {
            if (!ContentManager.ShoppingCart_Remove(gift.GiftId, ppr)) {
              ShowMessageDialog("SHOPPING CART ERROR", "An unexpected error occurred while trying to add an item to your purchase.  Please try removing the item again, and if the problem continues, contact support.");
              return;
            }
          }
          if (!ContentManager.ShoppingCart_InsertOrUpdate(ppr))
          {
            ShowMessageDialog("SHOPPING CART ERROR", "An unexpected error occurred while trying to add an item to your purchase.  Please try removing the item again, and if the problem continues, contact support.");
            return;
          }
          emptyGift = gift;
          idx = i;
          gift.GiftItems.Remove(ppr);
          Products.Add(ppr);
          break;
        }
      }
      // As in btnRemoveGiftItem_Click, the source gift is rebuilt and re-inserted only if it still
      // has items. If no gift held the item, only UpdateTotals runs.
      if (emptyGift != null) {
        Gifts.Remove(emptyGift);
        Gift gift = new Gift();
        gift.SetData(emptyGift);
        if (gift.GiftItems.Count > 0)
          Gifts.Insert(idx, gift);
      }
      UpdateTotals();
    }
  }
}

/*
 * Runs a multi-step purchase inside the tabs of tbPayment: tab 0 shows payview, 1 reviewView, 2
 * confirmView and 3 the card editor. On construction it shows the loader and starts an
 * asynchronous customer load. When the load finishes, CustomerInfoLoadComplete attaches the
 * customer to the request and loads payview. Each child-view event or step link sets
 * _nextTabIndex, and sometimes _skipLoad, then starts the fadeOut storyboard. Storyboard_Completed
 * reads those two fields to restyle the step links, refresh the target view and select its tab,
 * and then fades the page back in.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;
using Belrezo.Util.Logging;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
	/// <summary>
	/// Interaction logic for PurchaseForm.xaml
	/// </summary>
	public partial class PurchaseForm : AVPageBase
	{
		#region Vars

		/// <summary>
		/// The request being built; it is replaced by the one the child views report in
		/// PurchaseContinue and PurchaseProcessed.
		/// </summary>
		private PurchaseRequest _purchaseRequest;
		/// <summary>
		/// Result of the processed purchase, handed to confirmView when tab 2 is shown.
		/// </summary>
		private PurchaseResponse _purchaseResponse;
		/// <summary>
		/// Tab that the next Storyboard_Completed switches to: 0 reloads payview, 1 reviewView and
		/// 2 confirmView, while 3 only selects the tab.
		/// </summary>
		private int _nextTabIndex;
		/// <summary>
		/// When true, the next tab switch does not reload the target view, so what the user already
		/// entered stays; Storyboard_Completed resets it after every switch.
		/// </summary>
		private bool _skipLoad;

		#endregion

		#region Constructors

		public PurchaseForm()
		{
			InitializeComponent();
			Init(null);
		}

		public PurchaseForm(PurchaseRequest req)
		{
			InitializeComponent();
			Init(req);
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Passing false for bShowSpinner shows the text without animation, as the error path in
		/// Init does.
		/// </summary>
		public void ShowSpinner(string msg, bool bShowSpinner)
		{
			loader.Show(msg, bShowSpinner);
			gridLoader.Visibility = Visibility.Visible;
		}

		public void HideSpinner()
		{
			loader.Hide();
			gridLoader.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Returns before the customer data arrives; the overlay stays up until
		/// CustomerInfoLoadComplete hides it.
		/// </summary>
		public void Init(PurchaseRequest req)
		{
			try
			{
				ShowSpinner("Loading customer data...", true);

				tbPayment.SelectedIndex = 0;

				_purchaseRequest = req;

				var customerInfoLoader = new CustomerInfoLoader();
				customerInfoLoader.Proxy = CurrentApp.ProxyClient;
				customerInfoLoader.CustomerInfoLoadComplete += new CustomerInfoLoader.CustomerInfoLoadCompleteEventHandler(CustomerInfoLoadComplete);
				customerInfoLoader.DoWorkAsync();
			}
			catch (Exception ex)
			{
				EventLogger.LogException(ex, "An error occurred while trying to retrieve customer information.");
				// The overlay stays visible with the error text and no spinner, so the page stays
				// blocked until it is reloaded.
				ShowSpinner("An error occurred while trying to load customer information.  Please reload this page.", false);
			}
		}

		private void CustomerInfoLoadComplete(object sender, EventArgs e)
		{
			HideSpinner();

			try
			{
				CustomerInfoLoader ldr = sender as CustomerInfoLoader;

				if (!ldr.OutSuccess)
				{
					ShowMessageDialog("Customer Load Error", "An error occurred while loading your customer information.  Please try reloading the page and if the problem continues, contact support.");
					// On a failed load the customer is cleared rather than left stale, and payview
					// is still loaded below so the form remains usable.
					_purchaseRequest.Customer = null;
				}
				else
				{
					_purchaseRequest.Customer = ldr.OutCustomer;
				}

				payview.Load(_purchaseRequest);
			}
			catch (Exception ex)
			{
				// Don't let it stop everything
				ShowMessageDialog("Customer Load Error", "An error occurred while loading your customer information.  Please try reloading the page and if the problem continues, contact support.");
			}
		}

		/// <summary>
		/// payview reports the request and response it built, and the form moves on to the review
		/// tab with a fresh load.
		/// </summary>
		private void PayView_PurchaseContinue(object sender, PurchaseTransactionEventArgs e)
		{
			_purchaseRequest = e.PurchaseRequest;
			_purchaseResponse = e.PurchaseResponse;

			_nextTabIndex = 1;
			FadeOutTab();
		}

		private void PayView_EditCC(object sender, PurchaseTransactionEventArgs e)
		{
			editView.SetEditInfo(e);
			_nextTabIndex = 3;
			FadeOutTab();
		}

		/// <summary>
		/// _skipLoad stays false here, so payview is reloaded from _purchaseRequest when tab 0 is
		/// shown.
		/// </summary>
		private void EditView_DoneEditing(object sender, PurchaseTransactionEventArgs e)
		{
			_nextTabIndex = 0;
			FadeOutTab();
		}

		private void ReviewView_PurchaseProcessed(object sender, PurchaseTransactionEventArgs e)
		{
			_purchaseRequest = e.PurchaseRequest;
			_purchaseResponse = e.PurchaseResponse;
			_nextTabIndex = 2;
			FadeOutTab();
		}

		/// <summary>
		/// Goes back to payment with _skipLoad set, so payview keeps its current entries instead of
		/// reloading.
		/// </summary>
		private void ReviewView_ChangePaymentInfo(object sender, EventArgs e)
		{
			_nextTabIndex = 0;
			_skipLoad = true;
			FadeOutTab();
		}

		private void FadeOutTab()
		{
			// If the resource is missing, the method returns without starting the fade and the tab
			// never changes.
			var fadeOut = this.Resources["fadeOut"] as Storyboard;
			if (null == fadeOut)
				return;

			// Stopping first restarts the fade from the beginning if it is already running.
			fadeOut.Stop();
			fadeOut.Begin();
		}

		private void FadeInTab()
		{
			var fadeIn = this.Resources["fadeIn"] as Storyboard;
			if (null == fadeIn)
				return;

			fadeIn.Stop();
			fadeIn.Begin();
		}

		/// <summary>
		/// HLink32 marks the current step and HLink23 marks the others. Only the billing link is
		/// ever enabled, and only on the review step. For example, after PurchaseContinue
		/// (_nextTabIndex 1, _skipLoad false), billing becomes an enabled link, review is styled as
		/// current, reviewView receives _purchaseRequest and tab 1 is selected.
		/// </summary>
		private void Storyboard_Completed(object sender, EventArgs e)
		{
			HideSpinner();

			switch (_nextTabIndex)
			{
				case 0:
					lnkBilling.Style = this.FindResource("HLink32") as Style;
					lnkBilling.IsEnabled = false;
					lnkReview.Style = this.FindResource("HLink23") as Style;
					lnkReview.IsEnabled = false;
					lnkConfirm.Style = this.FindResource("HLink23") as Style;
					lnkConfirm.IsEnabled = false;
					if (!_skipLoad) payview.Load(_purchaseRequest);
					tbPayment.SelectedIndex = 0;
					break;
				case 1:
					lnkBilling.Style = this.FindResource("HLink23") as Style;
					lnkBilling.IsEnabled = true;
					lnkReview.Style = this.FindResource("HLink32") as Style;
					lnkReview.IsEnabled = false;
					lnkConfirm.Style = this.FindResource("HLink23") as Style;
					lnkConfirm.IsEnabled = false;
					if (!_skipLoad) reviewView.SetTransactionInfo(_purchaseRequest);
					tbPayment.SelectedIndex = 1;
					break;
				case 2:
					lnkBilling.Style = this.FindResource("HLink23") as Style;
					lnkBilling.IsEnabled = false;
					lnkReview.Style = this.FindResource("HLink23") as Style;
					lnkReview.IsEnabled = false;
					lnkConfirm.Style = this.FindResource("HLink32") as Style;
					lnkConfirm.IsEnabled = false;
					if (!_skipLoad) confirmView.SetTransactionInfo(_purchaseResponse);
					tbPayment.SelectedIndex = 2;
					break;
				// The card-edit tab leaves the link styles and enabled states as they were.
				case 3:
					tbPayment.SelectedIndex = 3;
					break;
			}
			// Reset so that the next transition reloads its view unless its trigger sets the flag
			// again.
			_skipLoad = false;
			svMain.ScrollToTop();
			FadeInTab();
		}

		private void AsyncEventStart(object sender, MessageEventArgs e)
		{
			ShowSpinner(e.Message, true);
		}

		private void AsyncEventEnd(object sender, MessageEventArgs e)
		{
			HideSpinner();
		}

		/// <summary>
		/// The step links only revisit a tab, so they skip reloading the view.
		/// </summary>
		private void lnkBilling_Click(object sender, RoutedEventArgs e)
		{
			_nextTabIndex = 0;
			_skipLoad = true;
			FadeOutTab();
		}

		private void lnkConfirm_Click(object sender, RoutedEventArgs e)
		{
			_nextTabIndex = 2;
			_skipLoad = true;
			FadeOutTab();
		}

		private void lnkReview_Click(object sender, RoutedEventArgs e)
		{
			_nextTabIndex = 1;
			_skipLoad = true;
			FadeOutTab();
		}

		#endregion Methods
	}
}

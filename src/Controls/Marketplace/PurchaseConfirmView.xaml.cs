using System.Windows;
using System.Windows.Controls;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.Common.Objects;
using Belrezo.Util;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    ///     A summary-view confirmation for a purchase transaction.
    /// </summary>
    public partial class PurchaseConfirmView : AVUserControlBase
    {
        private PurchaseResponse _purchaseResponse;

        /// <summary>
        ///     The PurchaseResponse object to display.
        /// </summary>
        public PurchaseResponse PurchaseResponse
        {
            // Lazily substitutes an empty response, so reads through this property never return
            // null. The backing field itself stays null until a value is assigned.
            get
            {
                if (_purchaseResponse == null)
                {
                    _purchaseResponse = new PurchaseResponse();
                }
                return _purchaseResponse;
            }
            set { _purchaseResponse = value; }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PurchaseConfirmView" /> class.
        /// </summary>
        public PurchaseConfirmView()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Sets this view's transaction info values.
        /// </summary>
        /// <param name="resp">Response recieved from the AppsOnAvenue service.</param>
        public void SetTransactionInfo(PurchaseResponse resp)
        {
            // resp must not be null, since its members are read below without a check.
            _purchaseResponse = resp;

            tbOrdConfirm.Text = resp.ConfirmationNumber;

            // hide all optional lines/values
            tbTotalCostLabel.Visibility = Visibility.Collapsed;
            tbTotalCost.Visibility = Visibility.Collapsed;
            // Every optional row is reset before the checks below. Calling this again with a
            // response that has no discount or credit hides rows shown for an earlier one.
            tbDiscountLabel.Visibility = Visibility.Collapsed;
            tbDiscount.Visibility = Visibility.Collapsed;
            tbStoreCreditApplied.Visibility = Visibility.Collapsed;
            tbStoreCreditAppliedLabel.Visibility = Visibility.Collapsed;

            //if a discount or credit was applied show those lines and the total
            if (resp.Discount > 0 || resp.CreditApplied > 0)
            {
                // Only values above zero show a row. The total row appears only when at least one
                // adjustment is shown; otherwise just the amount charged is listed.
                if (resp.Discount > 0)
                {
                    tbDiscountLabel.Visibility = Visibility.Visible;
                    tbDiscount.Visibility = Visibility.Visible;
                    // {0:C} formats with the current culture's currency, so under en-US a discount
                    // of 2.5 shows as "- $2.50".
                    tbDiscount.Text = string.Format("- {0:C}", resp.Discount);
                }
                if (resp.CreditApplied > 0)
                {
                    tbStoreCreditApplied.Visibility = Visibility.Visible;
                    tbStoreCreditAppliedLabel.Visibility = Visibility.Visible;
                    tbStoreCreditApplied.Text = string.Format("- {0:C}", resp.CreditApplied);
                }
                tbTotalCost.Visibility = Visibility.Visible;
                tbTotalCostLabel.Visibility = Visibility.Visible;
                tbTotalCost.Text = string.Format("{0:C}", resp.Total);
            }
            // Uses the current culture's short date pattern.
            tbDate.Text = resp.DatePurchased.ToShortDateString();
            tbAmountCharged.Text = string.Format("{0:C}", resp.AmountCharged);
        }

        /// <summary>
        ///     Handles the Click event of the btnPrint control to print the payment summary.  Prints a modified copy
        ///     of this control.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.
        /// </param>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            var printWin = new PrintDialog();
            bool? print = printWin.ShowDialog();
            // ShowDialog returns true only when the user confirms. Cancel or closing gives false
            // or null, and nothing is printed.
            if (print.HasValue && print.Value)
            {
                // A separate print layout is filled from the same response instead of printing the
                // on-screen control.
                var pcvPrint = new PurchaseConfirmViewPrint();
                pcvPrint.SetTransactionInfo(_purchaseResponse);

                //force update layout so the control is sized when printing
                pcvPrint.UpdateLayout();

                // The second argument is the job description shown in the print queue.
                printWin.PrintVisual(pcvPrint, "Avenue Purchase Confirmation Receipt");
            }
        }

        /// <summary>
        ///     Handles the Click event of the btnReturnToStore control.  Navigates back to the apps store for this
        ///     selected category.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.
        /// </param>
        private void btnReturnToStore_Click(object sender, RoutedEventArgs e)
        {
            CurrentApp.NavigateTo("Marketplace");
        }

        /// <summary>
        ///     Handles the Click event of the btnToMyApps control.  Navigates the user back to the myapps
        ///     view for viewing their purchased apps.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.
        /// </param>
        private void btnToMyApps_Click(object sender, RoutedEventArgs e)
        {
            CurrentApp.NavigateTo("InstalledApps");
        }

        private void hlGoToDownloads_Click(object sender, RoutedEventArgs e)
        {
            CurrentApp.NavigateTo("Downloads");
        }
    }
}

/*
 * Shows a printable purchase receipt. A caller passes a PurchaseResponse to SetTransactionInfo,
 * which fills in the confirmation number, date and amount charged. It shows the discount,
 * store-credit and total rows only when a discount or credit applies. The print button sends the
 * whole control, as currently laid out, to the printer chosen in the system print dialog, and the
 * other buttons and link move the app to pages by name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.AppServices;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class PurchaseConfirmViewPrint : AVUserControlBase
    {
        private PurchaseResponse _purchaseResponse;
        /// <summary>
        /// The getter lazily creates an empty PurchaseResponse, so reads never return null;
        /// SetTransactionInfo writes the backing field directly.
        /// </summary>
        public PurchaseResponse PurchaseResponse
        {
            get
            {
                if (this._purchaseResponse == null)
                    this._purchaseResponse = new PurchaseResponse();

                return this._purchaseResponse;
            }
            set { this._purchaseResponse = value; }
        }

        public PurchaseConfirmViewPrint()
        {
            InitializeComponent();
        }

        /// <summary>
        /// resp must not be null, since its members are read without a check.
        /// </summary>
        public void SetTransactionInfo(PurchaseResponse resp)
        {
            this._purchaseResponse = resp;

            this.tbOrdConfirm.Text = resp.ConfirmationNumber;
            // Every optional row is collapsed first, so a reused control does not keep discount or
            // credit rows from an earlier response.
            this.tbTotalCostLabel.Visibility = Visibility.Collapsed;
            this.tbTotalCost.Visibility = Visibility.Collapsed;
            this.tbDiscountLabel.Visibility = Visibility.Collapsed;
            this.tbDiscount.Visibility = Visibility.Collapsed;
            this.tbStoreCreditApplied.Visibility = Visibility.Collapsed;
            this.tbStoreCreditAppliedLabel.Visibility = Visibility.Collapsed;
            // The total row appears only when something was subtracted; e.g. Discount 0 and
            // CreditApplied 5 shows the credit and total rows but leaves the discount row
            // collapsed.
            if (resp.Discount > 0 || resp.CreditApplied > 0)
            {
                if (resp.Discount > 0)
                {
                    this.tbDiscountLabel.Visibility = Visibility.Visible;
                    this.tbDiscount.Visibility = Visibility.Visible;
                    this.tbDiscount.Text = string.Format("- {0:C}", resp.Discount);
                }

                if (resp.CreditApplied > 0)
                {
                    this.tbStoreCreditApplied.Visibility = Visibility.Visible;
                    this.tbStoreCreditAppliedLabel.Visibility = Visibility.Visible;
                    this.tbStoreCreditApplied.Text = string.Format("- {0:C}", resp.CreditApplied);
                }

                this.tbTotalCost.Visibility = Visibility.Visible;
                this.tbTotalCostLabel.Visibility = Visibility.Visible;
                this.tbTotalCost.Text = string.Format("{0:C}", resp.Total);
            }

            this.tbDate.Text = resp.DatePurchased.ToShortDateString();
            this.tbAmountCharged.Text = string.Format("{0:C}", resp.AmountCharged);         
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();

            // ShowDialog returns a nullable bool, so comparing it to true skips printing when the
            // dialog is cancelled or returns null.
            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintVisual(this, "Avenue Purchase Confirmation Receipt");
            }
        }

        private void btnReturnToStore_Click(object sender, RoutedEventArgs e)
        {
            CurrentApp.NavigateTo("Marketplace");
        }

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

/*
 * Shows a license key bound as the data context and lets the user copy its product key to the
 * clipboard.
 */
namespace Belrezo.AvenueClient.Controls.Marketplace {
    using System.Windows;
    using System.Windows.Controls;
    using Belrezo.AvenueClient.Base;
    using Belrezo.Common.Objects;

    /// <summary>
    /// Interaction logic for LicenseView.xaml
    /// </summary>
    public partial class LicenseView : AVUserControlBase {
        public LicenseView() {
            InitializeComponent();
        }

        private void hlCopyLicense_Click(object sender, RoutedEventArgs e) {
            LicenseKey lk = this.DataContext as LicenseKey;

            // Nothing is copied when the context is not a license key or its product key is empty.
            if (lk == null || string.IsNullOrEmpty(lk.ProductKey)) {
                return;
            }

            Clipboard.SetDataObject(lk.ProductKey);
        }
    }
}

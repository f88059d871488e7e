/*
 * Lets the user act on one previously downloaded app, which it reads from the DataContext as a
 * DownloadedApp. A redownload first makes sure the user is logged in. If the product is licensed
 * per computer and this machine has no license yet, a modal popup lets the user buy one or
 * continue; otherwise the download is queued directly. The license link asks for credentials again
 * before it fetches and shows the first license key, which the copy link then places on the
 * clipboard.
 */
using System.Collections.Generic;
using System.Windows;
using Belrezo.AvenueClient.Base;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.Controls.SignUp;
using Belrezo.AvenueClient.Controls.Apps;
using Belrezo.AvenueClient.Controls.Marketplace;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.AvenueClient.EventHandlers;
using System;
using Belrezo.AvenueClient.AppServices;

namespace Belrezo.AvenueClient.Controls.Apps
{
    /// <summary>
    /// Interaction logic for DownloadHistoryView.xaml
    /// </summary>
    public partial class DownloadHistoryView : ProductViewBase
    {
        public DownloadHistoryView()
            : base()
        {
            InitializeComponent();
        }

        private void btnRedownload_Click(object sender, RoutedEventArgs e)
        {
            DownloadedApp app = DataContext as DownloadedApp;
            if (app == null)
                return;

            string errMsg;
            // Login is only prompted for when the proxy reports no session, and if the prompt
            // fails nothing else happens.
            if (!CurrentApp.ProxyClient.IsLoggedIn && !CurrentApp.CheckLogin(out errMsg))
                return;
            
            // if this product requires a machine license and the customer doesn't already have one
            // notify them that they will need to purchase a license
            if (app.Product.LicenseModeId == LicenseMode.PerComputer && !app.Product.HasMachineLicense)
            {
                MachineLicenseRequired machineLicense = new MachineLicenseRequired();
                List<Product> products = new List<Product>(new Product[] { app.Product });
                machineLicense.LoadProducts(products);
                machineLicense.PurchaseRequested += MachineLicense_PurchaseRequested;
                machineLicense.Continue += MachineLicense_Continue;

                // ShowDialog blocks here until the popup closes, so the Continue or
                // PurchaseRequested handlers run while the dialog is still open.
                PopupFrame popup = new PopupFrame("License May Be Required", machineLicense, Window.GetWindow(this));
                popup.SizeToContent = SizeToContent.WidthAndHeight;
                popup.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                popup.ShowDialog();
            }
            else
                BeginDownload();
        }

        private void MachineLicense_Continue(object sender, System.EventArgs e)
        {
            MachineLicenseRequired mlr = sender as MachineLicenseRequired;

            // Only the first product is checked, because a single-item list is passed to
            // LoadProducts above.
            Product product = mlr.Products[0];
            if (product == null)
                return;

            BeginDownload();
        }

        private void MachineLicense_PurchaseRequested(object sender, ProductPurchaseEventArgs e)
        {
            // The checks are made in order, so e.Products[0] is read only once the list itself is
            // known to be non-null.
            if (e == null || e.Products == null || e.Products[0] == null)
                return;

            Product product = e.Products[0];

            // since this is a purchase of a per computer license, we need to pass in the machine ID so that it can be associated
            // with the license key that is generated.
            ProductPurchaseRequest request = new ProductPurchaseRequest(product, CurrentApp.ClientHardwareSettings.MachineId);

            // ProductPurchaseStart and ProductPurchaseComplete are passed as callbacks, so the
            // wait message is shown when the purchase starts and cleared when it ends.
            CurrentApp.PerformPurchase(request, false, true, ProductPurchaseStart, ProductPurchaseComplete);
        }

        private void ProductPurchaseStart(object sender, EventArgs e)
        {
            OnAsyncEventStart(new EventHandlers.MessageEventArgs("Please wait while we process your transaction..."));
        }

        private void ProductPurchaseComplete(object sender, EventArgs e)
        {
            OnAsyncEventEnd(null);
        }

        private void BeginDownload()
        {
            DownloadedApp app = DataContext as DownloadedApp;
            // Both the Continue path and the direct path end here, queuing the product and the
            // version stored with the history entry.
            CurrentApp.QueueDownload(app.Product, app.ProductVersion);
        }

        private void hlViewLicense_Click(object sender, RoutedEventArgs e)
        {
            UserLoginCheck login = new UserLoginCheck();
            login.Title = "Validate Login";
            login.Login += PerformLoginCheck;
            login.LoginCancelled += PerformLoginCheckCancelled;

            PopupFrame popup = new PopupFrame("License Validation", login, Window.GetWindow(this));
            popup.SizeToContent = SizeToContent.WidthAndHeight;
            popup.ShowDialog();
        }

        private void PerformLoginCheck(object sender, UserLoginCheckEventArgs e)
        {
            DownloadedApp app = DataContext as DownloadedApp;
            UserLoginCheck saveLogin = sender as UserLoginCheck;
            // The login popup is closed before the remote key lookup, so a failure message does
            // not appear on top of it.
            Window popup = Window.GetWindow(saveLogin);
            if (popup != null)
                popup.Close();

            List<LicenseKey> licenses;
            // The user name and password come from the popup, so a wrong combination fails here
            // even when the app session is still logged in.
            if (CurrentApp.ProxyClient.Products_GetLicenseKeys(e.UserName, e.Password, app.ProductId, out licenses))
            {
                if (licenses != null && licenses.Count > 0)
                {
                    tbViewLicense.Visibility = Visibility.Collapsed;
                    spLicense.Visibility = Visibility.Visible;
                    // Only the first returned key is shown, and the "License: " prefix added here
                    // is what the copy handler strips off again.
                    tbLicense.Text = "License: " + licenses[0].ProductKey;
                }
                else
                {
                    tbViewLicense.Visibility = Visibility.Visible;
                    // Hidden keeps the panel's space in the layout, while the link above uses
                    // Collapsed and gives its space up.
                    spLicense.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                ShowMessageDialog("License Key Error", "Failed to retrieve your license key.  A bad user name/password combination was entered.");
            }
        }

        private void PerformLoginCheckCancelled(object sender, EventArgs e)
        {
            UserLoginCheck login = sender as UserLoginCheck;
            Window popup = Window.GetWindow(login);
            if (popup != null)
                popup.Close();
        }

        private void hlCopyLicense_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(tbLicense.Text))
                return;
            // Substring(9) drops the 9 characters of "License: ", so "License: ABC-123" copies as
            // "ABC-123"; passing false means the data is not kept on the clipboard after the
            // application exits.
            Clipboard.SetDataObject(tbLicense.Text.Substring(9), false);
        }

        private void btnItem_Click(object sender, RoutedEventArgs e)
        {
            Product product = (DataContext as DownloadedApp).Product;
            OnProductClick(new ProductClickEventArgs(product));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Belrezo.AvenueClient.AppServices;
using Belrezo.Util.Helpers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// Collects e-mail addresses and has the server mail the user's wish list to them. Shown in a
    /// PopupFrame, which it closes once the list is sent or on Cancel.
    /// </summary>
    public partial class WishList_Email : Base.AVPageBase
    {
        public WishList_Email()
        {
            InitializeComponent();
            txtEmails.Focus();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // e.g. "a@x.com; b@y.com" gives two addresses; empty pieces are skipped.
            List<string> emails = txtEmails.Text
                .Split(new char[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToList();

            if (emails.Count == 0)
            {
                ShowMessageDialog("VALIDATION ERROR", "Please enter at least one e-mail address.");
                return;
            }

            string invalid = emails.FirstOrDefault(s => !ValidationUtils.ValidateEmail(s));
            if (invalid != null)
            {
                ShowMessageDialog("VALIDATION ERROR", string.Format("The email address '{0}' is not in the proper format (i.e. example@domain.com).", invalid));
                return;
            }

            string errMsg;
            if (!AVClientManager.WishList_Email(CurrentApp.ProxyClient, emails, out errMsg))
            {
                ShowMessageDialog("Email WishList Error", errMsg);
                return;
            }

            ShowMessageDialog("Email WishList", "Your wish list has been sent.");
            CloseWindow();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void CloseWindow()
        {
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                win.Close();
            }
        }
    }
}

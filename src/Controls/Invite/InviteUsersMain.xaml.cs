/*
 * Builds a referral invite link from the signed-in user's referral code and shows it on the page.
 * The user can open the link in the default browser or copy it to the clipboard. The terms of
 * service and privacy policy open in a modal popup. The link is rebuilt on every read, so it
 * follows the proxy client's current user.
 */
using System;
using System.Windows;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.Controls.SignUp;
using Belrezo.AvenueClient.MasterTemplates;

namespace Belrezo.AvenueClient.Controls.Invite
{
    public partial class InviteUsersMain : AVPageBase
    {
        public string InviteLink
        {
            get
            {
                // The user's referral code becomes the ref query value.
                return String.Format("http://www.storefront.example/register?ref={0}", CurrentApp.ProxyClient.User.ReferralCode);
            }
        }
        /// <summary>
        ///     Initializes a new instance of the <see cref="InviteUsersMain" /> class.
        /// </summary>
        public InviteUsersMain()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates tbInviteHLText.
            tbInviteHLText.Text = InviteLink;
        }

        private void hlInvite_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start passes the URL to the shell, which opens it with the default handler.
            System.Diagnostics.Process.Start(InviteLink);
        }

        private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.Clipboard.SetText(InviteLink);
        }

        private void hlInviteTerms_Click(object sender, RoutedEventArgs e)
        {
            var ownerWindow = Window.GetWindow(this);
            TOSAgreement ctrl = new TOSAgreement(DocumentType.TermsOfService);
            PopupFrame frm;

            frm = new PopupFrame("Belrezo Terms Of Service", ctrl, ownerWindow) { AllowScroll = false };
            // The handler lets the agreement control's accept action close the popup. frm is
            // assigned before the handler can run.
            ctrl.LicenseOk += delegate { frm.Close(); };
            // This blocks until the popup closes. The popup is owned by the window hosting this
            // page.
            frm.ShowDialog();
        }

        private void hlPrivacyPolicy_Click(object sender, RoutedEventArgs e)
        {
            var ownerWindow = Window.GetWindow(this);
            TOSAgreement ctrl = new TOSAgreement(DocumentType.PrivacyPolicy);
            PopupFrame frm;

            frm = new PopupFrame("Belrezo Privacy Policy", ctrl, ownerWindow) { AllowScroll = false };
            ctrl.LicenseOk += delegate { frm.Close(); };
            // As with the terms popup, this blocks until LicenseOk closes the popup.
            frm.ShowDialog();
        }
    }
}

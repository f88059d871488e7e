/*
 * Popup page for changing the password. It validates the form, asks the server to change the
 * password, and then stores the email, alias, remember-me choice and new password through
 * ContentManager as login data. After a success message it closes the window. Every failed check
 * or step shows a dialog and returns, leaving the window open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace Belrezo.AvenueClient.Controls.SignUp
{
    /// <summary>
    /// ChangePassword.xaml
    /// </summary>
    public partial class ChangePassword : AvenueClient.Base.AVPageBase
    {
        #region Class Constructor

        public ChangePassword()
        {
            InitializeComponent();
        }

        #endregion




        #region Component Events

        /// <summary>
        /// Handles the Click event of the btnOk button.  This checks changes the user's password.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            //Clean up input
            this.txtEmail.Text = this.txtEmail.Text.Trim();

            if (string.IsNullOrEmpty(this.txtEmail.Text))
            {
                ShowMessageDialog("Validation Error", "You must provide a valid email address.");
                return;
            }

            if (!Belrezo.Util.Helpers.ValidationUtils.ValidateEmail(this.txtEmail.Text))
            {
                ShowMessageDialog("Validation Error", "The email entered must be in a valid format.");
                return;
            }


            // The current password only has to be non-empty; whether it is correct is left to the
            // server call.
            if (string.IsNullOrEmpty(this.pbPassword.Password))
            {
                ShowMessageDialog("Validation Error", "You must provide a valid password.");
                return;
            }

            // The new password needs at least 5 characters: "abcd" fails and "abcde" passes. The
            // comparison with the confirmation below is exact and case-sensitive.
            if (this.pbNewPass.Password.Length < 5)
            {
                ShowMessageDialog("Validation Error", "Your new password must be at least 5 characters.");
                return;
            }

            if (!this.pbNewPass.Password.Equals(this.pbConfirm.Password))
            {
                ShowMessageDialog("Validation Error", "Your new password and confirmation do not match.");
                return;
            }


            //Change the password
            if (!CurrentApp.ProxyClient.User_ChangePassword(this.txtEmail.Text, this.pbPassword.Password, this.pbNewPass.Password))
            {
                // When the server rejects the change, no login data is written.
                ShowMessageDialog("Validation Error", "There was a problem changing your password.  Please try changing your password again and if the problem continues, please contact support.");
                return;
            }


            Belrezo.Common.Objects.ConnectionCache connectionCache = null;

            try
            {
                connectionCache = new Belrezo.Common.Objects.ConnectionCache();
                connectionCache.Email = this.txtEmail.Text;
                // The alias falls back to the email when the app has none, and an unset
                // remember-me checkbox counts as unchecked.
                connectionCache.Alias = string.IsNullOrEmpty(CurrentApp.UserAlias) ? this.txtEmail.Text : CurrentApp.UserAlias;
                connectionCache.RememberMe = this.chkRememberMe.IsChecked.HasValue ? this.chkRememberMe.IsChecked.Value : false;
                connectionCache.Password = this.pbNewPass.Password;

                // If this save fails, the server has already accepted the new password, but the
                // window stays open and shows an error.
                if (!AppServices.ContentManager.Login_InsertUpdateData(connectionCache))
                {
                    ShowMessageDialog("Login Preferences Error", "There was a problem saving your login settings.  Please try saving your settings again, and if the problem persists, please contact support.");
                    return;
                }

                connectionCache.Password = string.Empty;//clear it
            }
            catch (Exception ex)
            {
                Util.Logging.EventLogger.LogException(ex, "An error occurred while trying to setup the user's account info locally.");
                ShowMessageDialog("Login Preferences Error", "There was a problem saving your login settings.  Please try saving your settings again, and if the problem persists, please contact support.");
                return;
            }
            finally
            {
                // The finally block blanks the password on the cache object on success, failure
                // and exception alike before dropping the reference.
                if (connectionCache != null)
                {
                    connectionCache.Password = string.Empty;
                    connectionCache = null;
                }
            }



            //Show message
            ShowMessageDialog("Change Password Success", "Your password has been changed successfully.  It will be in effect the next time you log in.");

            // The window closes only after the success dialog call has returned.
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.  This closes the popup.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        #endregion
    }
}

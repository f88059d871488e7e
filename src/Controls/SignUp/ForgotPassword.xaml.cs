/*
 * A password-reset page that trims and checks the entered email for emptiness and format before
 * starting a PasswordResetLoader with the app's proxy client. A spinner is shown while the loader
 * runs, and the loader's completion event hides it. On failure the page shows an error and stays
 * open so the user can retry; on success it shows a confirmation and closes the hosting window.
 * The constructor flag only decides whether the Back button is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Controls.Spinners;
using Belrezo.Util.Helpers;

namespace Belrezo.AvenueClient.Controls.SignUp
{
    /// <summary>
    /// Interaction logic for ForgotPassword.xaml
    /// </summary>
    public partial class ForgotPassword : AVPageBase
    {
        /// <summary>
        /// Public constructor
        /// </summary>
        public ForgotPassword()
        {
            InitializeComponent();
            // The parameterless form passes false, so the Back button is hidden.
            InitPage(false);
        }

        public ForgotPassword(bool bShowBack)
        {
            InitializeComponent();
            // InitPage runs after InitializeComponent because btnBack exists only once the XAML
            // has been loaded.
            InitPage(bShowBack);
        }

        private void InitPage(bool bShowBack)
        {
            if (bShowBack == false)
            {
                btnBack.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnBack.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Show the loader spinner
        /// </summary>
        public void ShowSpinner()
        {
            // The loader control and the bSpinner element are toggled together, and HideSpinner
            // undoes both.
            loaderStatus.Show();
            bSpinner.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Hide the loader spinner
        /// </summary>
        public void HideSpinner()
        {
            loaderStatus.Hide();
            bSpinner.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Event handler for the ok button being clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">EventArgs</param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            txtEmail.Text = txtEmail.Text.Trim();
            // validate text boxes
            if (string.IsNullOrEmpty(txtEmail.Text) == true)
            {
                ShowMessageDialog("Validation Error", "You must provide a valid email address.");
                return;
            }
            if (ValidationUtils.ValidateEmail(txtEmail.Text) == false)
            {
                ShowMessageDialog("Validation Error", "The email entered must be in a valid format.");
                return;
            }

            // show spinner
            ShowSpinner();

            // use this so it spins on the same thread but doesnt hang
            PasswordResetLoader loader = new PasswordResetLoader();
            loader.Email = txtEmail.Text;
            loader.Proxy = CurrentApp.ProxyClient;
            // The handler is attached before DoWorkAsync starts, so it is listening when the
            // loader raises completion.
            loader.PasswordResetComplete +=new PasswordResetLoader.PasswordResetCompleteEventHandler(PasswordResetComplete);
            loader.DoWorkAsync();
        }

        /// <summary>
        /// Password reset complete
        /// </summary>
        private void PasswordResetComplete(object sender, EventArgs e)
        {
            // A sender that is not a PasswordResetLoader returns here before HideSpinner, so the
            // spinner stays visible.
            PasswordResetLoader loader = sender as PasswordResetLoader;
            if (loader == null)
            {
                return;
            }

            // hide spinner
            HideSpinner();

            if (loader.OutSuccess == false)
            {
                ShowMessageDialog("Reset Password Error", "There was a problem resetting your password.  Please try resetting your password again and if the problem continues, please contact support.");
                return;
            }
            ShowMessageDialog("Reset Password Success", "Your password has been reset and sent to your email address.  Please check your email for your login credentials.");
            // The window is closed only after a successful reset.
            Window.GetWindow(this).Close();

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // NavigationService.GoBack is called only when there is history to return to.
            if (NavigationService.CanGoBack == true)
                NavigationService.GoBack();
        }
    }
}

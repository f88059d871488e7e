/*
 * Collects sign-up details, checks them locally, then chains two asynchronous steps: a
 * UserCreateLoader creates the account and, if that succeeds, an Authenticator logs the new user
 * in. Validation failures are shown in a message dialog. Creation failures and the login outcome
 * are reported through the UserCreated event, whose args carry either the authenticated
 * ConnectionCache or a null cache with a message. The overlay spinner is shown before each
 * asynchronous call and hidden by the completion handler that follows it. Construction clears the
 * form and loads the license text from disk.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Belrezo.AvenueClient.Base;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.AppServices;
using System.IO;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Util.Logging;
using Belrezo.Util.Helpers;

namespace Belrezo.AvenueClient.Controls.SignUp
{
    public partial class UserRegister : AVPageBase
    {
        #region Delegates

        public delegate void UserCreatedEventHandler(object sender, UserCreatedEventArgs e);

        #endregion
        #region Fields

        /// <summary>
        /// The path is appended to the executable's startup folder, so the leading slash acts as
        /// the separator and the file must sit under that folder.
        /// </summary>
        private const string LICENSEFILE = "/Docs/LicenseAgreement.txt";

        #endregion
        #region Events

        /// <summary>
        /// Raised for failures after validation and for the login result; it may have no
        /// subscribers, which OnUserCreated checks before invoking.
        /// </summary>
        public event UserCreatedEventHandler UserCreated;

        #endregion
        #region Properties

        public string Email
        {
            get { return this.txtEmail.Text; }
            set { this.txtEmail.Text = value; }
        }

        public string FirstName
        {
            get { return this.txtFirstName.Text; }
            set { this.txtFirstName.Text = value; }
        }

        public string LastName
        {
            get { return this.txtLastName.Text; }
            set { this.txtLastName.Text = value; }
        }

        public string DisplayName
        {
            get { return this.txtUserName.Text; }
            set { this.txtUserName.Text = value; }
        }

        /// <summary>
        /// Only the main PasswordBox is set, so setting this alone makes the match check in
        /// btnOk_Click fail unless pbConfirm holds the same text.
        /// </summary>
        public string Password
        {
            get { return this.pbPassword.Password; }
            set { this.pbPassword.Password = value; }
        }

        #endregion
        #region Initialization

        public UserRegister()
        {
            InitializeComponent();
            // Clearing resets the country combo to its first entry, which the address check treats
            // as no country chosen.
            this.ClearUserInfo();
            ReadLicenseAgreement();
        }

        #endregion
        #region Methods

        private void ReadLicenseAgreement()
        {
            try
            {
                string dir = System.Windows.Forms.Application.StartupPath;
                // Any read failure is logged and leaves the agreement text unchanged instead of
                // stopping construction.
                this.tbAgreement.Text = File.ReadAllText(dir + UserRegister.LICENSEFILE);
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to read the license agreement.");
            }
        }
        public void ClearUserInfo()
        {
            this.txtFirstName.Text = string.Empty;
            this.txtLastName.Text = string.Empty;
            this.txtEmail.Text = string.Empty;
            this.txtEmailConfirm.Text = string.Empty;
            pbPassword.Password = string.Empty;
            pbConfirm.Password = string.Empty;
            txtUserName.Text = string.Empty;
            this.txtAddress.Text = string.Empty;
            this.txtAddress2.Text = string.Empty;
            this.txtCity.Text = string.Empty;
            this.txtState.Text = string.Empty;
            this.txtZip.Text = string.Empty;
            this.cbCountry.SelectedIndex = 0; //"Select One" option by default
            this.txtPhone1.Text = string.Empty;
            this.txtPhone2.Text = string.Empty;
            this.txtPhone3.Text = string.Empty;
            this.chkAgreement.IsChecked = false;
            // The newsletter box starts ticked, while the agreement box starts unticked and must
            // be ticked by the user.
            this.chkNewsletter.IsChecked = true;
            this.txtReferralCode.Text = string.Empty;
        }

        /// <summary>
        /// Pair each call with HideSpinner; the completion handlers call it before reporting a
        /// result or starting the next step.
        /// </summary>
        public void ShowSpinner(string msg, bool bShowSpinner)
        {
            this.gridOverlay.Visibility = Visibility.Visible;
            this.loaderStatus.Show(msg, bShowSpinner);
        }

        public void HideSpinner()
        {
            this.gridOverlay.Visibility = Visibility.Collapsed;
            this.loaderStatus.Hide();
        }

        #endregion
        #region Event Handlers

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so one problem is shown at a
        /// time; e.g. an empty username is reported even if the email is also blank.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(this.txtUserName.Text))
                {
                    ShowMessageDialog("Validation Error", "You must provide a valid username.");
                    return;
                }
                if (string.IsNullOrEmpty(this.txtEmail.Text))
                {
                    ShowMessageDialog("Validation Error", "You must provide a valid email address.");
                    return;
                }
                if (!ValidationUtils.ValidateEmail(this.txtEmail.Text))
                {
                    ShowMessageDialog("Validation Error", "The email entered must be in a valid format.");
                    return;
                }
                if (!this.txtEmail.Text.Equals(this.txtEmailConfirm.Text))
                {
                    ShowMessageDialog("Validation Error", "The email addresses entered do not match.");
                    return;
                }
                // Matching is checked before length, so two different three-character passwords
                // report a mismatch rather than the four-character rule.
                if (!this.pbPassword.Password.Equals(this.pbConfirm.Password))
                {
                    ShowMessageDialog("Validation Error", "The passwords you entered do not match.");
                    return;
                }
                if (this.pbPassword.Password.Length < 4)
                {
                    ShowMessageDialog("Validation Error", "Your password must be at least 4 characters long.");
                    return;
                }
                // IsChecked is a nullable bool, and a null, indeterminate state counts as not
                // agreed.
                if ((this.chkAgreement.IsChecked == null) || (!this.chkAgreement.IsChecked.Value))
                {
                    ShowMessageDialog("Validation Error", "You must agree to the subscriber agreement to continue.");
                    return;
                }
                if (string.IsNullOrEmpty(this.txtFirstName.Text) || string.IsNullOrEmpty(this.txtLastName.Text))
                {
                    ShowMessageDialog("Validation Error", "You must enter a first and last name.");
                    return;
                }
                // Index 0 is the placeholder entry set by ClearUserInfo, so leaving it selected
                // counts as a missing country.
                if (string.IsNullOrEmpty(this.txtAddress.Text) || string.IsNullOrEmpty(this.txtCity.Text) || string.IsNullOrEmpty(this.txtState.Text) || string.IsNullOrEmpty(this.txtZip.Text) || (this.cbCountry.SelectedIndex == 0))
                {
                    ShowMessageDialog("Validation Error", "You must enter all required address information including address, city, state, zip, and country.");
                    return;
                }

                //begin creating user if all validation has been passed
                ConnectionCache connCache;
                // A true return only means the asynchronous request started; the real outcome
                // arrives later in UserCreateComplete.
                if (!this.BeginCreateUser(out connCache))
                {
                    this.OnUserCreated(new UserCreatedEventArgs(null, true, "There was a problem creating your user account.  Please try again later, and if the problem persists, please contact support."));
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to setup your user login.");
                ShowMessageDialog("User Registration Error", "We could not setup your account at this time.  Please try setting up your account at a later time.");
            }
        }
        #endregion

        #region

        protected virtual void OnUserCreated(UserCreatedEventArgs e)
        {
            if (this.UserCreated != null)
            {
                this.UserCreated(this, e);
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Copies the form into a ClientUser and starts the asynchronous create call, returning
        /// true once it has started. On any exception it hides the spinner, logs the error and
        /// returns false.
        /// </summary>
        private bool BeginCreateUser(out ConnectionCache connCache)
        {
            connCache = null;
            try
            {
                this.ShowSpinner("Creating your account...", true);

                //
                // Get user information from controls
                //
                ClientUser user = new ClientUser();
                user.FirstName = this.txtFirstName.Text;
                user.LastName = this.txtLastName.Text;
                user.FullName = this.txtFirstName.Text + " " + this.txtLastName.Text;
                user.Email = this.txtEmail.Text;
                user.Password = this.pbPassword.Password;
                user.UserName = this.txtUserName.Text;
                user.Address1 = this.txtAddress.Text;
                user.Address2 = this.txtAddress2.Text;
                user.City = this.txtCity.Text;
                user.State = this.txtState.Text;
                user.Zip = this.txtZip.Text;
                // Country is read from the selected ComboBoxItem's DataContext as a string; a
                // selection that is not a ComboBoxItem throws here and ends in the catch below.
                user.Country = (this.cbCountry.SelectedItem as ComboBoxItem).DataContext as string;
                // The three phone parts are joined with dashes even when blank, e.g. three empty
                // boxes give "--".
                user.PhoneNumber = this.txtPhone1.Text + "-" + this.txtPhone2.Text + "-" + this.txtPhone3.Text;
                try
                {
                    // The referral code is optional: a blank or malformed value makes the Guid
                    // constructor throw, which is swallowed and leaves the property unset.
                    user.ReferredByUserReferralCode = new Guid(this.txtReferralCode.Text);
                }
                catch { }
                // A null checkbox state counts as not subscribed.
                user.SubscribeToNewsletter = (this.chkNewsletter.IsChecked == null) ? false : this.chkNewsletter.IsChecked.Value;

                //make call to create user asynchronously
                UserCreateLoader loader = new UserCreateLoader();
                loader.Proxy = CurrentApp.ProxyClient;
                loader.User = user;
                // The completion handler is attached before the work starts, so the result cannot
                // arrive before anyone listens.
                loader.UserCreateComplete += new UserCreateLoader.UserCreateCompleteEventHandler(UserCreateComplete);
                loader.DoWorkAsync();
            }
            catch(Exception ex)
            {
                this.HideSpinner();
                EventLogger.LogException(ex, "An error occurred while trying to create a new user.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs when the create call finishes. On failure it maps the status to a message and
        /// raises UserCreated. On success it builds a ConnectionCache from the form fields and
        /// starts the automatic login.
        /// </summary>
        private void UserCreateComplete(object sender, EventArgs e)
        {
            ConnectionCache connCache = null;

            // A sender that is not a UserCreateLoader returns early, before the spinner is hidden.
            UserCreateLoader createLoader = sender as UserCreateLoader;
            if (createLoader == null)
                return;

            try
            {
                this.HideSpinner();

                //
                // No exceptions occurred on server, check to see if user was created succesfully
                //
                if (!createLoader.OutSuccess || (createLoader.OutCreateStatus != UserModifyStatus.SUCCESS))
                {
                    string msg;
                    switch (createLoader.OutCreateStatus)
                    {
                        case UserModifyStatus.EMAIL_EXISTS:
                            msg = "The email you attempted to use is already in use in the system.  Please try using a different email address.  If you feel you have reached this message in error, contact Belrezo support.";
                            break;
                        case UserModifyStatus.EMAIL_INVALID:
                            msg = "The email you attempted to use is in an invalid format.  Please check that your email address has been entered properly and try updating your user account information again (example@domain.com).";
                            break;
                        case UserModifyStatus.PASSWORD_INVALID:
                            msg = "Your password does not meet the minimum requirements.  Your password cannot be empty, cannot contain commas, and must be at least 4 characters.";
                            break;
                        case UserModifyStatus.USERNAME_INVALID:
                            msg = "The username you attempted to use in invalid.  Your username cannot be empty and can only be a maximum of 32 characters.";
                            break;
                        case UserModifyStatus.POST_DATA_INCOMPLETE:
                        // Both incomplete-data statuses share one message.
                        case UserModifyStatus.REQUIRED_FIELD_MISSING:
                            msg = "You are missing some account information.  Please verify the information you submitted and try updating your user account information again.";
                            break;
                        default:
                            msg = "An unknown error occurred.  Please try updating your account information again.";
                            break;
                    }

                    //raise UserCreated event with information
                    this.OnUserCreated(new UserCreatedEventArgs(null, true, "There was a problem creating your user account.  Error: " + msg));
                    return;
                }

                //create new connCache, and add the email and newly returned
                //userkey to this connCache and return back to the calling caller.
                connCache = new ConnectionCache();
                // The credentials come from the form, not the server response, so the form must
                // still hold exactly what was submitted.
                connCache.Email = this.txtEmail.Text;
                connCache.Alias = this.txtUserName.Text;    // Server-side does not pass back the user name. And it's more appropriate to use the user name than the email address for the UI display anyways.
                connCache.RememberMe = false; // Set this to false here.
                connCache.Password = this.pbPassword.Password;

                //remember/forget cache
                if (connCache.RememberMe)
                {
                    ContentManager.Login_InsertUpdateData(connCache);
                }
                else
                {
                    ContentManager.Login_RemoveData();
                }
                    
                // The spinner reappears with a new message for the second asynchronous call.
                this.ShowSpinner("Attempting to log into the system...", true);

                // Automatically log in within this window for user.
                Authenticator loader = new Authenticator();
                loader.Proxy = CurrentApp.ProxyClient;
                loader.ConnectionCache = connCache;
                loader.AuthenticateComplete += new Authenticator.AuthenticateCompleteEventHandler(AuthenticateComplete);
                loader.DoWorkAsync();

            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to setup the user's account info.");
                this.OnUserCreated(new UserCreatedEventArgs(null, true, "There was a problem creating your user account.  Error: " + ex.Message));
            }
        }

        /// <summary>
        /// Finishes the automatic login. Internal and authentication errors raise UserCreated with
        /// a null cache and an explanatory message, while AUTHENTICATED passes the authenticator's
        /// ConnectionCache.
        /// </summary>
        private void AuthenticateComplete(object sender, EventArgs e)
        {
            //vaidate that we have a valid object
            Authenticator authLoader = sender as Authenticator;
            if (authLoader == null)
                return;

            try
            {
                this.HideSpinner();
                // Statuses without a case raise no event, so the caller hears nothing for them.
                switch (authLoader.OutAuthStatus)
                {
                    //
                    // Server side or DB side issue
                    //
                    case AuthClient.AuthenticateStatus.ERROR_INTERNAL:
                    case AuthClient.AuthenticateStatus.ERROR_AUTHENTICATE:
                        this.OnUserCreated(new UserCreatedEventArgs(null, false, authLoader.OutAuthStatus, "Your user account has been updated successfully, but you could not be authenticated at this time.  Please try again later, and if the problem persists, please contact support."));
                        break;

                    //
                    // Succesful authorization
                    //
                    case AuthClient.AuthenticateStatus.AUTHENTICATED:
                        this.OnUserCreated(new UserCreatedEventArgs(authLoader.ConnectionCache, false, authLoader.OutAuthStatus, string.Empty));
                        break;
                }

            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to authenticate to Avenue.");
                this.OnUserCreated(new UserCreatedEventArgs(null, true, "There was a problem updating your user account.  Error: " + ex.Message));
            }
            finally
            {
                //ensure that the password field of the cache is blank since we have finalized the login process.  If we don't
                //clear this out, a subsequent login would retain a password that would not be updated in the DB.
                if (authLoader != null)
                {
                    if (authLoader.ConnectionCache != null)
                        authLoader.ConnectionCache.Password = string.Empty;
                }
            }
        }


        #endregion

        private void hlCheckAvailability_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}

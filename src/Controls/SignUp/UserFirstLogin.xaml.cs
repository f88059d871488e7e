/*
 * Lets a signed-up user review and update their account details, then updates the account and logs
 * them in where needed. The outcome of the server steps is reported through the UserUpdated event.
 * The constructor fills the form from CurrentApp.ProxyClient.User and loads the license text from
 * the application folder. The OK button validates fields in a fixed order and shows a dialog for
 * the first failure. BeginUpdateUser then starts a UserUpdateLoader, whose UserUpdateComplete
 * callback either reports the failure, starts an Authenticator that reports through
 * AuthenticateComplete, or, when a session already exists, reports success at once. A spinner
 * overlay is shown before each asynchronous step and hidden in the callbacks.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.EventHandlers;

using Belrezo.Common.Objects;
using Belrezo.AuthClient;
using Belrezo.Util.Helpers;
using Belrezo.Util.Logging;

namespace Belrezo.AvenueClient.Controls.SignUp
{
    /// <summary>
    /// Interaction logic for UserFirstLogin.xaml
    /// </summary>
    public partial class UserFirstLogin : AVPageBase
    {
        // The name of our license that we want to display.
        private const String LICENSEFILE = "Docs/LicenseAgreement.txt";

        // create our event handling delegate
        public delegate void UserAccountUpdated(object sender, UserCreatedEventArgs e);
        /// <summary>
        /// Backing delegate behind the explicit add and remove accessors of UserUpdated;
        /// OnUserUpdated invokes this field, since an event with custom accessors cannot be invoked
        /// by its own name.
        /// </summary>
        private event UserAccountUpdated userAccountUpdated;
        public event UserAccountUpdated UserUpdated
        {
            add { userAccountUpdated += value; }
            remove { userAccountUpdated -= value; }
        }

        /// <summary>
        /// Reads and writes the email box directly; the constructor already ran LoadUserInfo, so a
        /// value set afterwards replaces the loaded one and is what btnOk_Click validates.
        /// </summary>
        public String Email
        {
            get { return this.txtEmail.Text; }
            set { this.txtEmail.Text = value; }
        }

        public String FirstName
        {
            get { return this.txtFirstName.Text; }
            set { this.txtFirstName.Text = value; }
        }

        public String LastName
        {
            get { return this.txtLastName.Text; }
            set { this.txtLastName.Text = value; }
        }

        public String DisplayName
        {
            get { return this.txtUserName.Text; }
            set { this.txtUserName.Text = value; }
        }

        /// <summary>
        /// Maps to the new-password box, not pbOldPassword, which has no property of its own.
        /// </summary>
        public String Password
        {
            get { return this.pbPassword.Password; }
            set { this.pbPassword.Password = value; }
        }

        #region Constructor
        public UserFirstLogin()
        {
            // Must come first, because LoadUserInfo and ReadLicenseAgreement both write to the
            // controls that InitializeComponent creates.
            InitializeComponent();

            // Load the current user's info.
            this.LoadUserInfo();

            // Now read our License Agreement.
            this.ReadLicenseAgreement();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Copies the proxy's current user into the form and blanks the email confirmation and all
        /// three password boxes, so the user must retype them. When not logged in, it clears the
        /// form first and then still reads CurrentApp.ProxyClient.User. The two check boxes are not
        /// touched here.
        /// </summary>
        public void LoadUserInfo()
        {
            // See if we are already logged in.
            if (!CurrentApp.ProxyClient.IsLoggedIn)
                this.ClearUserInfo();

            // Get the ClientUser object...
            ClientUser u = CurrentApp.ProxyClient.User;

            // Load the content...
            this.txtFirstName.Text = u.FirstName;
            this.txtLastName.Text = u.LastName;
            this.txtEmail.Text = u.Email;
            this.txtEmailConfirm.Text = String.Empty;
            this.pbPassword.Password = String.Empty;
            this.pbConfirm.Password = String.Empty;
            this.pbOldPassword.Password = String.Empty;
            this.txtUserName.Text = u.UserName;
            this.txtAddress.Text = u.Address1;
            this.txtAddress2.Text = u.Address2;
            this.txtCity.Text = u.City;
            this.txtState.Text = u.State;
            this.txtZip.Text = u.Zip;
            // Only the exact string "USA" selects the item at index 1; any other value leaves the
            // current selection, which may be index 0, and btnOk_Click rejects index 0.
            if (u.Country == "USA")
                this.cbCountry.SelectedItem = this.cbCountry.Items[1];

            // Try and parse the phone number..Expecting '-' to separate the pieces.
            if (!String.IsNullOrEmpty(u.PhoneNumber))
            {
                // Splits on dashes, the same format BeginUpdateUser writes: "12-34-56" fills the
                // three boxes with 12, 34 and 56, while "123456" puts everything in txtPhone1 and
                // drops any parts past the third. An empty PhoneNumber leaves the phone boxes as
                // they were.
                String[] phoneArr = u.PhoneNumber.Split(new char[] { '-' });
                if (phoneArr.Length > 0)
                {
                    this.txtPhone1.Text = phoneArr[0];
                    if (phoneArr.Length > 1)
                    {
                        this.txtPhone2.Text = phoneArr[1];
                        if (phoneArr.Length > 2)
                            this.txtPhone3.Text = phoneArr[2];
                    }
                }
            }
        }

        /// <summary>
        /// Empties the text and password boxes, resets the country to index 0, unchecks the
        /// agreement and checks the newsletter box; this is the only method here that sets the two
        /// check boxes.
        /// </summary>
        public void ClearUserInfo()
        {
            this.txtFirstName.Text = String.Empty;
            this.txtLastName.Text = String.Empty;
            this.txtEmail.Text = String.Empty;
            this.txtEmailConfirm.Text = String.Empty;
            this.pbPassword.Password = String.Empty;
            this.pbConfirm.Password = String.Empty;
            this.pbOldPassword.Password = String.Empty;
            this.txtUserName.Text = String.Empty;
            this.txtAddress.Text = String.Empty;
            this.txtAddress2.Text = String.Empty;
            this.txtCity.Text = String.Empty;
            this.txtState.Text = String.Empty;
            this.txtZip.Text = String.Empty;
            this.cbCountry.SelectedIndex = 0;
            this.txtPhone1.Text = String.Empty;
            this.txtPhone2.Text = String.Empty;
            this.txtPhone3.Text = String.Empty;
            this.chkAgreement.IsChecked = false;
            this.chkNewsletter.IsChecked = true;
        }
        #endregion

        #region Private Methods
        private void ReadLicenseAgreement()
        {
            try
            {
                // Expecting the License Agreement to be textonly in 
                // Docs/LicenseAgreement.txt In the app dir.
                String progPath = System.Windows.Forms.Application.StartupPath;
                // The path is built from the executable's startup folder rather than the current
                // directory, so the file must sit in a Docs folder beside the executable.
                this.tbAgreement.Text = File.ReadAllText(
                    Path.Combine(progPath, LICENSEFILE));
            }
            catch (Exception e)
            {
                // A missing or unreadable file is only logged; the agreement box keeps whatever
                // text it had, and construction carries on.
                EventLogger.LogException(e, "An error occurred while trying to read the license agreement.");
            }
        }

        /// <summary>
        /// Makes the overlay grid visible and passes the message and spinner flag on to
        /// loaderStatus.
        /// </summary>
        public void ShowSpinner(String msg, Boolean bShowSpinner)
        {
            this.gridOverlay.Visibility = Visibility.Visible;
            this.loaderStatus.Show(msg, bShowSpinner);
        }

        /// <summary>
        /// Reverses ShowSpinner; each async callback calls it first, and UserUpdateComplete may
        /// show the spinner again for the login step.
        /// </summary>
        public void HideSpinner()
        {
            this.gridOverlay.Visibility = Visibility.Collapsed;
            this.loaderStatus.Hide();
        }

        #endregion

        #region Event Handlers
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in this order: username, email presence, email format, email match, old
            // password, new password match, password length, agreement, names, then address. Only
            // the first failure is shown, and the method returns without contacting the server.
            try
            {
                // Validate our fields before sending this off to see if 
                // we can create a user.
                if (String.IsNullOrEmpty(this.txtUserName.Text))
                {
                    this.ShowMessageDialog("Validation Error", "You must provide a valid username.");
                    return;
                }

                if (String.IsNullOrEmpty(this.txtEmail.Text))
                {
                    this.ShowMessageDialog("Validation Error", "You must provide a valid email address.");
                    return;
                }

                // Simple regex check.
                if (!ValidationUtils.ValidateEmail(this.txtEmail.Text))
                {
                    this.ShowMessageDialog("Validation Error", "The email entered must be in a valid format.");
                    return;
                }

                // Last thing the user should do is make sure their emails match, thee.
                if (!this.txtEmail.Text.Equals(this.txtEmailConfirm.Text))
                {
                    this.ShowMessageDialog("Validation Error", "The email addresses entered do not match.");
                    return;
                }

                if (String.IsNullOrEmpty(this.pbOldPassword.Password))
                {
                    this.ShowMessageDialog("Validation Error", "You must enter your old password to continue.");
                    return;
                }

                // Make sure the passwords are good, per our settings.
                if (!this.pbPassword.Password.Equals(this.pbConfirm.Password))
                {
                    this.ShowMessageDialog("Validation Error", "The passwords you entered do not match.");
                    return;
                }
                else if (this.pbPassword.Password.Length < 4)
                {
                    this.ShowMessageDialog("Validation Error", "Your password must be at least 4 characters long.");
                    return;
                }

                // Make sure they agree to the user agreement.
                if (this.chkAgreement.IsChecked == null || (bool)!this.chkAgreement.IsChecked)
                {
                    this.ShowMessageDialog("Validation Error", "You must agree to the subscriber agreement to continue.");
                    return;
                }

                // Make sure the user has enterd valid info.
                if (String.IsNullOrEmpty(this.txtFirstName.Text) || String.IsNullOrEmpty(this.txtLastName.Text))
                {
                    this.ShowMessageDialog("Validation Error", "You must enter a first and last name.");
                    return;
                }

                // Address2 and the phone boxes are optional; index 0 of the country list counts as
                // no country chosen.
                if (String.IsNullOrEmpty(this.txtAddress.Text) || String.IsNullOrEmpty(this.txtCity.Text)
                    || String.IsNullOrEmpty(this.txtState.Text) || String.IsNullOrEmpty(this.txtZip.Text)
                    || this.cbCountry.SelectedIndex == 0)
                {
                    this.ShowMessageDialog("Validation Error", "You must enter all required address information including address, city, state, zip, and country.");
                    return;
                }

                // Set up our user and send it off...Expecting an async callback...
                ConnectionCache connCache;
                // A false return means the request never started, so the failure is reported
                // through UserUpdated here. On true, the outcome arrives later in
                // UserUpdateComplete.
                if (!this.BeginUpdateUser(out connCache))
                {
                    this.OnUserUpdated(new UserCreatedEventArgs(null, true, "There was a problem updating your user account.  Please try again later, and if the problem persists, please contact support."));
                }

            }
            catch (Exception ec)
            {
                // Exceptions during validation or setup end in a dialog, not in a UserUpdated
                // event.
                EventLogger.LogException(ec, "An error occurred while trying to setup your user login.");
                this.ShowMessageDialog("User Registration Error", "We could not setup your account at this time.  Please try setting up your account at a later time.");
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the hosting window without raising UserUpdated.
            Window.GetWindow(this).Close();
        }

        protected virtual void OnUserUpdated(UserCreatedEventArgs e)
        {
            // Skips raising when no handler is attached, which would otherwise throw a
            // NullReferenceException.
            if (this.userAccountUpdated != null)
                this.userAccountUpdated(this, e);
        }

        /// <summary>
        /// Builds a fresh ClientUser from the form and hands it, with the old password, to a
        /// UserUpdateLoader. It subscribes UserUpdateComplete and starts the work asynchronously.
        /// It returns true once the work has started, not once the update succeeds. The spinner it
        /// shows is hidden here only on an exception; otherwise the callback hides it.
        /// </summary>
        private bool BeginUpdateUser(out ConnectionCache connCache)
        {
            connCache = null;
            try
            {
                this.ShowSpinner("Updating user account info...", true);

                ClientUser newUser = new ClientUser();
                newUser.FirstName = this.txtFirstName.Text;
                newUser.LastName = this.txtLastName.Text;
                newUser.FullName = String.Format("{0} {1}", this.txtFirstName.Text, this.txtLastName.Text);
                newUser.Email = this.txtEmail.Text;
                newUser.Password = this.pbPassword.Password;
                newUser.UserName = this.txtUserName.Text;
                newUser.Address1 = this.txtAddress.Text;
                newUser.Address2 = this.txtAddress2.Text;
                newUser.City = this.txtCity.Text;
                newUser.State = this.txtState.Text;
                newUser.Zip = this.txtZip.Text;
                // Country comes from the selected ComboBoxItem's DataContext, not its visible
                // content. If the selection is not a ComboBoxItem, the cast yields null and the
                // property access throws, which lands in the catch below and returns false.
                newUser.Country = (this.cbCountry.SelectedItem as ComboBoxItem).DataContext as String;
                // Rebuilds the dash-separated form that LoadUserInfo splits: "12", "34" and "56"
                // become "12-34-56", and three empty boxes give "--".
                newUser.PhoneNumber = String.Format("{0}-{1}-{2}", this.txtPhone1.Text, this.txtPhone2.Text, this.txtPhone3.Text);
                // Comparing with true maps a null IsChecked to false.
                newUser.SubscribeToNewsletter = this.chkNewsletter.IsChecked == true;

                // Update the user.
                UserUpdateLoader userLoader = new UserUpdateLoader();
                userLoader.Proxy = CurrentApp.ProxyClient;
                userLoader.User = newUser;
                userLoader.Email = newUser.Email;
                userLoader.OldPassword = this.pbOldPassword.Password;
                userLoader.UserUpdateComplete += new UserUpdateLoader.UserUpdateCompleteEventHandler(this.UserUpdateComplete);
                userLoader.DoWorkAsync();
            }
            catch (Exception e)
            {
                this.HideSpinner();
                EventLogger.LogException(e, "An error occurred while trying to create a new user.");
                return false;
            }

            return true;
        }

        // The async callback, expecting a UserUpdateLoader obj.
        private void UserUpdateComplete(object sender, EventArgs e)
        {
            ConnectionCache cCache = null;
            // A sender that is not a UserUpdateLoader is ignored, and the spinner stays visible in
            // that case.
            UserUpdateLoader ucl = sender as UserUpdateLoader;
            if (ucl == null)
                return;
            try
            {
                // Hide our spinner...
                this.HideSpinner();

                // Check the status...
                if (!ucl.OutSuccess || ucl.OutUpdateStatus != UserModifyStatus.SUCCESS)
                {
                    // account creation failed...
                    String outMsg;
                    // Reached when OutSuccess is false or the status is anything but SUCCESS. If
                    // OutSuccess is false while the status reads SUCCESS, the default branch
                    // supplies the unknown-error text. INVALID_ZIP and INVALID_PREFERENCE share
                    // one message.
                    switch (ucl.OutUpdateStatus)
                    {
                        case UserModifyStatus.USER_ALREADY_EXISTED:
                            outMsg = "The email you attempted to use is already in use in the system.  Please try using a different email address.  If you feel you have reached this message in error, contact Belrezo support.";
                            break;
                        case UserModifyStatus.INVALID_EMAIL:
                            outMsg = "The email you attempted to use is in an invalid format.  Please check that your email address has been entered properly and try updating your user account information again (example@domain.com).";
                            break;
                        case UserModifyStatus.INVALID_PASSWORD:
                            outMsg = "Your password does not meet the minimum requirements.  Your password cannot be empty, cannot contain commas, and must be at least 4 characters.";
                            break;
                        case UserModifyStatus.INVALID_USERNAME:
                            outMsg = "The username you attempted to use in invalid.  Your username cannot be empty and can only be a maximum of 32 characters.";
                            break;
                        case UserModifyStatus.INVALID_ZIP:
                        case UserModifyStatus.INVALID_PREFERENCE:
                            outMsg = "You are missing some account information.  Please verify the information you submitted and try updating your user account information again.";
                            break;
                        default:
                            outMsg = "An unknown error occurred.  Please try updating your account information again.";
                            break;
                    }

                    // Failures reach listeners with a null cache and the error flag set; the
                    // chosen text is wrapped in a common prefix.
                    this.OnUserUpdated(new UserCreatedEventArgs(null, true, String.Format("There was a problem updating your user account.  Error: {0}", outMsg)));
                    return;
                }

                // The user was updated successfully..So, try and authenticate...
                // Kickoff an authenticate loader to do the work for us...
                cCache = new ConnectionCache();
                // The cache is filled from the form, so authentication uses the newly submitted
                // email, username and password.
                cCache.Email = this.txtEmail.Text;
                cCache.Alias = this.txtUserName.Text;
                // RememberMe is set to false here, so the check below always takes the remove
                // branch and deletes stored login data from earlier sessions.
                cCache.RememberMe = false;
                cCache.Password = this.pbPassword.Password;

                // Should we remember this current login?  If so, let's insert our data.
                // Otherwise, make sure we delete any data from previous logins...
                if (cCache.RememberMe)
                    ContentManager.Login_InsertUpdateData(cCache);
                else
                    ContentManager.Login_RemoveData();

                // Without a session, the update is followed by a login with the new credentials,
                // and AuthenticateComplete reports the result later. With a session, the form
                // values are copied into the proxy's user object and success is reported at once.
                if (!CurrentApp.ProxyClient.IsLoggedIn)
                {
                    // The overlay comes back for the login step after being hidden at the top of
                    // this callback.
                    this.ShowSpinner("Attempting to log into the system...", true);
                    Authenticator auth = new Authenticator();
                    auth.Proxy = CurrentApp.ProxyClient;
                    auth.ConnectionCache = cCache;
                    auth.AuthenticateComplete += new Authenticator.AuthenticateCompleteEventHandler(this.AuthenticateComplete);
                    auth.DoWorkAsync();
                }
                else
                {
                    // Writes the submitted values into the object returned by ProxyClient.User,
                    // the same fields BeginUpdateUser sent to the server.
                    ClientUser newUser = CurrentApp.ProxyClient.User;
                    newUser.FirstName = this.txtFirstName.Text;
                    newUser.LastName = this.txtLastName.Text;
                    newUser.FullName = String.Format("{0} {1}", this.txtFirstName.Text, this.txtLastName.Text);
                    newUser.Email = this.txtEmail.Text;
                    newUser.Password = this.pbPassword.Password;
                    newUser.UserName = this.txtUserName.Text;
                    newUser.Address1 = this.txtAddress.Text;
                    newUser.Address2 = this.txtAddress2.Text;
                    newUser.City = this.txtCity.Text;
                    newUser.State = this.txtState.Text;
                    newUser.Zip = this.txtZip.Text;
                    newUser.Country = (this.cbCountry.SelectedItem as ComboBoxItem).DataContext as String;
                    newUser.PhoneNumber = String.Format("{0}-{1}-{2}", this.txtPhone1.Text, this.txtPhone2.Text, this.txtPhone3.Text);
                    newUser.SubscribeToNewsletter = this.chkNewsletter.IsChecked == true;

                    // Reports success with the cache built above, which still holds the new
                    // password, since only AuthenticateComplete blanks it.
                    this.OnUserUpdated(new UserCreatedEventArgs(cCache, false, AuthenticateStatus.SUCCESS, String.Empty));
                    return;
                }
            }
            catch (Exception exc)
            {
                // Any exception after the status check is logged and reported as an error, with
                // the exception's message in the text.
                EventLogger.LogException(exc, "An error occurred while trying to setup the user's account info locally.");
                this.OnUserUpdated(new UserCreatedEventArgs(null, true, String.Format("There was a problem updating your user account.  Error: {0}", exc.Message)));
            }
        }

        // The async callback, expecting an Authenticator obj.
        private void AuthenticateComplete(object sender, EventArgs e)
        {
            // A sender that is not an Authenticator returns here and skips the finally block's
            // cleanup, because the return comes before the try.
            Authenticator auth = sender as Authenticator;
            if (auth == null)
                return;

            try
            {
                // Hide our spinner...
                this.HideSpinner();

                // Three statuses are handled. Unknown user and invalid credentials report the
                // update as done, with no error flag but with an explanatory message. Success
                // passes the authenticated cache on. Any other status raises no event. In every
                // case, the finally block blanks the cached password only after listeners have
                // run.
                switch (auth.OutAuthStatus)
                {
                    case AuthenticateStatus.UNKNOWN_USER:
                    case AuthenticateStatus.INVALID_CREDENTIALS:
                        this.OnUserUpdated(new UserCreatedEventArgs(null, false, auth.OutAuthStatus,
                            "Your user account has been updated successfully, but you could not be authenticated at this time.  Please try again later, and if the problem persists, please contact support."));
                        break;
                    case AuthenticateStatus.SUCCESS:
                        this.OnUserUpdated(new UserCreatedEventArgs(auth.ConnectionCache, false, auth.OutAuthStatus, String.Empty));
                        break;
                }
            }
            catch (Exception exc)
            {
                EventLogger.LogException(exc, "An error occurred while trying to authenticate to Avenue.");
                this.OnUserUpdated(new UserCreatedEventArgs(null, true, String.Format("There was a problem updating your user account.  Error: {0}", exc.Message)));
            }
            finally
            {
                // Remove the password.
                if (auth != null && auth.ConnectionCache != null)
                    auth.ConnectionCache.Password = String.Empty;
            }
        }

        private void hlCheckAvailability_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}

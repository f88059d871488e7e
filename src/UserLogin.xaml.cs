/*
 * A sign-in page that authenticates the entered email and password with an asynchronous
 * Authenticator over the app's shared proxy. It swaps the form for a progress panel while the
 * Authenticator works. On success it stores the connection info locally, records the user's email
 * and alias app-wide, and raises Login. Every failure raises Login with the error flag set and a
 * message. The supplied success action is passed along in each event's arguments but never run
 * here. The page also offers back navigation, a forgot-password page, and a register request that
 * closes the hosting window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Belrezo.AuthClient;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.Controls.Utils;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.Common.Objects;
using Belrezo.Util.Logging;
using Belrezo.Util;

namespace Belrezo.AvenueClient
{
    /// <summary>
    /// Interaction logic for UserLogin.xaml
    /// </summary>
    public partial class UserLogin : AVPageBase
    {
        #region Events
        /// <summary>
        /// Both events start with an empty delegate, so raising them with no subscribers does
        /// nothing.
        /// </summary>
        public delegate void LoginEventHandler(object sender, UserLoginEventArgs e);
        public event LoginEventHandler Login = delegate { };
        public delegate void RegisterRequestedEventHandler(object sender, EventArgs e);
        public event RegisterRequestedEventHandler RegisterRequested = delegate { };
        #endregion

        #region Fields
        /// <summary>
        /// This page never invokes the action; it only passes it into every UserLoginEventArgs it
        /// raises.
        /// </summary>
        private Action _successAction = null;
        #endregion

        #region Properties

        public string Email
        {
            get { return this.txtUserName.Text; }
            set { this.txtUserName.Text = value; }
        }

        public Action SuccessAction
        {
            get { return this._successAction; }
            set { this._successAction = value; }
        }
                
        #endregion

        #region Constructors

        public UserLogin()
        {
            this.InitializeComponent();
        }

        public UserLogin(bool bShowBack, Action successAction)
        {
            this.InitializeComponent();

            // The back button is shown only when the caller asks for it.
            if (bShowBack == false)
            {
                this.btnBack.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.btnBack.Visibility = Visibility.Visible;
            }
            this._successAction = successAction;
        }

        #endregion

        #region Events
        private void AVPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtUserName.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Connect to server               
                Authenticator authenticator = new Authenticator();

                // Carries the plain-text password into the Authenticator; AuthenticateComplete
                // blanks it once the outcome is handled.
                ConnectionCache connectionInfo = new ConnectionCache();
                connectionInfo.Email = this.txtUserName.Text;
                connectionInfo.Password = this.pbPassword.Password;
                authenticator.ConnectionCache = connectionInfo;

                // Uses the shared proxy so that AuthenticateComplete can read the signed-in alias
                // from CurrentApp.ProxyClient.
                authenticator.Proxy = CurrentApp.ProxyClient;
                authenticator.AuthenticateComplete += new Authenticator.AuthenticateCompleteEventHandler(this.AuthenticateComplete);
                // The form is hidden before the async start; AuthenticateComplete's finally block
                // brings it back.
                gridContent.Visibility = Visibility.Hidden;
                spProgress.Visibility = Visibility.Visible;
                authenticator.DoWorkAsync();
            }
            catch (Exception)
            {
                //make sure the main surface has been reset correctly
                this.spProgress.Visibility = Visibility.Collapsed;
                this.gridContent.Visibility = Visibility.Visible;
                // On this page, true pairs with every failure message and false with the single
                // success case.
                this.OnLogin(new UserLoginEventArgs(true, "An unexpected error occurred while trying to sign you in.  Please try connecting again later.", null, this._successAction));
            }
        }

        private void AuthenticateComplete(object sender, EventArgs e)
        {
            ConnectionCache conCache = null;
	        try
	        {
                // If the sender is not an Authenticator, this yields null, the next line throws,
                // and the catch below reports a system error.
                Authenticator authenticator = sender as Authenticator;
                if (authenticator.OutSuccess == false)
                {
                    //Failed to connect
                    this.spProgress.Visibility = Visibility.Collapsed;
                    this.gridContent.Visibility = Visibility.Visible;
                    // Returning here still runs the finally block, which resets the panels again
                    // and clears the password.
                    this.OnLogin(new UserLoginEventArgs(true, authenticator.OutErrorMsg, null, this._successAction));
                    return;
                }

                //Valid user login
                //store alias and connection info locally
                conCache = authenticator.ConnectionCache;
                conCache.Alias = CurrentApp.ProxyClient.UserAlias;
                // An unchecked or indeterminate check box both count as false.
                conCache.RememberMe = this.chkRememberMe.IsChecked.HasValue ? this.chkRememberMe.IsChecked.Value : false;
                
                // If local storage fails, the app-wide email and alias are left unchanged and the
                // cache is still handed to Login handlers.
                if (ContentManager.Login_InsertUpdateData(conCache) == false)
                {
                    this.OnLogin(new UserLoginEventArgs(true, "A system error prevented you from being able to log in at this time.  Please try back again later and if the problem persists, please contact support.", conCache, this._successAction));
                    return;
                }
                
                //Succesful login and local account is created
                conCache.Password = string.Empty;
                // App-wide identity is set only after the local record is saved.
                CurrentApp.UserEmail = conCache.Email;
                CurrentApp.UserAlias = conCache.Alias;
                this.OnLogin(new UserLoginEventArgs(false, conCache, this._successAction));
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to setup the user's account info locally.");
                this.OnLogin(new UserLoginEventArgs(true, "A system error prevented you from being able to log in at this time.  Please try back again later and if the problem persists, please contact support.", conCache, this._successAction));
                return;
            }
            finally
            {
                // Runs on every path, including the early returns. OnLogin has already run, so
                // Login handlers on the error paths still see the password in the cache; it is
                // blanked only after they return.
                this.spProgress.Visibility = Visibility.Collapsed;
                this.gridContent.Visibility = Visibility.Visible;
                if (conCache != null)
                {
                    conCache.Password = string.Empty;
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Navigates back only when there is history, so on the first page the click does
            // nothing.
            if (this.NavigationService.CanGoBack == true)
            {
                this.NavigationService.GoBack();
            }
        }

        #endregion

        #region Methods

        protected virtual void OnLogin(UserLoginEventArgs e)
        {
            if (this.Login != null)
            {
                this.Login(this, e);
            }
        }

        protected virtual void OnRegisterRequested(EventArgs e)
        {
            if (this.RegisterRequested != null)
            {
                this.RegisterRequested(this, e);
            }
        }

        #endregion

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService.CanGoBack == true)
            {
                this.NavigationService.GoBack();
            }
        }

        private void lnkForgotPass_Click(object sender, RoutedEventArgs e)
        {
            Controls.SignUp.ForgotPassword objForgotPass = new Controls.SignUp.ForgotPassword(true);
            this.NavigationService.Navigate(objForgotPass);
        }

        /// <summary>
        /// Subscribers to RegisterRequested run before the hosting window is closed.
        /// </summary>
        private void hlRegister_Click(object sender, RoutedEventArgs e)
        {
            this.OnRegisterRequested(EventArgs.Empty);
            Window.GetWindow(this).Close();
        }

    }


}

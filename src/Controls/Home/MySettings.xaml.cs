/*
 * Backs a settings page that shows this machine's hardware, the client preferences stored as
 * serialized XML in the registry, the saved login, and the signed-in user's account. The
 * preferences and login sections each switch between a read view and an edit view:
 * LoadSettingsInfo and LoadLoginInfo take a flag that chooses which panels are visible and which
 * controls are filled, and the edit, save and cancel buttons call them to switch. Preferences are
 * loaded into _settings, which the save handlers overwrite from the edit controls, write back to
 * the registry and hand to the App. _isNew, set while loading, makes the next save check the
 * download directory. Account edits and sign-up open in popups or other pages, whose results are
 * either raised again from this page or cause the account panel to reload.
 */
using System;
using System.IO;
using System.Windows;
using Belrezo.AvenueClient;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.Util;
using Belrezo.Util.Extensions;
using Belrezo.Util.Helpers;
using Belrezo.Util.Logging;

namespace Belrezo.AvenueClient.Controls.Home
{
    /// <summary>
    /// Interaction logic for MySettings.xaml
    /// </summary>
    public partial class MySettings : AVPageBase
    {
        #region Events

        /// <summary>
        /// Raised only through OnUserLoggedIn, which HandleUserLoggedIn calls on behalf of another
        /// control's login event.
        /// </summary>
        public event UserLoggedInEventHandler UserLoggedIn;
        public delegate void UserLoggedInEventHandler(object sender, UserLoginEventArgs e);

        /// <summary>
        /// Raised again from this page when the registration page opened by lnkNewAccount_Click
        /// reports a new user.
        /// </summary>
        public event UserCreatedEventHandler UserCreated;
        public delegate void UserCreatedEventHandler(object sender, UserCreatedEventArgs e);

        #endregion

        #region Private Properties

        /// <summary>
        /// Set to true by LoadSettingsInfo when there are no usable stored settings or no stored
        /// download directory. No code in this class sets it back to false, so once it is true
        /// every later save checks the directory.
        /// </summary>
        bool _isNew = false;
        /// <summary>
        /// Holds the settings last read from the registry. The save handlers change this same
        /// instance and store it, so LoadSettingsInfo must run before any save.
        /// </summary>
        ClientSettings _settings = null;

        #endregion

        #region Life Cycle Methods

        public MySettings()
        {
            this.InitializeComponent();
        }
     
        /// <summary>
        /// The order matters. LoadSettingsInfo fills _settings, which the save handlers depend on.
        /// The preferences and login sections both open in read mode.
        /// </summary>
        private void Page_Load(object sender, RoutedEventArgs e)
        {
            LoadSystemInfo();
            LoadSettingsInfo(true);
            LoadLoginInfo(true);
            LoadAccountInfo();

            // Login state is checked only here, so the account panel's visibility does not change
            // if the user logs in or out while the page is open.
            spAccountInfo.Visibility = CurrentApp.ProxyClient.IsLoggedIn ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Saves preferences and, if the login editor is showing, the login in one step. It repeats
        /// the steps of btnGenSave_Click and btnLoginSave_Click, but it shows a confirmation dialog
        /// at the end instead of going back to read mode.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Create AvenueDownloadDirectory; if didn't exist
                string currentPath = string.IsNullOrEmpty(_settings.DownloadDirectory) ? string.Empty : _settings.DownloadDirectory.Trim().TrimEnd('\\');
                // Both paths are trimmed and lose trailing backslashes before they are compared.
                // For example, a stored "C:\Avenue\" and an entered " c:\avenue " both become
                // "C:\Avenue" and "c:\avenue", which match when case is ignored, so the directory
                // is not checked.
                string enteredPath = txtDownloadDirectory.Text.Trim().TrimEnd('\\');

                if (string.IsNullOrEmpty(enteredPath))
                {
                    ShowMessageDialog("System Preferences Error", "You must specify a download directory.");
                    return;
                }

                // The nested if has no braces, so whether or not a directory is created, execution
                // continues to the assignments below. Directory.Exists and CreateDirectory receive
                // the untrimmed text box value, not enteredPath.
                if (_isNew || !currentPath.Equals(enteredPath, StringComparison.InvariantCultureIgnoreCase))
                    if (!Directory.Exists(txtDownloadDirectory.Text))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(txtDownloadDirectory.Text);
                        if (di == null)
                        {
                            ShowMessageDialog("System Preferences Error", "There was a problem creating the download directory.  Please try saving your settings again, and if the problem persists, please contact support.");
                            return;
                        }
                    }

                // A null (indeterminate) check box counts as checked. For example, IsChecked ==
                // null gives true, false gives false, and true gives true.
                _settings.AutoInstall = chkAutoInstall.IsChecked == null || (bool)chkAutoInstall.IsChecked;
                _settings.ShowBeta = chkShowBeta.IsChecked == null || (bool)chkShowBeta.IsChecked;
                _settings.ShowRunnableSoftwareOnly = chkShowCompatibleOnly.IsChecked == null || (bool)chkShowCompatibleOnly.IsChecked;
                // The raw text, including any spaces or trailing backslash, is what gets stored,
                // and the next save compares against it.
                _settings.DownloadDirectory = txtDownloadDirectory.Text;
                _settings.Skin = cbSkins.SelectedValue as string;

                // The registry value holds the whole settings object as XML, and LoadSettingsInfo
                // reads it back from the same key and name. The same object is also set on the
                // App, so other code reading ClientSettings sees the new values straight away.
                string settingsData = _settings.XMLSerialize();
                RegistryUtils.WriteToRegistry("Avenue", "Settings", settingsData);
                (Application.Current as App).ClientSettings = _settings;

                // Update the saved login info
                if (spLoginEdit.Visibility == Visibility.Visible)
                try
                {
                    // The body of the visibility check above is this entire try/catch, so login
                    // data is written only while the login edit panel is showing.
                    ConnectionCache cache = new ConnectionCache();
                    cache.Email = txtUserName.Text;
                    // The alias is the app's current UserAlias when one is set. Otherwise it is
                    // the entered email.
                    cache.Alias = String.IsNullOrEmpty(CurrentApp.UserAlias) ? txtUserName.Text : CurrentApp.UserAlias;
                    // An indeterminate Remember me counts as off here, which is the reverse of how
                    // the preference check boxes above treat null.
                    cache.RememberMe = chkRememberMe.IsChecked.HasValue ? chkRememberMe.IsChecked.Value : false;
                    // The password is stored only when Remember me is on; otherwise it is left
                    // empty and the saved login is forgotten.
                    cache.Password = cache.RememberMe ? pbPassword.Password : string.Empty;
                    // If the insert or update returns false, the handler stops before the success
                    // dialog. The preferences have already been written to the registry by this
                    // point.
                    if (!AppServices.ContentManager.Login_InsertUpdateData(cache))
                    {
                        ShowMessageDialog("Login Preferences Error", "There was a problem saving your login settings.  Please try saving your settings again, and if the problem persists, please contact support.");
                        return;
                    }

                }
                catch (Exception ex)
                {
                    EventLogger.LogException(ex, "An error occurred while trying to setup the user's account info locally.");
                    ShowMessageDialog("Login Preferences Error", "There was a problem saving your login settings.  Please try saving your settings again, and if the problem persists, please contact support.");
                    return;
                }


                // This is reached only when the preference save finished and the login save either
                // succeeded or was skipped.
                ShowMessageDialog("Settings Saved Successfully", "Your settings have been saved!");
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save system settings.");
                ShowMessageDialog("System Preferences Error", "There was an error trying to save your settings.  Please try saving your settings again, and if the problem continues, contact support.");
            }
        }

        /// <summary>
        /// Fills the hardware labels from one HWManager instance. Memory and disk sizes are
        /// formatted with FormatUtils.FormatSpace. Any exception is logged and shown, and labels
        /// set before the failure keep their values.
        /// </summary>
        private void LoadSystemInfo()
        {
            try
            {
                HWManager hwMan = new HWManager();
                lblOS.Text = hwMan.OSName + ", Version: " + hwMan.OSVersion;
                lblCPU.Text = hwMan.CPUName;
                // This builds text such as "3400 MHz (4 cores)" from the core speed and core
                // count.
                lblCPUSpeed.Text = hwMan.CoreCPUSpeed + " MHz (" + hwMan.CoreCount + " cores)";
                lblMem.Text = FormatUtils.FormatSpace(hwMan.PhysicalMemory);
                lblVideo.Text = hwMan.VideoCardName;
                lblVideoMem.Text = FormatUtils.FormatSpace(hwMan.VideoCardMemory);

                lblScreenRes.Text = hwMan.HorizontalScreenRes + " X " + hwMan.VerticalScreenRes;

                lblHardDisk.Text = FormatUtils.FormatSpace(hwMan.AvailableDiskSpace);
                lblAudio.Text = hwMan.HasAudioCard ? "Yes" : "No";
                lblNetworkConn.Text = hwMan.HasNetworkConnection ? "Yes" : "No";
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to load system information.");
                ShowMessageDialog("System Preferences Error", "There was an error trying to load your system information.  Please try loading your system information again, and if the problem continues, contact support.");
            }
        }

        /// <summary>
        /// Reads the settings, then fills either the read-only text blocks (isRead true) or the
        /// editable controls (isRead false), and shows only the matching panels and buttons.
        /// </summary>
        private void LoadSettingsInfo(bool isRead)
        {
            try
            {
                object settings = null;
                // A failed read, a non-string value and an empty string are all handled the same
                // way: the page starts from a new ClientSettings and marks it as new.
                if (!RegistryUtils.ReadFromRegistry("Avenue", "Settings", out settings) || string.IsNullOrEmpty(settings as string))
                {
                    _settings = new ClientSettings();
                    _isNew = true;
                }
                else
                {
                    // If the stored text does not deserialize to a ClientSettings, the result is
                    // null, and the code falls back to defaults just as it does when nothing is
                    // stored.
                    _settings = (settings as string).XMLDeserialize(typeof(ClientSettings)) as ClientSettings;
                    if (_settings == null)
                    {
                        _settings = new ClientSettings();
                        _isNew = true;
                    }
                }

                if (isRead)
                {
                    chkAutoInstallRd.IsChecked = _settings.AutoInstall;
                    chkShowBetaRd.IsChecked = _settings.ShowBeta;
                    chkShowCompatibleOnlyRd.IsChecked = _settings.ShowRunnableSoftwareOnly;

                    tbSkin.Text = _settings.Skin;
                    // With no stored directory, the default directory is shown. _isNew is set so
                    // that saving checks whether that directory exists, even if the text is left
                    // unchanged.
                    if (string.IsNullOrEmpty(_settings.DownloadDirectory))
                    {
                        _isNew = true;
                        tbDownloadDirectory.Text = ClientSettings.DEFAULT_DOWNLOAD_DIRECTORY;
                    }
                    else
                    {
                        tbDownloadDirectory.Text = _settings.DownloadDirectory;
                    }

                    spGenRead.Visibility = Visibility.Visible;
                    btnEditGeneral.Visibility = Visibility.Visible;

                    spEditButtons.Visibility = Visibility.Collapsed;
                    spGenEdit.Visibility = Visibility.Collapsed;
                }
                else
                {
                    chkAutoInstall.IsChecked = _settings.AutoInstall;
                    chkShowBeta.IsChecked = _settings.ShowBeta;
                    chkShowCompatibleOnly.IsChecked = _settings.ShowRunnableSoftwareOnly;

                    // The skin list is matched by SelectedValue. If the stored skin is not among
                    // the values, the selection stays empty, and saving then stores null.
                    cbSkins.SelectedValue = _settings.Skin;
                    if (string.IsNullOrEmpty(_settings.DownloadDirectory))
                    {
                        _isNew = true;
                        txtDownloadDirectory.Text = ClientSettings.DEFAULT_DOWNLOAD_DIRECTORY;
                    }
                    else
                    {
                        txtDownloadDirectory.Text = _settings.DownloadDirectory;
                    }

                    spGenRead.Visibility = Visibility.Collapsed;
                    btnEditGeneral.Visibility = Visibility.Collapsed;
                    spEditButtons.Visibility = Visibility.Visible;
                    spGenEdit.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to load system preferences.");
                ShowMessageDialog("System Preferences Error", "There was an error trying to load your system preferences.  Please try loading your preferences again, and if the problem continues, contact support.");
            }
        }

        /// <summary>
        /// Resets the login fields before the try block. If Login_Get returns null, the page shows
        /// "Email: [Unspecified]", empty password boxes and Remember me checked. isRead chooses
        /// which panels are visible, as in LoadSettingsInfo.
        /// </summary>
        private void LoadLoginInfo(bool isRead)
        {
            tbUserName.Text = "Email: [Unspecified]";
            chkRememberMe.IsChecked = true;

            txtUserName.Text = string.Empty;
            pbPassword.Password = string.Empty;
            pbConfirm.Password = string.Empty;

            try
            {
                if (isRead)
                {
                    spLoginEdit.Visibility = Visibility.Collapsed;
                    spEditLoginButtons.Visibility = Visibility.Collapsed;
                    spLoginRead.Visibility = Visibility.Visible;
                    btnEditLogin.Visibility = Visibility.Visible;

                    // In read mode only the email is shown, and the password boxes stay cleared.
                    ConnectionCache connection = AppServices.ContentManager.Login_Get();
                    if (connection == null) return;

                    tbUserName.Text = connection.Email;
                    pbPassword.Password = string.Empty;
                    pbConfirm.Password = string.Empty;
                }
                else
                {
                    spLoginEdit.Visibility = Visibility.Visible;
                    spEditLoginButtons.Visibility = Visibility.Visible;
                    spLoginRead.Visibility = Visibility.Collapsed;
                    btnEditLogin.Visibility = Visibility.Collapsed;

                    ConnectionCache connection = AppServices.ContentManager.Login_Get();
                    if (connection == null) return;

                    txtUserName.Text = connection.Email;
                    // In edit mode the stored password goes into the password box. After a save
                    // with Remember me off, this is the empty string stored then. pbConfirm is
                    // left empty.
                    pbPassword.Password = connection.Password;
                    chkRememberMe.IsChecked = connection.RememberMe;
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to load login settings.");
                ShowMessageDialog("System Preferences Error", "There was an error trying to load your settings.  Please try loading your settings again, and if the problem continues, contact support.");
            }
        }

        private void ClearAccountInfo()
        {
            tbAccount.Text = string.Empty;
            tbName.Text = string.Empty;
            tbAddress.Text = string.Empty;
            tbCityStateZip.Text = string.Empty;
            tbCountry.Text = string.Empty;
            tbPhone.Text = string.Empty;
            tbStoreCredit.Text = string.Empty;
        }
        private void LoadAccountInfo()
        {
            // Clearing first means that when an early return below happens, the panel shows no
            // values left over from an earlier load.
            ClearAccountInfo();
            if (!CurrentApp.ProxyClient.IsLoggedIn)
            {
                tbName.Text = "You must be logged in to edit your account information";
                return;
            }

            var user = CurrentApp.ProxyClient.User;
            if (user == null) return;
            // user is passed by ref, so UserInfo_Get can replace or fill the object. If it returns
            // false, the fields stay blank.
            if (!CurrentApp.ProxyClient.UserInfo_Get(ref user)) return;

            tbAccount.Text = string.Format("Account: {0} ( {1} )", user.Email, user.UserName);
            tbName.Text = string.Format("{0} {1}", user.FirstName, user.LastName);
            // Fields are joined without checking for empties. For example, Address1 "12 Main St"
            // with an empty Address2 shows "12 Main St, ".
            tbAddress.Text = string.Format("{0}, {1}", user.Address1, user.Address2);
            tbCityStateZip.Text = string.Format("{0}, {1}, {2}", user.City, user.State, user.Zip);
            tbCountry.Text = user.Country;
            // The phone is shown only when it is longer than two characters. Otherwise tbPhone
            // stays empty from ClearAccountInfo.
            if (user.PhoneNumber.Length > 2) tbPhone.Text = user.PhoneNumber;

            // StoreCredit uses the default ToString after a fixed dollar sign, so its format
            // follows the current culture's number settings.
            tbStoreCredit.Text = "Store Credit Available: $" + user.StoreCredit.ToString();
        }
        
        #region Account Management

        private void lnkNewAccount_Click(object sender, RoutedEventArgs e)
        {
            var ur = new SignUp.UserRegister();
            // The new-user event from the registration page is routed through HandleUserCreated,
            // so subscribers to this page's UserCreated hear about it.
            ur.UserCreated += new SignUp.UserRegister.UserCreatedEventHandler(HandleUserCreated);

            NavigationService.Navigate(ur);
        }

        private void lnkForgotPass_Click(object sender, RoutedEventArgs e)
        {
            var fp = new SignUp.ForgotPassword();
            // ShowDialog is modal with this page's window as owner, so the page waits here until
            // the popup closes. The same pattern is used for changing the password and editing the
            // account.
            var pf = new PopupFrame("Forgot Your Password?", fp, Window.GetWindow(this));
            pf.SizeToContent = SizeToContent.WidthAndHeight;
            pf.ShowDialog();
        }

        private void lnkChangePassword_Click(object sender, RoutedEventArgs e)
        {
            var cp = new SignUp.ChangePassword();
            var pf = new PopupFrame("Change Your Password", cp, Window.GetWindow(this));
            pf.SizeToContent = SizeToContent.WidthAndHeight;
            pf.ShowDialog();
        }

        #endregion

        #region Editting

        private void btnEditGeneral_Click(object sender, RoutedEventArgs e)
        {
            LoadSettingsInfo(false);
        }

        /// <summary>
        /// Does the same directory check and settings save as BtnOk_Click. On success it switches
        /// back to read mode, which reloads _settings from the registry and refreshes the read-only
        /// view.
        /// </summary>
        private void btnGenSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Create AvenueDownloadDirectory; if didn't exist
                string currentPath = string.IsNullOrEmpty(_settings.DownloadDirectory) ? string.Empty : _settings.DownloadDirectory.Trim().TrimEnd('\\');
                string enteredPath = txtDownloadDirectory.Text.Trim().TrimEnd('\\');

                if (string.IsNullOrEmpty(enteredPath))
                {
                    ShowMessageDialog("System Preferences Error", "You must specify a download directory.");
                    return;
                }

                if (_isNew || !currentPath.Equals(enteredPath, StringComparison.InvariantCultureIgnoreCase))
                    if (!Directory.Exists(txtDownloadDirectory.Text))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(txtDownloadDirectory.Text);
                        if (di == null)
                        {
                            ShowMessageDialog("System Preferences Error", "There was a problem creating the download directory.  Please try saving your settings again, and if the problem persists, please contact support.");
                            return;
                        }
                    }

                _settings.AutoInstall = chkAutoInstall.IsChecked == null || (bool)chkAutoInstall.IsChecked;
                _settings.ShowBeta = chkShowBeta.IsChecked == null || (bool)chkShowBeta.IsChecked ;
                _settings.ShowRunnableSoftwareOnly = chkShowCompatibleOnly.IsChecked == null || (bool)chkShowCompatibleOnly.IsChecked;
                _settings.DownloadDirectory = txtDownloadDirectory.Text;
                _settings.Skin = cbSkins.SelectedValue as string;

                string settingsData = _settings.XMLSerialize();
                RegistryUtils.WriteToRegistry("Avenue", "Settings", settingsData);
                (Application.Current as App).ClientSettings = _settings;

                // Reading back through LoadSettingsInfo means the read view shows what is actually
                // stored. This includes the default directory text when the stored directory is
                // empty.
                LoadSettingsInfo(true);
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to save system settings.");
                ShowMessageDialog("System Preferences Error", "There was an error trying to save your settings.  Please try saving your settings again, and if the problem continues, contact support.");
            }
        }

        private void btnGenCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling re-reads the registry and switches to read mode, so changes in the edit
            // controls are thrown away.
            LoadSettingsInfo(true);
        }

        /// <summary>
        /// Stores the login from the edit controls using the same rules as the login part of
        /// BtnOk_Click. After a successful write it returns to read mode. On failure, it stays in
        /// edit mode.
        /// </summary>
        private void btnLoginSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConnectionCache cache = new ConnectionCache();
                cache.Email = txtUserName.Text;
                cache.Alias = String.IsNullOrEmpty(CurrentApp.UserAlias) ? txtUserName.Text : CurrentApp.UserAlias;
                cache.RememberMe = chkRememberMe.IsChecked.HasValue ? chkRememberMe.IsChecked.Value : false;
                cache.Password = cache.RememberMe ? pbPassword.Password : string.Empty;
                if (!AppServices.ContentManager.Login_InsertUpdateData(cache))
                {
                    ShowMessageDialog("Login Preferences Error", "There was a problem saving your login settings.  Please try saving your settings again, and if the problem persists, please contact support.");
                    return;
                }

                // Going back to read mode runs Login_Get again and clears the password boxes.
                LoadLoginInfo(true);
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "An error occurred while trying to setup the user's account info locally.");
                ShowMessageDialog("Login Preferences Error", "There was a problem saving your login settings.  Please try saving your settings again, and if the problem persists, please contact support.");
            }
        }

        private void btnEditLogin_Click(object sender, RoutedEventArgs e)
        {
            LoadLoginInfo(false);
        }

        private void btnLoginCancel_Click(object sender, RoutedEventArgs e)
        {
            LoadLoginInfo(true);
        }

        private void HandleUserLoggedIn(object sender, UserLoginEventArgs e)
        {
            OnUserLoggedIn(sender, e);
        }

        private void HandleUserCreated(object sender, UserCreatedEventArgs e)
        {
            OnUserCreated(sender, e);
        }

        /// <summary>
        /// The null check means that raising the event with no subscribers does nothing. The method
        /// is virtual, so a derived page can change how the event is raised.
        /// </summary>
        protected virtual void OnUserLoggedIn(object sender, UserLoginEventArgs e)
        {
            if (UserLoggedIn != null)
            {
                UserLoggedIn(sender, e);
            }
        }

        protected virtual void OnUserCreated(object sender, UserCreatedEventArgs e)
        {
            if (UserCreated != null)
            {
                UserCreated(sender, e);
            }
        }
        #endregion
        #region Account
        private void btnAccountEdit_Click(object sender, RoutedEventArgs e)
        {
            // The account editor is opened in a modal popup. Its UserUpdated event is handled
            // while the popup is still open.
            var acct = new SignUp.UserFirstLogin();

            acct.UserUpdated += new SignUp.UserFirstLogin.UserAccountUpdated(HandleUserUpdated);

            var pf = new PopupFrame("UPDATE ACCOUNT", acct, Window.GetWindow(this));
            pf.SizeToContent = SizeToContent.WidthAndHeight;
            pf.ShowDialog();
        }

        private void HandleUserUpdated(object sender, UserCreatedEventArgs e)
        {
            // A failure (or a login failing after the update) is shown over the popup, which stays
            // open; a success closes it.
            if (!string.IsNullOrEmpty(e.ErrorMsg))
                ShowMessageDialog("Account Update", e.ErrorMsg);
            else if (!e.Failed)
                Window.GetWindow((DependencyObject)sender).Close();
            // The account panel is fetched again after every update attempt, whether it failed or
            // not, so it shows what the server now holds.
            LoadAccountInfo();
        }

        private void btnAccountCancel_Click(object sender, RoutedEventArgs e)
        {
            // The account panel is read-only, so cancelling just fetches the account data again.
            LoadAccountInfo();
        }
        #endregion

        #endregion

        #region Address stuff

        private void chkSameAddress_Checked(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region My OrderBy

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // GoBack throws when there is no back entry, so the call is guarded and the button
            // does nothing when there is no history.
            if (NavigationService.CanGoBack) NavigationService.GoBack();
        }
        
        #endregion

    }
}

/*
 * Drives the wizard step that performs every contact import the user selected. On gaining focus it
 * shows a check box for each selected source, detaches workers from an earlier run, and calls
 * ProcessImport. ProcessImport does the interactive steps on the UI thread (the Facebook login in
 * a modal popup browser, the Twitter post, the Outlook elevation check), queues one
 * ContactImportWorker for each remaining source, and starts them all. Each completion arrives on a
 * worker thread. The UI update and the merge into the shared contacts collection are marshalled
 * through the Dispatcher, and a counter shared by the workers decides when the batch is done and
 * ContactsLoadedEvent is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Navigation;
using Facebook;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.Common.Collections;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;
using Belrezo.Util.Logging;
using Twitterizer;

namespace Belrezo.AvenueClient.Controls.Invite
{
    public partial class InviteUserProcessing : AVPageBase
    {

        #region Events

        public delegate void ContactsLoadedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised once per run, on the UI thread, after every queued worker has reported; a run
        /// with no queued worker never raises it.
        /// </summary>
        public event ContactsLoadedEventHandler ContactsLoadedEvent;

        #endregion

        #region Members

        /// <summary>
        /// Per-source completion flags read by WizardPageValid; each GotWizardFocus resets them to
        /// false.
        /// </summary>
        protected bool _fbProcessed;
        protected bool _twProcessed;
        protected bool _gmProcessed;
        protected bool _olProcessed;
        protected bool _liProcessed;
        protected bool _maProcessed;

        /// <summary>
        /// Collection supplied by the caller; completed workers' contacts are appended on the UI
        /// thread, and it is not cleared here, so a repeated run adds to earlier results.
        /// </summary>
        private ObservableCollection<ImportedContact> _contacts;
        private PopupBrowser browser;
        private ImportSelection _selection;
        private List<ContactImportCredentials> _creds;
        /// <summary>
        /// Completions seen in the current run, incremented from worker threads with Interlocked
        /// and compared against _threadQueue.Count.
        /// </summary>
        private int completionCount;
        /// <summary>
        /// Workers of the current run; its Count is the number of completions that ends the run.
        /// </summary>
        private HashSet<ContactImportWorker> _threadQueue = new HashSet<ContactImportWorker>();

        #endregion

        #region Constructors

        public InviteUserProcessing(ObservableCollection<ImportedContact> contacts, ImportSelection selection, List<ContactImportCredentials> creds)
        {
            _fbProcessed = false;
            _twProcessed = false;
            _gmProcessed = false;
            _olProcessed = false;
            _liProcessed = false;
            _maProcessed = false;
            _contacts = contacts;
            _selection = selection;
            _creds = creds;
            InitializeComponent();
        }

        #endregion

        #region Wizard

        public override void GotWizardFocus()
        {
            _fbProcessed = false;
            _twProcessed = false;
            _gmProcessed = false;
            _olProcessed = false;
            _liProcessed = false;
            _maProcessed = false;

            cbFacebookProcess.Visibility = _selection.ImportFacebook ? Visibility.Visible : Visibility.Collapsed;
            cbGmailProcess.Visibility = _selection.ImportGmail ? Visibility.Visible : Visibility.Collapsed;
            cbLinkedinProcess.Visibility = _selection.ImportLinkedin ? Visibility.Visible : Visibility.Collapsed;
            cbOutlookProcess.Visibility = _selection.ImportOutlook ? Visibility.Visible : Visibility.Collapsed;
            cbTwitterProcess.Visibility = _selection.ImportTwitter ? Visibility.Visible : Visibility.Collapsed;
            cbManualProcess.Visibility = _selection.ImportEmailManually ? Visibility.Visible : Visibility.Collapsed;

            foreach (ContactImportWorker oldWorker in new List<ContactImportWorker>(_threadQueue))
            {
                // Workers from an earlier run may still be running, and detaching the handler
                // keeps their late completions from counting toward the new run or touching its
                // UI.
                oldWorker.LoadComplete -= ContactImport_LoadComplete;
            }
            _threadQueue.Clear();
            ProcessImport();
        }

        public override void LostWizardFocus()
        {
        }

        public override bool WizardPageValid()
        {
            // Valid only when every selected source has its flag set; unselected sources are
            // ignored, and with nothing selected the page is valid.
            if (_selection.ImportFacebook && !_fbProcessed) return false;
            if (_selection.ImportGmail && !_gmProcessed) return false;
            if (_selection.ImportLinkedin && !_liProcessed) return false;
            if (_selection.ImportOutlook && !_olProcessed) return false;
            if (_selection.ImportTwitter && !_twProcessed) return false;
            if (_selection.ImportEmailManually && !_maProcessed) return false;
            return true;
        }

        #endregion

        #region Import

        /// <summary>
        /// All workers are queued before any starts, so Count is final before the first completion
        /// arrives. Starting them in the same loop could let a fast worker hit a partial count and
        /// fire ContactsLoadedEvent early. A source refused below is not queued, so the count never
        /// waits for a worker that does not run.
        /// </summary>
        protected void ProcessImport()
        {
            // A run abandoned before all of its workers reported leaves a non-zero count, so each
            // run starts from zero.
            completionCount = 0;

            foreach (ContactImportCredentials credentials in _creds)
            {
                ContactImportWorker worker = new ContactImportWorker(credentials);
                switch (worker.Credentials.ImportType)
                {
                    case ContactImportType.Facebook:
                        // ShowDialog blocks this loop until the popup closes, so the login and
                        // wall post done from the popup's navigation handlers finish before the
                        // Facebook worker is queued, and later sources wait behind it. A null
                        // login URL skips the popup, but the worker is still queued.
                        OpenBrowserFacebook(worker.ImportUtil.Facebook_GetLoginUrl(), "Facebook");
                        break;

                    case ContactImportType.Twitter:
                        // The tweet is posted on the UI thread before the worker runs; on failure,
                        // continue leaves this worker out of the queue.
                        if (!PostTweet(worker.Credentials.UserName, worker.Credentials.Password))
                        {
                            cbTwitterProcess.IsChecked = false;
                            cbTwitterProcess.Visibility = Visibility.Visible;
                            spTwitter.Show("Failed to post your Tweet on Twitter.  Please check that you entered the PIN and credentials properly.", false);
                            continue;
                        }
                        break;

                    case ContactImportType.Outlook:
                        // When the process is elevated, Outlook contacts are not read: the source
                        // is shown unchecked with a message, and no worker is queued, so it does
                        // not count toward completion.
                        if (UacHelper.IsProcessElevated)
                        {
                            cbOutlookProcess.IsChecked = false;
                            cbOutlookProcess.Visibility = Visibility.Visible;
                            spOutlook.Show("Cannot load Outlook contacts when Avenue is running as Administrator", false);
                            continue;
                        }
                        break;
                }

                _threadQueue.Add(worker);
            }

            // Enumerating a copy means a completion that clears _threadQueue from a worker thread
            // cannot disturb this loop, and each handler is attached before its start so no
            // completion is missed.
            foreach (ContactImportWorker worker in new List<ContactImportWorker>(_threadQueue))
            {
                worker.LoadComplete += ContactImport_LoadComplete;
                worker.DoWorkAsync();
            }
        }

        /// <summary>
        /// The credentials' UserName arrives as the request token and Password as the PIN. These
        /// are exchanged for access tokens using the consumer key and secret, and a status with a
        /// link is posted. Returns true only when Twitter reports success; any exception is logged
        /// and gives false.
        /// </summary>
        private bool PostTweet(string request_token, string pin)
        {
            bool posted;
            try
            {
                ClientUser user = CurrentApp.ProxyClient.User;
                string link = "http://www.store.example/";

                // With a signed-in user the link becomes their referral URL shortened through
                // Bitly, and a null or empty shortening result keeps the default link.
                if (user != null)
                {
                    string referralUrl = "http://www.store.example/register?ref=" + user.ReferralCode.ToString() + "/";
                    string shortUrl = BitlyAPI.ShortenUrl(referralUrl);
                    if (!String.IsNullOrEmpty(shortUrl)) link = shortUrl;
                }

                OAuthTokenResponse accessToken = OAuthUtility.GetAccessToken(ImportUtils.TWITTER_CK, ImportUtils.TWITTER_CS, request_token, pin);
                OAuthTokens tokens = new OAuthTokens
                {
                    AccessToken = accessToken.Token,
                    AccessTokenSecret = accessToken.TokenSecret,
                    ConsumerKey = ImportUtils.TWITTER_CK,
                    ConsumerSecret = ImportUtils.TWITTER_CS
                };

                string message = "I just rediscovered my PC with @StoreExample. It's like an \"app store\" for Windows! Check it out: " + link;
                TwitterResponse<TwitterStatus> response = TwitterStatus.Update(tokens, message);
                posted = response.Result == RequestResult.Success;
            }
            catch (Exception ex)
            {
                EventLogger.LogError("An error occurred when trying to tweet" + ex.Message);
                posted = false;
            }
            return posted;
        }

        #endregion

        #region Facebook

        private void OpenBrowserFacebook(Uri uri, string title)
        {
            if (uri == null) return;

            browser = new PopupBrowser(uri.AbsoluteUri, title, Window.GetWindow(this));
            // Both Windows Forms and WPF navigation events are hooked, and each hands the new URL
            // to ProcessFBPage.
            browser.BrowserNagivated += Facebook_BrowserNagivated;
            browser.BrowserPageLoaded += Facebook_BrowserPageLoaded;
            browser.WPFBrowserNavigated += Facebook_WPFBrowserNavigated;
            browser.Navigate();
            browser.ShowDialog();
        }

        private void Facebook_WPFBrowserNavigated(object sender, NavigationEventArgs e)
        {
            ProcessFBPage(sender as PopupBrowser, e.Uri.AbsoluteUri);
        }

        private void Facebook_BrowserPageLoaded(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            ProcessFBPage(sender as PopupBrowser, e.Url.AbsoluteUri);
        }

        private void Facebook_BrowserNagivated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            ProcessFBPage(sender as PopupBrowser, e.Url.AbsoluteUri);
        }

        /// <summary>
        /// Only URLs that parse as an OAuth result have any effect. On success it posts to the
        /// wall, points the popup at the logout URL when one came back, then closes and disposes it
        /// and returns true. An OAuth error is logged and returns false, as does any exception.
        /// </summary>
        protected bool ProcessFBPage(PopupBrowser browser, string url)
        {
            try
            {
                FacebookOAuthResult result;
                if (FacebookOAuthResult.TryParse(url, out result))
                {
                    if (result.IsSuccess)
                    {
                        Uri logoutUrl = PostToFacebookWall(result.AccessToken);
                        if (logoutUrl != null)
                        {
                            browser.Url = logoutUrl.AbsoluteUri;
                            browser.Navigate();
                        }
                        browser.Close();
                        browser.Dispose();
                        return true;
                    }

                    EventLogger.LogError(result.ErrorDescription);
                    EventLogger.LogError(result.ErrorReason);
                }
            }
            catch (Exception)
            {
                EventLogger.LogError("Error on retrieving facebook token", null);
            }
            return false;
        }

        /// <summary>
        /// Returns null without posting when there is no current user or when any call throws.
        /// Otherwise it posts a feed entry whose message and link carry the user's referral code,
        /// and returns a logout URL whose next step leads to Facebook.
        /// </summary>
        protected Uri PostToFacebookWall(string accessToken)
        {
            try
            {
                ClientUser user = CurrentApp.ProxyClient.User;
                if (user == null) return null;

                string referralCode = user.ReferralCode.ToString();
                FacebookClient client = new FacebookClient(accessToken);
                IDictionary<string, object> parameters = new Dictionary<string, object>();

                IDictionary<string, object> me = (IDictionary<string, object>)client.Get("/me");
                string name = (string)me["name"];

                parameters["message"] = ImportUtils.FACEBOOK_STRING + "http://www.store.example/register?ref=" + referralCode;
                parameters["caption"] = "Avenue - The Windows App Store";
                parameters["description"] = "Avenue";
                parameters["logo"] = "http://img.store.example/ave_horiz_small.png";
                parameters["link"] = "http://www.store.example/register?ref=" + referralCode;
                client.Post("/me/feed", parameters);

                FacebookOAuthClient oauthClient = new FacebookOAuthClient();
                Dictionary<string, object> logoutParameters = new Dictionary<string, object> { { "next", "http://www.facebook.com" } };
                return oauthClient.GetLogoutUrl(logoutParameters);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("Error while posting to facebook wall " + ex.Message);
            }
            return null;
        }

        #endregion

        #region Event Methods

        private void ContactImport_LoadComplete(object sender, EventArgs e)
        {
            // Runs on the worker's thread, so everything that touches controls or the bound
            // collection is queued to the Dispatcher.
            ContactImportWorker importWorker = sender as ContactImportWorker;
            if (importWorker == null) return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A failed import can leave Contacts null, and Facebook and Twitter give an empty
                // list, so nothing is added for those.
                if (importWorker.Contacts != null)
                {
                    importWorker.Contacts.ForEach(c => _contacts.Add(c));
                }

                switch (importWorker.Credentials.ImportType)
                {
                    case ContactImportType.Facebook:
                        spFacebook.Show("Facebook wall posting successful!", false);
                        cbFacebookProcess.IsChecked = true;
                        break;

                    case ContactImportType.Google:
                        spGmail.Show("Gmail contacts loaded successfully!", false);
                        cbGmailProcess.IsChecked = true;
                        break;

                    case ContactImportType.Outlook:
                        spOutlook.Show("Outlook contacts loaded successfully!", false);
                        cbOutlookProcess.IsChecked = true;
                        break;

                    case ContactImportType.Twitter:
                        spTwitter.Show("Tweet Posted Successfully!", false);
                        cbTwitterProcess.IsChecked = true;
                        break;

                    case ContactImportType.LinkedIn:
                        spLinkedin.Show("LinkedIn contacts loaded successfully!", false);
                        cbLinkedinProcess.IsChecked = true;
                        break;

                    case ContactImportType.Manual:
                        spManual.Show("Manual contacts loaded successfully!", false);
                        cbManualProcess.IsChecked = true;
                        break;
                }
            }));

            // Workers finish on separate threads, so the increment must be atomic. With three
            // workers queued, the completions return 1, 2 and 3, and only the third matches Count,
            // so one call clears the queue and raises ContactsLoadedEvent. That event is queued on
            // the Dispatcher after this worker's own UI update, so its contacts are merged first.
            if (Interlocked.Increment(ref completionCount) == _threadQueue.Count)
            {
                _threadQueue.Clear();
                completionCount = 0;
                Dispatcher.BeginInvoke(new Action(() => OnContactsLoaded(EventArgs.Empty)));
            }
        }

        protected virtual void OnContactsLoaded(EventArgs e)
        {
            if (ContactsLoadedEvent != null)
            {
                ContactsLoadedEvent(this, e);
            }
        }

        #endregion

    }
}

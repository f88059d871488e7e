/*
 * Shows a web page in a draggable popup window through an embedded WinForms browser, hiding the
 * page behind a loading spinner while a navigation is under way. Browser notifications are raised
 * again as this window's own events, with the popup as sender, so subscribers do not need to reach
 * into the hosted control. The constructor only records the address; loading starts when Navigate
 * is called, and Dispose releases the hosted WinForms control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using WinForms = System.Windows.Forms;

namespace Belrezo.AvenueClient.MasterTemplates
{
    public partial class PopupBrowser : Base.AVWindowBase
    {
        #region Events

        /// <summary>
        /// The address loaded by Navigate; changing it has no effect until Navigate is called
        /// again.
        /// </summary>
        public string Url
        {
            get;
            set;
        }

        /// <summary>
        /// Embedded WinForms Browser.
        /// Better suited for navigation to sites with the
        /// affiliate tag already added.
        /// </summary>
        public WinForms.WebBrowser Browser
        {
            // Setting this replaces the hosted control field, so later Navigate and Dispose calls
            // act on the new control.
            get { return WinFormsWebBrowser; }
            set { WinFormsWebBrowser = value; }
        }

        /// <summary>
        /// WPF Browser.
        /// Better suited for pages without affiliate tag
        /// WPF browser is better able to handle the affiliate tagging
        /// process.
        /// </summary>
        public WebBrowser WPFBrowser
        {
            // An auto-property that is independent of the WinForms browser; nothing in this class
            // assigns it.
            get;
            set;
        }

        public delegate void BrowswerNavigatedEventHandler(object sender, WinForms.WebBrowserNavigatedEventArgs e);
        public event BrowswerNavigatedEventHandler BrowserNagivated;

        public delegate void BrowserNavigatingEventHandler(object sender, WinForms.WebBrowserNavigatingEventArgs e);
        public event BrowserNavigatingEventHandler BrowserNagivating;

        public delegate void BrowserPageLoadedEventHandler(object sender, WinForms.WebBrowserDocumentCompletedEventArgs e);
        public event BrowserPageLoadedEventHandler BrowserPageLoaded;

        /// <summary>
        /// Each On method raises its event only when there is a subscriber, passing on the sender
        /// and arguments it was given.
        /// </summary>
        protected virtual void OnBrowserNavigated(object sender, WinForms.WebBrowserNavigatedEventArgs e)
        {
            if (BrowserNagivated != null)
            {
                BrowserNagivated(sender, e);
            }
        }

        protected virtual void OnBrowserNavigating(object sender, WinForms.WebBrowserNavigatingEventArgs e)
        {
            if (BrowserNagivating != null)
            {
                BrowserNagivating(sender, e);
            }
        }

        protected virtual void OnBrowserPageLoaded(object sender, WinForms.WebBrowserDocumentCompletedEventArgs e)
        {
            if (BrowserPageLoaded != null)
            {
                BrowserPageLoaded(sender, e);
            }
        }

        public delegate void WPFBrowserNagivatedEventHandler(object sender, System.Windows.Navigation.NavigationEventArgs e);
        public event WPFBrowserNagivatedEventHandler WPFBrowserNavigated;

        protected virtual void OnWPFBrowserNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (WPFBrowserNavigated != null)
            {
                WPFBrowserNavigated(sender, e);
            }
        }


        #endregion

        #region Methods

        public PopupBrowser(string url, string title, Window parent)
        {
            InitializeComponent();
            // Dragging the title bar moves the window only while the left button is held, because
            // DragMove throws otherwise.
            bTitleBar.MouseMove += (a, c) =>
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            };
            // The title is set directly, so unlike SetWindowTitle no suffix is added.
            this.Title = title;


            this.Url = url;

            WinFormsWebBrowser.Visible = true;                
            
            // Owner is set only for a parent that is already loaded; otherwise the popup opens
            // without an owner.
            if (parent != null)
            {
                if (parent.IsLoaded)
                {
                    this.Owner = parent;
                }
            }
        }

        private void WPFBroswer_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Both browsers' completion handlers hide the spinner and show the page border before
            // they notify subscribers.
            spinLoading.Visibility = Visibility.Hidden;

            BrowserBorder.Visibility = Visibility.Visible;

            OnWPFBrowserNavigated(this, e);
        }

        private void Browser_DocumentCompleted(object sender, WinForms.WebBrowserDocumentCompletedEventArgs e)
        {
            spinLoading.Visibility = Visibility.Hidden;
            BrowserBorder.Visibility = Visibility.Visible;
            OnBrowserPageLoaded(this, e);
        }

        private void Browser_Navigating(object sender, WinForms.WebBrowserNavigatingEventArgs e)
        {
            // Navigating is the only handler that brings the spinner back and hides the page, so
            // each new navigation shows the spinner until Navigated or DocumentCompleted fires.
            spinLoading.Visibility = Visibility.Visible;
            BrowserBorder.Visibility = Visibility.Hidden;
            // Subscribers receive this popup as sender, not the WinForms control.
            OnBrowserNavigating(this, e);
        }

        private void Browser_Navigated(object sender, WinForms.WebBrowserNavigatedEventArgs e)
        {
            spinLoading.Visibility = Visibility.Hidden;
            BrowserBorder.Visibility = Visibility.Visible;
            OnBrowserNavigated(this, e);


        }

        public void Navigate()
        {
            WinFormsWebBrowser.Navigate(this.Url);
        }

        public void Dispose()
        {
            // Releases the hosted WinForms control; this Dispose disposes only the browser and
            // does not close the window.
            WinFormsWebBrowser.Dispose();                      
        }

        #endregion

    }
}

using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient;
using Belrezo.AvenueClient.AppServices;

namespace Belrezo.AvenueClient.Base
{
    /// <summary>
    /// Base for tab pages. It keeps the tab title and focus flag, raises change and async start/end
    /// notifications, and opens popups owned by the hosting window.
    /// </summary>
    public class AVUserControlBase : UserControl, INotifyPropertyChanged 
    {
        public AVUserControlBase()
        {
            // Starts with an empty title rather than null and as a page that is not current.
            _isCurrentPage = false;
            _displayName = string.Empty;
        }

        /// <summary>
        /// Null if the running Application is not an App.
        /// </summary>
        public App CurrentApp
        {
            get
            {
                return Application.Current as App;
            }
        }

        #region Settable Properties
        /// <summary>
        /// The name of the user control.  This will be displayed in the tab header
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            // Unlike IsCurrentPage, this setter raises no PropertyChanged, so bindings to
            // DisplayName do not refresh after it changes.
            set { _displayName = value; }
        }


        /// <summary>
        /// Indicates whether or not this control is the currently focused page.
        /// </summary>
        public bool IsCurrentPage
        {
            get { return _isCurrentPage; }
            set
            {
                // Notifies only on an actual change, so assigning the same value raises nothing.
                if (value != _isCurrentPage)
                {
                    _isCurrentPage = value;
                    // Post a notification that the IsCurrentPage property has changed
                    OnPropertyChanged("IsCurrentPage");
                }
            }
        }
        #endregion

        #region ShowMessageDialog
        /// <summary>
        /// Show a message dialog
        /// </summary>
        /// <param name="title">Title of the message</param>
        /// <param name="msg">Body text of the message</param>
        public void ShowMessageDialog(string title, string msg)
        {
            // The owner is the window hosting this control, which is null when the control is not
            // attached to a window.
            Belrezo.AvenueClient.MasterTemplates.PopupMessage dMessage =
                    new Belrezo.AvenueClient.MasterTemplates.PopupMessage(title, msg, Window.GetWindow(this));
            dMessage.ShowDialog();

        }

        /// <summary>
        /// Show a message dialog with OK and Cancel buttons
        /// </summary>
        /// <param name="title">Title of the dialog</param>
        /// <param name="msg">Body text of the message</param>
        public bool? ShowMessageConfirmDialog(string title, string msg)
        {
            Belrezo.AvenueClient.MasterTemplates.PopupConfirm dConfirm =
               new Belrezo.AvenueClient.MasterTemplates.PopupConfirm(title, msg, Window.GetWindow(this));
            // The result can be true, false or null, so compare it against true.
            return dConfirm.ShowDialog();
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property on this class has changed
        /// </summary>
        /// <param name="propertyName">The logical name of the property</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Run Application
        /// <summary>
        /// Attempt to start the application.  If the application is not installed, a popup
        /// gives the user the option to download and install it
        /// </summary>
        /// <param name="program">The program to start</param>
        public void RunApplication(ClientDownload program)
        {
            // Results other than these two cases produce no feedback. Only a missing application
            // leads to the download offer.
            switch (ClientUtils.RunApp(program))
            {
                case ApplicationRunError.Success:
                    //do nothing
                    break;

                case ApplicationRunError.AppNotFound:
                    Belrezo.AvenueClient.Controls.Apps.App_UnavailableForm uForm = new Belrezo.AvenueClient.Controls.Apps.App_UnavailableForm(program);
                    // Sizes the popup to the form, and ShowDialog blocks until the user closes it.
                    new Belrezo.AvenueClient.MasterTemplates.PopupFrame("Application Unavailable", uForm, Window.GetWindow(this)) { SizeToContent = SizeToContent.WidthAndHeight }.ShowDialog();
                    break;

            }
        }
        #endregion

        #region Async event propogation

        public delegate void AsyncEventStartEventHandler(object sender, Belrezo.AvenueClient.EventHandlers.MessageEventArgs e);
        public delegate void AsyncEventEndEventHandler(object sender, Belrezo.AvenueClient.EventHandlers.MessageEventArgs e);

        public event AsyncEventStartEventHandler AsyncEventStart;
        public event AsyncEventEndEventHandler AsyncEventEnd;

        /// <summary>
        /// Handlers run synchronously with this control as sender. Nothing happens when there are
        /// no subscribers.
        /// </summary>
        protected virtual void OnAsyncEventStart(Belrezo.AvenueClient.EventHandlers.MessageEventArgs e)
        {
            if (AsyncEventStart != null)
            {
                AsyncEventStart(this, e);
            }
        }


        protected virtual void OnAsyncEventEnd(Belrezo.AvenueClient.EventHandlers.MessageEventArgs e)
        {
            if (AsyncEventEnd != null)
            {
                AsyncEventEnd(this, e);
            }
        }

        #endregion

        #region Protected member variables

        /// <summary>
        /// The title to appear in the tab itself.  This value 
        /// should be bound to a string in the derived instance
        /// </summary>
        protected string _displayName;

        /// <summary>
        /// Flag to hold whether or not the current tab item is focused and therefore can
        /// take actions and change data
        /// </summary>
        protected bool _isCurrentPage;
        #endregion

        internal bool IsValid()
        {
            return true;
        }
    }


}

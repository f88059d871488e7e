/*
 * Base page class that gives derived WPF pages a set of shared helpers. It holds flags for
 * authentication and age verification, formats page titles, shows modal message and confirm
 * dialogs owned by the page's window, and launches a downloaded client program, with a popup when
 * the app is not found. It also provides wizard hooks. Derived pages override GotWizardFocus,
 * LostWizardFocus and WizardPageValid to take part in a wizard; the base versions do nothing and
 * report the page as valid. Derived classes raise PropertyChanged by calling OnPropertyChanged
 * with the changed property's name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using Belrezo.Common.Objects;
using System.Windows.Automation.Peers;
using Belrezo.AvenueClient.Controls.Home;
using Belrezo.AvenueClient.Controls.Apps;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.MasterTemplates;

/*
 * Our base application page class.  This provides a central location for our methods and send some common 
 * functionality to all pages. You should inherit from this instead of plain Page within your codebase.
 */

namespace Belrezo.AvenueClient.Base
{
    public class AVPageBase : Page, INotifyPropertyChanged
    {
        protected bool _requiresAuthentication;
        protected bool _requiresAgeVerification;
        protected string _wizardDisplayName;

        public bool RequiresAuthentication
        {
            get
            {
                return _requiresAuthentication;
            }
            set
            {
                _requiresAuthentication = value;
            }
        }

        public bool RequiresAgeVerification
        {
            get
            {
                return _requiresAgeVerification;
            }
            set
            {
                _requiresAgeVerification = value;
            }
        }

        /// <summary>
        /// Pumps a nested dispatcher frame until a Render-priority callback has run, so work
        /// already queued ahead of it (layout and rendering included) is processed before
        /// returning. A long-running method on the UI thread can call this to show intermediate UI
        /// changes. The caller stays blocked until then, and other queued dispatcher work may run
        /// re-entrantly inside this call.
        /// </summary>
        protected void AllowUIToUpdate()
        {
            DispatcherFrame frame = new DispatcherFrame();

            // Clearing Continue is the only thing that makes PushFrame return, and Render priority
            // places this callback behind pending higher-priority work.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new System.Windows.Threading.DispatcherOperationCallback(delegate(object parameter)
            {
                frame.Continue = false;
                return null;
            }), null);

            // Blocks here, processing the dispatcher queue, until the callback above sets Continue
            // to false.
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// For example, a title of "Store" becomes "Store - Avenue".
        /// </summary>
        public void SetPageTitle(string title)
        {
            this.Title = string.Format("{0} - Avenue", title);
        }

        /// <summary>
        /// Null when the running Application is not of type App, because the as-cast yields null
        /// instead of throwing.
        /// </summary>
        public App CurrentApp
        {
            get
            {
                return Application.Current as App;
            }
        }

        /// <summary>
        /// The popup is modal and owned by the window hosting this page, so this returns only after
        /// the user closes it.
        /// </summary>
        public void ShowMessageDialog(string title, string msg)
        {
            PopupMessage msgBox = new PopupMessage(title, msg, Window.GetWindow(this));
            msgBox.ShowDialog();            
        }

        /// <summary>
        /// Returns the ShowDialog result of the confirm popup, which callers test for true; which
        /// value comes back depends on how PopupConfirm sets its DialogResult.
        /// </summary>
        public bool? ShowMessageConfirmDialog(string title, string msg)
        {
            PopupConfirm msgBox = new PopupConfirm(title, msg, Window.GetWindow(this));
            return msgBox.ShowDialog();
        }

        public void RunApplication(ClientDownload program)
        {
            // Only AppNotFound gets user feedback; Success and every other error code fall through
            // without any message.
            ApplicationRunError err = ClientUtils.RunApp(program);
            switch (err)
            {
                case ApplicationRunError.Success:                    
                    break;

                case ApplicationRunError.AppNotFound:
                    App_UnavailableForm frmNotAvailable = new App_UnavailableForm(program);
                    // SizeToContent lets the popup fit the unavailable-app form instead of using a
                    // fixed size.
                    PopupFrame popUp = new PopupFrame("Application Unavailable", frmNotAvailable, Window.GetWindow(this)) { SizeToContent = SizeToContent.WidthAndHeight };
                    popUp.ShowDialog();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called whenever the value of any Property of this class is changed.
        /// </summary>
        /// <param name="propertyName">The name of the property that was changed.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null reference.
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public string WizardDisplayName
        {
            get
            {
                return _wizardDisplayName;
            }
            set
            {
                _wizardDisplayName = value;
            }
        }

        /// <summary>
        /// Wizard hooks are empty by default, so pages not used in a wizard need no overrides.
        /// </summary>
        public virtual void GotWizardFocus()
        {

        }
        public virtual void LostWizardFocus()
        {

        }
        /// <summary>
        /// Default is valid; override to return false when the page's input is incomplete.
        /// </summary>
        public virtual bool WizardPageValid()
        {
            return true;
        }    
    }
}

/*
 * Displays a loading panel with a message text and a spinner, driven through the ILoaderControl
 * methods. Show and Hide toggle the whole control, while ShowSpinner and the two-argument Show set
 * the spinner's own visibility. The other Show overloads leave the spinner as last set, so a
 * spinner hidden earlier stays hidden.
 */
namespace Belrezo.AvenueClient.Controls.Spinners
{
    using System.Windows;
    using System.Windows.Controls;
    using Belrezo.AvenueClient.Base;

    /// <summary>
    /// Interaction logic for LoaderLogo.xaml
    /// </summary>
    public partial class LoaderLogo : UserControl, ILoaderControl
    {
        

        #region Constructor

        public LoaderLogo()
        {            
                InitializeComponent();            
        }

        #endregion
        #region PUBLIC PROPERTIES

        /// <summary>
        /// Reads and writes the message text directly; this is the same text the Show overloads
        /// set.
        /// </summary>
        public string SpinnerText
        {
            get
            {
                return tbMessage.Text;
            }
            set
            {
                tbMessage.Text = value;
            }
        }
        #endregion


        #region ILoaderControl Members

        /// <summary>
        /// Shows or hides the spinner without playing with the visibility of the containing control
        /// </summary>
        /// <param name="bShowSpinner"></param>
        public void ShowSpinner(bool bShowSpinner)
        {
                spinner.Visibility = bShowSpinner ? Visibility.Visible : Visibility.Collapsed;         
        }

        public void Show()
        {            
                Visibility = Visibility.Visible;            
        }

        public void Show(string messageText)
        {
                tbMessage.Text = messageText;
                Visibility = Visibility.Visible;            
        }

        public void Show(string messageText, bool bShowSpinner)
        {
                tbMessage.Text = messageText;
                Visibility = Visibility.Visible;
                spinner.Visibility = bShowSpinner ? Visibility.Visible : Visibility.Collapsed;            
        }

        public void Hide()
        {            
                // Collapses the control without resetting the text or the spinner, so a later
                // Show() displays the previous message again.
                Visibility = Visibility.Collapsed;            
        }

        #endregion
    }
}

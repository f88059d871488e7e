/*
 * A loading indicator whose message text block and spinner element are defined in XAML. The
 * ILoaderControl methods toggle the visibility of the whole control and of the spinner separately.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Belrezo.AvenueClient.Controls.Spinners
{
    public partial class LoaderDotCircle : UserControl, ILoaderControl
    {
        /// <summary>
        /// Reads and writes the same text block that the Show overloads set.
        /// </summary>
        public string SpinnerText
        {
            get { return tbMessage.Text; }
            set { tbMessage.Text = value; }
        }

        public System.Windows.Media.Brush SpinnerTextBrush
        {
            get { return tbMessage.Foreground; }
            set { tbMessage.Foreground = value; }
        }

        public LoaderDotCircle()
        {
            InitializeComponent();
        }


        #region -> ILoaderControl Members

        /// <summary>
        /// Collapsed rather than hidden, so the spinner takes no layout space when off.
        /// </summary>
        public void ShowSpinner(bool bShowSpinner)
        {
            spinner.Visibility = bShowSpinner ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Leaves the message and the spinner's visibility as they were last set.
        /// </summary>
        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Show(string messageText)
        {
            tbMessage.Text = messageText;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets the message, the control's visibility and the spinner's visibility in one call.
        /// </summary>
        public void Show(string messageText, bool bShowSpinner)
        {
            tbMessage.Text = messageText;
            Visibility = Visibility.Visible;
            spinner.Visibility = bShowSpinner ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Collapses the whole control; the spinner's own visibility stays as it was, so a later
        /// Show() brings it back in that state.
        /// </summary>
        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }

        #endregion
    }
}

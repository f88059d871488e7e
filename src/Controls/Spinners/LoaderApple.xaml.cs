/*
 * Shows and hides a loading overlay by setting its message text and spinner visibility directly on
 * its named elements. The Show overloads make the control visible and may replace the text. Only
 * ShowSpinner and the two-argument Show change the spinner. Hide collapses the whole control, so
 * it takes no layout space.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Spinners
{
	public partial class SpinnerAppleLoader : UserControl, ILoaderControl
	{
		public string SpinnerText
		{
			get { return tbMessage.Text; }
            set { tbMessage.Text = value; }
		}

		public SpinnerAppleLoader()
		{
			InitializeComponent();
		}
		

        public void ShowSpinner( bool bShowSpinner )
        {
            spinner.Visibility = bShowSpinner ? Visibility.Visible : Visibility.Collapsed;
        }
        
        public void Show()
        {
            this.Visibility = Visibility.Visible;
        }

        public void Show( string messageText )
        {
            tbMessage.Text = messageText;
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Unlike the other Show overloads, this one also sets the spinner's visibility; the others
        /// leave it as it was last set.
        /// </summary>
        public void Show( string messageText, bool bShowSpinner )
        {
            tbMessage.Text = messageText;
            this.Visibility = Visibility.Visible;
            spinner.Visibility = bShowSpinner ? Visibility.Visible : Visibility.Collapsed;
        }

        public void Hide()
        {
            this.Visibility = Visibility.Collapsed;
        }

	}
}

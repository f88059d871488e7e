/*
 * Notification tooltip control exposing its title and body text as properties, with a close button
 * that hides it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Belrezo.AvenueClient.Base;


namespace Belrezo.AvenueClient.Controls.Utils
{
	public partial class Tooltip_Main : AVUserControlBase
	{
		public Tooltip_Main()
		{
			// Required to initialize variables
			InitializeComponent();
		}
		
		private void closeButton_Click(object sender, RoutedEventArgs e)
		{
			// Zeroes opacity as well as collapsing, so code that shows it again must restore both.
			Opacity = 0.00;
			Visibility = Visibility.Collapsed;			
		}

		/// <summary>
		/// Passes straight through to tbTitle.Text; nothing is stored here.
		/// </summary>
		public string NotifyTitle
		{
			get
			{
				return tbTitle.Text;
			}
			
			set
			{
				tbTitle.Text = value;
			}
		}
	
	
		/// <summary>
		/// Same pass-through, over tbDescription.Text.
		/// </summary>
		public string NotifyText
		{
			get
			{
				return tbDescription.Text;
			}
			
			set
			{
				tbDescription.Text = value;
			}
		}

	}
}

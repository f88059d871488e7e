/*
 * Wraps a spinner control from XAML, exposing its caption text and that caption's visibility as
 * read-write properties that pass straight through to tbSpinnerText, and the RadProgressBar itself
 * read-only so callers can drive its progress directly.
 */
namespace Belrezo.AvenueClient.Controls.Utils
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;

	/// <summary>
	/// Interaction logic for SpinnerProgress.xaml
	/// </summary>
	public partial class SpinnerProgress : UserControl
	{
		public SpinnerProgress()
		{
			InitializeComponent();
		}

		#region Properties

		public string SpinnerText
		{
			get
			{
				return tbSpinnerText.Text;
			}
			set
			{
				tbSpinnerText.Text = value;
			}
		}

		public Visibility SpinnerTextVisibility
		{
			get { return tbSpinnerText.Visibility; }
			set { tbSpinnerText.Visibility = value; }
		}

		public Telerik.Windows.Controls.RadProgressBar ProgressBar
		{
			get
			{
				return pbProgress;
			}
		}
		#endregion
	}
}

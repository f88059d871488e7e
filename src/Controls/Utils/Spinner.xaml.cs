/*
 * Control that shows itself and starts its sbSpinnerRes storyboard on BeginAnimation, and hides
 * itself and stops the storyboard on EndAnimation.
 */
using System.Windows;
using System.Windows.Media.Animation;
using Belrezo.AvenueClient.Base;

namespace Belrezo.AvenueClient.Controls.Utils
{
	/// <summary>
	/// Interaction logic for Spinner.xaml
	/// </summary>
	public partial class Spinner : AVUserControlBase
	{
		#region Constructor

		public Spinner()
		{
			InitializeComponent();
		}

		#endregion

		#region Methods

		public void BeginAnimation()
		{
			this.Visibility = Visibility.Visible;
			(spinningProgress.Resources["sbSpinnerRes"] as Storyboard).Begin();
		}

		public void EndAnimation()
		{
			// Hidden rather than Collapsed, so the control keeps its layout space while invisible.
			this.Visibility = Visibility.Hidden;
			(spinningProgress.Resources["sbSpinnerRes"] as Storyboard).Stop();
		}

		#endregion Methods
	}
}

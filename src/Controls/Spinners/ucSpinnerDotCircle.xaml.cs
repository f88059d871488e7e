using System.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Spinners
{
    /// <summary>
    /// Interaction logic for ucSpinnerDotCircle.xaml
    /// </summary>
    public partial class ucSpinnerDotCircle : UserControl
    {
        /// <summary>
        /// The animation is started by the markup when the control is loaded.
        /// </summary>
        public ucSpinnerDotCircle()
        {
            InitializeComponent();
        }
    }
}

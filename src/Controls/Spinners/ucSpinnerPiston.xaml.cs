using System.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Spinners
{
    /// <summary>
    /// Interaction logic for ucSpinnerPiston.xaml
    /// </summary>
    public partial class ucSpinnerPiston : UserControl
    {
        /// <summary>
        /// The animation is started by the markup when the control is loaded.
        /// </summary>
        public ucSpinnerPiston()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Spinners
{
    /// <summary>
    /// Interaction logic for ucSpinnerPiston.xaml
    /// </summary>
    public partial class ucSpinnerPiston : UserControl
    {
        /// <summary>
        /// Only loads the markup; the canvas starts empty.
        /// </summary>
        public ucSpinnerPiston()
        {
            InitializeComponent();
        }
    }
}

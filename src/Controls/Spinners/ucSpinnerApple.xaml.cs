using System.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Spinners
{
    /// <summary>
    /// Interaction logic for ucSpinnerApple.xaml
    /// </summary>
    public partial class ucSpinnerApple : UserControl
    {
        /// <summary>
        /// Only loads the markup; the canvas starts empty.
        /// </summary>
        public ucSpinnerApple()
        {
            InitializeComponent();
        }
    }
}

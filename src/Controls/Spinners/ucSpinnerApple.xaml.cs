using System.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Spinners
{
    /// <summary>
    /// Interaction logic for ucSpinnerApple.xaml
    /// </summary>
    public partial class ucSpinnerApple : UserControl
    {
        /// <summary>
        /// The animation is started by the markup when the control is loaded.
        /// </summary>
        public ucSpinnerApple()
        {
            InitializeComponent();
        }
    }
}

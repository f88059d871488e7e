/*
 * Code-behind for a spinner user control, whose constructor only loads the control's XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Belrezo.AvenueClient.Controls.Spinners
{
    /// <summary>
    /// Interaction logic for ucSpinnerSwirl.xaml
    /// </summary>
    public partial class ucSpinnerSwirl : UserControl
    {
        public ucSpinnerSwirl()
        {
            InitializeComponent();
        }
    }
}

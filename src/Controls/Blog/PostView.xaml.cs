/*
 * Code-behind for the PostView user control, whose constructor only loads the control's
 * XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

using Belrezo.AvenueClient.AppServices;

namespace Belrezo.AvenueClient.Controls.Blog
{
    /// <summary>
    /// Interaction logic for PostView.xaml
    /// </summary>
    public partial class PostView : UserControl
    {
        public PostView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Builds a marketplace tooltip control from its XAML markup in the constructor, with no logic of
 * its own beyond the base user control it derives from.
 */
using System.Windows;
using System.Windows.Controls;

using Belrezo.AvenueClient.Base;

using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// Interaction logic for ProductView_ToolTip.xaml
    /// </summary>
    public partial class ProductView_ToolTip : AVUserControlBase
    {
        public ProductView_ToolTip()
        {
            InitializeComponent();
        }

        private void AVUserControlBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}

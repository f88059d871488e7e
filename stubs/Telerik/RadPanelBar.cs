// Stand-in for Telerik's RadPanelBar (third-party WPF control, not served by any registry): a
// TreeView whose item containers are RadPanelBarItems.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A vertical menu of expandable items (WPF's TreeView under the Telerik name).
    /// </summary>
    public class RadPanelBar : System.Windows.Controls.TreeView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadPanelBarItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadPanelBarItem;
        }
    }
}

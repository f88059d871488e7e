// Stand-in for Telerik's RadPanelBarItem (third-party WPF control, not served by any registry): the
// client only positions notifications against one (a FrameworkElement), so it is a TreeViewItem.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// An item of a RadPanelBar: a header with optional child items.
    /// </summary>
    public class RadPanelBarItem : TreeViewItem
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

/*
 * Subclasses of ListBox, ListBoxItem and VirtualizingStackPanel whose GetLayoutClip returns null,
 * so their content is not clipped to the layout slot and can draw outside their bounds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Belrezo.AvenueClient.Controls.Utils
{
    public class UCListBox : ListBox
    {
        protected override System.Windows.Media.Geometry GetLayoutClip(System.Windows.Size layoutSlotSize)
        {
            return null;
        }

        /// <summary>
        /// Makes the list generate UCListBoxItem containers, so each item is unclipped as well.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new UCListBoxItem();
        }
    }

    public class UCListBoxItem : ListBoxItem
    {
        protected override System.Windows.Media.Geometry GetLayoutClip(System.Windows.Size layoutSlotSize)
        {
            return null;
        }
    }

    public class UCStackPanel : VirtualizingStackPanel
    {
        protected override System.Windows.Media.Geometry GetLayoutClip(System.Windows.Size layoutSlotSize)
        {
            return null;
        }
    }
}

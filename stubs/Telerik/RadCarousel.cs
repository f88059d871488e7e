// Stand-in for Telerik's RadCarousel (third-party WPF control, not served by any registry): only
// the members the client uses. It is a ListBox laid out as one horizontal, scrolling row.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A horizontal row of items with one selected item. SelectionChanged is raised with
    /// SelectionChangeEventArgs, after the ListBox's own selection change.
    /// </summary>
    public class RadCarousel : ListBox
    {
        /// <summary>The carousel's selection change (separate from Selector.SelectionChanged).</summary>
        public static new readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangeEventHandler), typeof(RadCarousel));

        private static readonly ItemsPanelTemplate RowPanelTemplate = CreateRowPanelTemplate();

        public RadCarousel()
        {
            ItemsPanel = RowPanelTemplate;
            SelectionMode = SelectionMode.Single;
            ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Auto);
            ScrollViewer.SetVerticalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
        }

        public new event SelectionChangeEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>Reflection options; kept, not drawn.</summary>
        public ReflectionSettings ReflectionSettings { get; } = new ReflectionSettings();

        /// <summary>The item the carousel is centred on: the current item of its Items view.</summary>
        public object CurrentItem
        {
            get { return Items.CurrentItem; }
            set { Items.MoveCurrentTo(value); }
        }

        /// <summary>Scrolls the given data item into view.</summary>
        public void BringDataItemIntoView(object dataItem)
        {
            if (dataItem != null)
            {
                ScrollIntoView(dataItem);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            RaiseEvent(new SelectionChangeEventArgs(SelectionChangedEvent, this, e.RemovedItems, e.AddedItems));
        }

        private static ItemsPanelTemplate CreateRowPanelTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(VirtualizingStackPanel));
            panel.SetValue(VirtualizingStackPanel.OrientationProperty, Orientation.Horizontal);
            var template = new ItemsPanelTemplate(panel);
            template.Seal();
            return template;
        }
    }
}

// Stand-in for Telerik's SelectionChangeEventArgs and its handler delegate (third-party WPF library,
// not served by any registry): only the members the client uses.
using System.Collections;
using System.Windows;
using Telerik.Windows;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Handler of RadCarousel.SelectionChanged.
    /// </summary>
    public delegate void SelectionChangeEventHandler(object sender, SelectionChangeEventArgs e);

    /// <summary>
    /// Data for RadCarousel.SelectionChanged: the items that left and joined the selection.
    /// </summary>
    public class SelectionChangeEventArgs : RadRoutedEventArgs
    {
        public SelectionChangeEventArgs(RoutedEvent routedEvent, object source, IList removedItems, IList addedItems)
            : base(routedEvent, source)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }

        public IList RemovedItems { get; }

        protected override void InvokeEventHandler(System.Delegate genericHandler, object genericTarget)
        {
            ((SelectionChangeEventHandler)genericHandler)(genericTarget, this);
        }
    }
}

// Stand-in for Telerik's DragDropOptions (third-party WPF library, not served by any registry):
// only the members the client uses, plus Source.
using System.Windows;

namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// State of one drag-and-drop operation, shared by all of its events.
    /// </summary>
    public class DragDropOptions
    {
        /// <summary>The element the drag handlers were registered on.</summary>
        public FrameworkElement Source { get; internal set; }

        /// <summary>The drop target under the pointer, or null.</summary>
        public FrameworkElement Destination { get; internal set; }

        /// <summary>The dragged data; set by the drag source's DragQuery handler.</summary>
        public object Payload { get; set; }

        /// <summary>What is shown next to the pointer while dragging; set by handlers.</summary>
        public object DragCue { get; set; }

        public DragStatus Status { get; internal set; }
    }
}

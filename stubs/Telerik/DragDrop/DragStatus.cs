// Stand-in for Telerik's DragStatus (third-party WPF library, not served by any registry): the
// stages the stand-in RadDragAndDropManager reports.

namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// Stage of a drag-and-drop operation, read from DragDropOptions.Status.
    /// </summary>
    public enum DragStatus
    {
        /// <summary>The drag source is asked whether the drag may start.</summary>
        DragQuery,

        /// <summary>The drag has started (raised once, to the drag source).</summary>
        DragInProgress,

        /// <summary>A drop target is asked whether it accepts the payload.</summary>
        DropDestinationQuery,

        /// <summary>The pointer is over a drop target that accepted the payload.</summary>
        DropPossible,

        /// <summary>The pointer is over a drop target that refused the payload, or left an
        /// accepting one.</summary>
        DropImpossible,

        /// <summary>The payload was dropped on an accepting drop target.</summary>
        DropComplete
    }
}

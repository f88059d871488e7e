// Stand-in for Telerik's DragDropEventArgs (third-party WPF library, not served by any registry):
// only the members the client uses.
using System;
using System.Windows;
using Telerik.Windows;

namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// Tells a drag source or drop target how the operation is going (Options.Status).
    /// </summary>
    public class DragDropEventArgs : RadRoutedEventArgs
    {
        public DragDropEventArgs(RoutedEvent routedEvent, object source, DragDropOptions options)
            : base(routedEvent, source)
        {
            Options = options;
        }

        public DragDropOptions Options { get; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((EventHandler<DragDropEventArgs>)genericHandler)(genericTarget, this);
        }
    }
}

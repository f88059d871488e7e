// Stand-in for Telerik's DragDropQueryEventArgs (third-party WPF library, not served by any
// registry): only the members the client uses.
using System;
using System.Windows;
using Telerik.Windows;

namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// Asks a drag source whether a drag may start, or a drop target whether it accepts the
    /// payload. The answer is QueryResult == true.
    /// </summary>
    public class DragDropQueryEventArgs : RadRoutedEventArgs
    {
        public DragDropQueryEventArgs(RoutedEvent routedEvent, object source, DragDropOptions options)
            : base(routedEvent, source)
        {
            Options = options;
        }

        public DragDropOptions Options { get; }

        public bool? QueryResult { get; set; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((EventHandler<DragDropQueryEventArgs>)genericHandler)(genericTarget, this);
        }
    }
}

// Stand-in for Telerik's RadRoutedEventArgs (third-party WPF library, not served by any registry):
// the base of the stand-in's routed event arguments.
using System.Windows;

namespace Telerik.Windows
{
    /// <summary>
    /// Routed event data raised by the Telerik stand-in controls.
    /// </summary>
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}

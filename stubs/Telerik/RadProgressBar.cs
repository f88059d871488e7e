// Stand-in for Telerik's RadProgressBar (third-party WPF control, not served by any registry): the
// client uses only what WPF's ProgressBar already has.
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A progress bar (WPF's ProgressBar under the Telerik name).
    /// </summary>
    public class RadProgressBar : ProgressBar
    {
    }
}

// Stand-in for Telerik's RadSlider (third-party WPF control, not served by any registry): the
// client uses only what WPF's Slider already has (Minimum, Maximum, Value, ValueChanged).
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A slider (WPF's Slider under the Telerik name).
    /// </summary>
    public class RadSlider : Slider
    {
    }
}

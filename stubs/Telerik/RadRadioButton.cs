// Stand-in for Telerik's RadRadioButton (third-party WPF control, not served by any registry): the
// client uses only what WPF's RadioButton already has (GroupName, IsChecked, Click).
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A radio button (WPF's RadioButton under the Telerik name).
    /// </summary>
    public class RadRadioButton : RadioButton
    {
    }
}

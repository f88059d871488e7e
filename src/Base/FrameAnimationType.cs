#region Using Area(s)
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Belrezo.AvenueClient.Controls.Utils;
using Belrezo.Common;
#endregion


namespace Belrezo.AvenueClient.Base
{
    /// <summary>
    /// Fade is 0 and therefore the default value.
    /// </summary>
    public enum FrameAnimationType
    {
        // Animate or slide potential frame visual transitions
        Fade,
        Slide
    }
}

/*
 * Whether an image loads as a preview or at full resolution.
 */
#region Using Area(s)
#endregion

namespace Belrezo.AvenueClient.Controls.Utils.ImageLoader
{
    public enum DisplayOptions
    {
        Preview,
        FullResolution
    }
}

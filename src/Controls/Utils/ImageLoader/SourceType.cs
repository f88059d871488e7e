/*
 * Where an image comes from: the local disk or an external resource.
 */
#region Using Area(s)
using Belrezo.Common;
#endregion

namespace Belrezo.AvenueClient.Controls.Utils.ImageLoader
{
    public enum SourceType
    {
        LocalDisk,
        ExternalResource,
    }
}

/*
 * Loader that turns a source string into a stream of image data.
 */
#region Using Area(s)
using System.IO;
#endregion

namespace Belrezo.AvenueClient.Controls.Utils.ImageLoader.ImageLoaders
{
    interface ILoader
    {
        Stream Load(string source);
    }
}

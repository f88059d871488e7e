/*
 * Downloads an image from a URL with WebClient and returns the bytes as a MemoryStream, or null
 * when nothing was received.
 */
using System.IO;
using System.Linq;

namespace Belrezo.AvenueClient.Controls.Utils.ImageLoader.ImageLoaders
{
	// Abstracts accessing an external image source.
    internal class ExternalLoader : ILoader
    {
        public Stream Load(string source)
        {
			var request = new System.Net.WebClient();
            // A blocking call; download errors are not caught here and reach the caller.
            byte[] requestedPicture = request.DownloadData(source);

			if (null == requestedPicture || requestedPicture.Count() == 0)
				return null;

			var memStream = new MemoryStream(requestedPicture);
			return memStream;
        }
    }
}

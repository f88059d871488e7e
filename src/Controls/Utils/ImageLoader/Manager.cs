#region Using Area(s)
using System.Collections.Generic;
using System.Windows.Media.Imaging;
#endregion

namespace Belrezo.AvenueClient.Controls.Utils.ImageLoader
{
    /// <summary>
    /// Single, process-wide holder of the images loaded for the product lists, keyed by source.
    /// Clear drops them all, so a new result set does not keep the previous one's pictures.
    /// </summary>
    public class Manager
    {
        private static readonly Manager _instance = new Manager();

        private readonly Dictionary<string, BitmapImage> _images = new Dictionary<string, BitmapImage>();

        private Manager()
        {
        }

        public static Manager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Forgets every image held. Safe to call from any thread.
        /// </summary>
        public void Clear()
        {
            lock (_images)
            {
                _images.Clear();
            }
        }
    }
}

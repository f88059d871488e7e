// Stand-in for Belrezo.Util.Helpers.ScreenInfo (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// Bounds of a display in device pixels.
    /// </summary>
    public class ScreenInfo
    {
        private ScreenInfo(Rectangle deviceBounds)
        {
            DeviceBounds = deviceBounds;
        }

        /// <summary>
        /// The primary display, or null when no display can be read.
        /// </summary>
        public static ScreenInfo Primary
        {
            get
            {
                try
                {
                    Screen screen = Screen.PrimaryScreen;
                    if (screen == null)
                    {
                        return null;
                    }
                    return new ScreenInfo(screen.Bounds);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>Position and size of the display in device pixels.</summary>
        public Rectangle DeviceBounds { get; private set; }
    }
}

/*
 * Flag-marked choice of which apps the quick links list: recently used or recently downloaded.
 */
using System;
using System.Runtime.CompilerServices;

namespace Belrezo.AvenueClient.Controls.Apps
{
    [Flags]
    public enum QuickLinksMode
    {
        RecentlyUsed = 0,
        RecentlyDownloaded = 1
    }
}

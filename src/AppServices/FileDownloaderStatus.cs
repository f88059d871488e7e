/*
 * Result codes a file download reports when it ends; values are fixed, with -1 for an unknown
 * error.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using Belrezo.Common;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.Controls.Utils;
using Belrezo.AvenueClient.EventHandlers;
using System.Windows.Controls;

namespace Belrezo.AvenueClient.AppServices
{
    public enum FileDownloaderStatus
    {
        SUCCESS = 0,
        REQUEST_CANCELDOWNLOAD = 1,
        ERROR_DOWNLOADREQUESTFAILED = 2,
        ERROR_CONTENTDOWNLOADFAILED = 3,
        ERROR_UNKNOWN = -1,
    }
}

/*
 * A view that exposes its spinner progress control to callers.
 */
using Belrezo.AvenueClient.Controls.Utils;

namespace Belrezo.AvenueClient.Base
{
    interface IAppView
    {
        SpinnerProgress GetProgressBar();
    }
}

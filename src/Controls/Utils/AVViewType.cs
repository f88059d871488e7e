/*
 * Layouts for showing apps: icon, list or cover flow, numbered from 1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Belrezo.AvenueClient.Controls.Utils
{
    public enum AVViewType
    {
        Icon = 1,
        List = 2,
        CoverFlow = 3
    }
}

// Stand-in for Telerik's PageIndexChangedEventArgs (third-party WPF library, not served by any
// registry): only the members the client uses.
using System;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Data for RadDataPager.PageIndexChanged.
    /// </summary>
    public class PageIndexChangedEventArgs : EventArgs
    {
        public PageIndexChangedEventArgs(int oldPageIndex, int newPageIndex)
        {
            OldPageIndex = oldPageIndex;
            NewPageIndex = newPageIndex;
        }

        public int OldPageIndex { get; }

        public int NewPageIndex { get; }
    }
}

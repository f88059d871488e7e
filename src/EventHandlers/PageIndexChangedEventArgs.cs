/*
 * Carries the new and the previous page index of a page change as routed event data; both are
 * stored as passed, unchecked.
 */
using System.Windows;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class PageIndexChangedEventArgs : RoutedEventArgs
    {
        public int NewPageIndex { get; set; }
        public int PreviousPageIndex { get; set; }

        public PageIndexChangedEventArgs(int newPageIndex, int previousPageIndex)
        {
            NewPageIndex = newPageIndex;
            PreviousPageIndex = previousPageIndex;
        }
    }
}

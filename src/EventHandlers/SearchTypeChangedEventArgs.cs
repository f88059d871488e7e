/*
 * Event arguments that carry a search type string, set at construction and replaceable through the
 * setter.
 */
using System;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class SearchTypeChangedEventArgs : EventArgs
    {
        private string _searchType;
        public string SearchType
        {
            get { return _searchType; }
            set { _searchType = value; }
        }

        public SearchTypeChangedEventArgs(string searchType)
        {
            _searchType = searchType;
        }
    }
}

/*
 * Passes search text and a search type to event handlers. The parameterless constructor leaves
 * both null, so the values must then be filled in through the public setters.
 */
using System;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class SearchPerformedEventArgs : EventArgs
    {
        private string _searchText;
        private string _searchType;

        public string SearchText
        {
            get { return _searchText; }
            set { _searchText = value; }
        }

        public string SearchType
        {
            get { return _searchType; }
            set { _searchType = value; }
        }

        public SearchPerformedEventArgs()
        {

        }

        public SearchPerformedEventArgs(string searchText, string searchType)
        {
            _searchText = searchText;
            _searchType = searchType;
        }
    }
}

// Stand-in for Belrezo.Common.Search.ClientDownloadParameter (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;
using Belrezo.Common.Objects;

namespace Belrezo.Common.Search
{
    /// <summary>
    /// Filter, sort and paging for the local app lists. PageNumber counts from 0.
    /// </summary>
    [Serializable]
    public class ClientDownloadParameter
    {
        public ClientDownloadParameter()
        {
            FilterProducts = new List<ulong>();
            FilterAppState = new List<ApplicationState>();
        }

        public string FilterName { get; set; }
        public List<ulong> FilterProducts { get; set; }
        public List<ApplicationState> FilterAppState { get; set; }
        public Guid? FilterFolder { get; set; }
        public ClientDownloadSort? Sort { get; set; }
        public int PageNumber { get; set; }
        public int RecordsPerPage { get; set; }

        /// <summary>
        /// The number of records before the requested page.
        /// </summary>
        public int SkipRecords
        {
            get { return Math.Max(0, PageNumber) * Math.Max(0, RecordsPerPage); }
        }

        /// <summary>
        /// The text shown for a sort order in the sort box.
        /// </summary>
        public static string GetSortName(ClientDownloadSort sort)
        {
            switch (sort)
            {
                case ClientDownloadSort.ProductName:
                    return "Name";
                case ClientDownloadSort.Category:
                    return "Category";
                case ClientDownloadSort.LastPurchased:
                    return "Last Purchased";
                case ClientDownloadSort.LastLaunched:
                    return "Last Launched";
                case ClientDownloadSort.DateLastUsed:
                    return "Last Used";
                case ClientDownloadSort.DateInstalled:
                    return "Date Installed";
                case ClientDownloadSort.AddedToFolder:
                    return "Date Added";
                default:
                    return sort.ToString();
            }
        }
    }
}

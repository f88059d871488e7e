// Stand-in for Belrezo.Common.Search.DownloadedAppParameter (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Search
{
    [Serializable]
    public class DownloadedAppParameter
    {
        public string FilterName { get; set; }
        public int PageNumber { get; set; }
        public int RecordsPerPage { get; set; }
    }
}

// Stand-in for Belrezo.Common.Search.LicenseKeyParameter (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Search
{
    [Serializable]
    public class LicenseKeyParameter
    {
        public string FilterName { get; set; }
        public int PageNumber { get; set; }
        public int RecordsPerPage { get; set; }
    }
}

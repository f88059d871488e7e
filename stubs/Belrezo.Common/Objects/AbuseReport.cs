// Stand-in for Belrezo.Common.Objects.AbuseReport (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class AbuseReport
    {
        public ulong ProductReviewId { get; set; }
        public string ReportText { get; set; }
        public DateTime DateCreated { get; set; }
    }
}

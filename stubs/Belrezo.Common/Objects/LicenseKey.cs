// Stand-in for Belrezo.Common.Objects.LicenseKey (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class LicenseKey
    {
        public Guid LicenseKeyId { get; set; }
        public ulong ProductId { get; set; }
        public string ProductKey { get; set; }
        public DateTime? DateAssigned { get; set; }
    }
}

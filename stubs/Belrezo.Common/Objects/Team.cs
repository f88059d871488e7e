// Stand-in for Belrezo.Common.Objects.Team (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class Team
    {
        public int TeamId { get; set; }
        public string OwnerFullName { get; set; }
    }
}

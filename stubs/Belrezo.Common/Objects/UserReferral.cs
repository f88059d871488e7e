// Stand-in for Belrezo.Common.Objects.UserReferral (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// An invitation sent by the user; the client builds one per invited contact and passes the
    /// list on to the server.
    /// </summary>
    [Serializable]
    public class UserReferral
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}

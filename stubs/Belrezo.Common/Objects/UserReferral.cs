// Stand-in for Belrezo.Common.Objects.UserReferral (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// An invitation sent by the user; the client only passes lists of these on to the server.
    /// </summary>
    [Serializable]
    public class UserReferral
    {
    }
}

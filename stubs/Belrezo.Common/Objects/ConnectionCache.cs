// Stand-in for Belrezo.Common.Objects.ConnectionCache (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// A remembered login.
    /// </summary>
    [Serializable]
    public class ConnectionCache
    {
        public string Email { get; set; }
        public string Alias { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
    }
}

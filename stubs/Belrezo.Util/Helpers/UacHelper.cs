// Stand-in for Belrezo.Util.Helpers.UacHelper (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Security.Principal;

namespace Belrezo.Util.Helpers
{
    public static class UacHelper
    {
        /// <summary>
        /// True when the process runs with administrator rights (an elevated token under UAC).
        /// </summary>
        public static bool IsProcessElevated
        {
            get
            {
                try
                {
                    using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                    {
                        WindowsPrincipal principal = new WindowsPrincipal(identity);
                        return principal.IsInRole(WindowsBuiltInRole.Administrator);
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}

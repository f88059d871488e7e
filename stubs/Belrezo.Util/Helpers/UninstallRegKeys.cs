// Stand-in for Belrezo.Util.Helpers.UninstallRegKeys (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// The install folder and uninstall command of one entry under the Windows "Uninstall"
    /// registry keys. Two entries with the same values (case ignored) are equal.
    /// </summary>
    public class UninstallRegKeys
    {
        public UninstallRegKeys(string installLocation, string uninstallString)
        {
            InstallLocation = installLocation;
            UninstallString = uninstallString;
        }

        public string InstallLocation { get; private set; }

        public string UninstallString { get; private set; }

        public override bool Equals(object obj)
        {
            UninstallRegKeys other = obj as UninstallRegKeys;
            return other != null
                && string.Equals(InstallLocation, other.InstallLocation, StringComparison.OrdinalIgnoreCase)
                && string.Equals(UninstallString, other.UninstallString, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            int h1 = (InstallLocation == null) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(InstallLocation);
            int h2 = (UninstallString == null) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(UninstallString);
            return (h1 * 397) ^ h2;
        }
    }
}

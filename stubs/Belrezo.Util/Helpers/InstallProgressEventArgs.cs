// Stand-in for Belrezo.Util.Helpers.InstallProgressEventArgs (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// Progress of the preparation of an install.
    /// </summary>
    public class InstallProgressEventArgs : EventArgs
    {
        public InstallProgressEventArgs(int percentComplete)
        {
            PercentComplete = percentComplete;
        }

        /// <summary>Percentage done, from 0 to 100.</summary>
        public int PercentComplete { get; private set; }
    }
}

/*
 * Wraps one FileUpdateDownloader for event handlers. Update has no setter, so the downloader stays
 * the one passed in.
 */
using System;

using Belrezo.AvenueClient.AppServices;

namespace Belrezo.AvenueClient.EventHandlers
{
    /// <summary>
    /// Carries the update download that finished.
    /// </summary>
    public class ClientUpdateEventArgs : EventArgs
    {
        private FileUpdateDownloader _update;
        public FileUpdateDownloader Update
        {
            get { return this._update; }
        }

        /// <summary>
        /// The downloader is stored as given, with no null check.
        /// </summary>
        public ClientUpdateEventArgs(FileUpdateDownloader update)
        {
            this._update = update;
        }
    }
}

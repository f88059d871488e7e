/*
 * Hands a ClientDownloadSort choice to sort handlers; the constructor stores it unchecked and the
 * setter can replace it.
 */
using System;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class ClientDownloadSortEventArgs : EventArgs
    {
        private ClientDownloadSort _sort;
        public ClientDownloadSort Sort
        {
            get { return this._sort; }
            set { this._sort = value; }
        }

        public ClientDownloadSortEventArgs(ClientDownloadSort sort)
        {
            this._sort = sort;
        }
    }
}

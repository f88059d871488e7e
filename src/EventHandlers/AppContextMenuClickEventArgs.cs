/*
 * Carries the clicked MenuItem and the ClientDownload it applies to into context-menu click
 * handlers. The constructor sets both, the setters can replace them, and neither is checked for
 * null.
 */
using System;
using System.Windows.Controls;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class AppContextMenuClickEventArgs : EventArgs
    {
        #region Properties

        private MenuItem _menuItem;
        public MenuItem MenuItem
        {
            get { return this._menuItem; }
            set { this._menuItem = value; }
        }

        private ClientDownload _download;
        public ClientDownload Download
        {
            get { return this._download; }
            set { this._download = value; }
        }

        #endregion
        #region Initialization

        public AppContextMenuClickEventArgs(MenuItem menuItem, ClientDownload download)
        {
            this._menuItem = menuItem;
            this._download = download;
        }

        #endregion
    }
}

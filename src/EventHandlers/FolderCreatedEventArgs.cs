/*
 * Event arguments pairing a Folder with a Failed flag; the constructor sets both, and both stay
 * writable through their properties, so one handler can change what later handlers see.
 */
using System;
using System.Windows;

using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class FolderCreatedEventArgs : EventArgs
    {
        private bool _failed;
        private Folder _folder;

        public bool Failed
        {
            get { return _failed; }
            set { _failed = value; }
        }

        public Folder Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }

        public FolderCreatedEventArgs(Folder folder, bool failed)
        {
            _folder = folder;
            _failed = failed;
        }
    }
}

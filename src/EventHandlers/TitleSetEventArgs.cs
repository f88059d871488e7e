/*
 * Event data carrying a title string that the constructor sets and Title can replace later.
 */
using System;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class TitleSetEventArgs : EventArgs
    {
        public TitleSetEventArgs(string title)
        {
            _title = title;
        }

        private string _title;

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
    }
}

/*
 * Carries one text message as event data; the constructor sets it, and it can be changed
 * afterwards through Message.
 */
using System;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class MessageEventArgs : EventArgs
    {
        private string _message;
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public MessageEventArgs(string message)
        {
            _message = message;
        }
    }
}

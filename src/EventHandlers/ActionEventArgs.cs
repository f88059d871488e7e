/*
 * Event data that carries one Action delegate. The delegate is given to the constructor and can be
 * read or replaced through the Action property.
 */
using System;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class ActionEventArgs : EventArgs
    {
        private Action _action;

        public Action Action
        {
            get { return _action; }
            set { _action = value; }
        }

        public ActionEventArgs(Action action)
        {
            _action = action;
        }
    }
}

/*
 * Event data naming one of three tabs (purchase, review or confirm), held in a Tab property that
 * the constructor sets and that stays settable.
 */
using System;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class TabEventArgs: EventArgs
    {
        public enum Tabs
        {
            PurchaseTab,
            ReviewTab,
            ConfirmTab
        }

        private Tabs _tab;
        public Tabs Tab
        {
            get { return _tab; }
            set { _tab = value; }
        }

        public TabEventArgs(Tabs t)
        {
            _tab = t;
        }
    }
}

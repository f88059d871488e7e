/*
 * Carries a FeedLoadException to event handlers; Error is set by the constructor and cannot be
 * changed from outside.
 */
using System;

using Belrezo.AvenueClient.Exceptions;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class FeedLoadExceptionEventArgs : EventArgs
    {
        public FeedLoadExceptionEventArgs(FeedLoadException error)
        {
            Error = error;
        }

        public FeedLoadException Error
        {
            get;
            private set;
        }
    }
}

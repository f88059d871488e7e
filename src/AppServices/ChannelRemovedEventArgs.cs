using System;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Carries the channel that was removed.
    /// </summary>
    public class ChannelRemovedEventArgs : EventArgs
    {
        public ChannelRemovedEventArgs(Channel channel)
        {
            RemovedChannel = channel;
        }

        public Channel RemovedChannel { get; private set; }
    }
}

using System;
using System.Collections.Generic;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Carries a channel that was loaded or synchronised, with the posts that are new to it.
    /// </summary>
    public class ChannelLoadedEventArgs : EventArgs
    {
        public ChannelLoadedEventArgs(Channel channel, List<Post> posts)
        {
            NewChannel = channel;
            NewPosts = posts;
        }

        public Channel NewChannel { get; private set; }
        public List<Post> NewPosts { get; private set; }
    }
}

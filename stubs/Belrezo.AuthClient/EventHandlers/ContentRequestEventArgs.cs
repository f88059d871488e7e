// Stands in for the store client library's content-transfer event arguments.
using System;

namespace Belrezo.AuthClient.EventHandlers
{
    /// <summary>
    /// Raised by <see cref="ContentClientProxy.RequestCancelled"/> after a transfer stops on
    /// request. The program reads no member of it.
    /// </summary>
    public class ContentRequestEventArgs : EventArgs
    {
    }
}

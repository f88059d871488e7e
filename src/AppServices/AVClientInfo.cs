using Belrezo.AuthClient;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;
using System;
using System.Linq;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Base service class that stores common info 
    /// for applications
    /// </summary>
    public class AVClientInfo
    {
        /// <summary>
        /// Proxy used to communicate with Avenue Server
        /// </summary>
        public AuthClientProxy Proxy;

        /// <summary>
        /// Object that contains all posible settings for the client
        /// </summary>
        public ClientSettings ClientSettings;

        /// <summary>
        /// Hardware object customized for the client
        /// </summary>
        public HardwareSettings HardwareSettings;

        /// <summary>
        /// The error msg from the function on failure.
        /// </summary>
        public string OutErrorMsg;

        /// <summary>
        /// The success state of the function
        /// </summary>
        public bool OutSuccess;

        /// <summary>
        /// Set by CancelRequest and cleared when ProductLoader starts a new asynchronous load. A
        /// load that sees it set skips the server call and raises no completion event.
        /// </summary>
        public bool CancellationPending;

        /// <summary>
        /// Cancellation is cooperative. A server call already running is not stopped; only its
        /// completion notification is suppressed.
        /// </summary>
        public void CancelRequest()
        {
            CancellationPending = true;
        }
    }
}

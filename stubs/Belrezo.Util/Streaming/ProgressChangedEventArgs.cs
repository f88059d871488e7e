// Stand-in for Belrezo.Util.Streaming.ProgressChangedEventArgs (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Util.Streaming
{
    /// <summary>
    /// Progress of a stream transfer.
    /// </summary>
    public class ProgressChangedEventArgs : EventArgs
    {
        /// <param name="bytesRead">Bytes moved since the previous event.</param>
        /// <param name="position">Bytes moved so far.</param>
        /// <param name="length">Total bytes of the transfer.</param>
        public ProgressChangedEventArgs(long bytesRead, long position, long length)
        {
            BytesRead = bytesRead;
            Position = position;
            Length = length;
        }

        /// <summary>Bytes moved since the previous event.</summary>
        public long BytesRead { get; private set; }

        /// <summary>Bytes moved so far.</summary>
        public long Position { get; private set; }

        /// <summary>Total bytes of the transfer.</summary>
        public long Length { get; private set; }
    }
}

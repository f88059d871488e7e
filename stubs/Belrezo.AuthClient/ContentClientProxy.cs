// Stands in for the store client library's ContentClientProxy (file transfer from the store's
// content service). Copies the file granted by AuthClientProxy.Products_RequestDownload, or the
// client's update package, from the content folder that contentServiceUri names.
using System;
using System.IO;
using System.Linq;
using Belrezo.AuthClient.EventHandlers;
using Belrezo.AuthClient.Server;
using Belrezo.Util.Streaming;

namespace Belrezo.AuthClient
{
    /// <summary>
    /// One transfer channel. <see cref="ProgressChanged"/> and <see cref="RequestCancelled"/> are
    /// raised on the thread that runs the transfer.
    /// </summary>
    public class ContentClientProxy : IDisposable
    {
        /// <summary>Folder of the content folder that holds the client's update packages.</summary>
        internal const string ClientUpdateFolder = "client-update";

        internal const int ChunkSize = 8192;

        private readonly string _contentFolder;
        private volatile bool _cancelRequested;
        private volatile bool _transferring;
        private bool _disposed;

        /// <param name="contentServiceUri">
        /// The content folder: a local path (absolute, or relative to the application's base
        /// directory) or a file: URI. Null means the content folder named by the store's data file.
        /// </param>
        public ContentClientProxy(string contentServiceUri)
        {
            if (!string.IsNullOrWhiteSpace(contentServiceUri))
            {
                _contentFolder = StoreRegistry.ResolveLocalPath(contentServiceUri, StoreRegistry.DefaultContentFolder);
            }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public event EventHandler<ContentRequestEventArgs> RequestCancelled;

        /// <summary>Session of the signed-in user (AuthClientProxy.SessionToken).</summary>
        public string SessionToken { get; set; }

        /// <summary>Token of the granted file (FileExchangeMetadata.FileExchangeToken).</summary>
        public string FileExchangeToken { get; set; }

        public bool IsTransferringFile
        {
            get { return _transferring; }
        }

        /// <summary>Stops a running transfer at the next chunk; the partial file is kept.</summary>
        public void CancelRequest()
        {
            _cancelRequested = true;
        }

        /// <summary>
        /// Copies the granted file to <paramref name="localPath"/>. With restart false an existing
        /// partial file is resumed. Returns true when complete or cancelled.
        /// </summary>
        public bool Download(string localPath, bool restart, ref string errMsg)
        {
            if (_disposed)
            {
                errMsg = "The content channel has been closed.";
                return false;
            }

            FileGrant grant = StoreRegistry.FindGrant(FileExchangeToken);
            if (grant == null)
            {
                errMsg = "The download was not granted or its grant has expired.";
                return false;
            }

            if (!string.Equals(grant.SessionToken, SessionToken, StringComparison.Ordinal) || !grant.Store.IsSessionAlive(SessionToken))
            {
                errMsg = "The download does not belong to the current session.";
                return false;
            }

            string folder = _contentFolder ?? grant.Store.ContentFolder;
            string source = InsideFolder(folder, grant.FileName);
            if (source == null || !File.Exists(source))
            {
                errMsg = "The file of this download is missing on the content server.";
                return false;
            }

            return Transfer(source, localPath, restart, ref errMsg);
        }

        /// <summary>Copies the newest package in the content folder's client-update folder.</summary>
        public bool DownloadClientUpdate(string localPath, bool overwrite, ref string errMsg)
        {
            if (_disposed)
            {
                errMsg = "The content channel has been closed.";
                return false;
            }

            string folder = Path.Combine(_contentFolder ?? StoreRegistry.ResolveLocalPath(null, StoreRegistry.DefaultContentFolder), ClientUpdateFolder);
            FileInfo package = Directory.Exists(folder)
                ? new DirectoryInfo(folder).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).ThenByDescending(f => f.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault()
                : null;
            if (package == null)
            {
                errMsg = "No client update is available.";
                return false;
            }

            if (!overwrite && File.Exists(localPath))
            {
                errMsg = "The update file already exists.";
                return false;
            }

            return Transfer(package.FullName, localPath, true, ref errMsg);
        }

        private static string InsideFolder(string folder, string fileName)
        {
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            string root = Path.GetFullPath(folder);
            string full = Path.GetFullPath(Path.Combine(root, fileName));
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full : null;
        }

        private bool Transfer(string source, string localPath, bool restart, ref string errMsg)
        {
            if (string.IsNullOrWhiteSpace(localPath))
            {
                errMsg = "No local file was given for the download.";
                return false;
            }

            // A cancel that arrived before the transfer began still stops it at the first chunk.
            _transferring = true;
            try
            {
                string directory = Path.GetDirectoryName(Path.GetFullPath(localPath));
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var output = new FileStream(localPath, restart ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
                {
                    long length = input.Length;

                    // A partial file longer than the source cannot be a prefix of it: start over.
                    long position = output.Length <= length ? output.Length : 0;
                    output.SetLength(position);
                    output.Position = position;
                    input.Position = position;

                    if (position == length)
                    {
                        OnProgressChanged(new ProgressChangedEventArgs(0, position, length));
                        return true;
                    }

                    var buffer = new byte[ChunkSize];
                    while (position < length)
                    {
                        if (_cancelRequested)
                        {
                            output.Flush();
                            OnRequestCancelled(new ContentRequestEventArgs());
                            return true;
                        }

                        int read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, length - position));
                        if (read <= 0)
                        {
                            errMsg = "The content file ended early.";
                            return false;
                        }

                        output.Write(buffer, 0, read);
                        position += read;
                        OnProgressChanged(new ProgressChangedEventArgs(read, position, length));
                    }

                    output.Flush();
                    return true;
                }
            }
            catch (IOException e)
            {
                errMsg = "The download could not be written: " + e.Message;
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                errMsg = "The download could not be written: " + e.Message;
                return false;
            }
            finally
            {
                _transferring = false;
                _cancelRequested = false;
            }
        }

        private void OnProgressChanged(ProgressChangedEventArgs e)
        {
            EventHandler<ProgressChangedEventArgs> handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnRequestCancelled(ContentRequestEventArgs e)
        {
            EventHandler<ContentRequestEventArgs> handler = RequestCancelled;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}

using Belrezo.AuthClient;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Downloads the newer version of an installed app. It pairs the new download with the
    /// installed record it would replace.
    /// </summary>
    public class FileUpdateDownloader : FileDownloader
    {
        private ClientDownload _installedDownload;

        /// <summary>
        /// The installed record this update replaces.
        /// </summary>
        public ClientDownload InstalledDownload
        {
            get { return _installedDownload; }
        }

        public FileUpdateDownloader(AuthClientProxy authProxy, ClientDownload newDownload, ClientDownload installedDownload, bool restartDownload)
            : base(authProxy, newDownload, restartDownload)
        {
            _installedDownload = installedDownload;
        }
    }
}

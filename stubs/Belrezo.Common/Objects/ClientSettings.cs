// Stand-in for Belrezo.Common.Objects.ClientSettings (maker's library, not served by any registry): only the members the client uses.
using System;
using System.IO;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// The user's client preferences, stored as XML. A new instance carries the defaults used on
    /// first start or when the stored settings cannot be read.
    /// </summary>
    [Serializable]
    public class ClientSettings
    {
        public static readonly string DEFAULT_DOWNLOAD_DIRECTORY = Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Avenue"),
            "Downloads");

        private const string DEFAULT_SKIN = "Default";

        public ClientSettings()
        {
            DownloadDirectory = DEFAULT_DOWNLOAD_DIRECTORY;
            Skin = DEFAULT_SKIN;
            AutoInstall = true;
            ShowBeta = false;
            ShowRunnableSoftwareOnly = false;
        }

        public string DownloadDirectory { get; set; }
        public string Skin { get; set; }
        public bool AutoInstall { get; set; }
        public bool ShowBeta { get; set; }
        public bool ShowRunnableSoftwareOnly { get; set; }
    }
}

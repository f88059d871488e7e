// Stand-in for Belrezo.Common.Objects.ApplicationState (maker's library, not served by any registry): only the values the client uses.
namespace Belrezo.Common.Objects
{
    /// <summary>
    /// State of a ClientDownload. The number is stored in SQLite (appState TINYINT), so the values
    /// are explicit and must not change. The client's views read the same state under different
    /// names; each such name is an alias of the state its writer stores. Names that appear
    /// together as labels of one switch are kept distinct.
    /// </summary>
    public enum ApplicationState
    {
        // No state yet; also the "nothing installed" state the store views test for.
        NotSet = 0,
        Uninstalled = NotSet,
        UNINSTALLED = NotSet,
        ApplicationUninstalled = NotSet,
        Blocked = NotSet,
        Licensed = NotSet,

        // Queued, waiting for a download slot.
        Initializing = 1,
        Queued = Initializing,
        None = Initializing,
        Pending = Initializing,
        WAITING = Initializing,
        DownloadQueued = Initializing,
        QuedForDownload = Initializing,
        Resumeable_Queued = Initializing,

        Downloading = 2,
        DOWNLOADING = Downloading,
        Resumeable_Downloading = Downloading,

        // Download finished, ready to install.
        Downloaded = 3,
        DOWNLOADED = Downloaded,
        ReadyToInstall = Downloaded,
        InstallPending = Downloaded,
        ApplicationDownloaded = Downloaded,
        DownloadedNotInstalled = Downloaded,
        Complete = Downloaded,
        Downloadable = Downloaded,

        Installing = 4,
        INSTALLING = Installing,
        InstallInitializing = Installing,
        InstallInitializingInProgress = Installing,
        InstallInProgress = Installing,
        Replaceing = Installing,
        ManualInstallNeeded = Installing,

        Installed = 5,
        ApplicationInstalled = Installed,
        Validated = Installed,

        InstallFailed = 6,
        InstallationError = InstallFailed,
        INSTALL_FAIL = InstallFailed,
        Unavailable = InstallFailed,

        DownloadPaused = 7,
        Paused = DownloadPaused,
        PAUSED = DownloadPaused,
        PausedDownloading = DownloadPaused,
        Resumeable_Paused = DownloadPaused,

        // Uninstall in progress. Rows left in this state are removed at startup.
        AVENUE_UNINSTALLING = 8,
        Uninstalling = AVENUE_UNINSTALLING,
        UNINSTALLING = AVENUE_UNINSTALLING,
        MarkedForUninstall = AVENUE_UNINSTALLING,

        Canceled = 9,
        DOWNLOAD_CANCELLED = Canceled,

        DownloadError = 10,
        DownloadFailed = DownloadError,
        DOWNLOAD_FAILED = DownloadError,
        DOWNLOAD_FAIL = DownloadError,

        Locked = 11,

        UpdateAvailable = 12,
        ApplicationUpdateAvailable = UpdateAvailable,

        Purchased = 13,
        IsPurchased = Purchased,

        UpdatingClient = 14,
        UpdatingAvailable = 15,
        ReInstalling = 16,
        InstallQueued = 17,
        Installable = 18,
        DownloadComplete = 19,
        Launching = 20,
        Launched = 21,
        NotInstalled = 22,
        OnExclusionList = 23,
        PREINSTALL = 24,
        POSTINSTALL = 25,
        InstallDownloaded = 26,
        Extracting = 27,
        Ready = 28,
        Validating = 29,
        NoSpace = 30,
        ApplicationDisabled = 31,
        Idle = 34,
        Waiting = 35,
        Running = 36,
        Completed = 37,
        Aborting = 38,
        Aborted = 39,
        Error = 40
    }
}

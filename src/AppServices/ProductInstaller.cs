/*
 * Runs a product installer for a ClientDownload, either blocking or on a BackgroundWorker, and
 * records the outcome on that download. While InstallationUtils.PerformInstall runs,
 * FileSystemWatchers on every existing logical drive collect paths of files matching the
 * executable name into _filePaths; the installer's progress events are relayed by updating
 * AppState and Progress and re-raising them. Once the installer returns, its code and the
 * collected paths decide whether the download becomes Installed, with an install record saved and
 * the installer folder deleted, or InstallFailed and written back to the download queue. The async
 * path always ends by raising ProductInstallComplete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;
using Belrezo.Util.Logging;

namespace Belrezo.AvenueClient.AppServices
{
    public class ProductInstaller : AVClientInfo
    {
        /// <summary>
        /// Occurs when after a products installation process is finished.
        /// </summary>
        public event ProductInstallCompleteEventHandler ProductInstallComplete;
        /// <summary>
        /// Occurs when a products installation process is initializing.
        /// </summary>
        public event InstallInitializingEventHandler InstallInitializing;
        /// <summary>
        /// Occurs whenever a products installation process is initializing progress percent changes.
        /// </summary>
        public event InstallInitializeProgressEventHandler InstallInitializeProgress;
        /// <summary>
        /// Occurs whenever a products installation process is in progress.
        /// </summary>
        public event InstallInProgressEventHandler InstallInProgress;

        /// <summary>
        /// Created anew by each DoWorkAsync call and disposed and cleared in
        /// Worker_RunWorkerCompleted.
        /// </summary>
        private BackgroundWorker _worker;
        /// <summary>
        /// Shared with the caller and changed in place: AppState, Progress and InstallPath are
        /// written during and after the install.
        /// </summary>
        private ClientDownload _downloadInfo;
        /// <summary>
        /// Keyed by the full path from a watcher event; the value is the event's Name, the path
        /// relative to the watched drive.
        /// </summary>
        private Dictionary<string, string> _filePaths;

        /// <summary>
        /// Gets or sets the info pertaining to the download of a product to be installed.
        /// </summary>
        public ClientDownload DownloadInfo
        {
            get { return _downloadInfo; }
            set { _downloadInfo = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductInstaller" /> class.
        /// </summary>
        /// <param name="dl">The info pertaining to the download of a product to be installed.</param>
        public ProductInstaller(ClientDownload dl)
        {
            _downloadInfo = dl;
            _filePaths = new Dictionary<string, string>();
        }

        /// <summary>
        /// Starts an async install operation using a background thread.
        /// </summary>
        public void DoWorkAsync()
        {
            // A new worker is created on every call, so the completion handler can dispose this
            // instance without touching any earlier one.
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Starts a blocking install operation using the current thread.
        /// </summary>
        public void DoWork()
        {
            // Install target passed to PerformInstall, relative to the process's current
            // directory, so it changes if the working directory changes.
            string destination = Path.Combine(Environment.CurrentDirectory, @"AppData\Program Files\");
            string exeName = _downloadInfo.ExeFileName;
            string exeArgs = _downloadInfo.ExeArgs;
            List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
            // One watcher per drive with subdirectories included, so a file matching the
            // executable name is seen wherever the installer writes it.
            foreach (string drive in Environment.GetLogicalDrives())
            {
                // Drives that exist but cannot be opened, such as an empty optical drive, are
                // skipped here.
                if (!Directory.Exists(drive))
                    continue;

                FileSystemWatcher watcher = new FileSystemWatcher();
                watcher.Path = drive;
                watcher.IncludeSubdirectories = true;
                // The filter is the bare executable name, so only files with that name are
                // recorded, not every file the installer writes.
                watcher.Filter = exeName;
                watcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess);
                watcher.Changed += new FileSystemEventHandler(OnChanged);
                watcher.Created += new FileSystemEventHandler(OnChanged);
                watcher.Deleted += new FileSystemEventHandler(OnChanged);
                watcher.Renamed += new RenamedEventHandler(OnRenamed);
                watcher.EnableRaisingEvents = true;
                watchers.Add(watcher);
            }

            InstallationUtils install = new InstallationUtils();
            install.InstallInitializing += new InstallationUtils.InstallInitializingEventHandler(ProductInstaller_InstallInitializing);
            install.InstallInitializeProgress += new InstallationUtils.InstallInitializeProgressEventHandler(ProductInstaller_InstallInitializeProgress);
            install.InstallInProgress += new InstallationUtils.InstallInProgressEventHandler(ProductInstaller_InstallInProgress);
            // Blocks until the installer finishes; the watcher and progress handlers run while
            // this call is in progress.
            int returnCode = install.PerformInstall(_downloadInfo.DownloadPath, _downloadInfo.SilentInstallOptions, destination);

            // Watchers are stopped and disposed before _filePaths is read, so no further events
            // change it during the checks below.
            foreach (FileSystemWatcher watcher in watchers)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }

            // These codes take the path that checks the recorded files; 1602 and 1604 below are
            // reported as a cancellation and every other code as a failure.
            if (returnCode == 0 || returnCode == 1 || returnCode == 1641 || returnCode == 3010)
            {
                KeyValuePair<string, string>? mainExe = null;
                Dictionary<string, string> oldDictionary = new Dictionary<string, string>();
                string downloadPath = Path.GetDirectoryName(_downloadInfo.DownloadPath);
                // Example: DownloadPath "C:\dl\App1\setup.exe" gives downloadPath "C:\dl\App1" and
                // downloadDir "\App1", with the leading backslash kept.
                int index = downloadPath.LastIndexOf("\\");
                string downloadDir = downloadPath.Substring(index);
                foreach (var item in _filePaths)
                {
                    string longFilePath = Path.GetDirectoryName(item.Value);
                    // Entries whose relative directory contains the download folder's name are
                    // dropped, so the installer's own copy under that folder is not taken as the
                    // installed executable.
                    if (!longFilePath.Contains(downloadDir))
                    {
                        oldDictionary.Add(item.Key, item.Value);
                    }
                }

                _filePaths = oldDictionary;

                if (_filePaths.Count > 0)
                {
                    // Prefers an entry whose relative name ends with the executable name, compared
                    // without case.
                    mainExe = _filePaths.FirstOrDefault(f => f.Value.EndsWith(exeName, StringComparison.InvariantCultureIgnoreCase));
                    // FirstOrDefault returns a default pair with a null Key when nothing matches,
                    // so the first remaining entry is used instead.
                    if (mainExe.Value.Key == null) mainExe = _filePaths.First();
                    // Example: a Key of "C:\Apps\Foo\foo.exe" sets InstallPath to "C:\Apps\Foo".
                    _downloadInfo.InstallPath = mainExe.Value.Key.Substring(0, mainExe.Value.Key.LastIndexOf('\\'));
                }

                _downloadInfo.AppState = ApplicationState.Installed;

                // Fails when no file was recorded, leaving mainExe null, or when the chosen file
                // no longer exists on disk.
                if (!mainExe.HasValue || !File.Exists(mainExe.Value.Key))
                {
                    _downloadInfo.AppState = ApplicationState.InstallFailed;
                    this.OutSuccess = false;
                    this.OutErrorMsg = string.Format("Failed to install {0}.", (string.IsNullOrEmpty(_downloadInfo.Name) ? "[unknown app]" : _downloadInfo.Name));
                    ContentManager.DownloadQueue_InsertOrUpdate(_downloadInfo);
                }
                else
                {
                    // A finished install is stored as Installed. The installer folder is removed
                    // only on this path, so failed installs keep their downloaded files.
                    _downloadInfo.AppState = ApplicationState.Installed;
                    this.OutSuccess = true;
                    ContentManager.Installs_Create(_downloadInfo);
                    DeleteInstallerFolder(_downloadInfo.DownloadPath);
                }
            }
            else if (returnCode == 1602 || returnCode == 1604)
            {
                _downloadInfo.AppState = ApplicationState.InstallFailed;
                this.OutSuccess = false;
                this.OutErrorMsg = string.Format("Cancelled install of {0}.", (string.IsNullOrEmpty(_downloadInfo.Name) ? "[unknown app]" : _downloadInfo.Name));
                ContentManager.DownloadQueue_InsertOrUpdate(_downloadInfo);
            }
            else
            {
                _downloadInfo.AppState = ApplicationState.InstallFailed;
                this.OutSuccess = false;
                this.OutErrorMsg = string.Format("Failed to install {0}.", (string.IsNullOrEmpty(_downloadInfo.Name) ? "[unknown app]" : _downloadInfo.Name));
                ContentManager.DownloadQueue_InsertOrUpdate(_downloadInfo);
            }
        }

        /// <summary>
        /// Progress restarts at zero for the initializing phase, and the event is re-raised with
        /// the InstallationUtils sender rather than this instance.
        /// </summary>
        private void ProductInstaller_InstallInitializing(object sender, EventArgs e)
        {
            _downloadInfo.AppState = ApplicationState.InstallInitializing;
            _downloadInfo.Progress = 0.0;
            OnInstallInitializing(sender, e);
        }

        private void ProductInstaller_InstallInitializeProgress(object sender, InstallProgressEventArgs e)
        {
            _downloadInfo.AppState = ApplicationState.InstallInitializingInProgress;
            // PercentComplete is scaled to a fraction, for example 45 becomes 0.45.
            _downloadInfo.Progress = ((double)e.PercentComplete / 100.0);
            OnInstallInitializeProgress(sender, e);
        }

        /// <summary>
        /// The main install phase carries no percentage, so Progress is reset to zero and stays
        /// there until completion.
        /// </summary>
        private void ProductInstaller_InstallInProgress(object sender, EventArgs e)
        {
            _downloadInfo.AppState = ApplicationState.InstallInProgress;
            _downloadInfo.Progress = 0.0;
            OnInstallInProgress(sender, e);
        }

        /// <summary>
        /// Removes the whole directory holding the installer file, including its contents.
        /// </summary>
        private void DeleteInstallerFolder(string fullInstallerPath)
        {
            string folder = Path.GetDirectoryName(fullInstallerPath);

            if (Directory.Exists(folder))
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (IOException ex)
                {
                    EventLogger.LogError("Unable to delete folder: " + folder, ex.Message);
                }
            }
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            // Deleted removes the path; every other change type adds it once, so repeated Changed
            // events for one file leave a single entry.
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Deleted:
                    if (_filePaths.ContainsKey(e.FullPath))
                        _filePaths.Remove(e.FullPath);
                    break;
                case WatcherChangeTypes.Created:
                case WatcherChangeTypes.Changed:
                case WatcherChangeTypes.Renamed:
                    if (!_filePaths.ContainsKey(e.FullPath))
                        _filePaths.Add(e.FullPath, e.Name);
                    break;
            }
        }

        private void OnRenamed(object source, RenamedEventArgs e)
        {
            // A rename arrives with ChangeType Renamed, so the new full path is added; any entry
            // under the old path stays in the dictionary.
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Deleted:
                    if (_filePaths.ContainsKey(e.FullPath))
                        _filePaths.Remove(e.FullPath);
                    break;
                case WatcherChangeTypes.Created:
                case WatcherChangeTypes.Changed:
                case WatcherChangeTypes.Renamed:
                    if (!_filePaths.ContainsKey(e.FullPath))
                        _filePaths.Add(e.FullPath, e.Name);
                    break;
            }
        }

        /// <summary>
        /// Runs on the worker thread, so all result fields are written off the caller's thread.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.DoWork();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception escaping DoWork is turned into a failed state and logged; unlike the
            // failure paths inside DoWork, the download queue is not updated here.
            if (e.Error != null)
            {
                _downloadInfo.AppState = ApplicationState.InstallFailed;
                this.OutSuccess = false;
                this.OutErrorMsg = string.Format("Failed to install {0}.", (string.IsNullOrEmpty(_downloadInfo.Name) ? "[unknown app]" : _downloadInfo.Name));
                EventLogger.LogError(this.OutErrorMsg, e.Error.Message);
            }
            // Raised whether or not an error occurred; handlers read OutSuccess, OutErrorMsg and
            // DownloadInfo to learn the result.
            OnProductInstallComplete(EventArgs.Empty);
            _worker.Dispose();
            _worker = null;
        }

        protected virtual void OnProductInstallComplete(EventArgs e)
        {
            if (ProductInstallComplete != null)
            {
                ProductInstallComplete(this, e);
            }
        }

        /// <summary>
        /// Event arguments and the original sender are forwarded unchanged from InstallationUtils.
        /// </summary>
        protected virtual void OnInstallInitializing(object sender, EventArgs e)
        {
            if (InstallInitializing != null)
            {
                InstallInitializing(sender, e);
            }
        }

        protected virtual void OnInstallInitializeProgress(object sender, InstallProgressEventArgs e)
        {
            if (InstallInitializeProgress != null)
            {
                InstallInitializeProgress(sender, e);
            }
        }

        protected virtual void OnInstallInProgress(object sender, EventArgs e)
        {
            if (InstallInProgress != null)
            {
                InstallInProgress(sender, e);
            }
        }

        /// <summary>
        /// Represents the method that will handle a <see cref="ProductInstaller.ProductInstallComplete"/> event.
        /// </summary>
        public delegate void ProductInstallCompleteEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Represents the method that will handle a <see cref="ProductInstaller.InstallInitializing"/> event.
        /// </summary>
        public delegate void InstallInitializingEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Represents the method that will handle a <see cref="ProductInstaller.InstallInitializeProgress"/> event.
        /// </summary>
        public delegate void InstallInitializeProgressEventHandler(object sender, InstallProgressEventArgs e);
        /// <summary>
        /// Represents the method that will handle a <see cref="ProductInstaller.InstallInProgress"/> event.
        /// </summary>
        public delegate void InstallInProgressEventHandler(object sender, EventArgs e);
    }
}

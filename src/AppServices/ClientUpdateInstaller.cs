/*
 * Installs a downloaded client package, either on the calling thread through DoWork or on a
 * BackgroundWorker through DoWorkAsync. The result is recorded in the download's AppState and in
 * the inherited OutSuccess and OutErrorMsg. DoWork subscribes to a fresh InstallationUtils
 * instance's three progress events. It moves AppState to Replaceing and then Installing as those
 * events arrive, and re-raises each of them through this class's own events. A PerformInstall
 * return of 0 counts as success and any other value as failure. Only the async path raises
 * ProductInstallComplete and turns an exception thrown from DoWork into a failed result.
 */
using System;
using System.ComponentModel;
using System.Management;

using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;


namespace Belrezo.AvenueClient.AppServices
{
  internal class ClientUpdateInstaller : AVClientInfo
  {
    public delegate void ProductInstallCompleteEventHandler(object sender, EventArgs e);
    public event ProductInstallCompleteEventHandler ProductInstallComplete;

    public delegate void InstallInitializingEventHandler(object sender, EventArgs e);
    public event InstallInitializingEventHandler InstallInitializing;

    public delegate void InstallInitializeProgressEventHandler(object sender, InstallProgressEventArgs e);
    public event InstallInitializeProgressEventHandler InstallInitializeProgress;

    public delegate void InstallInProgressEventHandler(object sender, EventArgs e);
    public event InstallInProgressEventHandler InstallInProgress;

    /// <summary>
    /// Set only between DoWorkAsync and Worker_RunWorkerCompleted, and null at all other times.
    /// </summary>
    private BackgroundWorker _worker;

    private ClientDownload _downloadInfo;

    public ClientDownload DownloadInfo
    {
      get { return this._downloadInfo; }
      set { _downloadInfo = value; }
    }

    /// <summary>
    /// The download is not checked here, so a null value only fails later, when DoWork reads its
    /// path, options and name.
    /// </summary>
    public ClientUpdateInstaller(ClientDownload dl)
    {
      this._downloadInfo = dl;
    }

    #region Event Handlers

    protected virtual void OnInstallInitializing(object sender, EventArgs e)
    {
      if (this.InstallInitializing != null)
      {
        this.InstallInitializing(sender, e);
      }
    }

    protected virtual void OnInstallInitializeProgress(object sender, InstallProgressEventArgs e)
    {
      if (this.InstallInitializeProgress != null)
      {
        this.InstallInitializeProgress(sender, e);
      }
    }

    protected virtual void OnInstallInProgress(object sender, EventArgs e)
    {
      if (this.InstallInProgress != null)
      {
        this.InstallInProgress(sender, e);
      }
    }
    #endregion

    /// <summary>
    /// Returns at once without a result; callers read OutSuccess and OutErrorMsg after
    /// ProductInstallComplete fires. RunWorkerCompleted is raised through the synchronization
    /// context that was current when RunWorkerAsync was called.
    /// </summary>
    public void DoWorkAsync()
    {
      this._worker = new BackgroundWorker();
      this._worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
      this._worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
      this._worker.RunWorkerAsync();
    }

    public void DoWork()
    {
      InstallationUtils iu = new InstallationUtils();
      iu.InstallInProgress += new InstallationUtils.InstallInProgressEventHandler(this.InstallerUtils_InstallInProgress);
      iu.InstallInitializing += new InstallationUtils.InstallInitializingEventHandler(this.InstallerUtils_InstallInitializing);
      iu.InstallInitializeProgress += new InstallationUtils.InstallInitializeProgressEventHandler(this.InstallerUtils_InstallInitializeProgress);
      // The return value is treated as an exit code in which 0 means success; the third argument
      // is always an empty string.
      int idx = iu.PerformInstall(this._downloadInfo.DownloadPath, _downloadInfo.SilentInstallOptions, String.Empty);

      if (idx == 0)
      {
        this._downloadInfo.AppState = ApplicationState.Installed;
        this.OutSuccess = true;
      }
      else
      {
        this._downloadInfo.AppState = ApplicationState.InstallFailed;
        this.OutSuccess = false;
        // For example, a null or empty Name gives "Failed to install [unknown app].".
        this.OutErrorMsg = "Failed to install " + ((String.IsNullOrEmpty(this._downloadInfo.Name)) ? "[unknown app]" : this._downloadInfo.Name) + ".";
      }
    }

    #region Event Handlers

    private void InstallerUtils_InstallInitializing(object sender, EventArgs e)
    {
      // Start of the state sequence: Replaceing here, then Installing, then Installed or
      // InstallFailed once DoWork sees the result.
      this._downloadInfo.AppState = ApplicationState.Replaceing;
      OnInstallInitializing(sender, e);
    }

    private void InstallerUtils_InstallInitializeProgress(object sender, InstallProgressEventArgs e)
    {
        OnInstallInitializeProgress(sender, e);
    }

    private void InstallerUtils_InstallInProgress(object sender, EventArgs e)
    {
      this._downloadInfo.AppState = ApplicationState.Installing;
        OnInstallInProgress(sender, e);
    }

    /// <summary>
    /// An exception escaping DoWork does not propagate here; BackgroundWorker hands it to
    /// Worker_RunWorkerCompleted as e.Error.
    /// </summary>
    private void Worker_DoWork(object sender, DoWorkEventArgs e)
    {
      this.DoWork();
    }

    private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // The exception message overwrites whatever DoWork had set before it threw.
      if (e.Error != null)
      {
        this._downloadInfo.AppState = ApplicationState.InstallFailed;
        this.OutSuccess = false;
        this.OutErrorMsg = e.Error.Message;
      }
      // Raised for both success and failure, so handlers must check OutSuccess rather than assume
      // the install worked.
      OnProductInstallComplete(EventArgs.Empty);

      // just for consistency with the rest of the threads I've been using, lets clean up the
      // worker thread and set the pointer back to null.
      this._worker.Dispose();
      this._worker = null;
    }

    /// <summary>
    /// Passes this installer as the sender, unlike the other On methods, which forward the
    /// InstallationUtils sender.
    /// </summary>
    protected virtual void OnProductInstallComplete(EventArgs e)
    {
      if (ProductInstallComplete != null)
      {
          ProductInstallComplete(this, e);
      }
    }

    #endregion
  }
}

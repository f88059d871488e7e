/*
 * Two loaders here share one pattern built on AVClientInfo. The caller sets the inputs, then calls
 * either DoWork to fetch on the current thread or DoWorkAsync to fetch on a BackgroundWorker.
 * DoWork writes results into the Out fields and the inherited OutSuccess and OutErrorMsg. On
 * completion, any worker exception is copied into those two, the completion event is raised, and
 * the worker is disposed, so handlers read the Out properties inside the event.
 * DownloadedAppLoader queries installs through ContentManager; CustomerInfoLoader fetches the
 * account through AVClientManager with the inherited Proxy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;

namespace Belrezo.AvenueClient.AppServices
{
  /// <summary>
  /// Class that handles loading the installed apps in the background.
  /// </summary>
  public class DownloadedAppLoader : AVClientInfo
  {
    private BackgroundWorker _worker;
    private Folder _currentFolder;
    private ClientDownloadParameter _downloadParams;
    private bool _bindPager;
    private List<ClientDownload> _outDownloads;
    private long _outTotalDownloadCount;

    public event AppLoadCompleteEventHandler AppLoadComplete;

    public Folder CurrentFolder
    {
      get { return _currentFolder; }
      set { _currentFolder = value; }
    }

    public ClientDownloadParameter DownloadParams
    {
      get { return _downloadParams; }
      set { _downloadParams = value; }
    }

    public bool BindPager
    {
      get { return _bindPager; }
      set { _bindPager = value; }
    }

    public List<ClientDownload> OutDownloads
    {
      get { return _outDownloads; }
    }

    public long OutTotalDownloadCount
    {
      get { return _outTotalDownloadCount; }
    }

    /// <summary>
    /// Gives DoWork a non-null parameter object even if the caller never sets DownloadParams;
    /// OutDownloads stays null until a load finishes.
    /// </summary>
    public DownloadedAppLoader()
    {
      _currentFolder = new Folder();
      _downloadParams = new ClientDownloadParameter();
      _outTotalDownloadCount = 0;
      _outDownloads = null;
    }

    public void DoWork()
    {
      // OutErrorMsg is passed as an out argument, so it has to be a field of AVClientInfo rather
      // than a property.
      OutSuccess = ContentManager.Installs_Get(
        _downloadParams, out _outDownloads, out _outTotalDownloadCount, out OutErrorMsg);
    }

    public void DoWorkAsync()
    {
      // A new worker is created for each call; the completion handler disposes it and clears the
      // field.
      _worker = new BackgroundWorker();
      _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
      _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
      _worker.RunWorkerAsync();
    }

    private void Worker_DoWork(object sender, DoWorkEventArgs e)
    {
      DoWork();
    }

    /// <summary>
    /// BackgroundWorker raises this through the synchronization context captured when
    /// RunWorkerAsync ran, so when started on a UI thread, listeners can touch controls here.
    /// </summary>
    private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // An exception thrown inside DoWork arrives here as e.Error instead of propagating, so it is
      // turned into the same OutSuccess/OutErrorMsg pair an ordinary failure uses.
      if(e.Error != null)
      {
        OutSuccess = false;
        OutErrorMsg = e.Error.Message;
      }
      OnAppLoadComplete(EventArgs.Empty);
      _worker.Dispose();
      _worker = null;
    }

    protected virtual void OnAppLoadComplete(EventArgs e)
    {
      if(AppLoadComplete != null)
        AppLoadComplete(this, e);
    }

    #region AppLoadComplete delegates
    public delegate void AppLoadCompleteEventHandler(object sender, EventArgs e);
    #endregion
  }

  /// <summary>
  /// Class that handles gathering the client's account information
  /// </summary>
  public class CustomerInfoLoader : AVClientInfo
  {
    private BackgroundWorker _worker;
    private Customer _outCustomer;

    public Customer OutCustomer
    {
      get { return _outCustomer; }
    }

    public event CustomerInfoLoadCompleteEventHandler CustomerInfoLoadComplete;

    public void DoWorkAsync()
    {
      _worker = new BackgroundWorker();
      _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
      _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
      _worker.RunWorkerAsync();
    }

    private void Worker_DoWork(object sender, DoWorkEventArgs e)
    {
      DoWork();
    }

    private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if(e.Error != null)
      {
        OutSuccess = false;
        OutErrorMsg = e.Error.Message;
      }
      OnCustomerInfoLoadComplete(EventArgs.Empty);
      _worker.Dispose();
      _worker = null;
    }

    protected virtual void OnCustomerInfoLoadComplete(EventArgs e)
    {
      if(CustomerInfoLoadComplete != null)
        CustomerInfoLoadComplete(this, e);
    }

    public void DoWork()
    {
      OutSuccess = AVClientManager.Customer_Get(Proxy, out _outCustomer, out OutErrorMsg);
    }

    #region CustomerInfoLoadComplete delegates
    public delegate void CustomerInfoLoadCompleteEventHandler(object sender, EventArgs e);
    #endregion
  }
}

using System;
using System.ComponentModel;
using System.Configuration;
using Belrezo.AuthClient;
using Belrezo.AuthClient.EventHandlers;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;
using Belrezo.Util.Streaming;
using ProgressChangedEventArgs = Belrezo.Util.Streaming.ProgressChangedEventArgs;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Runs one product download on a BackgroundWorker. Callers read OutDownloadStatus and
    /// OutErrorMessage once FileDownloadComplete fires, which happens for success, failure and
    /// cancellation alike. PropertyChanged is also raised from DoWork on the worker thread, so UI
    /// listeners must marshal.
    /// </summary>
    public class FileDownloader : INotifyPropertyChanged
    {
        #region members

        private BackgroundWorker _worker;
        
        /// <summary>
        /// Volatile because CancelRequest may set these on the caller's thread while DoWork reads
        /// them on the worker thread.
        /// </summary>
        private volatile bool _requestCancelled;
        private volatile bool _restartDownload;
        private double _progress;
        private long _byteCounter;
        private long _bytesSinceUpdate;
        private long _bytesRead;
        private long _bytesTotal;
        private long _bytesSinceStart;
        private DateTime _progressTimer;
        private DateTime _speedTimer;
        private TimeSpan _lastUpdateTime;
        private TimeSpan _totalTimeSinceStart;
        private DateTime _startTime;
        
        private AuthClientProxy _authProxy;
        private ContentClientProxy _contentProxy;
        private ClientDownload _downloadInfo;
        private FileDownloaderStatus _outDownloadStatus;
        private string _outErrorMsg;

        #endregion

        #region events

        public event AdditionalLicenseRequiredEventHandler AdditionalLicenseRequired;
        public event FileDownloadCompleteEventHandler FileDownloadComplete;
        public event FileDownloadProgressChangedEventHandler FileDownloadProgressChanged;
        public event FileDownloadCancelledEventHandler FileDownloadCancelled;
        public delegate void AdditionalLicenseRequiredEventHandler(object sender, EventArgs e);
        public delegate void FileDownloadCompleteEventHandler(object sender, EventArgs e);
        public delegate void FileDownloadProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);
        public delegate void FileDownloadCancelledEventHandler(object sender, ContentRequestEventArgs e);
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region properties

        public bool IsTransferringFile
        {
            get { return _contentProxy != null && _contentProxy.IsTransferringFile; }
        }

        public ClientDownload DownloadInfo
        {
            get { return _downloadInfo; }
        }

        public FileDownloaderStatus OutDownloadStatus
        {
            get { return _outDownloadStatus; }
        }

        public string OutErrorMessage
        {
            get { return _outErrorMsg; }
        }

        public string TransferSpeed
        {
            get
            {
                if (_bytesSinceUpdate <= 0 || _lastUpdateTime.TotalSeconds <= 0)
                    return "Calculating Transfer Speed...";

                // Bytes per second over the last speed window. For example, 1,200,000 bytes in 1.2
                // s passes 1,000,000.
                return FormatUtils.FormatSpaceAsBits((ulong)(_bytesSinceUpdate / _lastUpdateTime.TotalSeconds)) + "ps";
            }
        }

        public string TimeRemaining
        {
            get
            {
                if (_bytesSinceUpdate <= 0 || _lastUpdateTime.TotalSeconds <= 0)
                    return "Calculating...";

                // Remaining bytes divided by this session's average rate. For example, total
                // 10,000,000, position 4,000,000, and 2,000,000 bytes in 20 s give 6,000,000 /
                // 2,000,000 * 20 = 60 s, shown as "00:01:00". _bytesSinceStart counts only this
                // session, so a resumed download is timed by its own rate. It is non-zero whenever
                // _bytesSinceUpdate is, because both accumulate the same chunks.
                return TimeSpan.FromSeconds(Math.Round((((double)_bytesTotal - _bytesRead) / _bytesSinceStart) * _totalTimeSinceStart.TotalSeconds)).ToString();
            }
        }

        public double Progress
        {
            get { return _progress; }
        }

        public long BytesRead
        {
            get { return _bytesRead; }
            set
            {
                // Notifies only on a real change. ContentProxy_ProgressChanged writes _bytesRead
                // directly and raises its own notifications.
                if (_bytesRead != value)
                {
                    _bytesRead = value;
                    OnPropertyChanged("BytesRead");
                }
            }
        }

        public long BytesTotal
        {
            get { return _bytesTotal; }
            set
            {
                if (_bytesTotal != value)
                {
                    _bytesTotal = value;
                    OnPropertyChanged("BytesTotal");
                }
            }
        }

        public bool RestartDownload
        {
            get { return _restartDownload; }
            set { _restartDownload = value; }
        }

        #endregion

        // constructor
        // input params: AuthClientProxy authProxy : the proxy holding the user's current session
        //               ClientDownload dlInfo : a reference to the ClientDownload
        //               bool restartDownload : flag indicating whether the download should be restarted from the beginning
        // output params: N/A
        public FileDownloader(AuthClientProxy authProxy, ClientDownload dlInfo, bool restartDownload)
        {
            _progress = 0;
            _restartDownload = restartDownload;
            _authProxy = authProxy;
            _downloadInfo = dlInfo;
            _outDownloadStatus = FileDownloaderStatus.SUCCESS;
            _outErrorMsg = String.Empty;
        }

        // method to request a cancellation of the download
        // input params: N/A
        // output params: N/A
        public void CancelRequest()
        {
            // The status is set first, so it already reads as cancelled whichever path below
            // handles the request.
            _outDownloadStatus = FileDownloaderStatus.REQUEST_CANCELDOWNLOAD;

            // if the download process exists, request cancellation at the proxy layer,
            // otherwise, simply code a request cancellation within this object
            if (_contentProxy != null)
            {
                // Once the proxy exists, DoWork is past its flag check, and cancellation arrives
                // through ContentProxy_RequestCancelled. A flag left from an earlier call is
                // cleared so it cannot cancel a later DoWork run on this object.
                _contentProxy.CancelRequest();

                // code to handle an edge case to ensure that the download doesn't continue
                if (_requestCancelled)
                    _requestCancelled = false;
            }
            else
            {
                // No transfer has started, so DoWork picks this up at its start and stops before
                // contacting the service.
                _requestCancelled = true;
            }
        }

        public void DoWorkAsync()
        {
            // Ignored while a worker is running. _worker is cleared on completion, so the same
            // downloader can be started again.
            if (_worker != null)
                return;

            _worker = new BackgroundWorker();
            _worker.DoWork += Worker_DoWork;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _worker.RunWorkerAsync();
        }

        // method to perform the download
        // input params: N/A
        // output params: N/A
        public void DoWork()
        {
            try
            {
                // code to handle an edge case for cancellation
                if (TakeCancelRequest())
                    return;

                // setup a Product List to pass to the download request
                var pList = new System.Collections.Generic.List<ProductRequest> { new ProductRequest(_downloadInfo.ProductId, _downloadInfo.ProductVersionId, _authProxy.MachineId) };

                // request for the current product to be downloaded from the Avenue download service
                System.Collections.Generic.List<FileExchangeMetadata> remoteDownlList;
                // Failure paths set AppState and status and return. FileDownloadComplete still
                // follows from worker completion.
                if (!_authProxy.Products_RequestDownload(pList, out remoteDownlList))
                {
                    ////UPDATE APPLICATION STATE OF RemoteDownload : DOWNLOAD COULD NOT BE REQUESTED FROM SERVICE
                    _downloadInfo.AppState = ApplicationState.DOWNLOAD_FAILED;

                    _outDownloadStatus = FileDownloaderStatus.ERROR_DOWNLOADREQUESTFAILED;
                    return;
                }
                // ensure that there is at least one file meta data
                if (remoteDownlList.Count <= 0)
                {
                    ////UPDATE APPLICATION STATE OF RemoteDownload : DOWNLOAD COULD NOT  BE REQUESTED FROM SERVICE
                    _downloadInfo.AppState = ApplicationState.DOWNLOAD_FAILED;

                    _outDownloadStatus = FileDownloaderStatus.ERROR_DOWNLOADREQUESTFAILED;
                    return;
                }

                // go through all returned meta data and insert any license keys
                foreach (var fileExchangeMetadata in remoteDownlList)
                {
                    // A failure to store one entry's keys does not stop the other entries or the
                    // download.
                    try
                    {
                        if (fileExchangeMetadata.LicenseKeys != null)
                            ContentManager.EndUserLicenseKey_InsertOrUpdate(fileExchangeMetadata.LicenseKeys);
                    }
                    catch (Exception)
                    {
                        _outErrorMsg = "An error occurred when trying to save your license keys";
                        _outDownloadStatus = FileDownloaderStatus.ERROR_UNKNOWN;
                    }
                }

                // get the first returned meta data result
                var remoteDownl = remoteDownlList[0];

                // reset progress information
                _progress = _downloadInfo.Progress = 0;
                _bytesRead = 0;
                _bytesTotal = 0;
                _byteCounter = 0;
                _bytesSinceStart = 0;
                _bytesSinceUpdate = 0;
                _lastUpdateTime = TimeSpan.Zero;
                _progressTimer = DateTime.MinValue;
                _speedTimer = DateTime.Now;
                _totalTimeSinceStart = TimeSpan.Zero;
                _startTime = DateTime.Now;

                // A cancel that arrived during the service request is honoured before the transfer.
                if (TakeCancelRequest())
                    return;

                _outDownloadStatus = FileDownloaderStatus.SUCCESS;

                OnPropertyChanged("BytesRead");
                OnPropertyChanged("BytesTotal");

                // request for the download to commence
                using (_contentProxy = new ContentClientProxy(ConfigurationManager.AppSettings["contentServiceUri"]))
                {
                    // register to receive progress changed and cancelled notifications from the proxy
                    _contentProxy.ProgressChanged += ContentProxy_ProgressChanged;
                    _contentProxy.RequestCancelled += ContentProxy_RequestCancelled;

                    _contentProxy.SessionToken = _authProxy.SessionToken;
                    _contentProxy.FileExchangeToken = remoteDownl.FileExchangeToken;

                    // _restartDownload is passed through, so a restart request makes the transfer
                    // begin from the start rather than resume.
                    if (!_contentProxy.Download(_downloadInfo.DownloadPath, _restartDownload, ref _outErrorMsg))
                    {
                        ////UPDATE APPLICATION STATE OF RemoteDownload : DOWNLOAD FAILED
                        _downloadInfo.AppState = ApplicationState.DOWNLOAD_FAILED;
                        _outDownloadStatus = FileDownloaderStatus.ERROR_CONTENTDOWNLOADFAILED;
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including a dropped connection mid-transfer, ends as
                // DOWNLOAD_FAILED with ERROR_UNKNOWN.
                _outErrorMsg =
                    "An unexptected error occurred while trying to process your download (possibly due to a dropped internet connection or interference).  Please re-attempt your download and contact support if the problem continues.";
                _downloadInfo.AppState = ApplicationState.DOWNLOAD_FAILED;
                _outDownloadStatus = FileDownloaderStatus.ERROR_UNKNOWN;
            }
            finally
            {
                _contentProxy = null;
            }
        }

        // Ends the run as cancelled when a cancel is pending. The flag is consumed so that a later
        // run is not cancelled as well.
        private bool TakeCancelRequest()
        {
            if (!_requestCancelled)
                return false;

            _requestCancelled = false;
            _downloadInfo.AppState = ApplicationState.DOWNLOAD_CANCELLED;
            _outDownloadStatus = FileDownloaderStatus.REQUEST_CANCELDOWNLOAD;
            return true;
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted runs on the thread that called RunWorkerAsync when it has a
            // synchronization context. This is raised for every outcome, and _worker is then
            // cleared so DoWorkAsync can run again.
            OnFileDownloadComplete(EventArgs.Empty);
            _worker.Dispose();
            _worker = null;
        }

        private void ContentProxy_RequestCancelled(object sender, ContentRequestEventArgs e)
        {
            // FileDownloadCancelled fires here, and FileDownloadComplete still follows when the
            // worker finishes.
            _downloadInfo.AppState = ApplicationState.DOWNLOAD_CANCELLED;
            _outDownloadStatus = FileDownloaderStatus.REQUEST_CANCELDOWNLOAD;

            OnFileDownloadCancelled(e);
        }

        private void ContentProxy_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // update some byte counters that are used for speed measurements
            _totalTimeSinceStart = DateTime.Now - _startTime;
            // e.BytesRead is treated as the size of this chunk and accumulated, while e.Position
            // is taken as the absolute file position.
            _bytesSinceStart += e.BytesRead;
            _byteCounter += e.BytesRead;

            // update properties that relate to the percentage / progress of the download
            _bytesRead = e.Position;
            BytesTotal = e.Length;

            // Fraction 0..1. For example, 2,500,000 of 10,000,000 gives 0.25. A zero Length yields
            // NaN or infinity.
            double progress = (double) _bytesRead/(double) _bytesTotal;

            // check if 250 milliseconds have elapsed since our last progress update, 
            // or if our progress is complete.
            DateTime currentTime = DateTime.Now;
            TimeSpan ts = currentTime.Subtract(_progressTimer);

            // Progress notifications are limited to one per 250 ms so the UI is not flooded by
            // per-chunk callbacks; the first chunk (timer at MinValue) and the last are always
            // reported.
            if (ts.TotalMilliseconds >= 250 || progress >= 1.0)
            {
                // update local date/time information
                _progressTimer = currentTime;

                // update progress related properties
                _progress = _downloadInfo.Progress = progress;
                OnPropertyChanged("BytesRead");                    
                OnPropertyChanged("Progress");

                // invoke the event
                OnFileDownloadProgressChanged(e);
            }

            //check if 1 sec has elapsed since our last speed calculation                                    
            if (currentTime.Subtract(_speedTimer).TotalSeconds >= 1.0 || _progress >= 1.0)
            {
                // The bytes of the window just ended feed TransferSpeed and the TimeRemaining
                // guard.
                _bytesSinceUpdate = _byteCounter;

                // reset our byte counter and start timing again for the next 1 second length
                _byteCounter = 0;
                // The actual window length is used rather than a fixed second, because callbacks
                // rarely land exactly on 1 s.
                _lastUpdateTime = currentTime.Subtract(_speedTimer);
                _speedTimer = currentTime;

                // update progress bytes and transfer speed related properties
                OnPropertyChanged("TransferSpeed");
                OnPropertyChanged("TimeRemaining");
            }
        }                  

        protected virtual void OnFileDownloadProgressChanged(ProgressChangedEventArgs e)
        {
            var handler = FileDownloadProgressChanged;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnFileDownloadCancelled(ContentRequestEventArgs e)
        {
            var handler = FileDownloadCancelled;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnFileDownloadComplete(EventArgs e)
        {
            var handler = FileDownloadComplete;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnAdditionalLicenseRequired(EventArgs e)
        {
            var handler = AdditionalLicenseRequired;
            if (handler != null)
                handler(this, e);
        }                     
    }
}

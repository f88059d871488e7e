/*
 * Downloads a client update through ContentClientProxy, either on the caller's thread via DoWork
 * or on a BackgroundWorker via DoWorkAsync. It reports results in fields instead of exceptions:
 * callers read OutDownloadStatus and OutErrorMessage after DoWork returns or after
 * FileDownloadComplete fires. While the transfer runs, the proxy's progress and cancel events
 * update the byte counts and progress, mirror progress into DownloadInfo, raise PropertyChanged
 * for bindings and re-raise the events. CancelRequest works before or during a download; before
 * one starts, it leaves a flag that DoWork checks before it creates the proxy.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms;
using Belrezo.AuthClient;
using Belrezo.AuthClient.EventHandlers;
using Belrezo.Common.Objects;
using Belrezo.Util.Streaming;
using ProgressChangedEventArgs = Belrezo.Util.Streaming.ProgressChangedEventArgs;

namespace Belrezo.AvenueClient.AppServices
{
    public class ClientUpdateDownloader : INotifyPropertyChanged
    {
        private BackgroundWorker _worker;
        /// <summary>
        /// Written by CancelRequest on the caller's thread and read by DoWork, possibly on the
        /// worker thread; volatile makes the worker see the latest write.
        /// </summary>
        private volatile bool _requestCancelled = false;

        /// <summary>
        /// Fraction from 0 to 1 in whole hundredths, e.g. 0.33, shared with DownloadInfo.Progress.
        /// </summary>
        private double _progress = 0;
        private long _bytesRead;
        private long _bytesTotal;
        /// <summary>
        /// DateTime.MinValue means no progress event has arrived yet in this run; otherwise it
        /// holds the time of the last BytesRead notification.
        /// </summary>
        private DateTime _progressTimer;

        private ContentClientProxy _contentProxy;
        private ClientDownload _downloadInfo;
        private FileDownloaderStatus _outDownloadStatus;
        private string _outErrorMsg;

        public delegate void FileDownloadCompleteEventHandler(object sender, EventArgs e);
        public event FileDownloadCompleteEventHandler FileDownloadComplete;
        protected virtual void OnFileDownloadComplete(EventArgs e)
        {
            if (FileDownloadComplete != null)
                FileDownloadComplete(this, e);
        }

        public delegate void FileDownloadProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);
        public event FileDownloadProgressChangedEventHandler FileDownloadProgressChanged;
        protected virtual void OnFileDownloadProgressChanged(ProgressChangedEventArgs e)
        {
            if (FileDownloadProgressChanged != null)
                FileDownloadProgressChanged(this, e);
        }

        public delegate void FileDownloadCancelledEventHandler(object sender, ContentRequestEventArgs e);
        public event FileDownloadCancelledEventHandler FileDownloadCancelled;
        protected virtual void OnFileDownloadCancelled(ContentRequestEventArgs e)
        {
            if (FileDownloadCancelled != null)
                FileDownloadCancelled(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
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

        public double Progress
        {
            get { return _progress; }
        }

        public long BytesRead
        {
            get { return _bytesRead; }
            set { _bytesRead = value; }
        }

        public long BytesTotal
        {
            get { return _bytesTotal; }
            set { _bytesTotal = value; }
        }

        public ClientUpdateDownloader(ClientDownload dlInfo)
        {
            _progress = 0;
            _downloadInfo = dlInfo;
            _outDownloadStatus = FileDownloaderStatus.SUCCESS;
            _outErrorMsg = string.Empty;
        }

        /// <summary>
        /// The status is set in both branches, because DoWork resets it to SUCCESS when a run
        /// starts. With a live proxy, cancelling is handed to it and the flag is cleared. Without a
        /// proxy, the flag makes the next DoWork stop before it connects.
        /// </summary>
        public void CancelRequest()
        {
            _outDownloadStatus = FileDownloaderStatus.REQUEST_CANCELDOWNLOAD;

            if (_contentProxy != null)
            {
                _contentProxy.CancelRequest();
                _requestCancelled = false;
            }
            else
            {
                _requestCancelled = true;
            }
        }

        /// <summary>
        /// Allows one worker at a time and returns silently while one runs;
        /// Worker_RunWorkerCompleted clears _worker so a later call can start again.
        /// </summary>
        public void DoWorkAsync()
        {
            if (_worker != null)
                return;

            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        public void DoWork()
        {
            try
            {
                // Per-run reset: progress starts at 0 in both this object and DownloadInfo, and
                // the timer is marked unset so the first progress event is handled as the start.
                _progress = _downloadInfo.Progress = 0;
                _progressTimer = DateTime.MinValue;
                _outDownloadStatus = FileDownloaderStatus.SUCCESS;

                OnPropertyChanged("BytesRead");
                OnPropertyChanged("BytesTotal");

                // A cancel made before the run: the flag is cleared so the following run isn't
                // cancelled too, and the method returns before any proxy exists.
                if (_requestCancelled)
                {
                    _requestCancelled = false;
                    _outDownloadStatus = FileDownloaderStatus.REQUEST_CANCELDOWNLOAD;
                    return;
                }

                // The service address comes from the contentServiceUri app setting. Assigning the
                // field lets CancelRequest and IsTransferringFile reach this proxy while the
                // download runs.
                using (_contentProxy = new ContentClientProxy(ConfigurationManager.AppSettings["contentServiceUri"]))
                {
                    // Handlers are attached before the download starts, so no progress or cancel
                    // event is missed.
                    _contentProxy.ProgressChanged += new EventHandler<ProgressChangedEventArgs>(ContentProxy_ProgressChanged);
                    _contentProxy.RequestCancelled += new EventHandler<ContentRequestEventArgs>(ContentProxy_RequestCancelled);

                    // A false return means failure; the proxy writes its message into _outErrorMsg
                    // through the ref parameter.
                    if (!_contentProxy.DownloadClientUpdate(_downloadInfo.DownloadPath, true, ref _outErrorMsg))
                    {
                        _outDownloadStatus = FileDownloaderStatus.ERROR_CONTENTDOWNLOADFAILED;
                        return;
                    }
                }
            }
            catch (Exception)
            {
                _outErrorMsg = "An unexptected error occurred while trying to process your download (possibly due to a dropped internet connection or interference).  Please re-attempt your download and contact support if the problem continues.";
                _outDownloadStatus = FileDownloaderStatus.ERROR_UNKNOWN;
                return;
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }

        /// <summary>
        /// Runs after DoWork, when the status and error fields are final. BackgroundWorker raises
        /// this on the context that started it, so when started from the UI thread,
        /// FileDownloadComplete handlers run there.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnFileDownloadComplete(EventArgs.Empty);
            _worker.Dispose();
            _worker = null;
        }

        /// <summary>
        /// The proxy reported a cancel: the status records it and the proxy's own args are passed
        /// on to subscribers.
        /// </summary>
        private void ContentProxy_RequestCancelled(object sender, ContentRequestEventArgs e)
        {
            _outDownloadStatus = FileDownloaderStatus.REQUEST_CANCELDOWNLOAD;
            OnFileDownloadCancelled(e);
        }

        private void ContentProxy_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _bytesRead = e.Position;
            _bytesTotal = e.Length;

            // Truncates to whole percent, then scales back to a fraction: 1000 of 3000 bytes gives
            // 33.33, then 33, then 0.33.
            double pctRead = (int)((double)_bytesRead / (double)_bytesTotal * 100.0);
            pctRead /= 100.0;

            // On the first event of a run, only the timer starts and the current values are
            // announced; _progress isn't updated until a later event.
            if (_progressTimer == DateTime.MinValue)
            {
                _progressTimer = DateTime.Now;

                OnPropertyChanged("Progress");
                OnPropertyChanged("BytesRead");
                OnPropertyChanged("BytesTotal");
            }
            else
            {
                // Progress is raised only when the hundredth changes, which limits it to about 100
                // notifications per download.
                if (_progress != pctRead)
                {
                    _progress = _downloadInfo.Progress = pctRead;
                    OnPropertyChanged("Progress");
                }

                DateTime curDT = DateTime.Now;
                // BytesRead is throttled to one notification per 250 ms, except when progress
                // reaches 1, so the final count is always shown.
                if (curDT.Subtract(_progressTimer).TotalMilliseconds >= 250 || _progress == 1)
                {
                    _progressTimer = curDT;
                    OnPropertyChanged("BytesRead");
                }
            }

            // Raised on every proxy event, without throttling, with the proxy's args passed
            // through.
            OnFileDownloadProgressChanged(e);
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Searches this machine's fixed drives for an app's exe file in the background. On success
    /// OutFilePath holds the folder the exe was found in.
    /// </summary>
    public class AppAutoScanner
    {
        private BackgroundWorker _worker;
        private volatile bool _cancellationPending;
        private string _exeFileName;

        public delegate void AppScanCompleteEventHandler(object sender, EventArgs e);
        public event AppScanCompleteEventHandler AppScanComplete;

        public ApplicationRunError OutStatus { get; private set; }
        public string OutFilePath { get; private set; }

        public AppAutoScanner(string exeFileName)
        {
            _exeFileName = exeFileName;
            OutStatus = ApplicationRunError.AppNotFound;
        }

        public void CancelRequest()
        {
            _cancellationPending = true;
        }

        public void DoWorkAsync()
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += delegate { DoWork(); };
            _worker.RunWorkerCompleted += delegate
            {
                if (AppScanComplete != null)
                    AppScanComplete(this, EventArgs.Empty);
                _worker.Dispose();
                _worker = null;
            };
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Walks each fixed drive folder by folder and stops at the first match. Folders that
        /// cannot be read are skipped. A cancelled search ends as AppNotFound.
        /// </summary>
        public void DoWork()
        {
            OutStatus = ApplicationRunError.AppNotFound;
            OutFilePath = null;
            if (string.IsNullOrEmpty(_exeFileName))
                return;

            Stack<string> folders = new Stack<string>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Fixed && drive.IsReady)
                    folders.Push(drive.RootDirectory.FullName);
            }

            while (folders.Count > 0 && !_cancellationPending)
            {
                string folder = folders.Pop();
                try
                {
                    if (File.Exists(Path.Combine(folder, _exeFileName)))
                    {
                        OutFilePath = folder;
                        OutStatus = ApplicationRunError.Success;
                        return;
                    }
                    foreach (string sub in Directory.GetDirectories(folder))
                    {
                        // Links are not followed, so a folder is never visited twice.
                        if ((File.GetAttributes(sub) & FileAttributes.ReparsePoint) == 0)
                            folders.Push(sub);
                    }
                }
                catch (Exception)
                {
                    // Unreadable folders are skipped.
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;

using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Lists software found in the registry, minus programs already recorded as store installs.
    /// Results are in OutApps, OutTotalAppCount, OutSuccess and OutErrorMsg.
    /// </summary>
    public class ExistingAppLoader : AVClientInfo
    {
        public delegate void AppLoadCompleteEventHandler(object sender, EventArgs e);
        public event AppLoadCompleteEventHandler AppLoadComplete;

        private Thread _worker;

        private bool _bindPager;

        private List<SystemFileMetaInfo> _outApps;
        private long _outTotalAppCount;

        public bool BindPager
        {
            get { return _bindPager; }
            set { _bindPager = value; }
        }

        public List<SystemFileMetaInfo> OutApps
        {
            get { return _outApps; }
        }

        public long OutTotalAppCount
        {
            get { return _outTotalAppCount; }
        }

        public ExistingAppLoader()
        {
            this._outTotalAppCount = 0;
            this._outApps = null;
        }

        void Worker_DoWork()
        {
            this.DoWork();
        }

        protected virtual void OnAppLoadComplete(EventArgs e)
        {
            if (AppLoadComplete != null)
            {
                AppLoadComplete(this, e);
            }
        }

        public void DoWorkAsync()
        {
            // DoWork runs on a new STA thread, and AppLoadComplete is raised on that thread. UI
            // handlers have to marshal back to the dispatcher.
            this._worker = new Thread(this.Worker_DoWork);
            this._worker.SetApartmentState(ApartmentState.STA);
            this._worker.Start();
        }

        public void DoWork()
        {
            // go query the system for installed software
            this._outApps = RegistryUtils.GetInstalledSoftware();

            // now that we have our list of apps, lets check and
            // see if we have written install logs for them.  If we have,
            // remove them from the list, they've already been accounted
            // for.
            List<SystemFileMetaInfo> existing = new List<SystemFileMetaInfo>();
            if (this._outApps != null)
            {
                foreach (SystemFileMetaInfo sfmi in this._outApps)
                {
                    // get the file name, does that exist in our cache?
                    string[] pathParts = sfmi.FilePath.Split('\\');
                    // Takes the text after the last backslash, e.g. "C:\Apps\Foo\foo.exe" gives
                    // "foo.exe". This name is the key for the install-record lookup.
                    string fileName = pathParts[pathParts.Length - 1];

                    List<ClientDownload> installs = ContentManager.Installs_Get(fileName);
                    if (installs != null)
                    {
                        // remember when we serialized the download info to xml,
                        // we always appended the exe name on the end of the path,
                        // so append it here for this check.
                        foreach (ClientDownload install in installs)
                        {
                            string p = install.InstallPath + "\\" + install.ExeFileName;
                            // A match needs the exact, case-sensitive full path built from the
                            // install record.
                            if (p.Equals(sfmi.FilePath))
                            {
                                // Matches are collected first because removing from _outApps
                                // inside its own foreach would throw. A path matched by two
                                // records is added twice, and the second Remove does nothing.
                                existing.Add(sfmi);
                            }
                        }
                    }
                }
            }

            // now remove those items that are already accounted for.
            foreach (SystemFileMetaInfo sfmi in existing)
            {
                this._outApps.Remove(sfmi);
            }

            // now that we have filtered (as best as we can be) apps that the user
            // might have installed through our backoffice, we'll report an error if
            // we didn't get back a valid list of apps.
            this.OutSuccess = (this._outApps != null);
            // Only a null list from the registry counts as failure. An empty list succeeds with a
            // count of 0.
            if (this.OutSuccess)
            {
                this._outTotalAppCount = this._outApps.Count;
            }
            else
            {
                this.OutErrorMsg = "There was a problem loading up installed applications.  Please try reloading the page and if the problem continues, contact support.";
            }

            // set this thread pointer to null so that it can
            // be better cleaned up by the garbage collector
            _worker = null;
            // Raised last, after every output has been set, so handlers can read them directly.
            this.OnAppLoadComplete(EventArgs.Empty);
        }
    }
}

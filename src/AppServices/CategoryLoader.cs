/*
 * Loads the category list from the service through AVClientManager.LoadCategories, either on the
 * caller's thread with DoWork or on a BackgroundWorker with DoWorkAsync. Results land in
 * OutCategories plus the inherited OutSuccess and OutErrorMsg. Only the asynchronous path raises
 * CategoryLoadComplete, so callers of DoWork read the results as soon as it returns.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;

using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.AppServices
{
    public class CategoryLoader : AVClientInfo
    {
        // This class is used to load the categories on the background thread

        #region Public Events

        public delegate void CategoryLoadCompleteEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised after the background load ends, so handlers can read OutCategories and OutSuccess
        /// here.
        /// </summary>
        public event CategoryLoadCompleteEventHandler CategoryLoadComplete;

        protected virtual void OnCategoryLoadComplete(EventArgs e)
        {
            if (CategoryLoadComplete != null)
            {
                CategoryLoadComplete(this, e);
            }
        }

        #endregion

        #region Private Variables

        private BackgroundWorker _worker;
        private List<Category> _outCategories;

        #endregion

        #region Public Properties

        /// <summary>
        /// Stays null until DoWork has run.
        /// </summary>
        public List<Category> OutCategories
        {
            get { return _outCategories; }
        }

        #endregion

        public CategoryLoader()
        {
        }

        #region Background Worker

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Handlers run before the worker is disposed and cleared.
            OnCategoryLoadComplete(EventArgs.Empty);

            _worker.Dispose();
            _worker = null;
        }

        #endregion

        public void DoWorkAsync()
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }

        public void DoWork()
        {
            // Out parameters write straight into the field and the inherited error message.
            OutSuccess = AVClientManager.LoadCategories(this.Proxy, out _outCategories, out OutErrorMsg);
        }
    }
}

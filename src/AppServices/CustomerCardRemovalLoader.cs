using System;
using System.Windows;
using System.ComponentModel;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Removes one saved payment card in the background. This loader checks no cancellation flag,
    /// so the completion event always fires.
    /// </summary>
    public class CustomerCardRemovalLoader : AVClientInfo
    {
        #region Items
		//We use BackgroundWorker to create a separate thread for the request a result while the
		//main thread remains running.
        private BackgroundWorker _worker;

        private String _customerCardId;

        #region Event Delegation
        public delegate void CustomerCardRemovalLoadCompleteEventHandler(object sender, EventArgs e);
        public event CustomerCardRemovalLoadCompleteEventHandler CustomerCardRemovalComplete;
        #endregion

        #region Properties
        public String CustomerCardId
        {
            get { return _customerCardId; }
        }
        #endregion
        #endregion //Items

        #region Constructors
        /// <summary>
        /// The card id is fixed for the life of the instance and cannot be changed afterwards.
        /// </summary>
        public CustomerCardRemovalLoader(String cardId)
        {
            _customerCardId = cardId;
        }
        #endregion //Constructors

        #region Methods
		//DoWorkAsync will call our DoWork() method in a separate thread.
        public void DoWorkAsync()
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }
        #endregion

        #region Worker Events

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
			//Once DoWork completes we call our event to notify the User of the results..not the 'worker'
            if (e.Error != null)
            {
                this.OutSuccess = false;
                this.OutErrorMsg = e.Error.Message;
            }
            OnCustomerCardRemovalComplete(EventArgs.Empty);
            // The worker is released only after listeners have run.
            _worker.Dispose();
            _worker = null;
        }
        #endregion //Worker Events
        
        #region Methods
        protected virtual void OnCustomerCardRemovalComplete(EventArgs e)
        {
            // Raised even if CancellationPending is set.
            if (CustomerCardRemovalComplete != null)
            {
                CustomerCardRemovalComplete(this, e);
            }
        }

		//DoWork does the actual call to remove the customer's card.
        public void DoWork()
        {
            // This runs on the worker thread. Read OutSuccess and OutErrorMsg only after
            // CustomerCardRemovalComplete fires.
            this.OutSuccess = AVClientManager.Customer_RemoveCard(this.Proxy, _customerCardId, out this.OutErrorMsg);
        }
        #endregion //Methods
    }
}

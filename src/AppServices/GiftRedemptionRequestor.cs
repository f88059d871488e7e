/*
 * Redeems a gift code on a background thread and reports back through an event. A caller sets
 * Email and RedemptionCode, subscribes to GiftRedemptionComplete, then calls DoWorkAsync. The
 * worker runs DoWork, which passes Proxy, the email and the code to AVClientManager.Gifts_Redeem
 * and stores the result in the inherited OutSuccess and OutErrorMsg and in OutGift. When the
 * worker finishes, the completion handler raises the event unless CancellationPending is set, then
 * disposes that worker.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.AppServices
{
    public class GiftRedemptionRequestor : AVClientInfo
    {
        #region Items
		//We use BackgroundWorker to create a separate thread for the request a result while the
		//main thread remains running.
        
        #region privates
        private BackgroundWorker _worker;
        
		private string _email;
        private string _redemptionCode;
        /// <summary>
        /// Set only by DoWork, through the out parameter of Gifts_Redeem; OutGift has no setter, so
        /// callers read it after GiftRedemptionComplete fires.
        /// </summary>
        private Gift _outGift;
        #endregion

        #region Event Delegation
        public delegate void GiftRedemptionCompleteEventHandler(object sender, EventArgs e);
        public event GiftRedemptionCompleteEventHandler GiftRedemptionComplete;
        #endregion

        #region Properties
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public string RedemptionCode
        {
            get { return _redemptionCode; }
            set { _redemptionCode = value; }
        }

        public Gift OutGift
        {
            get { return _outGift; }
        }
        #endregion
        #endregion //Items

        #region Constructors
        public GiftRedemptionRequestor()
        {            
            _email = null;
            _redemptionCode = null;
            _outGift = null;
        }
        #endregion //Constructors

        #region Worker Events

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork();
        }
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
			//Once DoWork completes we call our event to notify the User of the results..not the 'worker'
            OnGiftRedemptionComplete(EventArgs.Empty);
            // The sender is the worker that finished. _worker is cleared only while it still
            // points at that worker, so a newer worker started by a second DoWorkAsync call keeps
            // its reference.
            BackgroundWorker worker = (BackgroundWorker)sender;
            worker.Dispose();
            if (_worker == worker) { _worker = null; }
        }
        #endregion //Worker Events
        
        #region Methods
        protected virtual void OnGiftRedemptionComplete(EventArgs e)
        {
            // When CancellationPending is set, no handler runs, but the worker is still disposed
            // afterwards.
            if (CancellationPending) { return; }
            if (GiftRedemptionComplete != null)
            {
                GiftRedemptionComplete(this, e);
            }
        }
		
		
		//DoWorkAsync will call our DoWork() method in a separate thread.
        public void DoWorkAsync()
        {
            // Resetting the flag lets a requestor that was cancelled earlier be reused, since
            // DoWork and the completion handler both read it.
            CancellationPending = false;
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }
		
		//DoWork does the actual call to redeem the gift code.
        public void DoWork()
        {
            // Checked once, before the call; setting the flag while Gifts_Redeem runs does not
            // stop it, only the completion event.
            if (CancellationPending) { return; }
            
            this.OutSuccess = AVClientManager.Gifts_Redeem(this.Proxy, this._email, this._redemptionCode, out this._outGift, out this.OutErrorMsg);
        }
        #endregion //Methods
    }
}

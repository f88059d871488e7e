using System;
using System.Windows;
using System.ComponentModel;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Applies CouponCode in the background. OutCoupon, OutSuccess and OutErrorMsg hold the result
    /// once CouponLoadComplete fires.
    /// </summary>
    public class CouponLoader : AVClientInfo
    {
        #region Items
		//We use BackgroundWorker to create a separate thread for the request a result while the
		//main thread remains running.
        #region privates
        private BackgroundWorker _worker;

        private String _couponCode;
        private Coupon _outCoupon;
        #endregion

        #region Event Delegation
        public delegate void CouponLoadCompleteEventHandler(object sender, EventArgs e);
        public event CouponLoadCompleteEventHandler CouponLoadComplete;
        #endregion

        #region Properties
        public String CouponCode
        {
            get { return _couponCode; }
            set { _couponCode = value; }
        }

        public Coupon OutCoupon
        {
            get { return _outCoupon; }
            // Any value set here is overwritten by the next DoWork call.
            set { _outCoupon = value; }
        }
        #endregion
        #endregion //Items

        #region Constructors
        public CouponLoader()
        {
            _couponCode = null;
            _outCoupon = null;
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
            if (e.Error != null)
            {
                this.OutSuccess = false;
                _outCoupon = null;
                OutErrorMsg = e.Error.Message;
            }
            OnCouponLoadComplete(EventArgs.Empty);
            ((BackgroundWorker)sender).Dispose();
            if (ReferenceEquals(_worker, sender)) { _worker = null; }
        }
        #endregion //Worker Events
        
        #region Methods
        protected virtual void OnCouponLoadComplete(EventArgs e)
        {
            // After a cancel the result is dropped and listeners get no event.
            if (CancellationPending) { return; }

            if (CouponLoadComplete != null)
            {
                CouponLoadComplete(this, e);
            }
        }
		
		//DoWorkAsync will call our DoWork() method in a separate thread.
        public void DoWorkAsync()
        {
            // Clearing the flag lets the same loader run again after a cancel.
            CancellationPending = false;
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();
        }
		
		//DoWork does the actual call to apply the coupon code.
        public void DoWork()
        {
            if (CancellationPending) { return; }
            
            // This runs on the worker thread when started through DoWorkAsync, and on the caller's
            // thread when called directly.
            this.OutSuccess = AVClientManager.Coupon_Apply(this.Proxy, _couponCode, out _outCoupon, out OutErrorMsg);
        }
        #endregion //Methods
    }
}

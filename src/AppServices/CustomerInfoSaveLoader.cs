using System;
using System.ComponentModel;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Saves the customer's billing details and a new payment card in the background. On success
    /// Card carries the MerchantCardId the service gave it.
    /// </summary>
    public class CustomerInfoSaveLoader : AVClientInfo
    {
        private BackgroundWorker _worker;

        public delegate void CustomerInfoSaveCompleteEventHandler(object sender, EventArgs e);
        public event CustomerInfoSaveCompleteEventHandler CustomerInfoSaveComplete;

        public Customer Customer { get; set; }
        public CreditCard Card { get; set; }

        public void DoWorkAsync()
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += delegate { DoWork(); };
            _worker.RunWorkerCompleted += delegate
            {
                if (CustomerInfoSaveComplete != null)
                    CustomerInfoSaveComplete(this, EventArgs.Empty);
                _worker.Dispose();
                _worker = null;
            };
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Updates the customer when the service already has one, creates it otherwise, then adds
        /// the card.
        /// </summary>
        public void DoWork()
        {
            Customer stored;
            string ignored;
            if (AVClientManager.Customer_Get(Proxy, out stored, out ignored) && stored != null)
                OutSuccess = AVClientManager.User_MerchantInfoEdit(Proxy, Customer, out OutErrorMsg);
            else
                OutSuccess = AVClientManager.Customer_Create(Proxy, Customer, out OutErrorMsg);
            if (!OutSuccess)
                return;

            OutSuccess = AVClientManager.Customer_AddCard(Proxy, Card, out OutErrorMsg);
        }
    }
}

using System;
using System.ComponentModel;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.AppServices
{
    /// <summary>
    /// Saves the customer's billing details and a new payment card in the background. On success
    /// Card is the card as the service stored it, with its MerchantCardId.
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
        /// the card and reads the stored card back.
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
            if (!OutSuccess || !string.IsNullOrEmpty(Card.MerchantCardId))
                return;

            if (AVClientManager.Customer_Get(Proxy, out stored, out OutErrorMsg) && stored != null)
            {
                CreditCard saved = stored.Cards.FindLast(c => c.CardName == Card.CardName);
                if (saved != null)
                {
                    Card = saved;
                    return;
                }
            }
            OutSuccess = false;
            OutErrorMsg = "Your card was saved, but it could not be read back.  Please reload the page and choose it from your saved cards.";
        }
    }
}

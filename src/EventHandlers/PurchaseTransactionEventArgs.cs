/*
 * Carries a PurchaseRequest and, once there is one, its PurchaseResponse as event data. Both
 * properties are settable, so a response can be attached after the args are created.
 */
using System;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class PurchaseTransactionEventArgs : EventArgs 
    {
        private PurchaseRequest _purchaseRequest;
        private PurchaseResponse _purchaseResponse;

        public PurchaseRequest PurchaseRequest
        {
            get { return _purchaseRequest; }
            set { _purchaseRequest = value; }
        }
        public PurchaseResponse PurchaseResponse
        {
            get { return _purchaseResponse;}
            set { _purchaseResponse = value; }
        }

        /// <summary>
        /// The single-argument form leaves the response null.
        /// </summary>
        public PurchaseTransactionEventArgs(PurchaseRequest req)
            : this(req, null)
        { }
        public PurchaseTransactionEventArgs(PurchaseRequest req, PurchaseResponse resp)
        {
            _purchaseRequest = req;
            _purchaseResponse = resp;
        }
    }
}

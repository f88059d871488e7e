/*
 * Event arguments that carry a list of product purchase requests to event handlers.
 */
using System;
using System.Collections.Generic;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.EventHandlers
{
    /// <summary>
    /// Product Purchase Event Arguments Class
    /// </summary>
    public class ProductPurchaseEventArgs : EventArgs
    {
        #region Private Members

        /// <summary>
        /// Holds the list reference passed in, so changes a handler makes to it are seen by the
        /// raiser and by other handlers; null is accepted.
        /// </summary>
        private List<ProductPurchaseRequest> _products;
        #endregion Private Members
        #region Public Properties

        public List<ProductPurchaseRequest> Products
        {
            get
            {
                return _products;
            }
            set
            {
                _products = value;
            }
        }

        #endregion Public Properties

        #region Constructor(s)

        public ProductPurchaseEventArgs(List<ProductPurchaseRequest> products)
        {
            _products = products;
        }

        #endregion Constructor(s)
    }
}

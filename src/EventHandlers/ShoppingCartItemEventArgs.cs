/*
 * Event data pairing a cart purchase request with a flag that tells handlers whether the operation
 * on that item failed.
 */
using System;

using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.EventHandlers
{
    /// <summary>
    /// Summary description for ShoppingCartItemEventArgs.
    /// </summary>
    public class ShoppingCartItemEventArgs : EventArgs
    {
        private ProductPurchaseRequest _product = null;
        private bool _failed = false;

        public ProductPurchaseRequest Product
        {
            get { return _product; }
            set { _product = value; }
        }

        public bool Failed
        {
            get { return _failed; }
            set { _failed = value; }
        }

        /// <summary>
        /// Both values are set here and stay writable afterwards through the properties.
        /// </summary>
        public ShoppingCartItemEventArgs(ProductPurchaseRequest p, bool failed)
        {
            _product = p;
            _failed = failed;
        }
    }
}

using System;

using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.EventHandlers
{
    /// <summary>
    /// Carries a wish list item and whether the action on it failed.
    /// </summary>
    public class WishListItemEventArgs : EventArgs
    {
        private Product _product;
        private bool _failed;
        public Product Product
        {
            get { return this._product; }
            set { this._product = value; }
        }
        public bool Failed
        {
            get { return this._failed; }
            set { this._failed = value; }
        }

        public WishListItemEventArgs(Product product, bool failed)
        {
            this._product = product;
            this._failed = failed;
        }
    }
}

using System;

using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.EventHandlers
{
    /// <summary>
    /// Carries the Product that was clicked, or whose action button was pressed.
    /// </summary>
    public class ProductClickEventArgs : EventArgs
    {
        private Product _product;
        public Product Product
        {
            get { return this._product; }
            set { this._product = value; }
        }

        public ProductClickEventArgs(Product p)
        {
            this._product = p;
        }
    }
}

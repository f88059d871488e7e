/*
 * Event data holding a single Product, set by the constructor and replaceable later through the
 * Product property.
 */
using System;

using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class ProductInstallButtonEventArgs : EventArgs
    {
        private Product _product;
        public Product Product 
        {
            get { return this._product; }
            set { this._product = value; }
        }

        public ProductInstallButtonEventArgs(Product p)
        {
            this._product = p;
        }
    }
}

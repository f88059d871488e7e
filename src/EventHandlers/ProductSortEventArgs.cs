/*
 * Holds one ProductSort. Sort can also be set, so a handler can change it, and any code holding
 * the same instance sees the new value.
 */
using System;
using Belrezo.Common.Search;

namespace Belrezo.AvenueClient.EventHandlers
{
    /// <summary>
    /// Carries the chosen product sort to handlers.
    /// </summary>
    public class ProductSortEventArgs : EventArgs
    {
        private ProductSort _sort;
        public ProductSort Sort
        {
            get { return this._sort; }
            set { this._sort = value; }
        }

        public ProductSortEventArgs(ProductSort sort)
        {
            this._sort = sort;
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Collections;
namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// The store homepage.
    /// </summary>
    public partial class StoreHome : AVPageBase
    {
        #region event implementation

        /// <summary>Raised when a product is selected.</summary>
        public event ProductSelectedEventHandler ProductSelected;

        /// <summary>Represents the method that will handle the ProductSelected event for the StoreHome class.</summary>
        /// <param name="sender">The request sender.</param>
        /// <param name="e">The ProductClickEventArgs.</param>
        public delegate void ProductSelectedEventHandler(object sender, ProductClickEventArgs e);

        #endregion event implementation


        #region ctor

        /// <summary>Initializes a new instance of the StoreHome class.</summary>
        public StoreHome()
        {
            InitializeComponent();
        }

        #endregion ctor

        #region handlers

        /// <summary>Handles the LOADED event.</summary>
        /// <param name="sender">The request sender.</param>
        /// <param name="e">The request arguments.</param>
        private void AVPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            //build a promotions parameter to get featured, advertising and news widgets
            Belrezo.Common.Search.PromotionParameter param = new Belrezo.Common.Search.PromotionParameter();
            // Loaded can fire more than once, for example after navigating back, so the loader is
            // cleared before each load to avoid duplicate widgets.
            param.PromoTypeList.Add(PromotionType.Featured);
            // Removing a type from this list stops that widget kind from appearing on the home
            // page.
            param.PromoTypeList.Add(PromotionType.Advertising);
            param.PromoTypeList.Add(PromotionType.NewsBlip);


            //clear the promotions
            this.fvLoader.ClearPromotions();

            //load the promotions
            this.fvLoader.LoadPromotions(param);
        }
        
        /// <summary>Responds to product selection events of child widget controls.</summary>
        /// <param name="sender">The request sender</param>
        /// <param name="e">The request arguments</param>
        private void HandleProductClick(object sender, ProductClickEventArgs e)
        {
            //raise the product clicked event
            OnProductSelected(sender, e);
        }

        #endregion handlers

        #region helpers

        /// <summary>
        /// Raises the ProductSelected event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnProductSelected(object sender, ProductClickEventArgs e)
        {
            // The sender passed in is kept, so subscribers see the widget that was clicked rather
            // than StoreHome. The null check covers having no subscribers.
            if (ProductSelected != null)
                ProductSelected(sender, e);
        }

        #endregion helpers
    }
}

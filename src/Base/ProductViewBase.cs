/*
 * Defines a base control that exposes eight product actions as events, each with the same sender
 * and ProductClickEventArgs signature. Derived views call the matching protected On* method from
 * their own UI handlers. That method checks for subscribers and raises the event with this control
 * as sender. The control itself holds no product state, so all product data reaches listeners only
 * through the event arguments passed in.
 */
using System.Windows;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Base
{
    /// <summary>
    /// Base class for displaying product content
    /// </summary>
    public class ProductViewBase : AVUserControlBase
    {
        #region Delegates
        /// <summary>
        /// All eight delegates share one signature, so a single method taking ProductClickEventArgs
        /// can be attached to any of these events.
        /// </summary>
        public delegate void ProductClickEventHandler(object sender, ProductClickEventArgs e);
        public delegate void GetItNowEventHandler(object sender, ProductClickEventArgs e);
        public delegate void LaunchApplicationEventHandler(object sender, ProductClickEventArgs e);
        public delegate void InstallApplicationEventHandler(object sender, ProductClickEventArgs e);
        public delegate void RedownloadApplicationEventHandler(object sender, ProductClickEventArgs e);
        public delegate void AddToWishlistEventHandler(object sender, ProductClickEventArgs e);
        public delegate void AddToCartEventHandler(object sender, ProductClickEventArgs e);
        public delegate void AddAsGiftEventHandler(object sender, ProductClickEventArgs e);
        #endregion //Delegates

        #region Events
        /// <summary>
        /// Each event is null until something subscribes, so derived classes raise them only
        /// through the matching On* method rather than invoking them directly.
        /// </summary>
        public event ProductClickEventHandler ProductClick;
        public event GetItNowEventHandler GetItNow;
        public event LaunchApplicationEventHandler LaunchApplication;
        public event InstallApplicationEventHandler InstallApplication;
        public event RedownloadApplicationEventHandler RedownloadApplication;
        public event AddToWishlistEventHandler AddToWishlist;
        public event AddToCartEventHandler AddToCart;
        public event AddAsGiftEventHandler AddAsGift;

        /// <summary>
        /// With no subscriber attached the call does nothing; an override that does not call the
        /// base method stops the event from being raised at all.
        /// </summary>
        protected virtual void OnProductClick(ProductClickEventArgs e)
        {
            if (ProductClick != null)
            {
                ProductClick(this, e);
            }
        }

        protected virtual void OnGetItNow(ProductClickEventArgs e)
        {
            if (GetItNow != null)
            {
                GetItNow(this, e);
            }
        }

        protected virtual void OnLaunchApplication(ProductClickEventArgs e)
        {
            if (LaunchApplication != null)
            {
                LaunchApplication(this, e);
            }
        }

        protected virtual void OnInstallApplication(ProductClickEventArgs e)
        {
            if (InstallApplication != null)
            {
                InstallApplication(this, e);
            }
        }

        protected virtual void OnRedownloadApplication(ProductClickEventArgs e)
        {
            if (RedownloadApplication != null)
            {
                RedownloadApplication(this, e);
            }
        }

        protected virtual void OnAddToWishlist(ProductClickEventArgs e)
        {
            if (AddToWishlist != null)
            {
                AddToWishlist(this, e);
            }
        }

        protected virtual void OnAddToCart(ProductClickEventArgs e)
        {
            if (AddToCart != null)
            {
                AddToCart(this, e);
            }
        }

        /// <summary>
        /// Follows the same pattern as the other seven raisers, so a new product action can be
        /// added by copying a delegate, event and raiser together.
        /// </summary>
        protected virtual void OnAddAsGift(ProductClickEventArgs e)
        {
            if (AddAsGift != null)
            {
                AddAsGift(this, e);
            }
        }
        #endregion //Events
    }
}

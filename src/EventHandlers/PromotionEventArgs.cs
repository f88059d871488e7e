/*
 * Carries a Promotion with an event; unlike ShoppingCartItemEventArgs it does not derive from
 * EventArgs.
 */
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class PromotionEventArgs
    {
        private Promotion _promotion;

        public Promotion Promotion
        {
            get { return _promotion; }
            set { _promotion = value; }
        }

        public PromotionEventArgs(Promotion p)
        {
            _promotion = p;
        }
    }
}

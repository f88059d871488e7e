/*
 * Passes a review mode and a product review together to event handlers; the constructor sets both,
 * and both stay settable by any handler afterwards.
 */
using System;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.EventHandlers
{
    public class ReviewerEventArgs : EventArgs
    {
        private ReviewMode _mode;
        private ProductReview _review;

        public ReviewMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public ProductReview Review
        {
            get { return _review; }
            set { _review = value; }
        }

        public ReviewerEventArgs(ReviewMode mode, ProductReview review)
        {
            _mode = mode;
            _review = review;
        }
    }
}

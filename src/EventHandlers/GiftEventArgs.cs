using System;

namespace Belrezo.AvenueClient.EventHandlers
{
    /// <summary>
    /// Event arguments for gift events.
    /// </summary>
    public class GiftEventArgs : EventArgs
    {
        /// <summary>
        /// The public setters let any handler replace Gift or IsForMe after construction, and later
        /// handlers see that change.
        /// </summary>
        private Belrezo.Common.Objects.Gift _gift;
        private bool _isForMe;

        #region public properties

        /// <summary>
        /// Gets or sets the gift.
        /// </summary>
        public Belrezo.Common.Objects.Gift Gift
        {
            get { return _gift; }
            set { _gift = value; }
        }

        /// <summary>
        /// Gets or sets whether the gift is for me.
        /// </summary>
        public bool IsForMe
        {
            get { return _isForMe; }
            set { _isForMe = value; }
        }

        #endregion public properties

        #region constructors

        /// <summary>
        /// Initializes a new instance of the GiftEventArgs class.
        /// </summary>
        /// <param name="gift">The gift.</param>
        /// <param name="isForMe">Whether the gift is for me.</param>
        public GiftEventArgs(Belrezo.Common.Objects.Gift gift, bool isForMe)
        {
            // No null check is made, so a null gift is stored and exposed as given.
            _gift = gift;
            _isForMe = isForMe;
        }

        #endregion constructors
    }
}

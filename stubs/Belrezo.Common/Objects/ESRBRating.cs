// Stand-in for Belrezo.Common.Objects.ESRBRating (maker's library, not served by any registry): only the members the client uses.
using System;
using Belrezo.Common.Collections;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class ESRBRating
    {
        public ESRBRatings ESRBRatingId { get; set; }
        public string ImagePath { get; set; }
    }
}

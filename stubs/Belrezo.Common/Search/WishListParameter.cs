// Stand-in for Belrezo.Common.Search.WishListParameter (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Search
{
    [Serializable]
    public class WishListParameter
    {
        public int PageNumber { get; set; }
    }
}

// Stand-in for Belrezo.Common.Objects.Category (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class Category
    {
        public uint CategoryId { get; set; }
        public string Name { get; set; }
    }
}

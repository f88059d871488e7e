// Stand-in for Belrezo.Common.Objects.HardwareSettings (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// The computer's capabilities, compared with a product's minimum requirements. Sizes are in
    /// bytes, CPU speed in MHz, resolutions in pixels.
    /// </summary>
    [Serializable]
    public class HardwareSettings
    {
        public Guid MachineId { get; set; }
        public ulong CPUSpeed { get; set; }
        public ulong RAM { get; set; }
        public ulong VideoCardMemory { get; set; }
        public ulong AvailableDiskSpace { get; set; }
        public ulong HorizontalScreenRes { get; set; }
        public ulong VerticalScreenRes { get; set; }
    }
}

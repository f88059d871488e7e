// Stand-in for Belrezo.Common.Objects.ProductVersion (maker's library, not served by any registry): only the members the client uses.
using System;

namespace Belrezo.Common.Objects
{
    /// <summary>
    /// One released version of a product: what it is and how its installer is run.
    /// </summary>
    [Serializable]
    public class ProductVersion
    {
        public ulong ProductVersionId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime DateCreated { get; set; }
        public DevelopmentStage DevStage { get; set; }

        // The installer file.
        public string FileName { get; set; }
        public ulong MediaSize { get; set; }
        public uint CheckSum { get; set; }
        public string SilentInstallOptions { get; set; }

        // The program the installer puts in place.
        public string ExeFileName { get; set; }
        public string ExeArgs { get; set; }
    }
}

// Stand-in for Belrezo.Util.Helpers.SystemFileMetaInfo (maker's library, not served by any registry): only the members the client uses.
namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// An executable of a program installed on this machine.
    /// </summary>
    public class SystemFileMetaInfo
    {
        public SystemFileMetaInfo(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>Full path of the executable.</summary>
        public string FilePath { get; private set; }

        public override string ToString()
        {
            return FilePath;
        }
    }
}

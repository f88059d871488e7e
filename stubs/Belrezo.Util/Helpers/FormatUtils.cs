// Stand-in for Belrezo.Util.Helpers.FormatUtils (maker's library, not served by any registry): only the members the client uses.
using System.Globalization;

namespace Belrezo.Util.Helpers
{
    public static class FormatUtils
    {
        private static readonly string[] _byteUnits = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB" };
        private static readonly string[] _bitUnits = { "b", "Kb", "Mb", "Gb", "Tb", "Pb", "Eb", "Zb" };

        /// <summary>
        /// Byte count as text in binary units, e.g. 1610612736 gives "1.5 GB".
        /// </summary>
        public static string FormatSpace(ulong bytes)
        {
            return Scale(bytes, 1024.0, _byteUnits);
        }

        /// <summary>
        /// Bytes per second as a bit count in decimal units, e.g. 150000 gives "1.2 Mb"; the
        /// caller appends "ps".
        /// </summary>
        public static string FormatSpaceAsBits(ulong bytesPerSecond)
        {
            return Scale((double)bytesPerSecond * 8.0, 1000.0, _bitUnits);
        }

        private static string Scale(double value, double step, string[] units)
        {
            int unit = 0;
            while (value >= step && unit < units.Length - 1)
            {
                value /= step;
                unit++;
            }
            string number = (unit == 0)
                ? value.ToString("0", CultureInfo.CurrentCulture)
                : value.ToString("0.#", CultureInfo.CurrentCulture);
            return number + " " + units[unit];
        }
    }
}

// Stand-in for Belrezo.Util.Helpers.HWManager (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Belrezo.Common.Objects;
using Microsoft.Win32;

namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// Hardware inventory of this machine, read once when the object is created, from the
    /// registry, the Win32 API and WMI (video card only). A value that cannot be read is left empty or 0.
    /// </summary>
    public class HWManager
    {
        private readonly ulong _cpuMHz;
        private readonly ulong _screenWidth;
        private readonly ulong _screenHeight;

        public HWManager()
        {
            OSName = Safe(() => ReadWindowsProductName(), null) ?? Environment.OSVersion.Platform.ToString();
            OSVersion = Environment.OSVersion.Version.ToString();
            CoreCount = Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture);

            string cpuName = null;
            ulong cpuMHz = 0;
            Safe(() => { ReadWindowsCpu(out cpuName, out cpuMHz); return true; }, false);
            CPUName = cpuName ?? Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? string.Empty;
            _cpuMHz = cpuMHz;
            CoreCPUSpeed = cpuMHz.ToString(CultureInfo.InvariantCulture);

            PhysicalMemory = Safe(() => ReadWindowsMemory(), 0UL);

            string videoName = null;
            ulong videoMemory = 0;
            Safe(() => { ReadWmiVideo(out videoName, out videoMemory); return true; }, false);
            VideoCardName = videoName ?? string.Empty;
            VideoCardMemory = videoMemory;

            ScreenInfo screen = ScreenInfo.Primary;
            if (screen != null)
            {
                _screenWidth = (ulong)Math.Max(0, screen.DeviceBounds.Width);
                _screenHeight = (ulong)Math.Max(0, screen.DeviceBounds.Height);
            }
            HorizontalScreenRes = _screenWidth.ToString(CultureInfo.InvariantCulture);
            VerticalScreenRes = _screenHeight.ToString(CultureInfo.InvariantCulture);

            AvailableDiskSpace = Safe(() => ReadAvailableDiskSpace(), 0UL);
            HasAudioCard = Safe(() => waveOutGetNumDevs() > 0, false);
            HasNetworkConnection = Safe(() => NetworkInterface.GetIsNetworkAvailable(), false);
        }

        /// <summary>Operating system name, e.g. "Windows 10 Pro".</summary>
        public string OSName { get; private set; }

        /// <summary>Operating system version number.</summary>
        public string OSVersion { get; private set; }

        /// <summary>Processor model name.</summary>
        public string CPUName { get; private set; }

        /// <summary>Processor clock speed in MHz.</summary>
        public string CoreCPUSpeed { get; private set; }

        /// <summary>Number of logical processors.</summary>
        public string CoreCount { get; private set; }

        /// <summary>Installed memory in bytes.</summary>
        public ulong PhysicalMemory { get; private set; }

        /// <summary>Name of the primary video card.</summary>
        public string VideoCardName { get; private set; }

        /// <summary>Memory of the primary video card in bytes.</summary>
        public ulong VideoCardMemory { get; private set; }

        /// <summary>Width of the primary display in pixels.</summary>
        public string HorizontalScreenRes { get; private set; }

        /// <summary>Height of the primary display in pixels.</summary>
        public string VerticalScreenRes { get; private set; }

        /// <summary>Free space in bytes on the system drive.</summary>
        public ulong AvailableDiskSpace { get; private set; }

        /// <summary>True when an audio output device is present.</summary>
        public bool HasAudioCard { get; private set; }

        /// <summary>True when a network connection is up.</summary>
        public bool HasNetworkConnection { get; private set; }

        /// <summary>
        /// Snapshot of this machine for the product compatibility checks: CPU speed in MHz,
        /// memory, video memory and free disk space in bytes, screen size in pixels. MachineId is
        /// left empty for the caller to set.
        /// </summary>
        public static HardwareSettings HardwareSettings_Get()
        {
            HWManager hw = new HWManager();
            HardwareSettings settings = new HardwareSettings();
            settings.CPUSpeed = hw._cpuMHz;
            settings.RAM = hw.PhysicalMemory;
            settings.VideoCardMemory = hw.VideoCardMemory;
            settings.AvailableDiskSpace = hw.AvailableDiskSpace;
            settings.HorizontalScreenRes = hw._screenWidth;
            settings.VerticalScreenRes = hw._screenHeight;
            return settings;
        }

        private static T Safe<T>(Func<T> read, T fallback)
        {
            try
            {
                return read();
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        #region Windows

        private static string ReadWindowsProductName()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false))
            {
                string name = (key == null) ? null : key.GetValue("ProductName") as string;
                return string.IsNullOrEmpty(name) ? null : name.Trim();
            }
        }

        private static void ReadWindowsCpu(out string name, out ulong mhz)
        {
            name = null;
            mhz = 0;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", false))
            {
                if (key == null)
                {
                    return;
                }
                string text = key.GetValue("ProcessorNameString") as string;
                name = string.IsNullOrEmpty(text) ? null : text.Trim();
                object speed = key.GetValue("~MHz");
                if (speed is int)
                {
                    mhz = (ulong)(uint)(int)speed;
                }
            }
        }

        private static ulong ReadWindowsMemory()
        {
            MEMORYSTATUSEX status = new MEMORYSTATUSEX();
            status.dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            return GlobalMemoryStatusEx(ref status) ? status.ullTotalPhys : 0UL;
        }

        // Kept in its own method so System.Management is only loaded on Windows.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReadWmiVideo(out string name, out ulong memory)
        {
            name = null;
            memory = 0;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, AdapterRAM FROM Win32_VideoController"))
            using (ManagementObjectCollection results = searcher.Get())
            {
                foreach (ManagementBaseObject item in results)
                {
                    using (item)
                    {
                        ulong ram = 0;
                        object value = item["AdapterRAM"];
                        if (value != null)
                        {
                            ram = Convert.ToUInt64(value, CultureInfo.InvariantCulture);
                        }
                        // The card with the most memory is taken as the one games run on.
                        if (name == null || ram > memory)
                        {
                            name = item["Name"] as string;
                            memory = ram;
                        }
                    }
                }
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

        [DllImport("winmm.dll")]
        private static extern uint waveOutGetNumDevs();

        #endregion

        private static ulong ReadAvailableDiskSpace()
        {
            long free = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory)).AvailableFreeSpace;
            return (free > 0) ? (ulong)free : 0UL;
        }
    }
}

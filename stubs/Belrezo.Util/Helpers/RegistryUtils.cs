// Stand-in for Belrezo.Util.Helpers.RegistryUtils (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// Per-user application values under HKEY_CURRENT_USER\Software\&lt;appKey&gt;, and the list of
    /// installed programs from the machine's "Uninstall" and "App Paths" keys.
    /// </summary>
    public static class RegistryUtils
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";

        /// <summary>
        /// Reads a value of the application's key. Returns false (value null) when the key or
        /// value is missing or cannot be read.
        /// </summary>
        public static bool ReadFromRegistry(string appKey, string valueName, out object value)
        {
            value = null;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AppKeyPath(appKey), false))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    value = key.GetValue(valueName);
                    return value != null;
                }
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Writes a string value to the application's key, creating the key when needed. Failures
        /// are thrown to the caller.
        /// </summary>
        public static void WriteToRegistry(string appKey, string valueName, string data)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppKeyPath(appKey)))
            {
                key.SetValue(valueName, data ?? string.Empty, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Writes a number to the application's key with the given value kind (e.g. DWord).
        /// </summary>
        public static void WriteToRegistry(string appKey, string valueName, int data, RegistryValueKind kind)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppKeyPath(appKey)))
            {
                key.SetValue(valueName, data, kind);
            }
        }

        /// <summary>
        /// Executables of the programs installed on this machine: the main executables registered
        /// under "App Paths" and the program icons named by the "Uninstall" entries, each existing
        /// file once. Uninstallers are left out. Returns an empty list when nothing can be read.
        /// </summary>
        public static List<SystemFileMetaInfo> GetInstalledSoftware()
        {
            List<SystemFileMetaInfo> result = new List<SystemFileMetaInfo>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (RegistryKey root in OpenMachineAndUserRoots())
            {
                using (root)
                {
                    try
                    {
                        using (RegistryKey appPaths = root.OpenSubKey(AppPathsKey, false))
                        {
                            if (appPaths != null)
                            {
                                foreach (string name in appPaths.GetSubKeyNames())
                                {
                                    using (RegistryKey app = appPaths.OpenSubKey(name, false))
                                    {
                                        AddExecutable(result, seen, (app == null) ? null : app.GetValue(null) as string);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            foreach (UninstallEntry entry in ReadUninstallEntries())
            {
                if (!entry.IsSystemComponent && !string.IsNullOrEmpty(entry.DisplayName))
                {
                    AddExecutable(result, seen, entry.DisplayIcon);
                }
            }
            return result;
        }

        private static string AppKeyPath(string appKey)
        {
            return @"Software\" + appKey;
        }

        private static void AddExecutable(List<SystemFileMetaInfo> result, HashSet<string> seen, string value)
        {
            string path = ExtractPath(value);
            if (string.IsNullOrEmpty(path) || !path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            string fileName = Path.GetFileName(path);
            if (IsUninstaller(fileName) || !seen.Add(path))
            {
                return;
            }
            if (File.Exists(path))
            {
                result.Add(new SystemFileMetaInfo(path));
            }
        }

        /// <summary>
        /// True for file names that look like an uninstaller ("unins000.exe", "uninstall.exe").
        /// </summary>
        internal static bool IsUninstaller(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            string lower = fileName.ToLowerInvariant();
            return lower.StartsWith("unins") || lower.Contains("uninstall") || lower.StartsWith("uninst");
        }

        /// <summary>
        /// The file path in a registry value such as "\"C:\App\app.exe\",0" or "C:\App\app.exe /x".
        /// </summary>
        internal static string ExtractPath(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            string text = Environment.ExpandEnvironmentVariables(value.Trim());
            if (text.StartsWith("\""))
            {
                int end = text.IndexOf('"', 1);
                return (end > 1) ? text.Substring(1, end - 1) : text.Trim('"');
            }
            int exe = text.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (exe >= 0)
            {
                return text.Substring(0, exe + 4);
            }
            int comma = text.LastIndexOf(',');
            return (comma > 0) ? text.Substring(0, comma) : text;
        }

        /// <summary>
        /// All entries of the "Uninstall" keys of the machine (both registry views) and of the
        /// current user. Unreadable keys are skipped.
        /// </summary>
        internal static List<UninstallEntry> ReadUninstallEntries()
        {
            List<UninstallEntry> entries = new List<UninstallEntry>();
            foreach (RegistryKey root in OpenMachineAndUserRoots())
            {
                using (root)
                {
                    try
                    {
                        using (RegistryKey uninstall = root.OpenSubKey(UninstallKey, false))
                        {
                            if (uninstall == null)
                            {
                                continue;
                            }
                            foreach (string name in uninstall.GetSubKeyNames())
                            {
                                try
                                {
                                    using (RegistryKey app = uninstall.OpenSubKey(name, false))
                                    {
                                        if (app == null)
                                        {
                                            continue;
                                        }
                                        UninstallEntry entry = new UninstallEntry();
                                        entry.DisplayName = app.GetValue("DisplayName") as string;
                                        entry.InstallLocation = app.GetValue("InstallLocation") as string;
                                        entry.UninstallString = app.GetValue("UninstallString") as string;
                                        entry.DisplayIcon = app.GetValue("DisplayIcon") as string;
                                        object systemComponent = app.GetValue("SystemComponent");
                                        entry.IsSystemComponent = (systemComponent is int) && ((int)systemComponent) == 1;
                                        entries.Add(entry);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return entries;
        }

        private static List<RegistryKey> OpenMachineAndUserRoots()
        {
            List<RegistryKey> roots = new List<RegistryKey>();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.Is64BitOperatingSystem)
            {
                TryAddRoot(roots, RegistryHive.LocalMachine, RegistryView.Registry64);
                TryAddRoot(roots, RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            else
            {
                TryAddRoot(roots, RegistryHive.LocalMachine, RegistryView.Default);
            }
            TryAddRoot(roots, RegistryHive.CurrentUser, RegistryView.Default);
            return roots;
        }

        private static void TryAddRoot(List<RegistryKey> roots, RegistryHive hive, RegistryView view)
        {
            try
            {
                roots.Add(RegistryKey.OpenBaseKey(hive, view));
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// The values read from one "Uninstall" registry entry.
    /// </summary>
    internal sealed class UninstallEntry
    {
        public string DisplayName;
        public string InstallLocation;
        public string UninstallString;
        public string DisplayIcon;
        public bool IsSystemComponent;
    }
}

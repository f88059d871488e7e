// Stand-in for Belrezo.Util.Helpers.InstallationUtils and its nested delegates (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Belrezo.Util.Logging;

namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// Runs installers and uninstallers and waits for them, and finds the uninstall information
    /// registered for an install folder.
    /// </summary>
    public class InstallationUtils
    {
        private const int ErrorCancelled = 1223;        // ERROR_CANCELLED: the user declined elevation.
        private const int InstallUserExit = 1602;       // ERROR_INSTALL_USEREXIT
        private const int Failed = -1;

        public delegate void InstallInitializingEventHandler(object sender, EventArgs e);

        public delegate void InstallInitializeProgressEventHandler(object sender, InstallProgressEventArgs e);

        public delegate void InstallInProgressEventHandler(object sender, EventArgs e);

        /// <summary>Raised once when an install starts, before it is prepared.</summary>
        public event InstallInitializingEventHandler InstallInitializing;

        /// <summary>Raised while the install is prepared (0 to 100 percent).</summary>
        public event InstallInitializeProgressEventHandler InstallInitializeProgress;

        /// <summary>Raised when the installer process has been started.</summary>
        public event InstallInProgressEventHandler InstallInProgress;

        /// <summary>
        /// Runs the installer at <paramref name="installerPath"/> with its silent options and waits
        /// for it. A Windows Installer package (.msi) runs through msiexec, with
        /// <paramref name="destination"/> (when given) as TARGETDIR; any other file is run itself
        /// with the options as its arguments. Returns the installer's exit code, 1602 when the user
        /// declined to let it run elevated, and -1 when it could not be started at all.
        /// </summary>
        public int PerformInstall(string installerPath, string silentInstallOptions, string destination)
        {
            OnInstallInitializing(EventArgs.Empty);
            OnInstallInitializeProgress(new InstallProgressEventArgs(0));

            if (string.IsNullOrEmpty(installerPath) || !File.Exists(installerPath))
            {
                EventLogger.LogError("Installer not found: " + installerPath);
                return Failed;
            }

            string options = (silentInstallOptions ?? string.Empty).Trim();
            string target = string.IsNullOrEmpty(destination) ? null : destination.TrimEnd('\\', '/');
            if (!string.IsNullOrEmpty(target))
            {
                try
                {
                    Directory.CreateDirectory(target);
                }
                catch (Exception ex)
                {
                    EventLogger.LogException(ex, "Unable to create the install folder: " + target);
                    return Failed;
                }
            }

            ProcessStartInfo startInfo;
            if (string.Equals(Path.GetExtension(installerPath), ".msi", StringComparison.OrdinalIgnoreCase))
            {
                string arguments = "/i \"" + Path.GetFullPath(installerPath) + "\"";
                if (options.Length > 0)
                {
                    arguments += " " + options;
                }
                if (!string.IsNullOrEmpty(target))
                {
                    arguments += " TARGETDIR=\"" + target + "\"";
                }
                startInfo = new ProcessStartInfo("msiexec.exe", arguments);
            }
            else
            {
                startInfo = new ProcessStartInfo(Path.GetFullPath(installerPath), options);
            }
            startInfo.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(installerPath));

            OnInstallInitializeProgress(new InstallProgressEventArgs(100));
            return RunAndWait(startInfo, true);
        }

        /// <summary>
        /// Runs an uninstall command line as registered in the "UninstallString" value and waits
        /// for it. Returns its exit code, 1602 when the user declined elevation, and -1 when it
        /// could not be started.
        /// </summary>
        public int PerformUninstall(string uninstallCommand)
        {
            if (string.IsNullOrEmpty(uninstallCommand))
            {
                return Failed;
            }
            string fileName;
            string arguments;
            SplitCommandLine(uninstallCommand, out fileName, out arguments);
            if (string.IsNullOrEmpty(fileName))
            {
                return Failed;
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            return RunAndWait(startInfo, false);
        }

        /// <summary>
        /// Finds what can uninstall the program in <paramref name="installPath"/>:
        /// <paramref name="regKeys"/> gets the "Uninstall" registry entries whose install folder
        /// contains that path or lies inside it, or whose uninstaller lies inside it;
        /// <paramref name="exeFiles"/> gets their uninstall commands plus any uninstaller
        /// executable found in the folder itself. Returns false when the path is empty or the
        /// search failed.
        /// </summary>
        public bool GetUninstallInfo(string installPath, out HashSet<UninstallRegKeys> regKeys, out HashSet<string> exeFiles)
        {
            regKeys = new HashSet<UninstallRegKeys>();
            exeFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(installPath))
            {
                return false;
            }

            try
            {
                string folder = NormalizeFolder(installPath);
                foreach (UninstallEntry entry in RegistryUtils.ReadUninstallEntries())
                {
                    if (string.IsNullOrEmpty(entry.UninstallString))
                    {
                        continue;
                    }
                    bool matches = false;
                    string location = NormalizeFolder(entry.InstallLocation);
                    if (!string.IsNullOrEmpty(location))
                    {
                        matches = IsSameOrInside(folder, location) || IsSameOrInside(location, folder);
                    }
                    if (!matches)
                    {
                        string uninstaller = RegistryUtils.ExtractPath(entry.UninstallString);
                        string uninstallerFolder = string.IsNullOrEmpty(uninstaller) ? null : NormalizeFolder(SafeDirectoryName(uninstaller));
                        matches = !string.IsNullOrEmpty(uninstallerFolder) && IsSameOrInside(uninstallerFolder, folder);
                    }
                    if (matches)
                    {
                        regKeys.Add(new UninstallRegKeys(entry.InstallLocation, entry.UninstallString));
                        exeFiles.Add(entry.UninstallString);
                    }
                }

                if (Directory.Exists(installPath))
                {
                    foreach (string file in Directory.GetFiles(installPath, "*.exe", SearchOption.TopDirectoryOnly))
                    {
                        if (RegistryUtils.IsUninstaller(Path.GetFileName(file)) && !ContainsPath(exeFiles, file))
                        {
                            exeFiles.Add("\"" + file + "\"");
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "Unable to read the uninstall information for: " + installPath);
                return false;
            }
        }

        protected virtual void OnInstallInitializing(EventArgs e)
        {
            InstallInitializingEventHandler handler = InstallInitializing;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnInstallInitializeProgress(InstallProgressEventArgs e)
        {
            InstallInitializeProgressEventHandler handler = InstallInitializeProgress;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnInstallInProgress(EventArgs e)
        {
            InstallInProgressEventHandler handler = InstallInProgress;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private int RunAndWait(ProcessStartInfo startInfo, bool raiseInProgress)
        {
            // Through the shell on Windows so that an installer that needs elevation gets the UAC
            // prompt instead of failing to start.
            startInfo.UseShellExecute = (Environment.OSVersion.Platform == PlatformID.Win32NT);
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        return Failed;
                    }
                    if (raiseInProgress)
                    {
                        OnInstallInProgress(EventArgs.Empty);
                    }
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Win32Exception ex)
            {
                if (ex.NativeErrorCode == ErrorCancelled)
                {
                    return InstallUserExit;
                }
                EventLogger.LogException(ex, "Unable to start: " + startInfo.FileName + " " + startInfo.Arguments);
                return Failed;
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex, "Unable to start: " + startInfo.FileName + " " + startInfo.Arguments);
                return Failed;
            }
        }

        /// <summary>
        /// Splits "\"C:\App\uninst.exe\" /S" or "MsiExec.exe /X{...}" into program and arguments.
        /// </summary>
        private static void SplitCommandLine(string commandLine, out string fileName, out string arguments)
        {
            string text = Environment.ExpandEnvironmentVariables(commandLine.Trim());
            if (text.StartsWith("\""))
            {
                int end = text.IndexOf('"', 1);
                if (end > 1)
                {
                    fileName = text.Substring(1, end - 1);
                    arguments = text.Substring(end + 1).Trim();
                    return;
                }
                fileName = text.Trim('"');
                arguments = string.Empty;
                return;
            }

            int exe = text.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (exe >= 0)
            {
                fileName = text.Substring(0, exe + 4);
                arguments = text.Substring(exe + 4).Trim();
                return;
            }

            int space = text.IndexOf(' ');
            fileName = (space > 0) ? text.Substring(0, space) : text;
            arguments = (space > 0) ? text.Substring(space + 1).Trim() : string.Empty;
        }

        private static bool ContainsPath(IEnumerable<string> commands, string file)
        {
            foreach (string command in commands)
            {
                if (string.Equals(RegistryUtils.ExtractPath(command), file, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static string SafeDirectoryName(string path)
        {
            try
            {
                return Path.GetDirectoryName(path);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static string NormalizeFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string text = path.Trim().Trim('"').TrimEnd('\\', '/');
            return (text.Length == 0) ? null : text;
        }

        /// <summary>
        /// True when <paramref name="path"/> is <paramref name="folder"/> or lies inside it (case ignored).
        /// </summary>
        private static bool IsSameOrInside(string path, string folder)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(folder))
            {
                return false;
            }
            if (string.Equals(path, folder, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (!path.StartsWith(folder, StringComparison.OrdinalIgnoreCase) || path.Length <= folder.Length)
            {
                return false;
            }
            char next = path[folder.Length];
            return next == '\\' || next == '/';
        }
    }
}

/*
 * Launches an installed download: trims its install path, executable name and arguments (turning
 * null into empty), and returns AppNotFound unless the combined executable path is an existing
 * file. Otherwise it stamps and saves the last-run time through ContentManager, then starts the
 * process through the shell with the install folder as working directory, logging any exception
 * from the launch.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using Belrezo.Common.Objects;
using Belrezo.Util.Logging;

namespace Belrezo.AvenueClient.AppServices
{
  public static class ClientUtils
  {
    public static ApplicationRunError RunApp(ClientDownload dl)
    {
      //handle file path cleanup if the path has leading/trailing space...
      dl.ExeFileName = (String.IsNullOrEmpty(dl.ExeFileName) ? String.Empty : dl.ExeFileName).Trim();
      dl.InstallPath = (String.IsNullOrEmpty(dl.InstallPath) ? String.Empty : dl.InstallPath).Trim();
      dl.ExeArgs = (String.IsNullOrEmpty(dl.ExeArgs) ? String.Empty : dl.ExeArgs).Trim();
      String exePath = dl.ExeFileName;
      String exeArgs = dl.ExeArgs;
      // The null fields were turned into empty strings above, so an empty ExeFileName makes this
      // check the install folder itself, which File.Exists rejects.
      if(!File.Exists(Path.Combine(dl.InstallPath, exePath)))
        return ApplicationRunError.AppNotFound;
      dl.LastRunDate = DateTime.Now;
      ContentManager.Installs_InsertOrUpdate(dl);
      ProcessStartInfo psinfo = new ProcessStartInfo();
      psinfo.UseShellExecute = true;
      psinfo.WorkingDirectory = dl.InstallPath;
      psinfo.FileName = Path.Combine(dl.InstallPath, dl.ExeFileName);
      if(!String.IsNullOrEmpty(exeArgs))
        psinfo.Arguments = exeArgs;
      try
      {
        Process.Start(psinfo);
      }
      catch (System.ComponentModel.Win32Exception ex)
      {
        EventLogger.LogException(ex, "Error launching " + dl.Name + " , insufficient permissions");
      }
      catch(Exception ex)
      {
        EventLogger.LogException(ex, "Error launching " + dl.Name);
      }
      return ApplicationRunError.Success;
    }
  }
}

/*
 * Lists executables found by an ExistingAppLoader and lets the user register the selected ones, or
 * one picked with a file browser, as unmanaged local apps. LoadExistingApps starts the loader, and
 * AppLoadComplete fills the list on the UI thread one item at a time. Both register paths build a
 * ClientDownload from the file's version info and icon, save it through
 * ContentManager.Installs_InsertOrUpdate, and then refresh the client folders.
 */
namespace Belrezo.AvenueClient.Controls.Apps
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Threading;

	using Microsoft.Win32;

	using Belrezo.AvenueClient.AppServices;
	using Belrezo.Util.Logging;
	using Belrezo.Util.Helpers;
	using Belrezo.Common.Objects;

	using Base = Belrezo.AvenueClient.Base;

	/// <summary>
	/// Interaction logic for ExistingAppViewer.xaml
	/// </summary>
	public partial class ExistingAppViewer : Base.AVPageBase
	{
		/// <summary>
		/// Raised after all selected apps save, or when Back is clicked; the host decides where to
		/// navigate.
		/// </summary>
		public event BackToMyAppsHandler BackToMyApps;
		public delegate void BackToMyAppsHandler(object sender, EventArgs e);

		/// <summary>
		/// Counts completed loads; each queued list add is dropped if a later load has moved this
		/// value on.
		/// </summary>
		private int _sessionId = 0;

		public ExistingAppViewer()
		{
			InitializeComponent();
		}

		public void LoadExistingApps()
		{
			try
			{
				// Hides the list and the find-more panel while searching; AppLoadComplete shows
				// them again. The catch covers only starting the loader, not errors in its
				// background work.
				loaderStatus.Show("Searching for apps...", true);
				spFindMore.Visibility = Visibility.Collapsed;
				lvApps.Visibility = Visibility.Collapsed;
				
				ExistingAppLoader loader = new ExistingAppLoader();
				loader.AppLoadComplete += new Belrezo.AvenueClient.AppServices.ExistingAppLoader.AppLoadCompleteEventHandler(AppLoadComplete);
				loader.DoWorkAsync();
			}
			catch (Exception ex)
			{
				EventLogger.LogException(ex, "An error occurred while searching installed apps.");
				loaderStatus.Show("An error occurred while trying to load installed apps.", false);
			}
		}

		void AppLoadComplete(object sender, EventArgs e)
		{
			// Runs the body through the page's Dispatcher so controls are touched on the UI
			// thread, whatever thread raises the completion event.
			Dispatcher.Invoke(new Action(() =>
			{
				try
				{
					ExistingAppLoader loader = sender as ExistingAppLoader;

					spFindMore.Visibility = Visibility.Visible;

					if (loader.OutSuccess)
					{
						tbAppsFound.Text = string.Format("MANAGE LOCAL APPS ({0})", loader.OutTotalAppCount);
						lvApps.Visibility = Visibility.Visible;
						loaderStatus.Hide();
					}
					else
					{
						lvApps.Visibility = Visibility.Collapsed;
						loaderStatus.Show(loader.OutErrorMsg, false);
					}

					// Starting a new session before clearing invalidates adds still queued from
					// the previous load: if load 1 queued 40 items with sId 1 and load 2 then
					// completes, _sessionId becomes 2 and those 40 callbacks skip their add.
					_sessionId++;
					lvApps.Items.Clear();

					foreach (SystemFileMetaInfo info in loader.OutApps)
					{
						var copy = info;

						int sId = _sessionId;
						// Each item is added in its own Background-priority callback so a long
						// list fills gradually; copy and sId are captured per item for that
						// deferred callback.
						Dispatcher.BeginInvoke(new Action(() =>
						{
							if (sId == _sessionId)
							{
								lvApps.Items.Add(copy);
							}
						}), DispatcherPriority.Background);
					}
				}
				catch
				{
					ShowMessageDialog("Application Error", "An error occurred while trying to retrieve existing apps.  Please try retrieving existing apps again, and if the problem continues, contact support.");
					loaderStatus.Show("App load error", false);
					lvApps.Visibility = Visibility.Collapsed;
				}
			}));
		}

		private void btnFindMyself_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = ".exe";
			dlg.Filter = "Applications (.exe)|*.exe";

			bool? res = dlg.ShowDialog();
			if (res != null && res == true)
			{
				var fileName = dlg.FileName;

				// The check is case-insensitive, so APP.EXE passes, while a typed name not ending
				// in .exe is rejected.
				if (!fileName.ToLower().EndsWith(".exe"))
				{
					ShowMessageDialog("Cannot Manage App", "The application you chose to manage is not a true application.  Please select another executable application.");
					return;
				}

				var fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName);

				ClientDownload download = new ClientDownload();

				download.AppId = Guid.NewGuid();
				download.IsUnmanaged = true;
				download.AppState = ApplicationState.Installed;
				download.DevStage = fileInfo.IsPreRelease ? DevelopmentStage.Preview : DevelopmentStage.Stable;
				download.ExeFileName = System.IO.Path.GetFileName(fileName);
				download.InstallPath = System.IO.Path.GetDirectoryName(fileName);
				// Name falls back in two steps: a null description gives the bare exe name, while
				// an empty, non-null description gives fileInfo.FileName, the path the version
				// info was read from.
				download.Name = fileInfo.FileDescription == null ? download.ExeFileName : fileInfo.FileDescription;
				if (string.IsNullOrEmpty(download.Name))
				{
					download.Name = fileInfo.FileName;
				}
				download.Description = download.Name;
				download.CategoryId = Int32.MaxValue;      // Int32.MaxValue marks an unmanaged app
				download.CategoryName = "Unmanaged";
				// The file's associated icon is rendered to a bitmap and stored as PNG bytes; the
				// nested usings dispose the icon, bitmap and stream.
				using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(fileName))
				{
					using (var bmp = icon.ToBitmap())
					{
						using (var memStream = new System.IO.MemoryStream())
						{
							bmp.Save(memStream, System.Drawing.Imaging.ImageFormat.Png);
							download.Image = memStream.ToArray();
						}
					}
				}
				download.PublisherName = fileInfo.CompanyName == null ? string.Empty : fileInfo.CompanyName;
				download.RequiresLicense = false;
				download.VersionName = fileInfo.ProductVersion == null ? string.Empty : fileInfo.ProductVersion;
				download.DownloadPath = string.Empty;

				if (ContentManager.Installs_InsertOrUpdate(download))
				{
					CurrentApp.RefreshClientFolders();
					ShowMessageDialog("Local App Added", string.Format("{0} has been added successfully!", download.Name));
				}
				else
				{
					ShowMessageDialog("Local App Failed", "There was a problem adding the local application.  Please try adding the app again, and if the problem continues, contact support.");
				}
			}
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			if (lvApps.SelectedItems == null || lvApps.SelectedItems.Count <= 0)
			{
				ShowMessageDialog("No Apps Selected", "You must select an app to continue.");
				return;
			}

			// success stays true only if every save succeeds; a failed save does not stop the
			// loop, so the remaining apps are still attempted.
			var success = true;
			foreach (var item in lvApps.SelectedItems)
			{
				SystemFileMetaInfo info = item as SystemFileMetaInfo;

				var fileName = info.FilePath;

				// A non-exe path ends the whole click at once: apps saved earlier in the loop stay
				// saved, but folders are not refreshed and the page stays put.
				if (!fileName.ToLower().EndsWith(".exe"))
				{
					ShowMessageDialog("Cannot Manage App", "The application you chose to manage is not a true application.  Please select another executable application.");
					return;
				}

				// The ClientDownload is built as in btnFindMyself_Click, so changes to unmanaged
				// records belong in both places.
				var fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName);

				ClientDownload download = new ClientDownload();

				download.AppId = Guid.NewGuid();
				download.IsUnmanaged = true;
				download.AppState = ApplicationState.Installed;
				download.DevStage = fileInfo.IsPreRelease ? DevelopmentStage.Preview : DevelopmentStage.Stable;
				download.ExeFileName = System.IO.Path.GetFileName(fileName);
				download.InstallPath = System.IO.Path.GetDirectoryName(fileName);
				download.Name = fileInfo.FileDescription == null ? download.ExeFileName : fileInfo.FileDescription;
				if (string.IsNullOrEmpty(download.Name))
				{
					download.Name = fileInfo.FileName;
				}
				download.Description = download.Name;
				download.CategoryId = Int32.MaxValue;      // Int32.MaxValue marks an unmanaged app
				download.CategoryName = "Unmanaged";

				using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(fileName))
				{
					using (var bmp = icon.ToBitmap())
					{
						using (var memStream = new System.IO.MemoryStream())
						{
							bmp.Save(memStream, System.Drawing.Imaging.ImageFormat.Png);
							download.Image = memStream.ToArray();
						}
					}
				}

				download.PublisherName = fileInfo.CompanyName == null ? string.Empty : fileInfo.CompanyName;
				download.RequiresLicense = false;
				download.VersionName = fileInfo.ProductVersion == null ? string.Empty : fileInfo.ProductVersion;
				download.DownloadPath = string.Empty;

				bool saved = ContentManager.Installs_InsertOrUpdate(download);
				if (!saved)
				{
					success = false;
				}
			}

			// Only when every selected app saved are the folders refreshed and the host sent back;
			// otherwise the user stays here to check which were added.
			if (success)
			{
				CurrentApp.RefreshClientFolders();
				OnBackToMyApps();
			}
			else
			{
				ShowMessageDialog("Local Apps Failed", "There was a problem adding one or more local applications.  Check the 'My Apps' section to see which apps have been added.");
			}
		}

		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			OnBackToMyApps();
		}

		protected virtual void OnBackToMyApps()
		{
			if (BackToMyApps != null)
			{
				BackToMyApps(this, EventArgs.Empty);
			}
		}
	}
}

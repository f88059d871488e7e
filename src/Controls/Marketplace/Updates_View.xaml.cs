/*
 * Shows one pending application update whose DataContext is a FileUpdateDownloader. Whenever the
 * context changes, the view swaps it for the downloader already listed in
 * CurrentApp.DownloadUIList for the same ProductId, so that the view follows the live download.
 * Update either queues a new download or restarts the existing one. Cancel removes an idle
 * download at once, or cancels a running transfer and removes it once the cancellation is
 * reported. Downloader events are queued onto the control's dispatcher before they touch the UI or
 * CurrentApp.
 */
using System;
using System.Linq;
using System.Windows;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Util.Logging;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
	/// <summary>
	/// Interaction logic for Updates_View.xaml
	/// </summary>
	public partial class Updates_View : DownloadedAppViewBase
	{
		public Updates_View()
		{
			InitializeComponent();
		}

		#region Events

		/// <summary>
		/// No null check here, unlike the other handlers: this assumes DataContext is a
		/// FileUpdateDownloader.
		/// </summary>
		private void btnInstall_Click(object sender, RoutedEventArgs e)
		{
			var ufd = DataContext as FileUpdateDownloader;
			CurrentApp.BeginApplicationInstall(ufd.DownloadInfo);
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			var ufd = DataContext as FileUpdateDownloader;
			if (null == ufd)
				return;

			bool? answer = ShowMessageConfirmDialog("Stop Update?", "Are you sure you want to cancel the update for: '" + ufd.DownloadInfo.Name + "'?  You will be able to start the updates again by clicking 'Update'.");
			// A null answer, such as a dialog closed without choosing, counts as no.
			if (answer.HasValue && answer.Value)
			{
				//We can remove the download file if we're not currently downloading it
				if (!ufd.IsTransferringFile)
				{
					// The entry leaves CurrentApp's list only when Download_Remove reports
					// success.
					if (ContentManager.Download_Remove(ufd.DownloadInfo, true))
					{
						CurrentApp.RemoveDownload(ufd.DownloadInfo.ProductId);
					}
				}
				else //Currently downloading, stop the invocation request
				{
					// Removal is deferred to Downloader_FileDownloadCancelled, which runs after
					// the downloader reports the cancellation.
					ufd.FileDownloadCancelled += new FileDownloader.FileDownloadCancelledEventHandler(Downloader_FileDownloadCancelled);
					ufd.CancelRequest();
				}
			}
		}

		private void hlUpdateInfo_Click(object sender, RoutedEventArgs e)
		{
			var ufd = DataContext as FileUpdateDownloader;

			if (null == ufd || null == ufd.DownloadInfo)
				return;

			// A blank or whitespace-only description is overwritten on the shared DownloadInfo
			// itself, so later clicks see the placeholder text.
			if (string.IsNullOrEmpty(ufd.DownloadInfo.VersionDescription) || string.IsNullOrEmpty(ufd.DownloadInfo.VersionDescription.Trim()))
				ufd.DownloadInfo.VersionDescription = "No update information available";

			ShowMessageDialog("Update Information", ufd.DownloadInfo.VersionDescription);
		}

		private void DownloadedAppViewBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var update = DataContext as FileUpdateDownloader;
			if (null == update)
				return;

			// Removing before adding keeps at most one subscription from this view when the same
			// context is set more than once.
			update.FileDownloadComplete -= Downloader_FileDownloadComplete;
			update.FileDownloadComplete += Downloader_FileDownloadComplete;

			var existing = CurrentApp.DownloadUIList.FirstOrDefault(d => d.DownloadInfo.ProductId == update.DownloadInfo.ProductId);
			var downDesc = existing as FileUpdateDownloader;
			if (null == downDesc)
				return;

			if (downDesc == update)
				return;

			// Setting DataContext fires this handler again; on that second pass downDesc equals
			// update, so the method returns and the swap ends.
			DataContext = downDesc;
		}

		/// <summary>
		/// Background priority runs the removal after the dispatcher's pending higher-priority
		/// work.
		/// </summary>
		private void Downloader_FileDownloadCancelled(object sender, AuthClient.EventHandlers.ContentRequestEventArgs e)
		{
			//Queue on the control's dispatcher
			this.Dispatcher.BeginInvoke(new Action(() =>
				{
					var fd = sender as FileDownloader;
					if (ContentManager.Download_Remove(fd.DownloadInfo, true))
					{
						CurrentApp.RemoveDownload(fd.DownloadInfo.ProductId);
					}
				}), System.Windows.Threading.DispatcherPriority.Background);
		}

		private void Downloader_FileDownloadComplete(object sender, EventArgs e)
		{
			//Queue on the control's dispatcher
			this.Dispatcher.BeginInvoke(new Action(() =>
				{
					var fd = sender as FileDownloader;
					FileDownloaderStatus status = fd.OutDownloadStatus;

					if (FileDownloaderStatus.SUCCESS != status)
						return;		// An error has happened and was already dealt with.  Ignore this event.

					//Handle successful download
					OnUpdateComplete(new ClientUpdateEventArgs(DataContext as FileUpdateDownloader));
				}), System.Windows.Threading.DispatcherPriority.Background);
		}

		private void btnUpdate_Click(object sender, RoutedEventArgs e)
		{
			var update = DataContext as FileUpdateDownloader;
			if (null == update)
				return;

			// As in the context handler, an existing downloader for the same ProductId is reused
			// rather than starting a second one.
			var dlgDesc = CurrentApp.DownloadUIList.FirstOrDefault(d => d.DownloadInfo.ProductId == update.DownloadInfo.ProductId);
			var downDesc = dlgDesc as FileUpdateDownloader;
			if (null == downDesc)
			{
				// Start Fresh
				update.RestartDownload = false;
				// The queue record is written with Queued, and only afterwards does the in-memory
				// state become Downloading.
				update.DownloadInfo.AppState = Common.Objects.ApplicationState.Queued;
				ContentManager.DownloadQueue_InsertOrUpdate(update.DownloadInfo);
				update.DownloadInfo.AppState = Common.Objects.ApplicationState.Downloading;
				// A new download goes through CurrentApp.QueueDownload, while an existing one is
				// restarted directly with DoWorkAsync.
				CurrentApp.QueueDownload(update, false, false);
			}
			else
			{
				if (downDesc != update)
				{
					update = downDesc;	// We want to start the existing download instead of creating a new one
				}

				update.RestartDownload = false;
				update.DownloadInfo.AppState = Common.Objects.ApplicationState.Queued;
				ContentManager.DownloadQueue_InsertOrUpdate(update.DownloadInfo);
				update.DownloadInfo.AppState = Common.Objects.ApplicationState.Downloading;
				update.DoWorkAsync();
			}
		} 

		private void hlProduct_Click(object sender, RoutedEventArgs e)
		{
			// Assumes DataContext is a FileDownloader.
			OnAppClick(new AppClickEventArgs((DataContext as FileDownloader).DownloadInfo));
		}

		#endregion Events
	}
}

/*
 * Loads one page of product updates or upgrades through an asynchronous ProductLoader_Updates and
 * shows the results in the icUpdates items control. LoadUpdates stores the update type and search
 * text; later sort and page changes reuse them to reload. ProductLoad_Complete takes the loader's
 * output, replaces the list, sets the pager total when asked, and updates the header and loader
 * status. Items reach icUpdates one at a time at background dispatcher priority. A session counter
 * lets a newer load discard adds still queued from an older one. Sorting, title and app-click
 * changes are passed to listeners through the protected On* methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using Belrezo.AvenueClient.EventHandlers;
using System.Collections.ObjectModel;
using Belrezo.AvenueClient.Controls.Marketplace;
using Belrezo.AvenueClient.AppServices;
using Microsoft.Win32;
using Belrezo.Common.Search;
using Belrezo.AvenueClient.Base;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
	public partial class Updates_Viewer : AVPageBase
	{
		public delegate void PageIndexChangedEventHandler(object sender, Belrezo.AvenueClient.EventHandlers.PageIndexChangedEventArgs e);
		public event PageIndexChangedEventHandler PageIndexChanged;

		public delegate void SortEventHandler(object sender, ProductSortEventArgs e);
		public event SortEventHandler Sort;

		public delegate void ViewChangedEventHandler(object sender, ViewChangedEventArgs e);
		public event ViewChangedEventHandler ViewChanged;

		public delegate void ProductLoadStartEventHandler(object sender, EventArgs e);
		public event ProductLoadStartEventHandler ProductLoadStart;

		public delegate void ProductLoadCompleteEventHandler(object sender, EventArgs e);
		public event ProductLoadCompleteEventHandler ProductLoadComplete;

		public delegate void AppClickEventHandler(object sender, AppClickEventArgs e);
		public event AppClickEventHandler AppClick;

		public delegate void CategoryTitleSetEventHandler(object sender, TitleSetEventArgs e);
		public event CategoryTitleSetEventHandler CategoryTitleSet;

		/// <summary>
		/// Incremented on each list rebuild; queued item adds compare their captured copy with this
		/// value and are dropped once it has moved on.
		/// </summary>
		private int _sessionId = 0;
		/// <summary>
		/// The last search text and update type given to LoadUpdates, reused when the sort or page
		/// changes.
		/// </summary>
		private string _searchText = "";
		private UpdateType _updateType = UpdateType.All;

		private ObservableCollection<FileUpdateDownloader> _updates;
		public ObservableCollection<FileUpdateDownloader> Updates
		{
			// Creates an empty collection on first read if none has been assigned.
			get 
			{
				if (_updates == null)
				    _updates = new ObservableCollection<FileUpdateDownloader>();

				return _updates;
			}
			set { _updates = value; }
		}

		public int ItemsPerPage
		{
			get { return dpMain.PageSize; }
			set { dpMain.PageSize = value; }
		}

		public int SelectedPageIndex
		{
			get { return dpMain.PageIndex; }
			set { dpMain.PageIndex = value; }
		}

		public ProductSort SortType { get { return (ProductSort)cbSort.SelectedValue; } set { cbSort.SelectedValue = value;} }

		public Updates_Viewer()
		{
			InitializeComponent();

			Updates = new ObservableCollection<FileUpdateDownloader>();

			ComboBoxItem item;
			// Adds one combo item per ProductSort value, showing the name from ProductParameter
			// and storing the enum value in the item's DataContext.
			foreach (ProductSort sort in Enum.GetValues(typeof(ProductSort)))
			{
				item = new ComboBoxItem();
				item.Content = ProductParameter.GetProductSortName(sort);
				item.DataContext = sort;
				cbSort.Items.Add(item);
			}

			// Selects the second sort option by default; the handler is attached afterwards, so
			// this first selection does not start a load.
			cbSort.SelectedIndex = 1;
			cbSort.SelectionChanged += new SelectionChangedEventHandler(cbSort_SelectionChanged);
		}

		private void cbSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Reloads the current page with the stored type and search and bindPager false, so the
			// pager keeps its item count. The Sort event is raised only if the load could be
			// started.
			if (!LoadUpdates(_updateType, _searchText, dpMain.PageIndex, false))
			{
				ShowMessageDialog("Market Place Error", "We were unable to load products at this time.  Please try reloading products.");
				return;
			}

			OnSort(new ProductSortEventArgs((ProductSort)cbSort.SelectedValue));
		}

		private void dpMain_PageIndexChanged(object sender, Telerik.Windows.Controls.PageIndexChangedEventArgs e)
		{
			// Loads the page the pager moved to, without resetting its item count.
			if (!LoadUpdates(_updateType, _searchText, e.NewPageIndex, false))
			{
				ShowMessageDialog("Market Place Error", "We were unable to load the Market Place apps at this time.  Please try reloading.");
			}
		}

		private void Inner_LoadProducts(List<FileUpdateDownloader> updates)
		{
			_updates.Clear();
			// A null list just leaves the view empty, which is how the error path in
			// ProductLoad_Complete clears it.
			if (updates == null) return;

			foreach (FileUpdateDownloader x in updates)
			{
				// If CurrentApp.DownloadUIList already holds a downloader for the same ProductId,
				// that existing instance is shown instead of the new one.
				var check = CurrentApp.DownloadUIList.FirstOrDefault(d => d.DownloadInfo.ProductId == x.DownloadInfo.ProductId) as FileUpdateDownloader;
				if (check != null)
					_updates.Add(check);
				else
					_updates.Add(x);
			}

			// Starts a new session, then queues each add at Background priority. The loop
			// variables are copied so every queued lambda keeps its own item and session number.
			_sessionId++;
			icUpdates.Items.Clear();
			foreach (FileUpdateDownloader item in Updates)
			{
				var copy = item;
				var sId = _sessionId;
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (sId == _sessionId)
						icUpdates.Items.Add(copy);
				}), System.Windows.Threading.DispatcherPriority.Background);
			}
		}

		public bool LoadUpdates(UpdateType updateType, string searchText)
		{
			// Starts at the first page and rebinds the pager total.
			return LoadUpdates(updateType, searchText, 0, true);
		}

		public bool LoadUpdates(UpdateType updateType, string searchText, int pageIndex)
		{
			return LoadUpdates(updateType, searchText, pageIndex, true);
		}

		/// <summary>
		/// Returns true once the asynchronous load has started, and false only if setting it up
		/// throws; the results arrive later in ProductLoad_Complete. When bindPager is true,
		/// completion sets dpMain.ItemCount from the server total.
		/// </summary>
		public bool LoadUpdates(UpdateType updateType, string searchText, int pageIndex, bool bindPager)
		{
			try
			{
				_updateType = updateType;
				_searchText = searchText;

				// Update types other than All and Upgrades leave the status, title and header
				// unchanged.
				switch (updateType)
				{
					case UpdateType.All:
						loaderStatus.Show("Searching for updates...", true);
						Title = "Updates > Updates";
						tbPageTop.Text = "Loading Updates...";
						OnCategoryTitleSet(new TitleSetEventArgs(Title));
						break;
					case UpdateType.Upgrades:
						loaderStatus.Show("Searching for upgrades...", true);
						Title = "Updates > Upgrades";
						tbPageTop.Text = "Loading Upgrades...";
						OnCategoryTitleSet(new TitleSetEventArgs(Title));
						break;
				}

				ProductLoader_Updates loader = new ProductLoader_Updates();

				loader.Proxy = CurrentApp.ProxyClient;

				loader.ClientSettings = CurrentApp.ClientSettings;
				loader.HardwareSettings = CurrentApp.ClientHardwareSettings;

				loader.ProductParams.FilterName = _searchText;
				loader.ProductParams.UpdateType = _updateType;
				loader.ProductParams.PageNumber = pageIndex;
				loader.ProductParams.RecordsPerPage = ItemsPerPage;
				loader.ProductParams.Sort.Add(SortType);

				loader.BindPager = bindPager;
				// Subscribed before DoWorkAsync so the completion callback cannot be missed.
				loader.ProductLoadComplete += new ProductLoader_Updates.ProductLoadCompleteEventHandler(ProductLoad_Complete);
				
				loader.DoWorkAsync();
			}
			catch
            {
				loaderStatus.Show("An error occurred while searching for updates.  Please try reloading this page and if the problem continues, contact support.", false);
                return false;
            }

            return true;
		}

		private void ProductLoad_Complete(object sender, EventArgs e)
		{
			long count = 0;

			try
			{
				ProductLoader_Updates loader = sender as ProductLoader_Updates;
				// The total is read before the success check; it drives whether "No updates
				// found." is shown.
				count = loader.OutTotalUpdateCount;

				if (!loader.OutSuccess)
				{
					ShowMessageDialog("Update Error", loader.OutErrorMsg);
					return;
				}

				Inner_LoadProducts(loader.OutUpdates);

				// When the pager is not rebound, for example after a sort change, the header below
				// shows the earlier ItemCount.
				if (loader.BindPager)
					dpMain.ItemCount = (int)loader.OutTotalUpdateCount;

				switch (_updateType)
				{
					case UpdateType.All:
						tbPageTop.Text = string.Format("UPDATES ({0})", dpMain.ItemCount);
						break;
					case UpdateType.Upgrades:
						tbPageTop.Text = string.Format("UPGRADES ({0})", dpMain.ItemCount);
						break;
				}

				// With a total of 0 the loader stays visible with a message rather than being
				// hidden.
				if (count > 0)
					loaderStatus.Hide();
				else
					loaderStatus.Show("No updates found.", false);
			}
			catch
			{
				// Any failure while applying results shows a message and empties the list.
				loaderStatus.Show("An error occurred while trying to retrieve product update information.", false);
				Inner_LoadProducts(null);
			}
		}

		#region "Event Handlers"
		protected virtual void OnSort(ProductSortEventArgs e)
		{
			if (Sort != null)
				Sort(this, e);
		}

		protected virtual void OnPageIndexChanged(Belrezo.AvenueClient.EventHandlers.PageIndexChangedEventArgs e)
		{
			if (PageIndexChanged != null)
				PageIndexChanged(this, e);
		}

		protected virtual void OnViewChanged(ViewChangedEventArgs e)
		{
			if (ViewChanged != null)
				ViewChanged(this, e);
		}

		protected virtual void OnProductLoadStart(EventArgs e)
		{
			if (ProductLoadStart != null)
				ProductLoadStart(this, e);
		}

		protected virtual void OnProductLoadComplete(EventArgs e)
		{
			if (ProductLoadComplete != null)
				ProductLoadComplete(this, e);
		}

		/// <summary>
		/// Forwards the original sender, not this control, so listeners see the item that was
		/// clicked.
		/// </summary>
		protected virtual void OnAppClick(object sender, AppClickEventArgs e)
		{
			if (AppClick != null)
				AppClick(sender, e);
		}

		protected virtual void OnCategoryTitleSet(TitleSetEventArgs e)
		{
			if (CategoryTitleSet != null)
				CategoryTitleSet(this, e);
		}
		#endregion

		#region Window Events
		private void HandleAppClick(object sender, AppClickEventArgs e)
		{
			OnAppClick(sender, e);
		}

		/// <summary>
		/// Removes a finished update from both the backing collection and the displayed items; an
		/// event with no update is ignored.
		/// </summary>
		void updateView_UpdateComplete(object sender, ClientUpdateEventArgs e)
		{
			var src = e.Update;
			if (src == null) return;

			Updates.Remove(src);
			icUpdates.Items.Remove(src);
		}
		#endregion
	}
}

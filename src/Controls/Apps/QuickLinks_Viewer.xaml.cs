/*
 * Shows up to ten installed apps, sorted by last use or by install date depending on the mode
 * passed to LoadApps. The apps are loaded asynchronously into the Products collection, which is
 * bound to icLinks. AppLoadComplete is raised after every asynchronous completion, whether it
 * succeeded or failed, and also when setup throws. Items can be dragged out of icLinks with a
 * ClientDownload payload, the only payload MyFavorites_Viewer's drop query accepts. Apps removed
 * through the unavailable-app popup are dropped from the list, and an empty list swaps to
 * tbNoRecords.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Belrezo.Common.Objects;
using Belrezo.AuthClient;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using System.Windows.Documents;
using Belrezo.Common;
using Telerik.Windows.Controls.DragDrop;
using Belrezo.AvenueClient.MasterTemplates;
using Telerik.Windows.Controls.TreeView;

namespace Belrezo.AvenueClient.Controls.Apps
{
   public partial class QuickLink_Viewer : AVUserControlBase
   {
      /// <summary>
      /// Used as the page size with page 0, so each mode shows at most the first ten apps in its
      /// sort order.
      /// </summary>
      private const int MAX_COUNT = 10;

      /// <summary>
      /// Registered with RecentlyUsed as the default. LoadApps takes its mode as an argument rather
      /// than reading this property.
      /// </summary>
      public static readonly DependencyProperty Mode = DependencyProperty.Register("Mode", typeof(QuickLinksMode), typeof(QuickLink_Viewer), new PropertyMetadata(QuickLinksMode.RecentlyUsed));

      private ObservableCollection<ClientDownload> _products;
      /// <summary>
      /// The getter creates a collection if none exists. Whatever collection is assigned here is
      /// the one Inner_LoadApps later clears, refills and binds.
      /// </summary>
      public ObservableCollection<ClientDownload> Products
      {
         get
         {
            if (_products == null)
               _products = new ObservableCollection<ClientDownload>();

            return _products;
         }
         set
         {
            _products = value;
         }
      }

      public QuickLink_Viewer()
      {
         this.InitializeComponent();

         // Created up front because Inner_LoadApps and HandleAppRemoved use the field directly
         // rather than the lazy getter.
         _products = new ObservableCollection<ClientDownload>();

         RadDragAndDropManager.AddDragQueryHandler(icLinks, OnAppDraggedQuery);
         RadDragAndDropManager.AddDragInfoHandler(icLinks, OnAppDraggedInfo);
      }

      public delegate void AppLoadStartEventHandler(object sender, EventArgs e);
      public delegate void AppLoadCompleteEventHandler(object sender, EventArgs e);
      public delegate void AppSelectedEventHandler(object sender, AppClickEventArgs e);
      public event AppLoadStartEventHandler AppLoadStart;
      public event AppLoadCompleteEventHandler AppLoadComplete;
      public event AppSelectedEventHandler AppSelected;
      protected virtual void OnAppLoadStart(EventArgs e)
      {
         if (this.AppLoadStart != null)
            this.AppLoadStart(this, e);
      }
      protected virtual void OnAppLoadComplete(EventArgs e)
      {
         if (this.AppLoadComplete != null)
            this.AppLoadComplete(this, e);
      }
      protected virtual void OnAppSelected(object sender, AppClickEventArgs e)
      {
         if (this.AppSelected != null)
            this.AppSelected(sender, e);
      }

      /// <summary>
      /// Returns true once the load has started. On a synchronous failure it shows an error, raises
      /// AppLoadComplete so that path also signals completion, and returns false.
      /// </summary>
      public bool LoadApps(QuickLinksMode mode)
      {
         try
         {
            DownloadedAppLoader appLoader = new DownloadedAppLoader();
            appLoader.DownloadParams.FilterAppState.Add(ApplicationState.Installed);
            appLoader.DownloadParams.PageNumber = 0;
            appLoader.DownloadParams.RecordsPerPage = MAX_COUNT;

            // Any other mode value leaves the header text and the loader's sort as they were.
            switch (mode)
            {
               case QuickLinksMode.RecentlyUsed:
                  tbFeatureHeader.Text = "Recently Used";
                  appLoader.DownloadParams.Sort = ClientDownloadSort.DateLastUsed;
                  break;
               case QuickLinksMode.RecentlyDownloaded:
                  tbFeatureHeader.Text = "Recently Downloaded";
                  appLoader.DownloadParams.Sort = ClientDownloadSort.DateInstalled;
                  break;
            }
            
            appLoader.BindPager = false;
            appLoader.AppLoadComplete += AppLoad_Complete;
            appLoader.DoWorkAsync();
         }
         catch
         {
            ShowMessageDialog("Application Load Error", "An error occurred while trying to retrieve installed application information.");
            OnAppLoadComplete(new EventArgs());
            return false;
         }

         return true;
      }

      /// <summary>
      /// The finally block raises AppLoadComplete on success, on an OutSuccess failure and on an
      /// exception alike.
      /// </summary>
      void AppLoad_Complete(object sender, EventArgs e)
      {
         try
         {
            DownloadedAppLoader appLoader = sender as DownloadedAppLoader;
            if (appLoader.OutSuccess == false)
            {
               ShowMessageDialog("Application Load Error", appLoader.OutErrorMsg);
               return;
            }

            Inner_LoadApps(appLoader.OutDownloads);
         }
         catch
         {
            ShowMessageDialog("Application Load Error", "There was an error while trying to retrieve application information.");
         }
         finally
         {
            OnAppLoadComplete(new EventArgs());
         }
      }

      /// <summary>
      /// The same collection instance is cleared and refilled, so anything already bound to it sees
      /// the change. Visibility then depends on the resulting item count.
      /// </summary>
      private void Inner_LoadApps(List<ClientDownload> apps)
      {
         _products.Clear();
         foreach (ClientDownload app in apps)
         {
            _products.Add(app);
         }

         icLinks.ItemsSource = _products;
         if (icLinks.Items.Count > 0)
         {
            icLinks.Visibility = System.Windows.Visibility.Visible;
            tbNoRecords.Visibility = System.Windows.Visibility.Collapsed;
         }
         else
         {
            icLinks.Visibility = System.Windows.Visibility.Collapsed;
            tbNoRecords.Visibility = System.Windows.Visibility.Visible;
         }
      }

      // Take the appropriate action when an app is clicked.
      void HandleAppClicked(object sender, AppClickEventArgs e)
      {
         ApplicationRunError res = ClientUtils.RunApp(e.App);
         switch (res)
         {
            case ApplicationRunError.AppNotFound:
               App_UnavailableForm unavail = new App_UnavailableForm(e.App);
               unavail.ClientDownloadRemoved += new App_UnavailableForm.AppRemovedEventHandler(HandleAppRemoved);

               PopupFrame frame1 = new PopupFrame("Application Unavailable", unavail, Window.GetWindow(this));
               frame1.SizeToContent = SizeToContent.WidthAndHeight;
               frame1.ShowDialog();

               break;
            case ApplicationRunError.Success:
               break;
            default:
               break;
         }
      }

      // Remove the app from appropriate lists when it's removed from storage.
      void HandleAppRemoved(object sender, AppClickEventArgs e)
      {
         // Matching by AppId and resetting ItemsSource keeps the list and the no-records text
         // consistent after a removal, including when the last app is removed.
         Dispatcher.BeginInvoke(new Action(() =>
            {
               ClientDownload app = null;
               foreach (ClientDownload p in _products)
               {
                  if (p.AppId == e.App.AppId)
                  {
                     app = p;
                     break;
                  }
               }

               if (app != null)
                  _products.Remove(app);

               icLinks.ItemsSource = _products;
               if (icLinks.Items.Count > 0)
               {
                  icLinks.Visibility = System.Windows.Visibility.Visible;
                  tbNoRecords.Visibility = System.Windows.Visibility.Collapsed;
               }
               else
               {
                  icLinks.Visibility = System.Windows.Visibility.Collapsed;
                  tbNoRecords.Visibility = System.Windows.Visibility.Visible;
               }

            }));
      }

      /// <summary>
      /// Holds the app picked by the most recent drag query.
      /// </summary>
      ClientDownload _selectedApp;
      #region Drag-To Stuff
      /// <summary>
      /// Every drag is allowed, but a payload is set only when the item's DataContext is a
      /// ClientDownload. A drag with no payload is then refused by the favourites drop query.
      /// </summary>
      protected void OnAppDraggedQuery(object sender, DragDropQueryEventArgs e)
      {
         QuickLink_View src = e.OriginalSource as QuickLink_View;
         _selectedApp = src.DataContext as ClientDownload;

         if (_selectedApp != null)
         {
            e.Options.Payload = _selectedApp;
         }
         e.QueryResult = true;
         e.Handled = true;
      }
      /// <summary>
      /// The cue is built only while the drag is in progress and shows the single dragged app.
      /// ListView is tested before ItemsControl because a ListView is also an ItemsControl and
      /// would otherwise never reach its own branch.
      /// </summary>
      private void OnAppDraggedInfo(object sender, DragDropEventArgs e)
      {
         ClientDownload app = e.Options.Payload as ClientDownload;
         List<ClientDownload> selectedItems = new List<ClientDownload>();
         selectedItems.Add(app);
         if (e.Options.Status == DragStatus.DragInProgress)
         {
            TreeViewDragCue dragCue = new TreeViewDragCue();

            // templates
            if (sender is ListView)
            {
               dragCue.ItemTemplate = ((sender as ListView).View as GridView).Columns[0].CellTemplate;
            }
            else if (sender is ItemsControl)
            {
               dragCue.ItemTemplate = (sender as ItemsControl).ItemTemplate;
            }
            else
            {
               dragCue.ItemTemplate = (sender as Telerik.Windows.Controls.RadCarousel).ItemTemplate;
            }

            dragCue.ItemsSource = selectedItems;
            e.Options.DragCue = dragCue;
         }
      }
      #endregion
   }
}

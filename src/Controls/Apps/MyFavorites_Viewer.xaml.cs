/*
 * Shows the user's favourite installed apps in a paged list. Apps are loaded asynchronously
 * through DownloadedAppLoader, and icLinks is filled one item at a time on the dispatcher.
 * Dropping a ClientDownload onto svFavorites adds it to favourites through ContentManager and
 * reloads the page. A hint panel grows open on load unless the stored setting is "0", and closing
 * it stores "0". Both removal paths, the confirm dialog and the unavailable-app popup, end in
 * HandleAppRemoved, which drops the matching item and shows a message when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Belrezo.Common.Objects;
using Belrezo.AuthClient;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using System.Windows.Media.Animation;
using Belrezo.Common;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.DragDrop;
using Telerik.Windows.Controls.TreeView;
using Belrezo.AvenueClient.MasterTemplates;

namespace Belrezo.AvenueClient.Controls.Apps
{
   public partial class MyFavorites_Viewer : AVUserControlBase
   {
      public delegate void AppSelectedEventHandler(object sender, AppClickEventArgs e);
      public delegate void ViewAllEventHandler(object sender, EventArgs e);
      public delegate void BrowseStoreEventHandler(object sender, EventArgs e);
      public event AppSelectedEventHandler AppSelected;
      public event ViewAllEventHandler ViewAll;
      public event BrowseStoreEventHandler BrowseStore;
      /// <summary>
      /// The original sender is passed through rather than this, so handlers see the control that
      /// raised the click.
      /// </summary>
      protected virtual void OnAppSelected(object sender, AppClickEventArgs e)
      {
         if (this.AppSelected != null)
            this.AppSelected(sender, e);
      }
      protected virtual void OnViewAll(EventArgs e)
      {
         if (this.ViewAll != null)
            this.ViewAll(this, e);
      }
      protected virtual void OnBrowseStore(EventArgs e)
      {
         if (this.BrowseStore != null)
            this.BrowseStore(this, e);
      }

      /// <summary>
      /// Each Inner_LoadApps call increments this, and every queued item add compares its captured
      /// copy against it. Example: load 1 sets it to 1 and queues five adds; load 2 clears the list
      /// and sets it to 2; any of load 1's adds still pending see 1 != 2 and skip.
      /// </summary>
      private int _sessionId = 0;

      public MyFavorites_Viewer()
      {
         this.InitializeComponent();

         // Starting collapsed lets the Loaded handler's Collapsed check pass, so the open
         // animation runs the first time.
         bFavHint.Visibility = System.Windows.Visibility.Collapsed;

         // Both handlers sit on the scroll viewer, so the whole favourites area acts as one drop
         // target.
         RadDragAndDropManager.AddDropInfoHandler(svFavorites, OnFolderDropInfo);
         RadDragAndDropManager.AddDropQueryHandler(svFavorites, OnFolderDropQuery);
      }

      protected void OnFolderDropQuery(object sender, DragDropQueryEventArgs e)
      {
         ClientDownload appBeingDragged = e.Options.Payload as ClientDownload;

         // Only a ClientDownload payload is accepted; any other payload, or none, makes the drop
         // impossible.
         e.QueryResult = (appBeingDragged != null);
         e.Handled = true;
      }

      protected void OnFolderDropInfo(object sender, DragDropEventArgs e)
      {
         ScrollViewer destination = e.Options.Destination as ScrollViewer;
         ClientDownload appBeingDragged = e.Options.Payload as ClientDownload;

         // The grey highlight is set only while a drop is possible; every other status falls
         // through to the reset below, which turns the background transparent again.
         if (e.Options.Status == DragStatus.DropPossible)
         {
            (e.Options.DragCue as TreeViewDragCue).DragActionContent = string.Format("Add {0} to My Favorites", appBeingDragged.Name);
            (e.Options.DragCue as TreeViewDragCue).IsDropPossible = true;
            destination.Background = new SolidColorBrush(Colors.LightGray);
         }
         else if (e.Options.Status == DragStatus.DropImpossible)
         {
            (e.Options.DragCue as TreeViewDragCue).DragActionContent = null;
            (e.Options.DragCue as TreeViewDragCue).IsDropPossible = false;
         }
         else if (e.Options.Status == DragStatus.DropComplete)
         {
            // add this app to the folder
            ContentManager.Folders_AddAppToFavorites(appBeingDragged.AppId);
            // Reloading uses the pager's current page, so the new app appears only if the
            // AddedToFolder sort places it on that page.
            LoadApps();
         }

         if (e.Options.Status != DragStatus.DropPossible)
         {
            destination.Background = new SolidColorBrush(Colors.Transparent);
         }
      }
      private void AVUserControlBase_Loaded(object sender, RoutedEventArgs e)
      {
         // Query user settings to determine if hint should be shown
         string str = ContentManager.Settings_Get("MyFavorites_ShowHint");
         int iSetting = 0;

         // Only a stored value that parses to exactly 0 hides the hint. Example: a missing or
         // non-numeric value fails TryParse and shows it, "2" shows it, and "0" keeps it hidden.
         if (!int.TryParse(str, out iSetting) || iSetting != 0)
         {
            if (this.bFavHint.Visibility == System.Windows.Visibility.Collapsed)
            {
               // The work is queued at Background priority, so it runs after higher-priority
               // layout work. ScaleY starts at 0 and animates to 1 over 200 ms, so the panel grows
               // downward into view.
               Dispatcher.BeginInvoke(
                      new Action(() =>
                      {
                         bFavHint.Visibility = Visibility.Visible;
                         bFavScale.ScaleX = 1;
                         bFavScale.ScaleY = 0;

                         DoubleAnimation da = new DoubleAnimation(0, 1, new TimeSpan(0, 0, 0, 0, 200));
                         this.bFavScale.BeginAnimation(ScaleTransform.ScaleYProperty, da);
                      }),
                      System.Windows.Threading.DispatcherPriority.Background);
            }
         }
      }

      /// <summary>
      /// The same call serves for loading progress and for final error or empty-list messages, and
      /// it hides the list in every case.
      /// </summary>
      public void ShowSpinner(string msg, bool bShowSpinner)
      {
         icLinks.Visibility = System.Windows.Visibility.Collapsed;
         loaderStatus.Show(msg, bShowSpinner);
      }
      public void HideSpinner()
      {
         icLinks.Visibility = System.Windows.Visibility.Visible;
         loaderStatus.Hide();
      }

      /// <summary>
      /// Returns true as soon as the asynchronous load has started; the result arrives later in
      /// AppLoad_Complete. False means the setup itself threw.
      /// </summary>
      public bool LoadApps()
      {
         try
         {
            ShowSpinner("Loading Your Favorites...", true);
            DownloadedAppLoader appLoader = new DownloadedAppLoader();
            appLoader.DownloadParams.FilterAppState.Add(ApplicationState.Installed);
            // Guid.Empty is the same folder id that HandleAppRemovedFromFolder passes to
            // Folders_RemoveAppFromFolder for this list.
            appLoader.DownloadParams.FilterFolder = Guid.Empty;
            // The page index and page size come from the dpApps pager, and BindPager is set so the
            // loader can update the pager from the result.
            appLoader.DownloadParams.PageNumber = dpApps.PageIndex;
            appLoader.DownloadParams.RecordsPerPage = dpApps.PageSize;
            appLoader.DownloadParams.Sort = ClientDownloadSort.AddedToFolder;
            appLoader.BindPager = true;
            appLoader.AppLoadComplete += AppLoad_Complete;
            appLoader.DoWorkAsync();
         }
         catch
         {
            ShowSpinner("An error occurred while trying to retrieve installed application information.", false);
            return false;
         }

         return true;
      }

      /// <summary>
      /// Any exception goes to the catch, including a sender that is not a DownloadedAppLoader,
      /// which makes appLoader null.
      /// </summary>
      void AppLoad_Complete(object sender, EventArgs e)
      {
         try
         {
            DownloadedAppLoader appLoader = sender as DownloadedAppLoader;
            if (appLoader.OutSuccess == false)
            {
               ShowSpinner(appLoader.OutErrorMsg, false);
               return;
            }

            Inner_LoadApps(appLoader.OutDownloads);
         }
         catch
         {
            ShowSpinner("There was an error while trying to retrieve application information.", false);
         }
      }

      /// <summary>
      /// Each add is queued separately, so the dispatcher can run other work between items on a
      /// long page. The spinner is hidden right away, before the queued adds have run.
      /// </summary>
      void Inner_LoadApps(List<ClientDownload> apps)
      {
         icLinks.Items.Clear();
         this._sessionId++;

         for (int i = 0; i < apps.Count; i++)
         {
            ClientDownload dl = apps[i];
            // Both dl and sId are declared inside the loop, so each lambda captures this
            // iteration's values.
            int sId = this._sessionId;

            this.Dispatcher.BeginInvoke(new Action(
               () =>
               {
                  if (sId == _sessionId)
                     icLinks.Items.Add(dl);
               }));
         }

         // This counts the incoming list, because icLinks is still empty until the queued adds
         // run.
         if (apps.Count > 0)
         {
            HideSpinner();
         }
         else
         {
            ShowSpinner("No apps found.  You can go to the 'My Apps' section to add apps to your favorites.", false);
         }
      }

      private void btnViewAll_Click(object sender, RoutedEventArgs e)
      {
         OnViewAll(EventArgs.Empty);
      }

      private void dpApps_PageIndexChanged(object sender, Telerik.Windows.Controls.PageIndexChangedEventArgs e)
      {
         // PageIndexChanged can fire while the pager is being set up; loading before
         // initialisation is skipped.
         if (!this.IsInitialized)
         {
            return;
         }

         LoadApps();
      }

      // Take the appropriate action when an app is clicked.
      void HandleAppClicked(object sender, AppClickEventArgs e)
      {
         // Only AppNotFound gets a response. Success and all other results do nothing.
         ApplicationRunError res = ClientUtils.RunApp(e.App);
         switch (res)
         {
            case ApplicationRunError.AppNotFound:
               App_UnavailableForm unavail = new App_UnavailableForm(e.App);
               // An app removed from the popup is routed to HandleAppRemoved, so it also leaves
               // this list.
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

      private void closeButton_Click(object sender, RoutedEventArgs e)
      {
         // update user
         ContentManager.Settings_Set("MyFavorites_ShowHint", "0");

         // "0" has already been stored, so later Loaded events keep the hint hidden. The panel
         // shrinks from ScaleY 1 to 0 over 200 ms and is collapsed only once the animation
         // completes.
         Dispatcher.BeginInvoke(
             new Action(() =>
             {
                bFavScale.ScaleX = 1;
                bFavScale.ScaleY = 1;

                DoubleAnimation da = new DoubleAnimation(1, 0, new TimeSpan(0, 0, 0, 0, 200));
                da.Completed += new EventHandler(CloseAnimation_Complete);
                this.bFavScale.BeginAnimation(ScaleTransform.ScaleYProperty, da);
             }),
             System.Windows.Threading.DispatcherPriority.Background);
      }

      /// <summary>
      /// Collapsing here returns the panel to the state that the Loaded handler's check expects.
      /// </summary>
      private void CloseAnimation_Complete(object sender, EventArgs e)
      {
         bFavHint.Visibility = System.Windows.Visibility.Collapsed;
      }

      private void btnBrowseStore_Click(object sender, RoutedEventArgs e)
      {
         OnBrowseStore(EventArgs.Empty);
      }

      // Take the appropriate action when the remove from favorites button is clicked.
      void HandleAppRemovedFromFolder(object sender, AppClickEventArgs e)
      {
         // A null app cannot be removed, so an error dialog is shown before anything is asked or
         // changed.
         if (e.App == null)
         {
            ShowMessageDialog("Remove App Error", "We could not remove the app from the 'My Favorites' folder because the selected folder or application information is unavailable.  Please try removing the selected app again, and if the problem continues, contact support.");
            return;
         }

         bool? bConfirmed = ShowMessageConfirmDialog("Remove App", string.Format("Are you sure you want to remove '{0}' from the 'My Favorites' folder?", e.App.Name));

         // A null result from the dialog is treated the same as No.
         if (bConfirmed == false || bConfirmed == null)
            return;

         bool bSuccess = ContentManager.Folders_RemoveAppFromFolder(Guid.Empty, e.App.AppId);

         if (bSuccess == false)
         {
            ShowMessageDialog("Remove App Error", "We could not remove the app from the 'My Favorites' folder due to an unexpected error.  Please try removing the selected app again, and if the problem continues, contact support.");
            return;
         }

         // The stored removal succeeded, so the list is updated through the same path the
         // unavailable-app popup uses.
         HandleAppRemoved(sender, e);
      }

      // Take the appropriate action when the focused app is removed.
      void HandleAppRemoved(object sender, AppClickEventArgs e)
      {
         // Items are matched by AppId rather than by reference, so the event's app object does not
         // have to be the exact instance in the list. Only the first match is removed.
         Dispatcher.BeginInvoke(
            new Action(() =>
            {
               // remove the app from the "My Favorites Folder"
               ClientDownload app = null;
               foreach (ClientDownload sf in icLinks.Items)
               {
                  if (sf.AppId == e.App.AppId)
                  {
                     app = sf;
                     break;
                  }
               }

               if (app != null)
                  icLinks.Items.Remove(app);

               if (icLinks.Items.Count > 0)
               {
                  HideSpinner();
               }
               else
               {
                  ShowSpinner("No apps found.  You can go to the 'My Apps' section to add apps to your favorites.", false);
               }
            }));
      }
   }
}

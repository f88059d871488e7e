/*
 * Shows a downloaded app and forwards image clicks and context-menu clicks to the base class,
 * passing the bound ClientDownload.
 */
using System.Windows;
using System.Windows.Controls;

using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Apps
{
    public partial class MyFavorites_View : DownloadedAppViewBase
    {
        public MyFavorites_View()
        {
            InitializeComponent();
        }

        private void btnImg_Click(object sender, RoutedEventArgs e)
        {
            OnAppClick(new AppClickEventArgs(this.DataContext as ClientDownload));
        }

        private void CtxMenuApp_Click(object sender, RoutedEventArgs e)
        {
            HandleContextMenu(this, new AppContextMenuClickEventArgs(sender as MenuItem, this.DataContext as ClientDownload));
        }

        /// <summary>
        /// Only adjusts the context menu, with no progress tracking. The uninstall label reads
        /// Unmanage for unmanaged apps or a ProductId of 0, and the license-key item shows only
        /// when RequiresLicense is set.
        /// </summary>
        private void DownloadedAppViewBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ClientDownload curItem = this.DataContext as ClientDownload;
            if (curItem == null)
            {
                return;
            }

            if (curItem.IsUnmanaged || curItem.ProductId == 0)
            {
                miUninstall.Header = "Unmanage This App";
            }
            else 
            {
                miUninstall.Header = "Uninstall This App";
            }

            miViewLicenseKey.Visibility = curItem.RequiresLicense ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

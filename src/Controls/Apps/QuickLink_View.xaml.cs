/*
 * Shows one quick-link app and raises AppClicked when its button is pressed, passing the control's
 * data context as a ClientDownload.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.Base;

namespace Belrezo.AvenueClient.Controls.Apps
{
    public partial class QuickLink_View : AVUserControlBase
    {
        public delegate void AppClickedEventHandler(object sender, AppClickEventArgs e);
        public event AppClickedEventHandler AppClicked;

        public QuickLink_View()
        {
            InitializeComponent();
        }

        private void btnImg_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // If the data context is not a ClientDownload, the event arguments carry null.
            OnAppClicked(new AppClickEventArgs(this.DataContext as ClientDownload));
        }

        protected virtual void OnAppClicked(AppClickEventArgs e)
        {
            if (AppClicked != null)
            {
                AppClicked(this, e);
            }
        }

    }
}

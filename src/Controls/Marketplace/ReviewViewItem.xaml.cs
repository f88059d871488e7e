/*
 * Code-behind for a marketplace review item built on ProductViewBase.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Belrezo.Common.Objects;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.AppServices;
using Belrezo.Util.Helpers;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class ReviewViewItem : ProductViewBase
    {
        public ReviewViewItem()
        {
            // Loads the XAML-defined elements; nothing more happens at construction.
            InitializeComponent();
        }

    }
}

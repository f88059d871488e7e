/*
 * Marketplace featured-view user control; its code only loads the XAML-defined component and adds
 * no behavior.
 */
using System.Windows;
using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.MasterTemplates;
using Belrezo.AvenueClient.Base;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class FeaturedView : AVUserControlBase
    {
        public FeaturedView()
        {
            InitializeComponent();
        }
    }
}

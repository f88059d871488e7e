/*
 * Code-behind for a product view derived from ProductViewBase. The constructor only loads the XAML
 * content, so anything beyond that comes from the base class or the markup.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

using Belrezo.AvenueClient.AppServices;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;
using Belrezo.AvenueClient.MasterTemplates;
using System.Windows.Threading;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    /// <summary>
    /// Interaction logic for Product_SimpleView.xaml
    /// </summary>
    public partial class Product_SimpleView : ProductViewBase
    {
        public Product_SimpleView()
        {
            InitializeComponent();
        }
    }

}

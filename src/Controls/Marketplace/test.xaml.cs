/*
 * Code-behind for a page that only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.AppServices;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class test : Page
    {
        public test()
        {
            InitializeComponent();
        }

        
    }
}

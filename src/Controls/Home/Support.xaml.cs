/*
 * Page that, once constructed, points its embedded browser control at a fixed helpdesk address.
 */
using System;
using System.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Home
{
    public partial class Support : Page
    {
        public Support()
        {
            InitializeComponent();

            string uri = "http://helpdesk.example";
            browser.Navigate(new Uri(uri, UriKind.Absolute));
        }
    }
}

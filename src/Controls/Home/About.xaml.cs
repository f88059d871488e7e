/*
 * An About window that shows the running assembly's version number followed by a fixed suffix, and
 * closes when its button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Belrezo.AvenueClient.AppServices;
using System.Windows.Navigation;

namespace Belrezo.AvenueClient.Controls.Home
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : NavigationWindow
    {
        public About()
        {
            this.InitializeComponent();
            // The version is read from the executing assembly's own metadata, so it follows the
            // assembly version set at build time.
            tbVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + " Beta";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

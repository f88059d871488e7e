using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.Utils
{
    /// <summary>
    /// The main window's search box: raises SearchPerformed with the typed text on Enter or the
    /// SEARCH button. The window decides where the text is searched.
    /// </summary>
    public partial class SearchBox : UserControl
    {
        public event EventHandler<SearchPerformedEventArgs> SearchPerformed;

        public SearchBox()
        {
            InitializeComponent();
        }

        public string SearchText
        {
            get { return txtSearch.Text.Trim(); }
            set { txtSearch.Text = value ?? string.Empty; }
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                OnSearchPerformed();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            OnSearchPerformed();
        }

        protected virtual void OnSearchPerformed()
        {
            if (SearchPerformed != null)
                SearchPerformed(this, new SearchPerformedEventArgs(SearchText, null));
        }
    }
}

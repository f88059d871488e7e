/*
 * A page whose only behaviour is to raise HelpFormClosed when its button is clicked, leaving it to
 * the host to dismiss it.
 */
using System;
using System.Windows;
using Belrezo.AvenueClient.Base;

namespace Belrezo.AvenueClient.Controls.Marketplace
{
    public partial class CSCHelpForm : AVPageBase
    {
        #region Events

        public delegate void HelpFormClosedEventHandler(object sender, EventArgs e);

        public event HelpFormClosedEventHandler HelpFormClosed;

        #endregion

        public CSCHelpForm()
        {
            InitializeComponent();
        }

        #region Events
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OnHelpFormClosed(EventArgs.Empty);
        }

        protected virtual void OnHelpFormClosed(EventArgs e)
        {
            // With no handler attached, clicking the button does nothing.
            if (this.HelpFormClosed != null)
            {
                this.HelpFormClosed(this, e);
            }
        }
        #endregion Events
    }
}

/*
 * Shows or collapses this loading overlay, optionally with a message and a spinner. The message
 * and spinner state outlive Hide, so a later plain Show brings back whatever was set last.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Spinners
{
    public partial class LoaderPiston : UserControl, ILoaderControl
    {
        public string SpinnerText { get { return tbMessage.Text; } set { tbMessage.Text = value; } }

        public LoaderPiston()
        {
            // Builds the markup's tbMessage and spinner elements used by SpinnerText, ShowSpinner
            // and the Show overloads that take arguments.
            InitializeComponent();
        }

        #region Public Methods
        public void ShowSpinner(Boolean bShowSpinner)
        {
            // Collapsed, not Hidden, so a hidden spinner takes no layout space.
            this.spinner.Visibility = bShowSpinner ? Visibility.Visible : Visibility.Collapsed;
        }

        public void Show()
        {
            this.Visibility = System.Windows.Visibility.Visible;
        }

        public void Show(string messageText)
        {
            this.tbMessage.Text = messageText;
            this.Visibility = System.Windows.Visibility.Visible;
        }

        public void Show(string messageText, Boolean bShowSpinner)
        {
            this.tbMessage.Text = messageText;
            this.Visibility = System.Windows.Visibility.Visible;
            this.spinner.Visibility = bShowSpinner ? Visibility.Visible : Visibility.Collapsed;
        }

        public void Hide()
        {
            // The text and spinner state are left as they are.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }
        #endregion
    }
}

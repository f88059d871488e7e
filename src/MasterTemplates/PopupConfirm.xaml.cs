/*
 * Shows a modal confirmation window with a draggable title bar. The constructor sets the title and
 * message and makes the parent its owner when it can. The two buttons end the dialog by setting
 * DialogResult.
 */
using System.Windows;
using System.Windows.Input;
using Belrezo.AvenueClient.Base;

namespace Belrezo.AvenueClient.MasterTemplates
{
    /// <summary>
    /// Interaction logic for PopupConfirm.xaml. ShowDialog returns true for OK, false for Cancel
    /// and for the title bar's close button.
    /// </summary>
    public partial class PopupConfirm : AVWindowBase
    {
        #region Properties

        public string Message
        {
            get { return this.tbMessage.Text; }
            set { this.tbMessage.Text = value; }
        }

        #endregion

        #region Constructor

        public PopupConfirm(string title, string message, Window parent)
        {
            this.InitializeComponent();

            // The pressed check matters because WPF's DragMove throws when the left button is not
            // down, as during a plain hover.
            this.bTitleBar.MouseMove += (s, e) =>
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                    this.DragMove();
            };

            this.Title = title;
            this.tbMessage.Text = message;

            // Only a loaded parent becomes the owner, since WPF refuses an owner window that has
            // never been shown; otherwise the popup has no owner.
            if (parent != null && parent.IsLoaded == true)
            {
                this.Owner = parent;
            }
        }

        #endregion
        #region Methods

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #endregion
    }
}

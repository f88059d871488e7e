/*
 * A small window that shows a title and a message, can be dragged by its title bar, and closes
 * when OK is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.MasterTemplates;

namespace Belrezo.AvenueClient.MasterTemplates
{
    /// <summary>
    /// Interaction logic for PopupMessage.xaml
    /// </summary>
    public partial class PopupMessage : AVWindowBase
    {
        #region Properties

        /// <summary>
        /// Reads and writes the same text block that the constructor fills, so it can change the
        /// message after construction.
        /// </summary>
        public string Message
        {
            get { return this.tbMessage.Text; }
            set { this.tbMessage.Text = value; }
        }

        #endregion

        #region Constructor

        public PopupMessage(string title, string message, Window parent)
        {
            this.InitializeComponent();

            this.bTitleBar.MouseMove += (s, e) =>
            {
                // DragMove throws unless the left mouse button is down, so moves without a press
                // are ignored.
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                    this.DragMove();
            };

            this.Title = title;
            this.tbMessage.Text = message;

            // WPF throws when Owner is set to a window that has not been shown, so an unloaded
            // parent leaves the popup without an owner.
            if (parent != null && parent.IsLoaded == true)
            {
                this.Owner = parent;
            }
        }

        #endregion
        #region Methods

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}

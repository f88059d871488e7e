/*
 * A popup window that shows either a page loaded from a relative URI or an arbitrary content
 * object inside frmContent. It has a title bar that can be dragged, a close button that can be
 * collapsed and a vertical scroll bar that can be switched on or off. Each constructor wires
 * dragging, sets the title, stores the source or content, and takes a loaded parent as its owner.
 * Window_Loaded pushes the stored values into the frame, and OriginalSource or FrameContent set
 * after that point are applied at once. A window that starts centered and sizes to its content is
 * re-centered on the primary screen once it is active and its size changes.
 */
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;

namespace Belrezo.AvenueClient.MasterTemplates
{
    /// <summary>
    /// Interaction logic for PopupFrame.xaml
    /// </summary>
    public partial class PopupFrame : Base.AVWindowBase
    {
        /// <summary>
        /// Holds a relative URI string; it stays null when the popup is built from a content object
        /// instead.
        /// </summary>
        private string _source;
        private object _content;

        /// <summary>
        /// Property to protect access to actual close button on the title bar.
        /// </summary>
        public bool IsCloseButtonVisible
        {
            get
            {
                // Reports false for both Collapsed and Hidden.
                return (this.btnClose.Visibility == Visibility.Visible);
            }

            set
            {
                // Collapsed, unlike Hidden, also frees the button's layout space in the title bar.
                this.btnClose.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string OriginalSource
        {
            get { return this._source; }
            set
            {
                this._source = value;
                // Before frmContent exists the value is only stored, and Window_Loaded applies it
                // later.
                if (this.frmContent != null)
                {
                    // A null value or an absolute URI string makes the Uri constructor throw, so
                    // only relative paths are accepted.
                    this.frmContent.Source = new System.Uri(_source, System.UriKind.Relative);
                }
            }
        }

        public object FrameContent
        {
            get { return this._content; }
            set
            {
                this._content = value;
                if (this.frmContent != null)
                {
                    this.frmContent.Content = _content;
                }
            }
        }

        /// <summary>
        /// Simple wrapper property to make dealing with the UIElement's ScrollViewer
        /// a little easier.
        /// </summary>
        public bool AllowScroll
        {
            get
            {
                // Any setting other than Disabled, including Hidden, counts as scrolling allowed.
                return (this.svContent.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled) ? true : false;
            }

            set
            {
                // Enabling always picks Auto, so the scroll bar shows only when the content
                // overflows.
                this.svContent.VerticalScrollBarVisibility = (value) ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            }
        }


        public PopupFrame(Window parent)
        {
            this.InitializeComponent();
            // DragMove throws unless the left button is down, which is why the button state is
            // checked before calling it.
            this.bTitleBar.MouseMove += delegate(object sender, MouseEventArgs e)
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                    this.DragMove();
            };
            this.Title = "Message";
            this._source = null;
            this._content = null;

            // Assigning an owner window that has not been shown throws, so a null or
            // not-yet-loaded parent leaves the popup without an owner.
            if (parent != null && parent.IsLoaded)
            {
                this.Owner = parent;
            }
        }

        public PopupFrame(string title, string originalSource, Window parent)
        {
            this.InitializeComponent();
            this.bTitleBar.MouseMove += delegate(object sender, MouseEventArgs e)
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                    this.DragMove();
            };
            this.Title = title;
            this._source = originalSource;
            this._content = null;

            if (parent != null && parent.IsLoaded)
            {
                this.Owner = parent;
            }
        }


        public PopupFrame(string title, object content, Window parent)
        {
            this.InitializeComponent();
            this.bTitleBar.MouseMove += delegate(object sender, MouseEventArgs e)
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                    this.DragMove();
            };
            this.Title = title;
            this._source = null;
            this._content = content;

            if (parent != null && parent.IsLoaded)
            {
                this.Owner = parent;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // attempt to get the original source file
            if (!string.IsNullOrEmpty(this._source))
            {
                // When both a source and a content object are stored, the content is assigned
                // second.
                this.frmContent.Source = new System.Uri(_source, System.UriKind.Relative);
            }

            if (this._content != null)
            {
                this.frmContent.Content = _content;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // we only want to script this box if it's in the main focus and instructed to
            // appear in the center of the screen to begin with, and will adjust it's
            // WindowStartUpLocation and coordinates.
            if (this.IsActive
                && this.WindowStartupLocation == WindowStartupLocation.CenterScreen
                && this.SizeToContent == SizeToContent.WidthAndHeight)
            {
                // Switching to Manual makes this block run at most once per window, because the
                // CenterScreen condition fails afterwards.
                this.WindowStartupLocation = WindowStartupLocation.Manual;

                // For example, a 1920-pixel-wide screen and a 400-pixel-wide window give Left =
                // 960 - 200 = 760.
                this.Left = (SystemParameters.PrimaryScreenWidth / 2) - (this.ActualWidth / 2);
                this.Top = (SystemParameters.PrimaryScreenHeight / 2) - (this.ActualHeight / 2);
            }

            base.OnRenderSizeChanged(sizeInfo);
        }


        protected void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Shows a paged slideshow of product media: the control keeps its own copy of the media list,
 * binds one page of it at a time to the thumbnail list, and loads the selected thumbnail's image
 * or video into the main area. The paging state is the page number _count together with PageSize.
 * MovePage and MoveImage step through selections, wrapping from the last page to the first and
 * back. A double click on the main image moves its grid into the main window as a full-screen
 * view, which Escape or another double click undoes. The arrow buttons fade in and out as the
 * pointer enters and leaves their borders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Belrezo.AvenueClient.Base;
using System.Windows.Controls.Primitives;

using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Utils
{
    public partial class ImageSlideShow : AVUserControlBase
    {
        /// <summary>
        /// Returns the Windows double-click interval in milliseconds; it sizes clickTimer, so two
        /// clicks inside that interval count as a double click.
        /// </summary>
        [DllImport("user32.dll")]
        static extern uint GetDoubleClickTime();

        public bool AllowMagnify
        {
            get { return _allowMagnify; }
            set { _allowMagnify = value; }
        }
        
        /// <summary>
        /// Setting a new value reloads the current media into pages of that size, starting again at
        /// the first page. The list is passed as a copy because LoadImages clears _slideShowList
        /// before copying from its argument, so passing that same list would load nothing.
        /// </summary>
        public int PageSize
        {
            get { return (int)GetValue(PageSizeProperty); }
            set
            {
                if ((int)GetValue(PageSizeProperty) != value)
                {
                    SetValue(PageSizeProperty, value);
                    OnPropertyChanged("PageSize");
                    LoadImages(_slideShowList != null ? new List<ProductMedia>(_slideShowList) : null, value);
                }
            }
        }

        /// <summary>
        /// Stores the page size without reloading, for LoadImages, which builds the pages itself.
        /// Zero or negative sizes become 10, and only a real change raises the notification.
        /// </summary>
        void SetPageSizeInternal(int pageSize)
        {
            if (pageSize <= 0) pageSize = 10;

            if ((int)GetValue(PageSizeProperty) != pageSize)
            {
                SetValue(PageSizeProperty, pageSize);
                OnPropertyChanged("PageSize");
            }
        }

        public static readonly DependencyProperty PageSizeProperty =
            DependencyProperty.Register("PageSize", typeof(int), typeof(ImageSlideShow), new PropertyMetadata(10));
        
        /// <summary>
        /// Gives the selected item's index in the whole list: on page 2 of size 10 with the fourth
        /// thumbnail selected, this is 2 * 10 + 3 = 23.
        /// </summary>
        int CurrentImageIndex
        {
            get { return _count * PageSize + lbImages.SelectedIndex; }
        }

        private bool _allowMagnify = true;

        /// <summary>
        /// AutoReset is false, so the timer runs once and then disables itself;
        /// imgMain_MouseLeftButtonUp reads Enabled to tell a second click within the double-click
        /// time from a first one.
        /// </summary>
        private System.Timers.Timer clickTimer = new System.Timers.Timer((int)GetDoubleClickTime()) { AutoReset = false };

        private System.Timers.Timer _playControlsTimer = new System.Timers.Timer(3000);
        private Storyboard sbPlayControls = new Storyboard();

        /// <summary>
        /// Zero-based number of the page currently bound to lbImages.
        /// </summary>
        int _count;
        /// <summary>
        /// The control's own copy of the loaded media, from which MakeImagesList takes each page.
        /// </summary>
        List<ProductMedia> _slideShowList;

        public ImageSlideShow()
        {
            InitializeComponent();
            _count = 0;
            _slideShowList = new List<ProductMedia>();
        }

        public bool LoadImages(List<ProductMedia> mList)
        {
            return LoadImages(mList, 10);
        }

        /// <summary>
        /// Resets the player and shows the placeholder before any check, so a null list still
        /// clears the main area, but the old list and thumbnails stay in place. It returns true
        /// whenever a list is given, even an empty one.
        /// </summary>
        public bool LoadImages(List<ProductMedia> mList, int pageSize)
        {
            meMain.Stop();
            meMain.Source = null;
            meMain.Visibility = Visibility.Collapsed;

            ImageAsyncHelper.SetSourceUri(imgMain, new Uri("/Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute));

            if (mList == null) return false;
            if (pageSize <= 0) pageSize = 10;

            SetPageSizeInternal(pageSize);

            // Copies the items, so later changes to the caller's list do not alter the pages, and
            // restarts at page zero.
            _count = 0;
            _slideShowList.Clear();

            mList.ForEach(m =>
            {
                _slideShowList.Add(m);
            });

            // Because the selection is cleared first, selecting the first thumbnail of the new
            // page raises SelectionChanged and loads that item into the main area.
            lbImages.SelectedIndex = -1;
            MakeImagesList(pageSize, false);

            if (_slideShowList.Count <= 0)
            {
                btnPrevious.IsEnabled = btnNext.IsEnabled = false;
                btnMovePrev.IsEnabled = btnMoveNext.IsEnabled = false;
            }
            else
            {
                // The two button pairs differ. btnNext/btnPrevious are enabled only when there is
                // more than one page, so 15 items at size 10 enable them and 5 items do not.
                // btnMoveNext/btnMovePrev are enabled for two or more items. Both pairs call
                // MoveImage, which moves to the next or previous page at the edges.
                btnNext.IsEnabled = btnPrevious.IsEnabled = _slideShowList.Count > pageSize;
                btnMoveNext.IsEnabled = btnMovePrev.IsEnabled = _slideShowList.Count > 1;
            }

            return true;
        }

        public bool LoadImages(Product p)
        {
            // Uses the current PageSize, whereas the list overload without a size always uses 10.
            return LoadImages(p, this.PageSize);
        }

        /// <summary>
        /// Clears the display here too, so a null product still leaves a stopped player and the
        /// placeholder; otherwise the product's Media list is loaded.
        /// </summary>
        public bool LoadImages(Product p, int pageSize)
        {
            meMain.Stop();
            meMain.Source = null;
            meMain.Visibility = Visibility.Collapsed;

            ImageAsyncHelper.SetSourceUri(imgMain, new Uri("/Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute));
            lbImages.SelectedIndex = -1;

            if (p == null) return false;

            return LoadImages(p.Media, pageSize);
        }
        
        /// <summary>
        /// Binds page _count to the thumbnail list: with 23 items and page size 10, page 2 skips 20
        /// items and takes the last 3.
        /// </summary>
        void MakeImagesList(int pageSize, bool selectLast)
        {
            if (_slideShowList == null) return;
            if (pageSize <= 0) pageSize = 10;

            // Clearing the selection first means the new selection below always raises
            // SelectionChanged, even when its index on the new page equals the old one.
            lbImages.UnselectAll();
            lbImages.ItemsSource =
                    _slideShowList
                        .Select(m => m)
                        .Skip(_count * pageSize)
                        .Take(pageSize);

            // selectLast lets a backward move land on the new page's last thumbnail, so stepping
            // back from a page's first item continues with the item just before it.
            lbImages.SelectedIndex = lbImages.Items.Count >= 0 ? (selectLast ? lbImages.Items.Count - 1 : 0) : -1;

        }
        
        /// <summary>
        /// Every change starts the transition unless one is already running, stops any playing
        /// video and clears the image, so a cleared selection (index -1) leaves the main area
        /// empty.
        /// </summary>
        private void lbImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!trMain.IsTransitioning)
                trMain.BeginTransition();

            meMain.Stop();
            meMain.Source = null;
            
            imgMain.Source = null;
            
            if (lbImages.SelectedIndex >= 0)
            {
                ProductMedia p = lbImages.SelectedItem as ProductMedia;
                if (!string.IsNullOrEmpty(p.MediaURI))
                {
                    // Images load through ImageAsyncHelper and fall back to the placeholder if
                    // building the Uri or setting the source throws. Videos and YouTube entries go
                    // to the MediaElement and start playing, and any other type shows the
                    // placeholder.
                    switch (p.Type)
                    {
                        case MediaType.image:
                            try
                            {
                                ImageAsyncHelper.SetSourceUri(imgMain, new Uri(p.MediaURI, UriKind.RelativeOrAbsolute));
                            }
                            catch
                            {
                                ImageAsyncHelper.SetSourceUri(imgMain, new Uri("/Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute));
                            }
                            imgMain.Visibility = Visibility.Visible;
                            meMain.Visibility = Visibility.Collapsed;
                            break;

                        case MediaType.video:
                        case MediaType.youtube:
                            try
                            {
                                meMain.Source = new Uri(p.MediaURI, UriKind.RelativeOrAbsolute);
                            }
                            catch (UriFormatException)
                            {
                                // A malformed address shows the placeholder, as an unknown media type does.
                                goto default;
                            }
                            imgMain.Visibility = Visibility.Collapsed;
                            meMain.Visibility = Visibility.Visible;
                            meMain.Play();
                            break;

                        default:
                            ImageAsyncHelper.SetSourceUri(imgMain, new Uri("/Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute));
                            imgMain.Visibility = Visibility.Visible;
                            meMain.Visibility = Visibility.Collapsed;
                            break;
                    }
                }
                else
                {
                    // An entry with no address shows the placeholder.
                    ImageAsyncHelper.SetSourceUri(imgMain, new Uri("/Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute));
                    imgMain.Visibility = Visibility.Visible;
                    meMain.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            MoveImage(false);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            MoveImage(true);
        }

        /// <summary>
        /// Moves one page forward or back, wrapping around. Forward with 23 items and size 10: page
        /// 0 ends at index 9 and 0 * 10 + 10 &lt; 23, so page 1 follows; on page 2, 20 + 3 = 23 is
        /// not below 23, so it wraps to page 0. When everything fits on page 0, it only reselects
        /// the first item.
        /// </summary>
        void MovePage(bool moveNext)
        {
            if (_slideShowList == null || _slideShowList.Count <= 0) return;

            if (moveNext)
            {
                if ((_count * PageSize) + lbImages.Items.Count < _slideShowList.Count)
                {
                    _count++;
                    MakeImagesList(PageSize, false);
                }
                else if (_count != 0)
                {
                    _count = 0;
                    MakeImagesList(PageSize, false);
                }
                else
                    lbImages.SelectedIndex = 0;
            }
            else
            {
                if ((_count * PageSize) > 0)
                {
                    _count--;
                    MakeImagesList(PageSize, true);
                }
                else
                {
                    // Last page number: with 23 items and size 10, (23 - 1) / 10 = 2, so moving
                    // back from page 0 lands on the last item of page 2. With 5 items it is 0, so
                    // only the last thumbnail is selected.
                    int targetCount = (_slideShowList.Count - 1) / PageSize;

                    if (_count != targetCount)
                    {
                        _count = (_slideShowList.Count - 1) / PageSize;
                        MakeImagesList(PageSize, true);
                    }
                    else
                        lbImages.SelectedIndex = lbImages.Items.Count - 1;
                }
            }

        }

        /// <summary>
        /// Steps the selection by one within the page and hands over to MovePage at either edge, so
        /// repeated steps walk through all media and wrap around.
        /// </summary>
        void MoveImage(bool moveNext)
        {
            if (_slideShowList == null || _slideShowList.Count <= 0) return;

            if (moveNext)
            {
                if (lbImages.SelectedIndex >= lbImages.Items.Count - 1)
				{
					MovePage( true );
				}
                else
                    lbImages.SelectedIndex += 1;
            }
            else
            {
                if (lbImages.SelectedIndex <= 0)
				{
					MovePage( false );
				}
                else
                    lbImages.SelectedIndex -= 1;
            }
        }

        /// <summary>
        /// Window state and image size, saved on entering full screen and restored on leaving it.
        /// </summary>
        private bool _fullScreen = false;
        
        private WindowState _prevState;
        private double _prevWidth, _prevHeight;

        /// <summary>
        /// A first click arms clickTimer; a second click while it is still running counts as a
        /// double click and toggles full screen.
        /// </summary>
        private void imgMain_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (clickTimer.Enabled == false)
            {
                clickTimer.Enabled = true;
            }
            else
            {
                ToggleFullScreen();
            }
        }

        /// <summary>
        /// Full screen reparents gridMain: it is removed from LayoutRoot before it becomes the
        /// window's Content, because a WPF element can have only one logical parent. On leaving,
        /// the window gets its own LayoutRoot back and gridMain is appended to this control's
        /// LayoutRoot again. Setting the image size to NaN lets it size itself to the maximised
        /// window.
        /// </summary>
        private void ToggleFullScreen()
        {
            MainWindow win = CurrentApp.MainWindow as MainWindow;

            if (_fullScreen == false)
            {
                // set as full screen
                LayoutRoot.Children.Remove(gridMain);
                win.Content = gridMain;
                _prevWidth = imgMain.Width;
                _prevHeight = imgMain.Height;
                imgMain.Width = Double.NaN;
                imgMain.Height = Double.NaN;

                _prevState = win.WindowState;
                win.WindowState = WindowState.Maximized;
                
                bFullScreenNotice.Visibility = Visibility.Visible;

                // The notice fades from 0.90 to fully transparent over four seconds, mostly near
                // the end because of the high acceleration ratio, and is collapsed when the
                // animation completes.
                Storyboard sb1 = new Storyboard();
                DoubleAnimation da1 = new DoubleAnimation();
                da1.From = 0.90; da1.To = 0;
                da1.AccelerationRatio = 0.95;
                da1.Duration = new Duration(TimeSpan.FromSeconds(4));
                Storyboard.SetTargetName(da1, bFullScreenNotice.Name);
                Storyboard.SetTargetProperty(da1, new PropertyPath(UIElement.OpacityProperty));
                da1.Completed += new EventHandler(FullScreenNoticeAnimation_Completed);
                sb1.Children.Add(da1);
                sb1.Begin(this);

                // The window's KeyDown handler is attached only during full screen, so Escape can
                // leave it; the else branch detaches it again.
                CurrentApp.MainWindow.KeyDown += this.MainWindow_KeyDown;
            }
            else
            {
                win.Content = win.LayoutRoot;
                imgMain.Width = _prevWidth;
                imgMain.Height = _prevHeight;
                LayoutRoot.Children.Add(gridMain);

                win.WindowState = _prevState;
                bFullScreenNotice.Visibility = Visibility.Collapsed;

                CurrentApp.MainWindow.KeyDown -= this.MainWindow_KeyDown;
            }

            _fullScreen = !_fullScreen;
            
        }

        void FullScreenNoticeAnimation_Completed(object sender, EventArgs e)
        {
            bFullScreenNotice.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Acts only on Escape during full screen and marks the key handled, so it goes no further.
        /// </summary>
        void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && _fullScreen == true)
            {
                ToggleFullScreen();
                e.Handled = true;
            }
        }

        private void btnMovePrev_Click(object sender, RoutedEventArgs e)
        {
            MoveImage(false);
        }

        private void btnMoveNext_Click(object sender, RoutedEventArgs e)
        {
            MoveImage(true);
        }

        /// <summary>
        /// The arrow borders fade the move buttons in on hover and out on leave, and a click on a
        /// border moves the selection just as the buttons do.
        /// </summary>
        private void bLeftArrow_MouseEnter(object sender, MouseEventArgs e)
        {
            StartFadeAnimation(btnMovePrev, true);
        }

        private void bLeftArrow_MouseLeave(object sender, MouseEventArgs e)
        {
            StartFadeAnimation(btnMovePrev, false);
        }

        private void bRightArrow_MouseEnter(object sender, MouseEventArgs e)
        {
            StartFadeAnimation(btnMoveNext, true);
        }

        private void bRightArrow_MouseLeave(object sender, MouseEventArgs e)
        {
            StartFadeAnimation(btnMoveNext, false);
        }
        /// <summary>
        /// Animates from the current opacity rather than a fixed start, so leaving an arrow
        /// mid-fade reverses smoothly instead of jumping.
        /// </summary>
        private void StartFadeAnimation(UIElement element, bool isFadeIn)
        {
            Storyboard sb1 = new Storyboard();
            DoubleAnimation da1 = new DoubleAnimation();
            da1.From = element.Opacity;
            da1.To = isFadeIn ? 1 : 0;
            da1.AccelerationRatio = 0.7;
            da1.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Storyboard.SetTarget(da1, element);
            Storyboard.SetTargetProperty(da1, new PropertyPath(UIElement.OpacityProperty));
            sb1.Children.Add(da1);
            sb1.Begin(this);
        }

        private void bLeftArrow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MoveImage(false);
        }

        private void bRightArrow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MoveImage(true);
        }
    }
}

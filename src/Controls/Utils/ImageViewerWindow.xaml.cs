/*
 * Shows one product media item in a window: images go to imgMain and video or audio to meMain,
 * with only one of the two visible at a time. A bundled mark image stands in when the item has no
 * URI or has an unknown type. A left-button release within 500 ms of the previous one closes the
 * window. Closing raises ImageViewerClosed and passes meMain to subscribers through the event
 * arguments after the window is gone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using System.Windows.Media.Imaging;

using Belrezo.AvenueClient.EventHandlers;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Utils
{
    public partial class ImageViewerWindow : Belrezo.AvenueClient.Base.AVWindowBase
    {
        #region Class Variables
        /// <summary>
        /// Time of the previous left-button release. Starting at MinValue makes the first click's
        /// interval huge, so a single click never closes the window.
        /// </summary>
        DateTime _lastClick = DateTime.MinValue;
        #endregion

        #region Public Events
        public delegate void ImageViewerClosedEventHandler(object sender, ImageViewerEventArgs e);
        public event ImageViewerClosedEventHandler ImageViewerClosed;
        #endregion

        #region Constructors
        public ImageViewerWindow()
        {
            _lastClick = DateTime.MinValue;
            InitializeComponent();
        }
        #endregion

        #region Non Static Methods
        /// <summary>
        /// Loads either the video/audio and image of the specified ProductMedia item
        /// </summary>
        public void LoadMedia(ProductMedia m, TimeSpan? position)
        {
            // A null or empty MediaURI skips the type switch and shows the fallback mark image
            // instead.
            if (!string.IsNullOrEmpty(m.MediaURI))
            {
                switch (m.Type)
                {
                    case MediaType.Image:
                        BitmapImage imgSource = new BitmapImage();
                        imgSource.BeginInit();
                        // RelativeOrAbsolute accepts both full URIs and paths relative to the
                        // application, such as the fallback's ../../ path.
                        imgSource.UriSource = new Uri(m.MediaURI, UriKind.RelativeOrAbsolute);
                        imgSource.EndInit();

                        imgMain.Source = imgSource;
                        imgMain.Visibility = Visibility.Visible;
                        meMain.Visibility = Visibility.Hidden;
                        break;

                    case MediaType.Video:
                    case MediaType.Audio:
                        meMain.Source = new Uri(m.MediaURI, UriKind.RelativeOrAbsolute);

                        imgMain.Visibility = Visibility.Hidden;
                        meMain.Visibility = Visibility.Visible;

                        // The optional start position is passed on as total seconds, so 1 minute
                        // 30 seconds becomes 90.
                        if (position != null)
                            meMain.CurrentPosition = ((TimeSpan)position).TotalSeconds;

                        meMain.Play();
                        break;

                    // Any type other than Image, Video or Audio gets the same fallback image as a
                    // missing URI.
                    default:
                        BitmapImage defImgSource = new BitmapImage();
                        defImgSource.BeginInit();
                        defImgSource.UriSource = new Uri("../../Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute);
                        defImgSource.EndInit();

                        imgMain.Source = defImgSource;
                        imgMain.Visibility = Visibility.Visible;
                        meMain.Visibility = Visibility.Hidden;
                        break;
                }
            }
            else
            {

                BitmapImage defImgSource = new BitmapImage();
                defImgSource.BeginInit();
                defImgSource.UriSource = new Uri("../../Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute);
                defImgSource.EndInit();

                imgMain.Source = defImgSource;
                imgMain.Visibility = Visibility.Visible;
                meMain.Visibility = Visibility.Hidden;
            }

        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Called when grid is left clicked
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var current = DateTime.Now;
            // Measured against the previous release. Clicks at 0 ms and 300 ms give 300, under the
            // 500 ms limit, so the second click closes the window; a gap of 800 ms only records
            // the new time.
            var interval = DateTime.Now - this._lastClick;
            this._lastClick = current;

            if (interval.TotalMilliseconds > 500)
            {
                // Not a double click
                this._lastClick = DateTime.Now;
                return;
            }

            this.Close();
        }

        /// <summary>
        /// Called when ImageViewer window is closed
        /// </summary>
        private void AVWindowBase_Closed(object sender, EventArgs e)
        {
            // Hands the media control to subscribers through the event arguments once the window
            // has closed.
            this.OnImageViewerClosed(new ImageViewerEventArgs(this.meMain));
        }

        #endregion

        #region Protected Event Callers
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected virtual void OnImageViewerClosed(ImageViewerEventArgs e)
        {
            if (ImageViewerClosed != null)
                ImageViewerClosed(this, e);
        }
        #endregion
    }
}

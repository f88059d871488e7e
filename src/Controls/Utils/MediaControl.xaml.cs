/*
 * Wraps a MediaElement in a player control with a seek slider, an elapsed/total time readout,
 * volume, mute, hold-to-fast-forward, a loading overlay, a full-screen mode and play controls that
 * fade out on their own; a second class converts ApplicationState values to integers. Play, Pause
 * and Stop keep the _isPlaying flag, the 100 ms position timer and the slider in step. Timer ticks
 * move the slider to the media position on the UI thread, and slider changes move the media
 * position only while paused or when a drag ends. Every System.Timers callback marshals its UI
 * work through the Dispatcher because Elapsed runs off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Data;
using Belrezo.AvenueClient.Base;
using System.Windows.Threading;
using System.Timers;
using System.Runtime.InteropServices;
using System.Windows.Automation.Peers;

namespace Belrezo.AvenueClient.Controls.Utils
{
    public partial class MediaControl : AVUserControlBase
    {
        /// <summary>
        /// Reads the system double-click interval in milliseconds, which becomes the window in
        /// which a second click on the media counts as a double click.
        /// </summary>
        [DllImport("user32.dll")]
        static extern uint GetDoubleClickTime();

        /// <summary>
        /// One-shot timer: the first click starts it, and a click that arrives while it is still
        /// running is treated as a double click.
        /// </summary>
        Timer clickTimer = new Timer((int)GetDoubleClickTime()) { AutoReset = false };
        private bool _fullScreen = false;

        WindowState _prevState;

        /// <summary>
        /// Stays zero until MediaOpened reports a duration, so the time readout shows 00:00:00 as
        /// the total before then.
        /// </summary>
        TimeSpan _mediaDuration = TimeSpan.Zero;
        bool _isPlaying = false;
        bool _isSliderDragging = false;
        /// <summary>
        /// Polls playback position every 100 ms; each tick stops it and restarts it only after the
        /// UI update, so ticks cannot pile up on the dispatcher.
        /// </summary>
        Timer _mediaTimer = new Timer(100);
        /// <summary>
        /// Polls download progress once a second after the source changes, until the media reports
        /// it is fully downloaded.
        /// </summary>
        Timer _dlTimer = new Timer(1000);
        /// <summary>
        /// Delay before the play controls fade out; the constructor makes it fire once per start.
        /// </summary>
        Timer _playControlsTimer = new Timer(3000);

        double _prevWidth;
        double _prevHeight;

        /// <summary>
        /// The one storyboard shared by the fade-in and fade-out of the play controls, so starting
        /// either fade first stops and clears the other.
        /// </summary>
        Storyboard sbPlayControls = new Storyboard();

        public MediaControl()
        {
            InitializeComponent();

            // The mute indicator starts hidden and is shown only while the media is muted.
            btnMute.Visibility = System.Windows.Visibility.Hidden;
            btnPlayMain.Visibility = System.Windows.Visibility.Visible;

            HideSpinner();

            _mediaTimer.Elapsed += new ElapsedEventHandler(MediaTimer_Elapsed);
            this._dlTimer.Elapsed += new ElapsedEventHandler(this.DlTimer_Elapsed);
            // Without this the timer would keep firing, starting a new fade-out every three
            // seconds.
            this._playControlsTimer.AutoReset = false;
        }

        public delegate void MediaMouseEnterEventHandler(object sender, MouseEventArgs e);
        public event MediaMouseEnterEventHandler MediaMouseEnter;

        public delegate void MediaMouseLeaveEventHandler(object sender, MouseEventArgs e);
        public event MediaMouseLeaveEventHandler MediaMouseLeave;
        
        public delegate void MediaMouseDoubleClickHandler(object sender, MouseButtonEventArgs e);
        public event MediaMouseDoubleClickHandler MediaMouseDoubleClick;

        #region Public Members

        /// <summary>
        /// The message goes to the loader, while bSpinner is the overlay that holds it; HideSpinner
        /// collapses only the overlay.
        /// </summary>
        public void ShowSpinner(string msg, bool bShowSpinner)
        {
            loaderStatus.Show(msg, bShowSpinner);
            bSpinner.Visibility = Visibility.Visible;
        }

        public void HideSpinner()
        {
            bSpinner.Visibility = Visibility.Collapsed;
        }

        public void Stop()
        {
            media.Stop();
            // With scrubbing on, a seek made while stopped or paused shows the frame at the new
            // position.
            media.ScrubbingEnabled = true;
            _isPlaying = false;
            _mediaTimer.Stop();
            // Resetting the slider fires its ValueChanged handler, which, now that _isPlaying is
            // false, also seeks the media to zero and rewrites the time readout.
            sliderTimeline.Value = 0;
            tbPlay.Text = "4";
            btnPlayMain.Visibility = System.Windows.Visibility.Visible;
        }

        public void Pause()
        {
            media.Pause();
            media.ScrubbingEnabled = true;
            _isPlaying = false;
            _mediaTimer.Stop();
            tbPlay.Text = "4";
            btnPlayMain.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Sets _isPlaying before starting the timer, because the first tick restarts the timer
        /// only while that flag is true.
        /// </summary>
        public void Play()
        {
            _isPlaying = true;
            _mediaTimer.Start();
            sliderTimeline.Value = media.Position.TotalSeconds;
            tbPlay.Text = ";";
            btnPlayMain.Visibility = System.Windows.Visibility.Collapsed;
            // Scrubbing is turned off before playback starts and back on by Pause and Stop.
            media.ScrubbingEnabled = false;
            media.Play();
        }

        public bool IsPlaying
        {
            get { return _isPlaying; }
        }

        public bool IsSliderDragging
        {
            get { return _isSliderDragging; }
        }

        public double MediaHeight
        {
            get { return media.Height; }
            set { media.Height = value; }
        }

        public double MediaWidth
        {
            get { return media.Width; }
            set { media.Width = value; }
        }

        public Uri Source
        {
            get { return media.Source; }
            set
            {
                HideSpinner();
                media.Source = value;
            }
        }

        /// <summary>
        /// Reads the slider rather than the media, so while the user drags it returns the dragged
        /// value, not the playing position.
        /// </summary>
        public double CurrentPosition
        {
            get { return sliderTimeline.Value; }
            set
            {
                sliderTimeline.Value = value;
                // Seeks even during playback; when paused, the slider's ValueChanged handler seeks
                // to the same point as well.
                media.Position = TimeSpan.FromSeconds(value);
            }
        }
        #endregion

        #region Private Members
        private void MediaTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _mediaTimer.Stop();

            // While the user drags, the timer stays stopped and the slider is left alone; the
            // mouse-up handler restarts the timer.
            if (_isSliderDragging)
                return;

            // Elapsed runs on a thread-pool thread, so the slider, text and MediaElement are only
            // touched inside this dispatcher call.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    sliderTimeline.Value = media.Position.TotalSeconds;
                    // Hours come from the truncated TotalHours, so lengths over a day keep
                    // counting: a position of 3725 s shows as 01:02:05, and 90000 s shows as
                    // 25:00:00.
                    tbCurrTime.Text =
                        String.Format("{0:00}:{1:00}:{2:00} / {3:00}:{4:00}:{5:00}",
                            (int)media.Position.TotalHours,
                            media.Position.Minutes,
                            media.Position.Seconds,
                            (int)_mediaDuration.TotalHours,
                            _mediaDuration.Minutes,
                            _mediaDuration.Seconds);

                    if (_isPlaying)
                    {
                        _mediaTimer.Start();
                    }
                }
                catch
                {
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void Media_MediaOpened(object sender, RoutedEventArgs e)
        {
            sliderTimeline.Value = 0;
            // When the media reports no fixed duration, the total falls back to zero and so does
            // the slider's maximum.
            _mediaDuration = (media.NaturalDuration.HasTimeSpan ? media.NaturalDuration.TimeSpan : TimeSpan.Zero);
            sliderTimeline.Maximum = _mediaDuration.TotalSeconds;
        }

        /// <summary>
        /// At the end, Stop puts the control back in its stopped state with the slider at zero.
        /// </summary>
        private void Media_MediaEnded(object sender, RoutedEventArgs e)
        {
            Stop();            
        }

        void Media_BufferingStarted(object sender, RoutedEventArgs e)
        {
            ShowSpinner("Loading media stream...", true);
        }

        void Media_BufferingEnded(object sender, RoutedEventArgs e)
        {
            HideSpinner();
        }

        /// <summary>
        /// Pressing the next button plays at 2.5 times speed for as long as it is held, and
        /// releasing it returns to normal speed.
        /// </summary>
        private void btnNext_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            media.SpeedRatio = 1;
        }

        private void btnNext_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            media.SpeedRatio = 2.5;
        }

        /// <summary>
        /// Toggles mute and shows the mute indicator only while the media is muted.
        /// </summary>
        private void btnSpeaker_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            media.IsMuted = !media.IsMuted;

            if (media.IsMuted)
            {
                btnMute.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnMute.Visibility = System.Windows.Visibility.Hidden;

            }

        }

        private void volumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            media.Volume = Convert.ToDouble(volumeSlider.Value);
        }

        /// <summary>
        /// Rewinds to the start without changing whether the media is playing.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            media.Position = TimeSpan.Zero;
            sliderTimeline.Value = 0;
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (_isPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }

            // After each play/pause toggle, volume is reapplied from the slider and speed is reset
            // to 1, which ends any fast-forward left active.
            InitializePropertyValues();
        }

        private void InitializePropertyValues()
        {
            media.Volume = Convert.ToDouble(volumeSlider.Value);
            media.SpeedRatio = 1;
        }

        void Media_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            ShowSpinner("Failed to load media!", false);
        }

        /// <summary>
        /// Starts the download polling loop; the spinner stays up until DlTimer_Elapsed sees the
        /// download complete.
        /// </summary>
        void Media_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            ShowSpinner("Loading media stream ... ", true);
            sliderTimeline.Value = 0;
            _dlTimer.Start();
        }

        /// <summary>
        /// Stops first and restarts only if the download is incomplete, so each check runs once,
        /// one second after the previous one, until DownloadProgress reaches 1.
        /// </summary>
        private void DlTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this._dlTimer.Stop();
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (media.DownloadProgress >= 1)
                    {
                        HideSpinner();
                    }
                    else
                    {
                        this._dlTimer.Start();   
                    }
                }));
        }

        #endregion

        /// <summary>
        /// Preview events fire before the slider handles the click, so the flag is set before any
        /// drag changes the value.
        /// </summary>
        private void sliderTimeline_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isSliderDragging = true;
        }

        private void sliderTimeline_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isSliderDragging = false;
            // Seeks once on release instead of on every value change while playing, where
            // ValueChanged does not seek.
            media.Position = TimeSpan.FromSeconds(sliderTimeline.Value);
            if (_isPlaying)
                _mediaTimer.Start();
        }

        private void media_MouseEnter(object sender, MouseEventArgs e)
        {
            OnMediaMouseEnter(this,e);
        }

        private void media_MouseLeave(object sender, MouseEventArgs e)
        {
            OnMediaMouseLeave(this, e);
        }

        protected virtual void OnMediaMouseEnter(object sender, MouseEventArgs e)
        {
            if (MediaMouseEnter != null)
                MediaMouseEnter(sender, e);
        }

        protected virtual void OnMediaMouseLeave(object sender, MouseEventArgs e)
        {
            if (MediaMouseLeave != null)
                MediaMouseLeave(sender, e);
        }

        /// <summary>
        /// The first click only arms clickTimer; a click that comes before it elapses toggles full
        /// screen and raises MediaMouseDoubleClick.
        /// </summary>
        private void media_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!clickTimer.Enabled)
            {
                clickTimer.Enabled = true;
                return;
            }
            ToggleFullScreen();
            OnMediaMouseDoubleClick(e);
        }

        protected virtual void OnMediaMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (MediaMouseDoubleClick != null)
                MediaMouseDoubleClick(this,e);
        }

        private void sliderTimeline_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The position timer writes the slider during playback, which fires this handler;
                // this check keeps those writes from seeking the media back on every tick.
                if (!_isPlaying)
                {
                    media.Position = TimeSpan.FromSeconds(sliderTimeline.Value);
                    tbCurrTime.Text =
                           String.Format("{0:00}:{1:00}:{2:00} / {3:00}:{4:00}:{5:00}",
                               (int)media.Position.TotalHours,
                               media.Position.Minutes,
                               media.Position.Seconds,
                               (int)_mediaDuration.TotalHours,
                               _mediaDuration.Minutes,
                               _mediaDuration.Seconds);
                }
            }
            catch
            {
            }
        }
        
        
        #region mediaelement fullscreen
        /// <summary>
        /// Subscribed only while in full screen; Escape leaves full screen and is marked handled so
        /// no other handler also acts on it.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (_fullScreen)
                {
                    ToggleFullScreen();
                    e.Handled = true;
                }
            }
        }

        private void ToggleFullScreen()
        {
            var mw = CurrentApp.MainWindow as MainWindow;

            if (_fullScreen == false)
            {
                // gridMain is removed from layoutRoot before it becomes the window's content,
                // since a WPF element can have only one logical parent.
                layoutRoot.Children.Remove(gridMain);
                mw.Content = gridMain;
                _prevWidth = MediaWidth;
                _prevHeight = MediaHeight;

                // NaN clears the fixed size so the media stretches to fill the maximized window;
                // the old size is saved to be restored on exit.
                MediaWidth = double.NaN;
                MediaHeight = double.NaN;
                _prevState = mw.WindowState;
                    mw.WindowState = WindowState.Maximized;

                bFullScreenNotice.Visibility = Visibility.Visible;
                
                //Fullscreen "escaped" fade
                Storyboard sb = new Storyboard();
                DoubleAnimation da = new DoubleAnimation();
                da.From = 0.90;
                da.To = 0.0;
                // With an acceleration ratio of 0.95, the opacity changes little at first and
                // falls fastest near the end of the 4 seconds.
                da.AccelerationRatio = 0.95;
                da.Duration = new Duration(TimeSpan.FromSeconds(4));
                // The target is found by name, which resolves because Begin is called with this
                // control as the name scope.
                Storyboard.SetTargetName(da, this.bFullScreenNotice.Name);
                Storyboard.SetTargetProperty(da, new PropertyPath(Control.OpacityProperty));
                da.Completed += new EventHandler(FullScreenNoticeAnimation_Completed);
                sb.Children.Add(da);
                sb.Begin(this);

                CurrentApp.MainWindow.KeyDown += MainWindow_KeyDown;
            }
            else
            {
                // Putting the window's own layout root back detaches gridMain, which lets it be
                // added back to this control's layoutRoot.
                mw.Content = mw.LayoutRoot;
                MediaWidth = _prevWidth;
                MediaHeight = _prevHeight;

                layoutRoot.Children.Add(gridMain);
                mw.WindowState = _prevState;

                bFullScreenNotice.Visibility = Visibility.Collapsed;
                CurrentApp.MainWindow.KeyDown -= MainWindow_KeyDown;
            }

            // The flag flips only after the layout change, and the branches above read its old
            // value.
            _fullScreen = !_fullScreen;
        }

        private void FullScreenNoticeAnimation_Completed(object sender, EventArgs e)
        {
            bFullScreenNotice.Visibility = Visibility.Collapsed;
        }
#endregion

        #region js buttons

        private void StartFadeInAnimation()
        {
            StartFadeInAnimation(true);
        }

        /// <summary>
        /// Stops any running fade and any pending hide timer, then animates opacity from its
        /// current value to 1 over 200 ms. When bAddCompletionEvent is true, the end of the fade
        /// starts the three-second timer that hides the controls again; when false, the controls
        /// stay visible.
        /// </summary>
        private void StartFadeInAnimation(bool bAddCompletionEvent)
        {
            gridPlayControls.Visibility = Visibility.Visible;

            var sb = sbPlayControls;
            var timer = _playControlsTimer;

            if (sb != null)
            {
                sb.Completed -= new EventHandler(PlayControlsInAnimation_Completed);
                sb.Completed -= new EventHandler(PlayControlsOutAnimation_Completed);
                // Stop works on this storyboard because Begin is called with isControllable set to
                // true.
                sb.Stop(this);
                sb.Children.Clear();
            }

            if (timer != null)
            {
                timer.Elapsed -= new ElapsedEventHandler(PlayControlsTimer_Elapsed);
                timer.Stop();
            }

            DoubleAnimation da = new DoubleAnimation();
            da.From = gridPlayControls.Opacity;
            da.To = 1.0;
            da.AccelerationRatio = 0.7;
            da.Duration = TimeSpan.FromMilliseconds(200);
            Storyboard.SetTarget(da,gridPlayControls);
            Storyboard.SetTargetProperty(da, new PropertyPath(Control.OpacityProperty));
            if (bAddCompletionEvent)
            {
                da.Completed += new EventHandler(PlayControlsInAnimation_Completed);
            }
            sbPlayControls.Children.Add(da);
            sbPlayControls.Begin(this, true);
        }

        /// <summary>
        /// Mirrors StartFadeInAnimation but fades to 0, and its completion collapses the grid so
        /// the hidden controls take no input.
        /// </summary>
        private void StartFadeOutAnimation()
        {
            var sb = sbPlayControls;
            var timer = _playControlsTimer;
          
            if (sb != null)
            {
                sb.Completed -= new EventHandler(PlayControlsInAnimation_Completed);
                sb.Completed -= new EventHandler(PlayControlsOutAnimation_Completed);
                sb.Stop(this);
                sb.Children.Clear();
            }

            if (timer != null)
            {
                timer.Elapsed -= new ElapsedEventHandler(PlayControlsTimer_Elapsed);
                timer.Stop();
            }

            DoubleAnimation da = new DoubleAnimation();
            da.From = gridPlayControls.Opacity;
            da.To = 0;
            da.AccelerationRatio = 0.7;
            da.Duration = TimeSpan.FromMilliseconds(200);
            Storyboard.SetTarget(da, gridPlayControls);
            Storyboard.SetTargetProperty(da, new PropertyPath(Control.OpacityProperty));
            da.Completed += new EventHandler(PlayControlsOutAnimation_Completed);
            sbPlayControls.Children.Add(da);
            sbPlayControls.Begin(this, true);
        
        }

        #region Mouse
        /// <summary>
        /// Any mouse movement over the media shows the controls and restarts their three-second
        /// hide countdown.
        /// </summary>
        private void media_MouseMove(object sender, MouseEventArgs e)
        {

            StartFadeInAnimation();
        }
        #endregion

        private void PlayControlsInAnimation_Completed(object sender, EventArgs e)
        {
            var timer = this._playControlsTimer;
            if (timer != null)
            {
                // Detaching before attaching keeps exactly one Elapsed handler, so one timeout
                // triggers only one fade-out.
                timer.Elapsed -= new ElapsedEventHandler(PlayControlsTimer_Elapsed);
                timer.Stop();
            }

            timer.Elapsed += new ElapsedEventHandler(PlayControlsTimer_Elapsed);
            timer.Start();
        }

        /// <summary>
        /// The timer fires off the UI thread, so the fade-out is started through the dispatcher.
        /// </summary>
        private void PlayControlsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                StartFadeOutAnimation();
            }));
        }

        private void PlayControlsOutAnimation_Completed(object sender, EventArgs e)
        {
            gridPlayControls.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// While the pointer is over the controls they fade in without a completion handler, so no
        /// hide timer runs and they stay shown.
        /// </summary>
        private void gridPlayControls_MouseEnter(object sender, MouseEventArgs e)
        {
            StartFadeInAnimation(false);
        }

        /// <summary>
        /// Leaving the controls fades them in again with the completion handler, which starts the
        /// countdown that hides them three seconds later.
        /// </summary>
        private void gridPlayControls_MouseLeave(object sender, MouseEventArgs e)
        {
            StartFadeInAnimation();
        }
        #endregion
    }
}

namespace Belrezo.AvenueClient.Controls.Utils
{
    using Belrezo.Common.Objects;
    using System.Windows.Data;
    using System;

    /// <summary>
    /// Turns an ApplicationState into an integer stage value for bindings.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class DownloadStateConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value gives the same 0 as Paused and as any state not listed.
            if (value == null)
                return 0;
            
            ApplicationState  s = (ApplicationState)value;

            switch (s)
            {
                case ApplicationState.Paused:
                    return 0;
                case ApplicationState.Idle:
                    return 1;
                case ApplicationState.Waiting:
                    return 2;
                case ApplicationState.Initializing:
                    return 3;
                // Running and Completed both give 4, the aborting and aborted states share 5, and
                // Error alone gives -1.
                case ApplicationState.Running:
                    return 4;
                case ApplicationState.Completed:
                    return 4;
                case ApplicationState.Aborting:
                case ApplicationState.Aborted:
                    return 5;
                case ApplicationState.Error:
                    return -1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// One-way only: converting back always yields null.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

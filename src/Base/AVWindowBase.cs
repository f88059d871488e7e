/*
 * Computes two scale factors from the primary screen's size and DPI, relative to a 1920 by 1080
 * reference, and exposes them as dependency properties on a WPF window base. They are computed
 * when the window loads and again whenever display settings change, and every value passes through
 * the same coercion before it is stored. The class also offers helpers for letting pending UI work
 * run, titling the window and showing modal popup messages owned by the window.
 */
using Belrezo.Util.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Belrezo.AvenueClient.Base
{
    public class AVWindowBase : Window
    {
        #region Scale Properties

        /// <summary>
        /// Horizontal scale factor; it defaults to 1, and coercion keeps it at 0.1 or more and
        /// turns NaN into 1.
        /// </summary>
        public double ScaleValueX
        {
            get { return (double)this.GetValue(ScaleValuePropertyX); }
            set { this.SetValue(ScaleValuePropertyX, value); }
        }

        /// <summary>
        /// Identifies the ScaleValueX dependency property
        /// </summary>
        public static readonly DependencyProperty ScaleValuePropertyX =
                DependencyProperty.Register("ScaleValueX", typeof(double), typeof(MainWindow),
                new UIPropertyMetadata((double)1, OnScaleValueChanged, OnCoerceScaleValue));

        public double ScaleValueY
        {
            get { return (double)this.GetValue(ScaleValuePropertyY); }
            set { this.SetValue(ScaleValuePropertyY, value); }
        }

        /// <summary>
        /// Identifies the ScaleValueY dependency property
        /// </summary>
        public static readonly DependencyProperty ScaleValuePropertyY =
                DependencyProperty.Register("ScaleValueY", typeof(double), typeof(MainWindow),
                new UIPropertyMetadata((double)1, OnScaleValueChanged, OnCoerceScaleValue));

        /// <summary>
        /// Handles coersion of dependency properties of the scaled value.
        /// </summary>
        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {
            // The static callback forwards to the virtual instance overload so derived windows can
            // change the rule; an object that is not an AVWindowBase gets its value back
            // unchanged.
            AVWindowBase window = o as AVWindowBase;

            if (window != null)
                return window.OnCoerceScaleValue((double)value);
            else
                return value;
        }

        /// <summary>
        /// Handles changes dependency properties of the scaled value.
        /// </summary>
        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AVWindowBase window = o as AVWindowBase;

            if (window != null)
                window.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Coerces the scale value.
        /// </summary>
        protected virtual double OnCoerceScaleValue(double value)
        {
            // NaN would get through the clamp below, because Math.Max returns NaN when either
            // argument is NaN, so it is reset to the neutral scale of 1.
            if (double.IsNaN(value))
                return 1.0;

            // The lower bound keeps the scale positive: 0.05 becomes 0.1, while 1.6 passes
            // unchanged.
            value = Math.Max(0.1, value);
            return value;
        }

        /// <summary>
        /// Empty hook for derived windows, called after either scale value changes.
        /// </summary>
        protected virtual void OnScaleValueChanged(double oldValue, double newValue)
        {

        }

        #endregion

        #region Events
        public AVWindowBase()
        {
            // SystemEvents is static and keeps a reference to this handler, so the Closed lambda
            // removes it. A new delegate for the same method and target compares equal, so the
            // removal matches the delegate added here.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            this.Loaded += new RoutedEventHandler(AVWindowBase_Loaded);
            this.Closed += (s, args) => Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);

        }

        private void AVWindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            CalculateScale();
        }

        private void CalculateScale()
        {
            // Any exception is swallowed and leaves the previous scale values in place.
            try
            {
                ScreenInfo info = ScreenInfo.Primary;
                if (info == null)
                {
                    return;
                }
                // 1.25 is the fallback DPI scale when the window has no presentation source yet.
                double xDpiScale = 1.25;
                double yDpiScale = 1.25;
                System.Windows.PresentationSource topWindow = System.Windows.PresentationSource.FromVisual(this);
                if (topWindow != null)
                {
                    System.Windows.Media.Matrix m = topWindow.CompositionTarget.TransformToDevice;
                    xDpiScale = m.M11;
                    yDpiScale = m.M22;
                }

                // The scale is the screen size relative to 1920 by 1080, times 1.25 and divided by
                // the DPI scale. A 1920 by 1080 screen at DPI scale 1.25 gives 1.0, and a 2560 by
                // 1440 screen at DPI scale 1.0 gives about 1.67 on both axes.
                double yResolution = (info.DeviceBounds.Height * 1.25 / (1080 * xDpiScale));
                double xResolution = (info.DeviceBounds.Width * 1.25 / (1920 * yDpiScale));
                // The result is coerced here, and the dependency property coerces it again when it
                // is set.
                ScaleValueX = (double)OnCoerceScaleValue(this, xResolution);
                ScaleValueY = (double)OnCoerceScaleValue(this, yResolution);
            }
            catch
            {

            }
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            CalculateScale();
        }

        #endregion

        #region Methods
        protected void AllowUIToUpdate()
        {
            // Pushes a nested message loop and queues a Render-priority callback that ends it. The
            // call therefore returns only after the dispatcher has run the work queued at Render
            // priority or above, such as pending layout and drawing.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render,
            new DispatcherOperationCallback(delegate(object parameter)
            {
                frame.Continue = false;
                return null;
            }), null);

            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Gives the window a name with the given title and a hyphen.
        /// </summary>
        /// <param name="title"></param>
        protected void SetWindowTitle(string title)
        {
            // For example, "Products" becomes "Products - Avenue".
            this.Title = String.Format("{0} - Avenue", title);            
        }

        protected App CurrentApp
        {
            get
            {
                // Null when there is no current application or when it is not of type App.
                return Application.Current as App;
            }
        }

        public void ShowMessageDialog(string title, string msg)
        {
            // The popup is owned by this window, and ShowDialog blocks until the user closes it.
            MasterTemplates.PopupMessage message = new MasterTemplates.PopupMessage(title, msg, Window.GetWindow(this));            
            message.ShowDialog();           
        }

        public bool? ShowMessageConfirmDialog(string title, string msg)
        {
            MasterTemplates.PopupConfirm confirm = new MasterTemplates.PopupConfirm(title, msg, Window.GetWindow(this));
            // Returns the popup's nullable dialog result as is.
            return confirm.ShowDialog();
        }       

        #endregion


    }
}

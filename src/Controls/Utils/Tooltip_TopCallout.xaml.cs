/*
 * Shows a popup callout with a title and description next to a target element. Open places and
 * opens the popup and sets whether it closes by itself. A DispatcherTimer whose ten-second tick
 * hides the popup drives the closing. Hovering the popup stops the timer and leaving starts it
 * again, so the ten seconds count from when the pointer leaves. The close button hides the popup
 * at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Belrezo.AvenueClient.Base;

namespace Belrezo.AvenueClient.Controls.Utils
{
    public partial class Tooltip_TopCallout : AVUserControlBase
    {
        DispatcherTimer _timer;
        public string NotifyTitle
        {
            get { return tbTitle.Text; }
            set { tbTitle.Text = value; }
        }

        public string NotifyText
        {
            get { return tbDescription.Text; }
            set { tbDescription.Text = value; }
        }

        public bool IsAutoClose
        {
            // Auto-close is the timer's own enabled state, so this reads true after the pointer
            // leaves the popup, even when Open was given false.
            get { return _timer.IsEnabled; }
            set { _timer.IsEnabled = value; }
        }

        public Tooltip_TopCallout()
        {
            InitializeComponent();
            _timer = new DispatcherTimer();
            _timer.IsEnabled = false;
            _timer.Interval = TimeSpan.FromSeconds(10);
            _timer.Tick += new EventHandler(Timer_Tick);

            popInformation.MouseEnter += new MouseEventHandler(Tooltip_TopCallout_MouseEnter);
            popInformation.MouseLeave += new MouseEventHandler(Tooltip_TopCallout_MouseLeave);
        }

        public void Open(UIElement targetControl, bool autoClose)
        {
            popInformation.PlacementTarget = targetControl;
            popInformation.IsOpen = true;
            this.IsAutoClose = autoClose;
        }

        void Tooltip_TopCallout_MouseLeave(object sender, MouseEventArgs e)
        {
            _timer.IsEnabled = true;
        }

        void Tooltip_TopCallout_MouseEnter(object sender, MouseEventArgs e)
        {
            _timer.IsEnabled = false;
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            // Disabled first so each countdown closes the popup once rather than ticking again.
            _timer.IsEnabled = false;
            popInformation.IsOpen = false;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            popInformation.IsOpen = false;
        }
    }

}

namespace Belrezo.AvenueClient.Base
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Allows input of text with the "watermark" or "prompt" text.
    /// Usage:
    /// <scarc:WatermarkTextBox WatermarkText="UserName" />
    /// <scarc:WatermarkTextBox WatermarkText="UserName" WatermarkForeground="Black"
    ///  WatermarkBackground="White" StandardForeground="Silver"
    ///  StandardBackground="White" />
    /// </summary>
    public class WatermarkTextBox : TextBox, INotifyPropertyChanged
    {
        /// <summary>
        /// WatermarkForeground dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkForegroundProperty =
            DependencyProperty.Register("WatermarkForeground", typeof(Brush), typeof(WatermarkTextBox),
            new PropertyMetadata(OnWatermarkPropertyChanged));
        /// <summary>
        /// WatermarkBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkBackgroundProperty =
            DependencyProperty.Register("WatermarkBackground", typeof(Brush), typeof(WatermarkTextBox),
            new PropertyMetadata(OnWatermarkPropertyChanged));
        /// <summary>
        /// StandardForeground dependency property.
        /// </summary>
        public static readonly DependencyProperty StandardForegroundProperty =
            DependencyProperty.Register("StandardForeground", typeof(Brush), typeof(WatermarkTextBox),
            new PropertyMetadata(OnWatermarkPropertyChanged));
        /// <summary>
        /// StandardBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty StandardBackgroundProperty =
            DependencyProperty.Register("StandardBackground", typeof(Brush), typeof(WatermarkTextBox),
            new PropertyMetadata(OnWatermarkPropertyChanged));
        /// <summary>
        /// WatermarkText dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string), typeof(WatermarkTextBox),
            new PropertyMetadata("Search", OnWatermarkPropertyChanged));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Re-applies the watermark when a property is set without going through its wrapper.
        /// </summary>
        private static void OnWatermarkPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WatermarkTextBox box = (WatermarkTextBox)d;
            if (e.Property == WatermarkTextProperty && (string)e.OldValue == box.Text)
            {
                box.Text = (string)e.NewValue;
            }

            box.ApplyWatermark();
        }

        /// <summary>
        /// Initializes a new instance of the WatermarkTextBox.
        /// </summary>
        public WatermarkTextBox()
        {
            // Text is empty during construction, so the box starts out showing the prompt (default
            // "Search") with the watermark brushes.
            this.ApplyWatermark();
        }

        /// <summary>
        /// Re-applies the watermark before raising PropertyChanged. ApplyWatermark only acts while
        /// the box is empty or showing the prompt, so a brush change made while user text is shown
        /// is not visible until the prompt comes back.
        /// </summary>
        protected virtual void Changed(string propertyName)
        {
            this.ApplyWatermark();
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Gets or sets the watermark text.
        /// </summary>
        /// <value>The watermark text.</value>
        public string WatermarkText
        {
            get { return (string)this.GetValue(WatermarkTextProperty); }
            set
            {
                string oldValue = (string)this.GetValue(WatermarkTextProperty);
                if (!string.Equals(oldValue, value))
                {
                    // This check must use the old prompt. Once SetValue stores the new one, an old
                    // prompt still sitting in Text would look like user text and would never be
                    // replaced. User-typed text is left alone.
                    if (string.IsNullOrEmpty(this.Text) || string.Equals(oldValue, this.Text))
                    {
                        this.Text = value;
                    }

                    this.SetValue(WatermarkTextProperty, value);
                    this.Changed("WatermarkText");
                }

                this.ApplyWatermark();
            }
        }

        /// <summary>
        /// Gets or sets the watermark foreground.
        /// </summary>
        /// <value>The watermark foreground.</value>
        public Brush WatermarkForeground
        {
            get { return (Brush)this.GetValue(WatermarkForegroundProperty); }
            set
            {
                // This is a reference comparison, so only a different Brush instance raises
                // Changed. A new instance with the same colour still counts as a change.
                if (this.GetValue(WatermarkForegroundProperty) != value)
                {
                    this.SetValue(WatermarkForegroundProperty, value);
                    this.Changed("WatermarkForeground");
                }
            }
        }

        /// <summary>
        /// Gets or sets the watermark background.
        /// </summary>
        /// <value>The watermark background.</value>
        public Brush WatermarkBackground
        {
            get { return (Brush)this.GetValue(WatermarkBackgroundProperty); }
            set
            {
                if (this.GetValue(WatermarkBackgroundProperty) != value)
                {
                    this.SetValue(WatermarkBackgroundProperty, value);
                    this.Changed("WatermarkBackground");
                }
            }
        }

        /// <summary>
        /// Gets or sets the standard foreground.
        /// </summary>
        /// <value>The standard foreground.</value>
        public Brush StandardForeground
        {
            get { return (Brush)this.GetValue(StandardForegroundProperty); }
            set
            {
                if (this.GetValue(StandardForegroundProperty) != value)
                {
                    this.SetValue(StandardForegroundProperty, value);
                    this.Changed("StandardForeground");
                }
            }
        }

        /// <summary>
        /// Gets or sets the standard background.
        /// </summary>
        /// <value>The standard background.</value>
        public Brush StandardBackground
        {
            get { return (Brush)this.GetValue(StandardBackgroundProperty); }
            set
            {
                if (this.GetValue(StandardBackgroundProperty) != value)
                {
                    this.SetValue(StandardBackgroundProperty, value);
                    this.Changed("StandardBackground");
                }
            }
        }

        /// <summary>
        /// Sets the standard pairings.
        /// </summary>
        private void SetStandard()
        {
            // Only reached when the prompt is cleared on focus. User text typed after that keeps
            // these brushes until the box is empty again.
            if (this.StandardForeground != null) this.Foreground = this.StandardForeground; else this.ClearValue(ForegroundProperty);
            if (this.StandardBackground != null) this.Background = this.StandardBackground; else this.ClearValue(BackgroundProperty);
        }

        /// <summary>
        /// Sets the standard or watermark styles depending upon the source.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // The prompt lives in Text itself. If the user's text exactly equals the prompt, it is
            // treated as the prompt and cleared on focus.
            if (this.Text == this.WatermarkText)
            {
                this.Text = string.Empty;
                this.SetStandard();
            }

            base.OnGotFocus(e);
        }

        /// <summary>
        /// Sets the standard or watermark styles depending upon the source.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Leading and trailing spaces are dropped whenever focus leaves. Whitespace-only input
            // trims to empty and brings the prompt back.
            this.Text = this.Text.Trim();
            if (this.Text.Length == 0)
            {
                this.ApplyWatermark();
            }

            base.OnLostFocus(e);
        }

        /// <summary>
        /// Applies the watermark, if it is appropriate.
        /// </summary>
        public void ApplyWatermark()
        {
            // An empty box or one already showing the prompt gets the prompt and watermark
            // brushes. Any other text and its brushes are never overwritten here.
            if (string.IsNullOrEmpty(this.Text) || this.Text == this.WatermarkText)
            {
                this.Text = this.WatermarkText;
                this.Foreground = this.WatermarkForeground;
                this.Background = this.WatermarkBackground;
            }
        }
    }
}

// Stand-in for Telerik's RadRating (third-party WPF control, not served by any registry): only the
// members the client uses. It draws five stars and, unless IsReadOnly, sets Value on a click.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A five-star rating. Value (0 to 5, fractions drawn as partly filled stars) is a dependency
    /// property so it can be bound.
    /// </summary>
    public class RadRating : Control
    {
        /// <summary>
        /// The number of stars is fixed at five here; in Telerik's RadRating the count can be set
        /// (NumberOfItemsToGenerate).
        /// </summary>
        private const int StarCount = 5;
        private const double StarSize = 16.0;
        private const double StarSpacing = 2.0;

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(RadRating),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, null, CoerceValue));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(RadRating), new PropertyMetadata(false));

        private static readonly Geometry StarGeometry = CreateStarGeometry();
        private static readonly Brush FilledBrush = CreateFrozenBrush(Color.FromRgb(0xF5, 0xB4, 0x00));
        private static readonly Brush EmptyBrush = CreateFrozenBrush(Color.FromRgb(0xDD, 0xDD, 0xDD));
        private static readonly Pen OutlinePen = CreateOutlinePen();

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>When true, clicks do not change Value.</summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(StarCount * (StarSize + StarSpacing) - StarSpacing, StarSize);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return arrangeBounds;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A transparent background makes the gaps between stars clickable too.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));

            double value = Value;
            for (int i = 0; i < StarCount; i++)
            {
                double left = i * (StarSize + StarSpacing);
                drawingContext.PushTransform(new TranslateTransform(left, 0));
                drawingContext.DrawGeometry(EmptyBrush, null, StarGeometry);

                double fill = Math.Max(0.0, Math.Min(1.0, value - i));
                if (fill > 0.0)
                {
                    drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, StarSize * fill, StarSize)));
                    drawingContext.DrawGeometry(FilledBrush, null, StarGeometry);
                    drawingContext.Pop();
                }

                drawingContext.DrawGeometry(null, OutlinePen, StarGeometry);
                drawingContext.Pop();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (IsReadOnly || !IsEnabled)
            {
                return;
            }

            double x = e.GetPosition(this).X;
            // A click always gives a whole star (1 to 5). This stub has no precision setting for
            // half or exact values, unlike Telerik's RadRating.
            Value = Math.Min(StarCount, Math.Max(1, (int)(x / (StarSize + StarSpacing)) + 1));
            e.Handled = true;
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            double rating = (double)value;
            return double.IsNaN(rating) ? 0.0 : Math.Max(0.0, Math.Min(StarCount, rating));
        }

        private static Geometry CreateStarGeometry()
        {
            Geometry geometry = Geometry.Parse("M 8,0.5 L 10.2,5.6 15.5,6.1 11.5,9.6 12.7,14.9 8,12.1 3.3,14.9 4.5,9.6 0.5,6.1 5.8,5.6 Z");
            geometry.Freeze();
            return geometry;
        }

        private static Brush CreateFrozenBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        private static Pen CreateOutlinePen()
        {
            var pen = new Pen(CreateFrozenBrush(Color.FromRgb(0x99, 0x80, 0x30)), 0.75);
            pen.Freeze();
            return pen;
        }
    }
}

// Stand-in for Transitionals' TransitionElement (third-party WPF control, not served by any
// registry): only the members the client uses. BeginTransition cross-fades from a snapshot of the
// current content to whatever the content shows next.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Transitionals.Controls
{
    /// <summary>
    /// Hosts one piece of content (the XAML content property is Content, inherited from
    /// ContentControl). BeginTransition freezes the current look in an overlay and fades the
    /// overlay out, so content changed right after the call appears in place of the old.
    /// </summary>
    public class TransitionElement : ContentControl
    {
        private const string SnapshotPartName = "PART_Snapshot";

        private static readonly Duration TransitionDuration = new Duration(TimeSpan.FromMilliseconds(400));

        private static readonly DependencyPropertyKey IsTransitioningPropertyKey =
            DependencyProperty.RegisterReadOnly("IsTransitioning", typeof(bool), typeof(TransitionElement), new PropertyMetadata(false));

        public static readonly DependencyProperty IsTransitioningProperty = IsTransitioningPropertyKey.DependencyProperty;

        private static readonly ControlTemplate DefaultTemplate = CreateTemplate();

        private Image _snapshot;

        public TransitionElement()
        {
            Template = DefaultTemplate;
            Focusable = false;
        }

        /// <summary>True from BeginTransition until the fade has finished.</summary>
        public bool IsTransitioning
        {
            get { return (bool)GetValue(IsTransitioningProperty); }
            private set { SetValue(IsTransitioningPropertyKey, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _snapshot = GetTemplateChild(SnapshotPartName) as Image;
        }

        /// <summary>
        /// Starts a transition away from what is shown now. Does nothing while the element is not
        /// laid out (nothing to snapshot).
        /// </summary>
        public void BeginTransition()
        {
            ApplyTemplate();
            int width = (int)Math.Ceiling(ActualWidth);
            int height = (int)Math.Ceiling(ActualHeight);
            if (_snapshot == null || width <= 0 || height <= 0)
            {
                return;
            }

            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(new VisualBrush(this) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top },
                    null, new Rect(0, 0, ActualWidth, ActualHeight));
            }
            bitmap.Render(visual);
            bitmap.Freeze();

            _snapshot.Source = bitmap;
            _snapshot.Visibility = Visibility.Visible;
            IsTransitioning = true;

            var fade = new DoubleAnimation(1.0, 0.0, TransitionDuration);
            fade.Completed += OnFadeCompleted;
            _snapshot.BeginAnimation(OpacityProperty, fade);
        }

        private void OnFadeCompleted(object sender, EventArgs e)
        {
            _snapshot.BeginAnimation(OpacityProperty, null);
            _snapshot.Source = null;
            _snapshot.Visibility = Visibility.Collapsed;
            IsTransitioning = false;
        }

        private static ControlTemplate CreateTemplate()
        {
            var grid = new FrameworkElementFactory(typeof(Grid));

            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            grid.AppendChild(presenter);

            var snapshot = new FrameworkElementFactory(typeof(Image), SnapshotPartName);
            snapshot.SetValue(Image.StretchProperty, Stretch.None);
            snapshot.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            snapshot.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);
            snapshot.SetValue(UIElement.IsHitTestVisibleProperty, false);
            snapshot.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            grid.AppendChild(snapshot);

            var template = new ControlTemplate(typeof(TransitionElement)) { VisualTree = grid };
            template.Seal();
            return template;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Belrezo.AvenueClient.Controls.Utils
{
    /// <summary>
    /// Watches a panel's layout and, when a child ends up somewhere else than in the previous
    /// layout pass, slides it from its old place to the new one instead of letting it jump.
    /// A null panel is accepted and does nothing.
    /// </summary>
    public class PanelLayoutAnimator
    {
        private static readonly Duration SlideDuration = new Duration(TimeSpan.FromMilliseconds(300));

        private readonly Panel _panel;
        private readonly Dictionary<UIElement, Point> _positions = new Dictionary<UIElement, Point>();

        public PanelLayoutAnimator(Panel panel)
        {
            _panel = panel;
            if (_panel != null)
            {
                _panel.LayoutUpdated += Panel_LayoutUpdated;
            }
        }

        private void Panel_LayoutUpdated(object sender, EventArgs e)
        {
            Dictionary<UIElement, Point> current = new Dictionary<UIElement, Point>();

            foreach (UIElement element in _panel.Children)
            {
                FrameworkElement child = element as FrameworkElement;
                if (child == null)
                    continue;

                // The layout slot is the child's place without its render transform, so a slide
                // in progress does not count as a move.
                Point newPos = LayoutInformation.GetLayoutSlot(child).TopLeft;
                current[child] = newPos;

                Point oldPos;
                if (!_positions.TryGetValue(child, out oldPos) || oldPos == newPos)
                    continue;

                TranslateTransform shift = child.RenderTransform as TranslateTransform;
                if (shift == null)
                {
                    shift = new TranslateTransform();
                    child.RenderTransform = shift;
                }

                // Starts where the child was drawn (old slot plus any offset still running) and
                // eases to its new slot.
                double fromX = oldPos.X - newPos.X + shift.X;
                double fromY = oldPos.Y - newPos.Y + shift.Y;
                IEasingFunction ease = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
                shift.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(fromX, 0, SlideDuration) { EasingFunction = ease });
                shift.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(fromY, 0, SlideDuration) { EasingFunction = ease });
            }

            _positions.Clear();
            foreach (KeyValuePair<UIElement, Point> pair in current)
            {
                _positions[pair.Key] = pair.Value;
            }
        }
    }
}

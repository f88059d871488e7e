/*
 * Puts one element of type TOverlay on top of another element through WPF's adorner layer. The
 * static Overlay methods are the only way to create one, since the constructor is private: they
 * build the adorner, register the overlay as its single visual child, find the adorned element's
 * AdornerLayer and add the adorner to it. ArrangeOverride centres the overlay at its desired size
 * over the adorned element. Dispose removes the adorner from the layer it was added to.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Belrezo.AvenueClient.Controls.Utils
{
    public class OverlayAdorner<TOverlay> : Adorner, IDisposable
      where TOverlay : UIElement, new()
    {
        private UIElement _adorningElement;
        private AdornerLayer _layer;

        public TOverlay AdorningElement
        {
            get { return _adorningElement as TOverlay; }
        }

        public static OverlayAdorner<TOverlay> Overlay(UIElement elementToAdorn)
        {
            return Overlay(elementToAdorn, new TOverlay());
        }

        public static OverlayAdorner<TOverlay> Overlay(UIElement elementToAdorn, TOverlay adorningElement)
        {
            var overlay = new OverlayAdorner<TOverlay>(elementToAdorn, adorningElement);
            // GetAdornerLayer returns null when no AdornerDecorator (such as a Window's) sits
            // above the element, so elementToAdorn must already be in such a visual tree.
            overlay._layer = AdornerLayer.GetAdornerLayer(elementToAdorn);
            overlay._layer.Add(overlay);
            return overlay;
        }

        private OverlayAdorner(UIElement elementToAdorn, UIElement adorningElement) : base(elementToAdorn)
        {
            this._adorningElement = adorningElement;
            if(adorningElement != null)
                AddVisualChild(adorningElement);
            Focusable = true;
        }

        /// <summary>
        /// Must agree with GetVisualChild: one child when an overlay element was supplied,
        /// otherwise none.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return (_adorningElement != null) ? 1 : 0;
            }
        }

        /// <summary>
        /// Places the overlay at its own desired size, centred. A 200x100 element with a 50x20
        /// overlay gets (75,40)-(125,60).
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if(_adorningElement != null)
            {
                Point p1, p2;
                GetRenderRect(out p1, out p2);
                _adorningElement.Arrange(new Rect(p1, p2));
            }
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return (index == 0 && _adorningElement != null) ? 
                _adorningElement : base.GetVisualChild(index);
        }

        public void Dispose()
        {
            _layer.Remove(this);
        }

        private void GetRenderRect(out Point p1, out Point p2)
        {
            p1 = new Point();
            p2 = new Point();
            // If any exception occurs, both points stay at (0,0), so the overlay is arranged into
            // an empty rectangle.
            try
            {
                p1.X = AdornedElement.RenderSize.Width / 2 - _adorningElement.DesiredSize.Width / 2;
                p1.Y = AdornedElement.RenderSize.Height / 2 - _adorningElement.DesiredSize.Height / 2;

                p2.X = AdornedElement.RenderSize.Width / 2 + _adorningElement.DesiredSize.Width / 2;
                p2.Y = AdornedElement.RenderSize.Height / 2 + _adorningElement.DesiredSize.Height / 2;
            }
            catch { }
        }
    }
}

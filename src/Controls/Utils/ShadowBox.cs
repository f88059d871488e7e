/*
 * Draws a soft shadow, outer glow or inner glow around a ContentControl's single FrameworkElement
 * content by sizing and filling a three-by-three grid from the control template. The template must
 * supply RootElement, holding a Grid named gridShadow with at least three rows and columns and
 * nine rectangles named rectTL through rectBR. Changes to colour, spread, distance, angle or mode,
 * and each SizeChanged of the content, call LayoutShadow. LayoutShadow computes band widths, grid
 * size, z-order and offset, then calls CreateShadowGradients to refill the rectangles with radial
 * corner and linear edge gradients. Nothing is drawn until the template has been applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

namespace Belrezo.AvenueClient.Controls.Utils
{ 
    [TemplatePart(Name = "Normal State", Type = typeof(Storyboard))]
    [TemplatePart(Name = "RootElement", Type = typeof(FrameworkElement))]
    public class ShadowBox : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// The content's ActualWidth and ActualHeight from its last SizeChanged; both are 0 before
        /// the first one, which clamps any corner radius to 0 in LayoutShadow.
        /// </summary>
        private double shadowBaseWidth;
        private double shadowBaseHeight;

        public ShadowBox()
        {
            // Where a value differs from the registered default, SetValue fires
            // PropChangedCallback, and LayoutShadow returns before touching the template because
            // none is applied yet.
            this.SetValue(AngleProperty, (object)315d);
            this.SetValue(SpreadProperty, (object)4d);
            this.SetValue(RoundAmountProperty, (object)0d);
            this.SetValue(DistanceProperty, (object)7d);
            // Black at alpha 153 of 255, about 60% opacity.
            this.SetValue(ShadowColorProperty, (object)Color.FromArgb((byte)153, (byte)0, (byte)0, (byte)0));
            this.SetValue(ModeProperty, (object)Belrezo.AvenueClient.Controls.Utils.ShadowBox.Modes.Shadow);
        }

        #region fields
        private Storyboard normalState;
        private Storyboard NormalState
        {
            get { return normalState; }
            set { normalState = value; }
        }

        /// <summary>
        /// Set only in OnApplyTemplate; LayoutShadow reads the field directly and does nothing
        /// beyond rounding while it is null.
        /// </summary>
        private FrameworkElement rootElement;
        private FrameworkElement RootElement
        {
            get { return rootElement; }
            set { rootElement = value; }
        }

        public static readonly DependencyProperty ShadowColorProperty =
            DependencyProperty.Register(
            "ShadowColor", typeof(Color), typeof(Belrezo.AvenueClient.Controls.Utils.ShadowBox),
            new PropertyMetadata(new PropertyChangedCallback(PropChangedCallback)));

        public Color ShadowColor
        {
            get { return (Color)GetValue(ShadowColorProperty); }
            set { SetValue(ShadowColorProperty, value); }
        }

        public static readonly DependencyProperty SpreadProperty =
            DependencyProperty.Register(
            "Spread", typeof(double), typeof(Belrezo.AvenueClient.Controls.Utils.ShadowBox),
            new PropertyMetadata(new PropertyChangedCallback(PropChangedCallback)));

        public double Spread
        {
            get { return (double)GetValue(SpreadProperty); }
            set { SetValue(SpreadProperty, value); }
        }

        /// <summary>
        /// Registered without a change callback, so setting RoundAmount alone does not trigger a
        /// relayout; the new value takes effect at the next size, content or other property change.
        /// </summary>
        public static readonly DependencyProperty RoundAmountProperty =
            DependencyProperty.Register(
            "RoundAmount", typeof(double), typeof(Belrezo.AvenueClient.Controls.Utils.ShadowBox));

        public double RoundAmount
        {
            get { return (double)GetValue(RoundAmountProperty); }
            set { SetValue(RoundAmountProperty, value); }
        }

        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(
            "Mode", typeof(Modes), typeof(Belrezo.AvenueClient.Controls.Utils.ShadowBox),
            new PropertyMetadata(new PropertyChangedCallback(PropChangedCallback)));

        public enum Modes
        {
            Shadow,
            Glow,
            InnerGlow
        };
        public Modes Mode
        {
            get { return (Modes)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public static readonly DependencyProperty DistanceProperty =
            DependencyProperty.Register(
            "Distance", typeof(double), typeof(Belrezo.AvenueClient.Controls.Utils.ShadowBox),
            new PropertyMetadata(new PropertyChangedCallback(PropChangedCallback)));

        public double Distance
        {
            get { return (double)GetValue(DistanceProperty); }
            set { SetValue(DistanceProperty, value); }
        }

        public static readonly DependencyProperty AngleProperty =
             DependencyProperty.Register(
            "Angle", typeof(double), typeof(Belrezo.AvenueClient.Controls.Utils.ShadowBox),
            new PropertyMetadata(new PropertyChangedCallback(PropChangedCallback)));

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Shared by every property that re-lays out the shadow; the callback is registered only on
        /// ShadowBox properties, so the cast holds.
        /// </summary>
        private static void PropChangedCallback(DependencyObject obj,
          DependencyPropertyChangedEventArgs args)
        {
            ShadowBox self = (ShadowBox)obj;
            self.LayoutShadow();
        }

        /// <summary>
        /// The content's measured size becomes the base for all shadow geometry before the
        /// relayout.
        /// </summary>
        protected void ShadowBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement content = (FrameworkElement)Content;
            shadowBaseHeight = content.ActualHeight;
            shadowBaseWidth = content.ActualWidth;
            LayoutShadow();
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // Content must be a non-null FrameworkElement; the cast and the event hookup fail
            // otherwise.
            FrameworkElement content = (FrameworkElement)Content;
            content.SizeChanged += new SizeChangedEventHandler(ShadowBox_SizeChanged);
            // A Border's top-left corner radius is copied into RoundAmount so the shadow corners
            // follow the border's rounding; if reading it throws, RoundAmount is left unchanged.
            if (content is Border)
            {
                try
                {
                    CornerRadius c = (CornerRadius)content.GetValue(Border.CornerRadiusProperty);
                    RoundAmount = c.TopLeft;
                }
                catch { }
            }
            LayoutShadow();
        }
        #endregion

        #region Layout
        public override void OnApplyTemplate()
        {
            // The storyboard is looked up in RootElement's resources under the key "Normal State".
            // No layout runs here, so the shadow first appears at the content's next SizeChanged
            // or property change.
            RootElement = (FrameworkElement)GetTemplateChild("RootElement");
            FrameworkElement content = (FrameworkElement)Content;
            content.SizeChanged += new SizeChangedEventHandler(ShadowBox_SizeChanged);

            if (RootElement != null)
            {
                NormalState = (Storyboard)RootElement.Resources["Normal State"];
            }
        }
        /// <summary>
        /// Computes the pixel sizes of gridShadow's rows and columns, plus its size, z-order and
        /// offset for the current mode; the outer rows and columns hold the fading bands and the
        /// middle cell covers the content area.
        /// </summary>
        private void LayoutShadow()
        {
            // Math.Round sends halves to the even neighbour (2.5 becomes 2, 3.5 becomes 4), so
            // every band size is a whole number of pixels.
            double roundAmount = Math.Round(RoundAmount);
            double spread = Math.Round(Spread);

            // The radius is capped at half of each base dimension so opposite corners cannot
            // overlap: content 30x20 with RoundAmount 15 gets 10.
            if (roundAmount > shadowBaseHeight / 2)
                roundAmount = Math.Round(shadowBaseHeight / 2);
            if (roundAmount > shadowBaseWidth / 2)
                roundAmount = Math.Round(shadowBaseWidth / 2);

            if ((rootElement) != null)
            {
                FrameworkElement content = (FrameworkElement)this.Content;
                // The rest of this method assumes the template contains gridShadow.
                Grid gridShadow = rootElement.FindName("gridShadow") as Grid;
                // InnerGlow draws over the content, one z-index above it; the other modes draw one
                // below and drop any clip left over from an earlier InnerGlow layout.
                if (Mode == Modes.InnerGlow)
                {
                    gridShadow.SetValue(Grid.ZIndexProperty,
                        (int)content.GetValue(Grid.ZIndexProperty) + 1);
                }
                else
                {
                    gridShadow.SetValue(Grid.ZIndexProperty,
                        (int)content.GetValue(Grid.ZIndexProperty) - 1);
                    gridShadow.Clip = null;
                }
                // Thickness of each outer band, made of the fade plus the corner radius; spread 4
                // with radius 0 gives 4.
                double actualWidth = spread + roundAmount;
                GridLength unitSpreadLength = new GridLength(actualWidth, GridUnitType.Pixel);

                GridLength shadowContentWidthLength, shadowContentHeightLength;

                if (Mode == Modes.InnerGlow)
                {
                    // Spread is limited to half of the content's Width and Height properties so
                    // opposite bands fit inside it: with Width 40, a spread of 25 becomes 20.
                    if (2 * spread > content.Height)
                        spread = Math.Round(content.Height / 2);
                    if (2 * spread > content.Width)
                        spread = Math.Round(content.Width / 2);
                    // Bands are as thick as the larger of spread and radius, and the middle row
                    // and column take the remaining space as star sizes, so the grid exactly
                    // covers the content.
                    unitSpreadLength = new GridLength((spread > roundAmount ? spread : roundAmount), GridUnitType.Pixel);
                    CreateShadowGradients(spread, roundAmount);

                    shadowContentHeightLength = new GridLength(1, GridUnitType.Star);
                    shadowContentWidthLength = new GridLength(1, GridUnitType.Star);

                    gridShadow.Width = content.Width;
                    gridShadow.Height = content.Height;
                    // Clipping to a rectangle with the content's corner radius keeps the glow
                    // inside rounded content corners.
                    RectangleGeometry clipPath = new RectangleGeometry();
                    clipPath.RadiusX = roundAmount;
                    clipPath.RadiusY = roundAmount;
                    clipPath.Rect = new Rect(0, 0, gridShadow.Width, gridShadow.Height);
                    gridShadow.Clip = clipPath;

                    // Zero offset, so an inner glow sits exactly on the content.
                    TranslateTransform contentTranslateTransform = new TranslateTransform();
                    contentTranslateTransform.X = 0;
                    contentTranslateTransform.Y = 0;
                    TransformGroup contentTransformGroup = new TransformGroup();
                    contentTransformGroup.Children.Add(contentTranslateTransform);

                    gridShadow.RenderTransform = contentTransformGroup;
                }
                else if (Mode == Modes.Glow)
                {
                    CreateShadowGradients(spread, roundAmount);
                    // Glow leaves the centre at the base size minus both radii, so the rounded
                    // part of each band overlaps the content's corners.
                    shadowContentHeightLength = new GridLength(shadowBaseHeight - 2 * roundAmount, GridUnitType.Pixel);
                    shadowContentWidthLength = new GridLength(shadowBaseWidth - 2 * roundAmount, GridUnitType.Pixel);

                    gridShadow.Width = shadowBaseWidth + 2 * actualWidth;
                    gridShadow.Height = shadowBaseHeight + 2 * actualWidth;

                    TranslateTransform contentTranslateTransform = new TranslateTransform();
                    // Shifting up and left by spread makes the bands stand out spread pixels past
                    // the content when the grid starts at the content's corner: 100x50 content,
                    // spread 4 and radius 0 give a 100x50 centre, 4-pixel bands and a 108x58 grid
                    // spanning -4 to 104 across.
                    contentTranslateTransform.X = Math.Round(-spread);
                    contentTranslateTransform.Y = Math.Round(-spread);
                    TransformGroup contentTransformGroup = new TransformGroup();
                    contentTransformGroup.Children.Add(contentTranslateTransform);

                    gridShadow.RenderTransform = contentTransformGroup;
                }
                else
                {
                    CreateShadowGradients(spread, roundAmount);
                    // Shadow sets the centre to base minus spread minus twice the radius, floored
                    // at 0, which makes the grid spread pixels larger than the content: 100x50,
                    // spread 4 and radius 0 give a 96x46 centre and a 104x54 grid.
                    shadowContentHeightLength = new GridLength(shadowBaseHeight - actualWidth - roundAmount, GridUnitType.Pixel);
                    shadowContentWidthLength = new GridLength(shadowBaseWidth - actualWidth - roundAmount, GridUnitType.Pixel);
                    if (shadowContentHeightLength.Value < 0)
                        shadowContentHeightLength = new GridLength(0, GridUnitType.Pixel);
                    if (shadowContentWidthLength.Value < 0)
                        shadowContentWidthLength = new GridLength(0, GridUnitType.Pixel);
                    gridShadow.Width = shadowContentWidthLength.Value + 2 * actualWidth;
                    gridShadow.Height = shadowContentHeightLength.Value + 2 * actualWidth;

                    TranslateTransform contentTranslateTransform = new TranslateTransform();
                    // The first term moves the shadow Distance pixels towards Angle, measured
                    // counter-clockwise on screen from the positive x axis (dividing by -180 flips
                    // WPF's downward y). The second term equals -spread/2 while the centre is not
                    // floored, which centres the larger grid. With the defaults (Angle 315,
                    // Distance 7, spread 4), 4.95 - 2 rounds to 3 on both axes, so the shadow
                    // falls down and to the right.
                    contentTranslateTransform.X = Math.Round(Distance * Math.Cos(Angle * Math.PI / -180) +
                      (shadowBaseWidth - shadowContentWidthLength.Value - 2 * unitSpreadLength.Value) / 2);
                    contentTranslateTransform.Y = Math.Round(Distance * Math.Sin(Angle * Math.PI / -180) +
                      (shadowBaseHeight - shadowContentHeightLength.Value - 2 * unitSpreadLength.Value) / 2);
                    TransformGroup contentTransformGroup = new TransformGroup();
                    contentTransformGroup.Children.Add(contentTranslateTransform);

                    gridShadow.RenderTransform = contentTransformGroup;
                }

                // gridShadow needs at least three columns and rows: index 1 is the centre and
                // indexes 0 and 2 are the bands, set here after whichever mode branch ran.
                gridShadow.ColumnDefinitions[1].Width = shadowContentWidthLength;
                gridShadow.RowDefinitions[1].Height = shadowContentHeightLength;
                gridShadow.ColumnDefinitions[0].Width = unitSpreadLength;
                gridShadow.ColumnDefinitions[2].Width = unitSpreadLength;
                gridShadow.RowDefinitions[0].Height = unitSpreadLength;
                gridShadow.RowDefinitions[2].Height = unitSpreadLength;
            }
        }

        /// <summary>
        /// Refills the nine rectangles for the current ShadowColor and Mode. In each band the
        /// colour is full from the inner edge out to colorStopOffset of the band's width, then
        /// fades to transparent at the outer edge. InnerGlow swaps the two colours, so the colour
        /// is strongest at the content's edge and fades inward.
        /// </summary>
        private void CreateShadowGradients(double spread, double roundAmount)
        {
            Rectangle rectCornerGradient;
            RadialGradientBrush newRadGrad;
            TransformGroup radialBrushTransform;
            ScaleTransform scaleTransform;
            SkewTransform skewTransform;
            RotateTransform rotateTransform;
            TranslateTransform translateTransform;
            // The fraction of a band taken by the corner radius, so rounded corners keep full
            // colour up to the curve: spread 4 with radius 12 gives 12/16 = 0.75, and radius 0
            // gives 0. With spread 0 it is 0.999, which also avoids 0/0 when both are 0.
            double colorStopOffset = spread > 0 ? roundAmount / (spread + roundAmount) : 0.999;

            // Outside InnerGlow, centerColor is the transparent outer end of every gradient and
            // transparentStartingPointColor the opaque inner end.
            Color centerColor = Color.FromArgb(0, ShadowColor.R, ShadowColor.G, ShadowColor.B);
            Color transparentStartingPointColor = Color.FromArgb(ShadowColor.A, ShadowColor.R, ShadowColor.G, ShadowColor.B);
            if (Mode == Modes.InnerGlow)
            {
                if (spread == 0)
                    colorStopOffset = 0.999;

                transparentStartingPointColor = Color.FromArgb(0, ShadowColor.R, ShadowColor.G, ShadowColor.B);
                centerColor = Color.FromArgb(ShadowColor.A, ShadowColor.R, ShadowColor.G, ShadowColor.B);
            }

            #region New Top Left
            // Scaling the radial brush 2x about its centre and shifting it by (0.5, 0.5) puts its
            // centre on this rectangle's bottom-right corner, the one touching the middle cell.
            // Its radius then equals the rectangle's size, so the fade spreads outward as a
            // quarter circle; skew and rotate stay at their identity values.
            rectCornerGradient = rootElement.FindName("rectTL") as Rectangle;
            newRadGrad = new RadialGradientBrush();
            GradientStop gsCorner = new GradientStop();
            gsCorner.Color = centerColor;
            // Past offset 1 the brush pads with this colour, so the part of the corner beyond the
            // arc matches the band's outer edge.
            gsCorner.Offset = 1;
            newRadGrad.GradientStops.Add(gsCorner);
            gsCorner = new GradientStop();
            gsCorner.Color = transparentStartingPointColor;
            gsCorner.Offset = colorStopOffset;
            newRadGrad.GradientStops.Add(gsCorner);
            radialBrushTransform = new TransformGroup();
            scaleTransform = new ScaleTransform();
            scaleTransform.CenterX = 0.5;
            scaleTransform.CenterY = 0.5;
            scaleTransform.ScaleX = 2;
            scaleTransform.ScaleY = 2;
            radialBrushTransform.Children.Add(scaleTransform);
            skewTransform = new SkewTransform();
            skewTransform.CenterX = 0.5;
            skewTransform.CenterY = 0.5;
            radialBrushTransform.Children.Add(skewTransform);
            rotateTransform = new RotateTransform();
            rotateTransform.CenterX = 0.5;
            rotateTransform.CenterY = 0.5;
            radialBrushTransform.Children.Add(rotateTransform);
            translateTransform = new TranslateTransform();
            translateTransform.X = 0.5;
            translateTransform.Y = 0.5;
            radialBrushTransform.Children.Add(translateTransform);
            newRadGrad.RelativeTransform = radialBrushTransform;
            rectCornerGradient.Fill = newRadGrad;
            rectCornerGradient.StrokeThickness = 0;
            #endregion

            #region New Top
            // The top band's brush runs from top to bottom, so its opaque stop sits at 1 -
            // colorStopOffset, measured from the outer top edge; this mirrors the corner's
            // colorStopOffset measured from the inner edge.
            rectCornerGradient = rootElement.FindName("rectT") as Rectangle;
            LinearGradientBrush newLinGrad = new LinearGradientBrush();
            newLinGrad.StartPoint = new Point(0.5, 0);
            newLinGrad.EndPoint = new Point(0.5, 1);
            gsCorner = new GradientStop();
            gsCorner.Color = centerColor;
            gsCorner.Offset = 0;
            newLinGrad.GradientStops.Add(gsCorner);
            gsCorner = new GradientStop();
            gsCorner.Color = transparentStartingPointColor;
            gsCorner.Offset = 1 - colorStopOffset;
            newLinGrad.GradientStops.Add(gsCorner);
            rectCornerGradient.Fill = newLinGrad;
            #endregion

            #region New Top Right
            rectCornerGradient = rootElement.FindName("rectTR") as Rectangle;
            newRadGrad = new RadialGradientBrush();
            gsCorner = new GradientStop();
            gsCorner.Color = centerColor;
            gsCorner.Offset = 1;
            newRadGrad.GradientStops.Add(gsCorner);
            gsCorner = new GradientStop();
            gsCorner.Color = transparentStartingPointColor;
            gsCorner.Offset = colorStopOffset;
            newRadGrad.GradientStops.Add(gsCorner);
            radialBrushTransform = new TransformGroup();
            scaleTransform = new ScaleTransform();
            scaleTransform.CenterX = 0.5;
            scaleTransform.CenterY = 0.5;
            scaleTransform.ScaleX = 2;
            scaleTransform.ScaleY = 2;
            radialBrushTransform.Children.Add(scaleTransform);
            skewTransform = new SkewTransform();
            skewTransform.CenterX = 0.5;
            skewTransform.CenterY = 0.5;
            radialBrushTransform.Children.Add(skewTransform);
            rotateTransform = new RotateTransform();
            rotateTransform.CenterX = 0.5;
            rotateTransform.CenterY = 0.5;
            radialBrushTransform.Children.Add(rotateTransform);
            translateTransform = new TranslateTransform();
            // The shift (-0.5, 0.5) centres this gradient on the bottom-left corner, again the
            // corner touching the middle cell.
            translateTransform.X = -0.5;
            translateTransform.Y = 0.5;
            radialBrushTransform.Children.Add(translateTransform);
            newRadGrad.RelativeTransform = radialBrushTransform;
            rectCornerGradient.Fill = newRadGrad;
            rectCornerGradient.StrokeThickness = 0;
            #endregion

            #region New Middle Left
            rectCornerGradient = rootElement.FindName("rectML") as Rectangle;
            newLinGrad = new LinearGradientBrush();
            // The brush runs right to left, so colorStopOffset is measured from the inner right
            // edge.
            newLinGrad.StartPoint = new Point(1, 0.5);
            newLinGrad.EndPoint = new Point(0, 0.5);
            gsCorner = new GradientStop();
            gsCorner.Color = centerColor;
            gsCorner.Offset = 1;
            newLinGrad.GradientStops.Add(gsCorner);
            gsCorner = new GradientStop();
            gsCorner.Color = transparentStartingPointColor;
            gsCorner.Offset = colorStopOffset;
            newLinGrad.GradientStops.Add(gsCorner);
            rectCornerGradient.Fill = newLinGrad;
            #endregion

            rectCornerGradient = rootElement.FindName("rectM") as Rectangle;
            // The middle cell gets one flat colour: ShadowColor for Shadow and Glow, fully
            // transparent for InnerGlow.
            SolidColorBrush newSolidColorBrush = new SolidColorBrush(transparentStartingPointColor);
            rectCornerGradient.Fill = newSolidColorBrush;

            #region New Middle Right
            rectCornerGradient = rootElement.FindName("rectMR") as Rectangle;
            newLinGrad = new LinearGradientBrush();
            // Also right to left, so here the inner left edge is offset 1, and the stop at 1 -
            // colorStopOffset keeps the mirrored distance.
            newLinGrad.StartPoint = new Point(1, 0.5);
            newLinGrad.EndPoint = new Point(0, 0.5);
            gsCorner = new GradientStop();
            gsCorner.Color = centerColor;
            gsCorner.Offset = 0;
            newLinGrad.GradientStops.Add(gsCorner);
            gsCorner = new GradientStop();
            gsCorner.Color = transparentStartingPointColor;
            gsCorner.Offset = 1 - colorStopOffset;
            newLinGrad.GradientStops.Add(gsCorner);
            rectCornerGradient.Fill = newLinGrad;
            #endregion

            #region New Bottom Left
            rectCornerGradient = rootElement.FindName("rectBL") as Rectangle;
            newRadGrad = new RadialGradientBrush();
            gsCorner = new GradientStop();
            gsCorner.Color = centerColor;
            gsCorner.Offset = 1;
            newRadGrad.GradientStops.Add(gsCorner);
            gsCorner = new GradientStop();
            gsCorner.Color = transparentStartingPointColor;
            gsCorner.Offset = colorStopOffset;
            newRadGrad.GradientStops.Add(gsCorner);
            radialBrushTransform = new TransformGroup();
            scaleTransform = new ScaleTransform();
            scaleTransform.CenterX = 0.5;
            scaleTransform.CenterY = 0.5;
            scaleTransform.ScaleX = 2;
            scaleTransform.ScaleY = 2;
            radialBrushTransform.Children.Add(scaleTransform);
            skewTransform = new SkewTransform();
            skewTransform.CenterX = 0.5;
            skewTransform.CenterY = 0.5;
            radialBrushTransform.Children.Add(skewTransform);
            rotateTransform = new RotateTransform();
            rotateTransform.CenterX = 0.5;
            rotateTransform.CenterY = 0.5;
            radialBrushTransform.Children.Add(rotateTransform);
            translateTransform = new TranslateTransform();
            translateTransform.X = 0.5;
            // The shift (0.5, -0.5) centres this corner's gradient on its top-right corner.
            translateTransform.Y = -0.5;
            radialBrushTransform.Children.Add(translateTransform);
            newRadGrad.RelativeTransform = radialBrushTransform;
            rectCornerGradient.Fill = newRadGrad;
            rectCornerGradient.StrokeThickness = 0;
            #endregion

            #region New Bottom
            rectCornerGradient = rootElement.FindName("rectB") as Rectangle;
            newLinGrad = new LinearGradientBrush();
            // Top to bottom, so the inner top edge is offset 0 and the bottom band uses
            // colorStopOffset directly.
            newLinGrad.StartPoint = new Point(0.5, 0);
            newLinGrad.EndPoint = new Point(0.5, 1);
            gsCorner = new GradientStop();
            gsCorner.Color = centerColor;
            gsCorner.Offset = 1;
            newLinGrad.GradientStops.Add(gsCorner);
            gsCorner = new GradientStop();
            gsCorner.Color = transparentStartingPointColor;
            gsCorner.Offset = colorStopOffset;
            newLinGrad.GradientStops.Add(gsCorner);
            rectCornerGradient.Fill = newLinGrad;
            #endregion

            #region New Bottom Right
            rectCornerGradient = rootElement.FindName("rectBR") as Rectangle;
            newRadGrad = new RadialGradientBrush();
            gsCorner = new GradientStop();
            gsCorner.Color = centerColor;
            gsCorner.Offset = 1;
            newRadGrad.GradientStops.Add(gsCorner);
            gsCorner = new GradientStop();
            gsCorner.Color = transparentStartingPointColor;
            gsCorner.Offset = colorStopOffset;
            newRadGrad.GradientStops.Add(gsCorner);
            radialBrushTransform = new TransformGroup();
            scaleTransform = new ScaleTransform();
            scaleTransform.CenterX = 0.5;
            scaleTransform.CenterY = 0.5;
            scaleTransform.ScaleX = 2;
            scaleTransform.ScaleY = 2;
            radialBrushTransform.Children.Add(scaleTransform);
            skewTransform = new SkewTransform();
            skewTransform.CenterX = 0.5;
            skewTransform.CenterY = 0.5;
            radialBrushTransform.Children.Add(skewTransform);
            rotateTransform = new RotateTransform();
            rotateTransform.CenterX = 0.5;
            rotateTransform.CenterY = 0.5;
            radialBrushTransform.Children.Add(rotateTransform);
            translateTransform = new TranslateTransform();
            translateTransform.X = -0.5;
            // The shift (-0.5, -0.5) centres the last corner's gradient on its top-left corner.
            translateTransform.Y = -0.5;
            radialBrushTransform.Children.Add(translateTransform);
            newRadGrad.RelativeTransform = radialBrushTransform;
            rectCornerGradient.Fill = newRadGrad;
            rectCornerGradient.StrokeThickness = 0;
            #endregion
        }
        #endregion
    }
}

/*
 * Animates a GridLength between From and To, so row or column sizes can be storyboarded. From and
 * To are dependency properties registered once in the static constructor. GetCurrentValue linearly
 * interpolates their numeric values by the clock's progress and applies From's unit type to the
 * result.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Belrezo.AvenueClient.Controls.Utils
{
  class GridLengthAnimation : AnimationTimeline
  {
    public static readonly DependencyProperty FromProperty, ToProperty;

    static GridLengthAnimation()
    {
      FromProperty = DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));
      ToProperty = DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));
    }

    public override Type TargetPropertyType
    {
      get { return typeof(GridLength); }
    }

    /// <summary>
    /// Freezable cloning and freezing call this to create a fresh instance of this animation.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
      return new GridLengthAnimation();
    }

    public GridLength From
    {
      get { return (GridLength)GetValue(FromProperty); }
      set { SetValue(FromProperty, value); }
    }

    public GridLength To
    {
      get { return (GridLength)GetValue(ToProperty); }
      set { SetValue(ToProperty, value); }
    }

    /// <summary>
    /// The default origin and destination values are ignored, so From and To must both be set.
    /// </summary>
    public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
    {
      var fromVal = ((GridLength)GetValue(FromProperty)).Value;
      var toVal = ((GridLength)GetValue(ToProperty)).Value;

      // Only From's unit type is used, so To's unit type has no effect on the result.
      var unitType = ((GridLength)GetValue(FromProperty)).GridUnitType;

      // Both branches give the same linear interpolation; for example, From 200, To 50 at progress
      // 0.25 yields 0.75×150+50 = 162.5, and From 50, To 200 yields 0.25×150+50 = 87.5.
      if (fromVal > toVal)
        return new GridLength((1 - animationClock.CurrentProgress.Value) * (fromVal - toVal) + toVal, unitType);
      else
        return new GridLength((animationClock.CurrentProgress.Value) * (toVal - fromVal) + fromVal, unitType);
    }
  }
}

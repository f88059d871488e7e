/*
 * Adds page transitions to a WPF frame. When a navigation starts while a page is already shown,
 * the request is cancelled and its arguments are stored, and an "out" storyboard plays on the
 * template's content presenter. When that storyboard completes, the stored request is re-issued
 * with a one-shot flag that lets it through, and an "in" storyboard is queued on the dispatcher.
 * The three fields carry state between the Navigating handler and the completion handler. The
 * template must be applied first: until then the presenter field is null, no navigation is
 * intercepted, and the transform group that the slide storyboards target does not exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Threading;

namespace Belrezo.AvenueClient.Base
{
    public class AnimatedFrame : Frame
    {
        /// <summary>
        /// Selects which storyboard pair SetupAnimation builds; any value other than Slide produces
        /// the fade pair.
        /// </summary>
        public static readonly DependencyProperty AnimationTypeProperty = DependencyProperty.Register("AnimationType",
                                                                                                  typeof(FrameAnimationType), typeof(AnimatedFrame),
                                                                                                  new FrameworkPropertyMetadata(FrameAnimationType.Fade));

        /// <summary>
        /// Only the fade storyboards read this duration. With the 300 ms default, opacity falls
        /// from 1 to 0.25 over 300 ms, the navigation runs, then opacity rises back to 1 over
        /// another 300 ms; the slide storyboards use fixed key times instead.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.Register("AnimationDuration",
                                                                          typeof(Duration), typeof(AnimatedFrame),
                                                                          new FrameworkPropertyMetadata(new Duration(TimeSpan.FromMilliseconds(300))));

        public Duration AnimationDuration
        {
            get { return (Duration)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        public FrameAnimationType AnimationType
        {
            get { return (FrameAnimationType)GetValue(AnimationTypeProperty); }
            set { SetValue(AnimationTypeProperty, value); }
        }

        /// <summary>
        /// Set to true just before the stored navigation is replayed, so that the replay's
        /// Navigating event is not cancelled again; OnNavigating clears it on every call, so it
        /// lets exactly one navigation through.
        /// </summary>
        bool _allowDirectNavigation = false;
        /// <summary>
        /// Null until OnApplyTemplate finds the template part; while it is null, navigations run
        /// without animation.
        /// </summary>
        ContentPresenter _contentPresenter = null;
        /// <summary>
        /// The cancelled request, replayed by AnimationCompleted with the same mode, Uri or
        /// content.
        /// </summary>
        NavigatingCancelEventArgs _navArgs = null;

        public AnimatedFrame()
            : base()
        {
            Navigating += new NavigatingCancelEventHandler(OnNavigating);
        }

        /// <summary>
        /// Rebuilds the presenter's RenderTransform each time the template is applied, so the slide
        /// property paths always find a fresh group.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _contentPresenter = this.GetTemplateChild("PART_FrameCP") as ContentPresenter;

            // The order of the children matters: the slide storyboards address Children[0] as a
            // ScaleTransform, so the scale transform must stay first.
            var transformGroup = new TransformGroup();
            transformGroup.Children.Add(new ScaleTransform());
            transformGroup.Children.Add(new SkewTransform());
            transformGroup.Children.Add(new RotateTransform());
            transformGroup.Children.Add(new TranslateTransform());
            _contentPresenter.RenderTransform = transformGroup;
            base.OnApplyTemplate();
        }

        protected void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // The first navigation, when Content is still null, passes with no animation because
            // there is no page to animate out.
            if (Content != null && !_allowDirectNavigation && _contentPresenter != null)
            {
                e.Cancel = true;
                _navArgs = e;
                // Blocks mouse input to the outgoing page while it animates; AnimationCompleted
                // turns hit testing back on.
                _contentPresenter.IsHitTestVisible = false;

                var sb = SetupAnimation(true);
                // The handler is attached before Begin so that the completion of this storyboard
                // run triggers the replay.
                sb.Completed += new EventHandler(AnimationCompleted);
                sb.Begin();
            }
            // Clearing this on every call, including the replayed call that passed through, makes
            // the next user navigation animate again.
            _allowDirectNavigation = false;
        }

        private void AnimationCompleted(object sender, EventArgs e)
        {
            (sender as ClockGroup).Completed -= new EventHandler(AnimationCompleted);
            // Re-enables input and arms the bypass flag before calling NavigationService, because
            // each call below raises Navigating again, and without the flag that event would be
            // cancelled once more.
            if (_contentPresenter != null)
            {
                _contentPresenter.IsHitTestVisible = true;
                _allowDirectNavigation = true;
                switch (_navArgs.NavigationMode)
                {
                    case NavigationMode.New:
                        // A New navigation that carried no Uri was made with an object, so the
                        // stored content object is navigated to instead.
                        if (_navArgs.Uri == null)
                            NavigationService.Navigate(_navArgs.Content);
                        else
                            NavigationService.Navigate(_navArgs.Uri);
                        break;
                    case NavigationMode.Back:
                        NavigationService.GoBack();
                        break;
                    case NavigationMode.Forward:
                        NavigationService.GoForward();
                        break;
                    case NavigationMode.Refresh:
                        NavigationService.Refresh();
                        break;
                }

                // The "in" storyboard is queued at Loaded priority instead of being started here,
                // so it begins after the dispatcher has handled the work already pending at higher
                // priority after the navigation call.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(() =>
                                                                                               {
                                                                                                   var sb = SetupAnimation(false);
                                                                                                   sb.Begin();
                                                                                               }));
            }
        }

        /// <summary>
        /// Builds a new storyboard on each call; isOut picks the exit or entry variant of the
        /// current AnimationType.
        /// </summary>
        Storyboard SetupAnimation(bool isOut)
        {
            switch (AnimationType)
            {
                case FrameAnimationType.Fade:
                    return isOut ? GenerateFadeOutEffect() : GenerateFadeInEffect();
                case FrameAnimationType.Slide:
                    return isOut ? GenerateSlideOutEffect() : GenerateSlideInEffect();
                default:
                    return isOut ? GenerateFadeOutEffect() : GenerateFadeInEffect();
            }
        }

        /// <summary>
        /// Fades the presenter toward 0.25 opacity rather than to 0, so the old page stays faintly
        /// visible while the navigation runs.
        /// </summary>
        Storyboard GenerateFadeOutEffect()
        {
            var storyboard = new Storyboard();
            // A deceleration ratio of 1 makes the storyboard slow down over its whole length
            // instead of moving at constant speed.
            storyboard.DecelerationRatio = 1;
            storyboard.Name = "AnimateOut";

            // No From value is given, so the animation starts from the current opacity, whatever
            // an earlier storyboard left there.
            var doubleAnimation = new DoubleAnimation(0.25, AnimationDuration);

            doubleAnimation.BeginTime = TimeSpan.FromSeconds(0);
            Storyboard.SetTarget(doubleAnimation, _contentPresenter);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(UIElement.Opacity)"));
            storyboard.Children.Add(doubleAnimation);

            return storyboard;
        }

        /// <summary>
        /// Animates opacity back to 1 from the value the fade-out left, normally 0.25, over the
        /// same AnimationDuration.
        /// </summary>
        Storyboard GenerateFadeInEffect()
        {
            var storyboard = new Storyboard();
            storyboard.DecelerationRatio = 1;
            storyboard.Name = "AnimateIn";

            var doubleAnimation = new DoubleAnimation(1, AnimationDuration);
            doubleAnimation.BeginTime = TimeSpan.FromSeconds(0);
            Storyboard.SetTarget(doubleAnimation, _contentPresenter);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(UIElement.Opacity)"));
            storyboard.Children.Add(doubleAnimation);
            return storyboard;
        }

        /// <summary>
        /// Runs a fixed 0.941 s exit that ignores AnimationDuration. It shrinks the presenter to
        /// 0.8 on both axes by 0.462 s, then narrows it to 0.05 wide by 0.92 s, and hides it
        /// between 0.92 s and 0.941 s.
        /// </summary>
        Storyboard GenerateSlideOutEffect()
        {
            var storyboard = new Storyboard();
            storyboard.Name = "slideOut";
            storyboard.DecelerationRatio = 1;
            var doubleAnimationUsingKeyFrames2 = new DoubleAnimationUsingKeyFrames();

            doubleAnimationUsingKeyFrames2.BeginTime = TimeSpan.FromSeconds(0);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames2, _contentPresenter);
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames2, new PropertyPath("(UIElement.Opacity)"));
            // This animation has no key frame at time zero, so opacity moves from its current
            // value toward 1 until 0.92 s and then drops to 0 by 0.941 s.
            doubleAnimationUsingKeyFrames2.KeyFrames.Add((new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.9200000")))));
            doubleAnimationUsingKeyFrames2.KeyFrames.Add((new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.9410000")))));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames2);
            doubleAnimationUsingKeyFrames2 = new DoubleAnimationUsingKeyFrames();
            doubleAnimationUsingKeyFrames2.BeginTime = TimeSpan.FromSeconds(0);

            Storyboard.SetTarget(doubleAnimationUsingKeyFrames2, _contentPresenter);
            // Index 0 of the TransformGroup built in OnApplyTemplate is the ScaleTransform; this
            // timeline drives its horizontal scale.
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames2, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));
            doubleAnimationUsingKeyFrames2.KeyFrames.Add((new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00")))));
            // The KeySpline eases the move from 1 to 0.8, slow at the start and end, over the
            // first 0.462 s.
            doubleAnimationUsingKeyFrames2.KeyFrames.Add((new SplineDoubleKeyFrame(0.8, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.4620000")), new KeySpline(0.202999994158745, 0, 0.31700000166893, 1))));
            doubleAnimationUsingKeyFrames2.KeyFrames.Add((new SplineDoubleKeyFrame(0.800000011920929, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.5190000")))));
            // Between 0.519 s and 0.92 s the width collapses from 0.8 to 0.05, so the page appears
            // to squeeze away sideways.
            doubleAnimationUsingKeyFrames2.KeyFrames.Add((new SplineDoubleKeyFrame(0.05, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.9200000")))));
            doubleAnimationUsingKeyFrames2.KeyFrames.Add((new SplineDoubleKeyFrame(0.05000000074505806, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.9410000")))));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames2);
            doubleAnimationUsingKeyFrames2 = new DoubleAnimationUsingKeyFrames();
            doubleAnimationUsingKeyFrames2.BeginTime = TimeSpan.FromSeconds(0);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames2, _contentPresenter);

            // The vertical scale only drops to 0.8 and holds there, so the height stays at 0.8 at
            // the end of the exit.
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames2, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));
            doubleAnimationUsingKeyFrames2.KeyFrames.Add((new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00")))));
            doubleAnimationUsingKeyFrames2.KeyFrames.Add((new SplineDoubleKeyFrame(0.8, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.4620000")), new KeySpline(0.202999994158745, 0, 0.31700000166893, 1))));
            doubleAnimationUsingKeyFrames2.KeyFrames.Add((new SplineDoubleKeyFrame(0.800000011920929, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.5190000")))));
            doubleAnimationUsingKeyFrames2.KeyFrames.Add((new SplineDoubleKeyFrame(0.800000011920929, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.9200000")))));
            doubleAnimationUsingKeyFrames2.KeyFrames.Add((new SplineDoubleKeyFrame(0.800000011920929, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.9410000")))));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames2);
            return storyboard;
        }

        /// <summary>
        /// Runs a fixed entry that is 2 s in total and ignores AnimationDuration. It starts from
        /// the 0.05 by 0.8 scale that the slide-out leaves, widens the presenter back to 1 by 0.941
        /// s, restores the height to 1 between 1.3 s and 2 s, and brings opacity up from 0.
        /// </summary>
        Storyboard GenerateSlideInEffect()
        {
            var storyboard = new Storyboard();
            storyboard.Name = "slideIn";
            storyboard.DecelerationRatio = 1;
            var doubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            doubleAnimationUsingKeyFrames.BeginTime = TimeSpan.FromSeconds(0);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames, _contentPresenter);
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames, new PropertyPath("(UIElement.Opacity)"));
            // The first opacity key frame falls at 0.92 s, so opacity moves from its current value
            // to 0 by then and jumps to 1 by 0.941 s.
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.9200000")))));
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.9410000")))));
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:01.2490000")))));
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:01.3000000")))));
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:02")), new KeySpline(0.187000006437302, 0, 0.207000002264977, 1))));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames);
            doubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            doubleAnimationUsingKeyFrames.BeginTime = TimeSpan.FromSeconds(0);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames, _contentPresenter);
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));
            // Horizontal scale starts at 0.05, the width the slide-out ended at, grows to 0.8 by
            // 0.422 s, and reaches full width at 0.941 s.
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(0.05000000074505806, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00")))));
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(0.05, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.0210000")))));
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(0.800000011920929, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.4220000")))));
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(0.8, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.4790000")), new KeySpline(0.202999994158745, 0, 0.31700000166893, 1))));
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.9410000")))));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames);
            doubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            doubleAnimationUsingKeyFrames.BeginTime = TimeSpan.FromSeconds(0);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames, _contentPresenter);
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));
            // With no key frame before 1.3 s, the vertical scale moves from its current value, 0.8
            // after a slide-out, to 0.8 by 1.3 s, and then eases to 1 at 2 s.
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(0.800000011920929, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:01.3000000")))));
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:02")), new KeySpline(0.187000006437302, 0, 0.207000002264977, 1))));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames);
            // A second opacity timeline in the same storyboard; it runs from 0 at the start to 1
            // at 0.462 s.
            doubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            doubleAnimationUsingKeyFrames.BeginTime = TimeSpan.FromSeconds(0);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames, _contentPresenter);
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames, new PropertyPath("(UIElement.Opacity)"));
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00")))));
            doubleAnimationUsingKeyFrames.KeyFrames.Add((new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Parse("00:00:00.4620000")))));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames);
            return storyboard;

        }
    }
}

// Stand-in for Telerik's RadDragAndDropManager (third-party WPF library, not served by any
// registry): only the members the client uses. It runs a mouse drag from elements given drag
// handlers to elements given drop handlers, showing Options.DragCue beside the pointer.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// In-window drag and drop. The order of events in one drag:
    /// 1. DragQuery on the dragged element (bubbling to the drag source) once the pointer moves
    ///    past the system drag distance; the drag starts only if QueryResult is set to true.
    /// 2. DragInfo with DragInProgress, once; its handler may set Options.DragCue.
    /// 3. On entering a drop target: DropQuery there, then DropInfo with DropPossible (accepted)
    ///    or DropImpossible (refused). Leaving an accepting target: DropInfo with DropImpossible.
    /// 4. On release over an accepting target: DropInfo with DropComplete. Losing the mouse
    ///    capture instead cancels (DropInfo with DropImpossible to an accepting target).
    /// For a drag source that is an ItemsControl, the dragged element (the events'
    /// OriginalSource) is the pressed item's template root, or its container when there is no
    /// template.
    /// </summary>
    public static class RadDragAndDropManager
    {
        private const double CueOffset = 12.0;

        private static readonly RoutedEvent DragQueryEvent =
            EventManager.RegisterRoutedEvent("DragQuery", RoutingStrategy.Bubble, typeof(EventHandler<DragDropQueryEventArgs>), typeof(RadDragAndDropManager));

        private static readonly RoutedEvent DragInfoEvent =
            EventManager.RegisterRoutedEvent("DragInfo", RoutingStrategy.Bubble, typeof(EventHandler<DragDropEventArgs>), typeof(RadDragAndDropManager));

        private static readonly RoutedEvent DropQueryEvent =
            EventManager.RegisterRoutedEvent("DropQuery", RoutingStrategy.Bubble, typeof(EventHandler<DragDropQueryEventArgs>), typeof(RadDragAndDropManager));

        private static readonly RoutedEvent DropInfoEvent =
            EventManager.RegisterRoutedEvent("DropInfo", RoutingStrategy.Bubble, typeof(EventHandler<DragDropEventArgs>), typeof(RadDragAndDropManager));

        private static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(RadDragAndDropManager), new PropertyMetadata(false));

        private static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(RadDragAndDropManager), new PropertyMetadata(false));

        private static UIElement _pressedSource;
        private static DependencyObject _pressedElement;
        private static Point _pressedPoint;
        private static DragSession _session;

        /// <summary>Makes the element a drag source and handles its DragQuery events.</summary>
        public static void AddDragQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            UIElement element = AsUIElement(target);
            element.AddHandler(DragQueryEvent, handler);
            EnsureDragSource(element);
        }

        /// <summary>Makes the element a drag source and handles its DragInfo events.</summary>
        public static void AddDragInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            UIElement element = AsUIElement(target);
            element.AddHandler(DragInfoEvent, handler);
            EnsureDragSource(element);
        }

        /// <summary>Makes the element a drop target and handles its DropQuery events.</summary>
        public static void AddDropQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            UIElement element = AsUIElement(target);
            element.AddHandler(DropQueryEvent, handler);
            // Adding a drop handler is enough to make the element a drop target in this stub,
            // whereas Telerik's manager finds drop targets by the RadDragAndDropManager.AllowDrop
            // attached property being true.
            element.SetValue(IsDropTargetProperty, true);
        }

        /// <summary>Makes the element a drop target and handles its DropInfo events.</summary>
        public static void AddDropInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            UIElement element = AsUIElement(target);
            element.AddHandler(DropInfoEvent, handler);
            element.SetValue(IsDropTargetProperty, true);
        }

        private static UIElement AsUIElement(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            var element = target as UIElement;
            if (element == null)
            {
                throw new ArgumentException("Drag and drop handlers can only be added to a UIElement.", nameof(target));
            }

            return element;
        }

        private static void EnsureDragSource(UIElement element)
        {
            if ((bool)element.GetValue(IsDragSourceProperty))
            {
                return;
            }

            // Adding any drag handler is enough to make the element a drag source in this stub,
            // whereas Telerik's manager starts drags only from elements whose
            // RadDragAndDropManager.AllowDrag attached property is true.
            element.SetValue(IsDragSourceProperty, true);
            element.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnSourceMouseLeftButtonDown), true);
            element.AddHandler(UIElement.PreviewMouseMoveEvent, new MouseEventHandler(OnSourceMouseMove), true);
            element.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(OnSourceMouseLeftButtonUp), true);
            element.AddHandler(UIElement.LostMouseCaptureEvent, new MouseEventHandler(OnSourceLostMouseCapture), true);
        }

        private static void OnSourceMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_session != null)
            {
                return;
            }

            // The event tunnels from the outermost source inwards, so the innermost source wins.
            _pressedSource = (UIElement)sender;
            _pressedElement = e.OriginalSource as DependencyObject;
            _pressedPoint = e.GetPosition(_pressedSource);
        }

        private static void OnSourceMouseMove(object sender, MouseEventArgs e)
        {
            var source = (UIElement)sender;
            if (_session != null)
            {
                if (source == _session.Source)
                {
                    UpdateDrag(e);
                }
                return;
            }

            if (source != _pressedSource)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _pressedSource = null;
                _pressedElement = null;
                return;
            }

            Vector moved = e.GetPosition(source) - _pressedPoint;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            DependencyObject pressed = _pressedElement;
            _pressedSource = null;
            _pressedElement = null;
            StartDrag(source, pressed, e);
        }

        private static void OnSourceMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_session == null)
            {
                if (sender == _pressedSource)
                {
                    _pressedSource = null;
                    _pressedElement = null;
                }
                return;
            }

            if (sender == _session.Source)
            {
                EndDrag(true);
                e.Handled = true;
            }
        }

        private static void OnSourceLostMouseCapture(object sender, MouseEventArgs e)
        {
            // LostMouseCapture also bubbles up from children; only the source's own loss counts.
            if (_session != null && sender == _session.Source && Mouse.Captured != _session.Source)
            {
                EndDrag(false);
            }
        }

        private static void StartDrag(UIElement source, DependencyObject pressed, MouseEventArgs e)
        {
            var root = PresentationSource.FromVisual(source)?.RootVisual as UIElement;
            if (root == null)
            {
                return;
            }

            UIElement dragged = FindDraggedElement(source, pressed);
            var options = new DragDropOptions
            {
                Source = source as FrameworkElement,
                Status = DragStatus.DragQuery
            };

            var query = new DragDropQueryEventArgs(DragQueryEvent, dragged, options);
            dragged.RaiseEvent(query);
            if (query.QueryResult != true)
            {
                return;
            }

            options.Status = DragStatus.DragInProgress;
            dragged.RaiseEvent(new DragDropEventArgs(DragInfoEvent, dragged, options));

            _session = new DragSession(source, root, options);
            if (!source.CaptureMouse())
            {
                EndDrag(false);
                return;
            }

            UpdateDrag(e);
        }

        private static void UpdateDrag(MouseEventArgs e)
        {
            DragSession session = _session;
            Point position = e.GetPosition(session.Root);
            session.ShowCue(position);

            FrameworkElement target = FindDropTarget(session.Root, position);
            if (target == session.Target)
            {
                return;
            }

            if (session.Target != null && session.CanDrop)
            {
                RaiseDropInfo(session, DragStatus.DropImpossible);
            }

            session.Target = target;
            session.CanDrop = false;
            session.Options.Destination = target;
            if (target == null)
            {
                return;
            }

            session.Options.Status = DragStatus.DropDestinationQuery;
            var query = new DragDropQueryEventArgs(DropQueryEvent, target, session.Options);
            target.RaiseEvent(query);
            session.CanDrop = query.QueryResult == true;
            RaiseDropInfo(session, session.CanDrop ? DragStatus.DropPossible : DragStatus.DropImpossible);
        }

        private static void EndDrag(bool drop)
        {
            DragSession session = _session;
            if (session == null)
            {
                return;
            }

            _session = null;
            session.HideCue();
            if (Mouse.Captured == session.Source)
            {
                session.Source.ReleaseMouseCapture();
            }

            if (session.Target != null && session.CanDrop)
            {
                RaiseDropInfo(session, drop ? DragStatus.DropComplete : DragStatus.DropImpossible);
            }
        }

        private static void RaiseDropInfo(DragSession session, DragStatus status)
        {
            session.Options.Destination = session.Target;
            session.Options.Status = status;
            session.Target.RaiseEvent(new DragDropEventArgs(DropInfoEvent, session.Target, session.Options));
        }

        private static UIElement FindDraggedElement(UIElement source, DependencyObject pressed)
        {
            var itemsControl = source as ItemsControl;
            if (itemsControl == null || pressed == null)
            {
                return source;
            }

            var container = itemsControl.ContainerFromElement(pressed) as UIElement;
            if (container == null)
            {
                return source;
            }

            var presenter = container as ContentPresenter;
            if (presenter != null && VisualTreeHelper.GetChildrenCount(presenter) == 1)
            {
                var templateRoot = VisualTreeHelper.GetChild(presenter, 0) as UIElement;
                if (templateRoot != null)
                {
                    return templateRoot;
                }
            }

            return container;
        }

        private static FrameworkElement FindDropTarget(UIElement root, Point position)
        {
            DependencyObject current = root.InputHitTest(position) as DependencyObject;
            while (current != null)
            {
                var element = current as FrameworkElement;
                if (element != null && (bool)element.GetValue(IsDropTargetProperty))
                {
                    return element;
                }

                current = current is Visual || current is Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }

            return null;
        }

        /// <summary>
        /// One drag in progress: its source, the root it is hit-tested in, the shared options,
        /// the drop target under the pointer and the popup showing the drag cue.
        /// </summary>
        private sealed class DragSession
        {
            private readonly Popup _cuePopup;
            private object _shownCue;

            public DragSession(UIElement source, UIElement root, DragDropOptions options)
            {
                Source = source;
                Root = root;
                Options = options;
                _cuePopup = new Popup
                {
                    AllowsTransparency = true,
                    IsHitTestVisible = false,
                    Placement = PlacementMode.Relative,
                    PlacementTarget = root
                };
            }

            public UIElement Source { get; }

            public UIElement Root { get; }

            public DragDropOptions Options { get; }

            public FrameworkElement Target { get; set; }

            public bool CanDrop { get; set; }

            public void ShowCue(Point position)
            {
                object cue = Options.DragCue;
                if (!ReferenceEquals(cue, _shownCue))
                {
                    _shownCue = cue;
                    _cuePopup.Child = cue == null ? null : (cue as UIElement ?? new ContentControl { Content = cue });
                }

                _cuePopup.HorizontalOffset = position.X + CueOffset;
                _cuePopup.VerticalOffset = position.Y + CueOffset;
                _cuePopup.IsOpen = _cuePopup.Child != null;
            }

            public void HideCue()
            {
                _cuePopup.IsOpen = false;
                _cuePopup.Child = null;
                _shownCue = null;
            }
        }
    }
}

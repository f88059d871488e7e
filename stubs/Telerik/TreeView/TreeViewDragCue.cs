// Stand-in for Telerik's TreeViewDragCue (third-party WPF control, not served by any registry): only
// the members the client uses. It shows the dragged items above a line of action text.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.TreeView
{
    /// <summary>
    /// The drag cue: the items (ItemsSource shown with ItemTemplate), then DragActionContent.
    /// It is drawn faded while IsDropPossible is false.
    /// </summary>
    public class TreeViewDragCue : ItemsControl
    {
        public static readonly DependencyProperty DragActionContentProperty =
            DependencyProperty.Register("DragActionContent", typeof(object), typeof(TreeViewDragCue), new PropertyMetadata(null));

        public static readonly DependencyProperty IsDropPossibleProperty =
            DependencyProperty.Register("IsDropPossible", typeof(bool), typeof(TreeViewDragCue), new PropertyMetadata(false));

        private static readonly ControlTemplate DefaultTemplate = CreateTemplate();

        public TreeViewDragCue()
        {
            Template = DefaultTemplate;
            IsHitTestVisible = false;
        }

        /// <summary>Text (or other content) describing what a drop would do; null for none.</summary>
        public object DragActionContent
        {
            get { return GetValue(DragActionContentProperty); }
            set { SetValue(DragActionContentProperty, value); }
        }

        /// <summary>Whether the pointer is over a target that accepts the drop.</summary>
        public bool IsDropPossible
        {
            get { return (bool)GetValue(IsDropPossibleProperty); }
            set { SetValue(IsDropPossibleProperty, value); }
        }

        private static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            border.SetValue(Border.BorderBrushProperty, SystemColors.ControlDarkBrush);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.SetValue(Border.PaddingProperty, new Thickness(4));

            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));

            var action = new FrameworkElementFactory(typeof(ContentPresenter));
            action.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(DragActionContentProperty));
            action.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 4, 0, 0));
            panel.AppendChild(action);
            border.AppendChild(panel);

            var template = new ControlTemplate(typeof(TreeViewDragCue)) { VisualTree = border };
            template.Triggers.Add(new Trigger
            {
                Property = IsDropPossibleProperty,
                Value = false,
                Setters = { new Setter(UIElement.OpacityProperty, 0.6) }
            });
            template.Seal();
            return template;
        }
    }
}

// Stand-in for Telerik's RadSplitButton (third-party WPF control, not served by any registry): only
// the members the client uses. Its template, built in code, is a button for Click, an arrow
// toggle, and a popup that shows DropDownContent while IsOpen.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A button with a drop-down part. Clicking the main part raises Click; the arrow opens or
    /// closes the drop-down, which also closes on a click outside it.
    /// </summary>
    public class RadSplitButton : ContentControl
    {
        private const string ActionPartName = "PART_ActionButton";
        private const string DropDownPartName = "PART_DropDownButton";

        /// <summary>The main part's click (the same routed event as Button.Click).</summary>
        public static readonly RoutedEvent ClickEvent = ButtonBase.ClickEvent.AddOwner(typeof(RadSplitButton));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(RadSplitButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register("DropDownContent", typeof(object), typeof(RadSplitButton), new PropertyMetadata(null));

        private static readonly ControlTemplate DefaultTemplate = CreateTemplate();

        private ToggleButton _dropDownButton;

        public RadSplitButton()
        {
            Template = DefaultTemplate;
            Focusable = false;
            IsTabStop = false;
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>Whether the drop-down is shown.</summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>What the drop-down shows.</summary>
        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            if (_dropDownButton != null)
            {
                _dropDownButton.Click -= OnDropDownButtonClick;
            }

            base.OnApplyTemplate();

            _dropDownButton = GetTemplateChild(DropDownPartName) as ToggleButton;
            if (_dropDownButton != null)
            {
                _dropDownButton.Click += OnDropDownButtonClick;
            }
        }

        private static void OnDropDownButtonClick(object sender, RoutedEventArgs e)
        {
            // The arrow only toggles IsOpen; its click must not reach Click handlers.
            e.Handled = true;
        }

        private static ControlTemplate CreateTemplate()
        {
            var templatedParent = new RelativeSource(RelativeSourceMode.TemplatedParent);

            var panel = new FrameworkElementFactory(typeof(DockPanel));

            var action = new FrameworkElementFactory(typeof(Button), ActionPartName);
            action.SetValue(ContentControl.ContentProperty, new TemplateBindingExtension(ContentProperty));
            action.SetValue(ContentControl.ContentTemplateProperty, new TemplateBindingExtension(ContentTemplateProperty));

            var popup = new FrameworkElementFactory(typeof(Popup), "PART_Popup");
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsOpen") { RelativeSource = templatedParent, Mode = BindingMode.TwoWay });
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            var popupBorder = new FrameworkElementFactory(typeof(Border));
            popupBorder.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            popupBorder.SetValue(Border.BorderBrushProperty, SystemColors.ControlDarkBrush);
            popupBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            var dropDownPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
            dropDownPresenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(DropDownContentProperty));
            popupBorder.AppendChild(dropDownPresenter);
            popup.AppendChild(popupBorder);

            var arrow = new FrameworkElementFactory(typeof(Path));
            Geometry arrowGeometry = Geometry.Parse("M 0,0 L 7,0 3.5,4 Z");
            arrowGeometry.Freeze();
            arrow.SetValue(Path.DataProperty, arrowGeometry);
            arrow.SetValue(Shape.FillProperty, SystemColors.ControlTextBrush);
            arrow.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));
            arrow.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            var dropDown = new FrameworkElementFactory(typeof(ToggleButton), DropDownPartName);
            dropDown.SetValue(DockPanel.DockProperty, Dock.Right);
            dropDown.SetValue(UIElement.FocusableProperty, false);
            dropDown.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsOpen") { RelativeSource = templatedParent, Mode = BindingMode.TwoWay });
            // While the popup is open the click that closes it must not reach the arrow, or the
            // arrow would open the popup again at once.
            dropDown.SetBinding(UIElement.IsHitTestVisibleProperty,
                new Binding("IsOpen") { RelativeSource = templatedParent, Converter = InverseBooleanConverter.Instance });
            dropDown.AppendChild(arrow);
            panel.AppendChild(dropDown);

            // The popup takes no room; docked before the action button, it leaves the rest of the
            // panel to that button.
            popup.SetValue(DockPanel.DockProperty, Dock.Right);
            panel.AppendChild(popup);
            panel.AppendChild(action);

            var template = new ControlTemplate(typeof(RadSplitButton)) { VisualTree = panel };
            template.Seal();
            return template;
        }
    }
}

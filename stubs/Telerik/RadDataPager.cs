// Stand-in for Telerik's RadDataPager (third-party WPF control, not served by any registry): only
// the members the client uses, with first/previous/next/last buttons built in code.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A pager over ItemCount items in pages of PageSize. It holds no data; callers load the page
    /// named by PageIndex. PageIndex starts at 0 and changes only when it is set, by code or by
    /// the pager's buttons; each actual change raises PageIndexChanged.
    /// </summary>
    public class RadDataPager : Control
    {
        private const string FirstPartName = "PART_First";
        private const string PreviousPartName = "PART_Previous";
        private const string InfoPartName = "PART_Info";
        private const string NextPartName = "PART_Next";
        private const string LastPartName = "PART_Last";

        public static readonly DependencyProperty PageIndexProperty =
            DependencyProperty.Register("PageIndex", typeof(int), typeof(RadDataPager),
                new PropertyMetadata(0, OnPageIndexPropertyChanged));

        /// <summary>Items per page; 10 unless set.</summary>
        public static readonly DependencyProperty PageSizeProperty =
            DependencyProperty.Register("PageSize", typeof(int), typeof(RadDataPager),
                new PropertyMetadata(10, OnPagingPropertyChanged));

        public static readonly DependencyProperty ItemCountProperty =
            DependencyProperty.Register("ItemCount", typeof(int), typeof(RadDataPager),
                new PropertyMetadata(0, OnPagingPropertyChanged, CoerceItemCount));

        private static readonly ControlTemplate DefaultTemplate = CreateTemplate();

        private Button _first;
        private Button _previous;
        private TextBlock _info;
        private Button _next;
        private Button _last;

        public RadDataPager()
        {
            Template = DefaultTemplate;
            Focusable = false;
        }

        /// <summary>Raised after PageIndex has changed.</summary>
        public event EventHandler<PageIndexChangedEventArgs> PageIndexChanged;

        public int PageIndex
        {
            get { return (int)GetValue(PageIndexProperty); }
            set { SetValue(PageIndexProperty, value); }
        }

        public int PageSize
        {
            get { return (int)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }

        public int ItemCount
        {
            get { return (int)GetValue(ItemCountProperty); }
            set { SetValue(ItemCountProperty, value); }
        }

        /// <summary>ItemCount / PageSize rounded up; one page when PageSize is not positive.</summary>
        public int PageCount
        {
            get
            {
                int itemCount = ItemCount;
                if (itemCount <= 0)
                {
                    return 0;
                }

                int pageSize = PageSize;
                return pageSize > 0 ? (itemCount + pageSize - 1) / pageSize : 1;
            }
        }

        public override void OnApplyTemplate()
        {
            DetachParts();
            base.OnApplyTemplate();

            _first = GetTemplateChild(FirstPartName) as Button;
            _previous = GetTemplateChild(PreviousPartName) as Button;
            _info = GetTemplateChild(InfoPartName) as TextBlock;
            _next = GetTemplateChild(NextPartName) as Button;
            _last = GetTemplateChild(LastPartName) as Button;

            if (_first != null)
            {
                _first.Click += OnFirstClick;
            }
            if (_previous != null)
            {
                _previous.Click += OnPreviousClick;
            }
            if (_next != null)
            {
                _next.Click += OnNextClick;
            }
            if (_last != null)
            {
                _last.Click += OnLastClick;
            }

            UpdateParts();
        }

        /// <summary>
        /// Only PageIndexChanged is raised, and only after the value has changed; this stub has no
        /// PageIndexChanging step that can cancel a page change, as Telerik's pager has.
        /// </summary>
        protected virtual void OnPageIndexChanged(PageIndexChangedEventArgs e)
        {
            PageIndexChanged?.Invoke(this, e);
        }

        private static void OnPageIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pager = (RadDataPager)d;
            pager.UpdateParts();
            pager.OnPageIndexChanged(new PageIndexChangedEventArgs((int)e.OldValue, (int)e.NewValue));
        }

        private static void OnPagingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadDataPager)d).UpdateParts();
        }

        private static object CoerceItemCount(DependencyObject d, object value)
        {
            return Math.Max(0, (int)value);
        }

        private void OnFirstClick(object sender, RoutedEventArgs e)
        {
            PageIndex = 0;
        }

        private void OnPreviousClick(object sender, RoutedEventArgs e)
        {
            if (PageIndex > 0)
            {
                PageIndex = Math.Min(PageIndex, PageCount) - 1;
            }
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            if (PageIndex < PageCount - 1)
            {
                PageIndex = Math.Max(PageIndex, -1) + 1;
            }
        }

        private void OnLastClick(object sender, RoutedEventArgs e)
        {
            if (PageCount > 0)
            {
                PageIndex = PageCount - 1;
            }
        }

        private void UpdateParts()
        {
            int pageCount = PageCount;
            int pageIndex = PageIndex;
            bool canGoBack = pageCount > 0 && pageIndex > 0;
            bool canGoForward = pageIndex < pageCount - 1;

            if (_first != null)
            {
                _first.IsEnabled = canGoBack;
            }
            if (_previous != null)
            {
                _previous.IsEnabled = canGoBack;
            }
            if (_next != null)
            {
                _next.IsEnabled = canGoForward;
            }
            if (_last != null)
            {
                _last.IsEnabled = canGoForward;
            }
            if (_info != null)
            {
                _info.Text = pageCount > 0
                    ? string.Format("Page {0} of {1}", Math.Min(Math.Max(pageIndex, 0), pageCount - 1) + 1, pageCount)
                    : "No pages";
            }
        }

        private void DetachParts()
        {
            if (_first != null)
            {
                _first.Click -= OnFirstClick;
            }
            if (_previous != null)
            {
                _previous.Click -= OnPreviousClick;
            }
            if (_next != null)
            {
                _next.Click -= OnNextClick;
            }
            if (_last != null)
            {
                _last.Click -= OnLastClick;
            }
        }

        /// <summary>
        /// The template is fixed and built in code: first, previous, next and last buttons around a
        /// plain "Page X of Y" line. Telerik's pager takes its look from theme templates and can
        /// show numbered page buttons, which this stub never does.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            panel.AppendChild(CreateButton(FirstPartName, "|\u25C0", "First page"));
            panel.AppendChild(CreateButton(PreviousPartName, "\u25C0", "Previous page"));

            var info = new FrameworkElementFactory(typeof(TextBlock), InfoPartName);
            info.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 6, 0));
            info.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(info);

            panel.AppendChild(CreateButton(NextPartName, "\u25B6", "Next page"));
            panel.AppendChild(CreateButton(LastPartName, "\u25B6|", "Last page"));

            var template = new ControlTemplate(typeof(RadDataPager)) { VisualTree = panel };
            template.Seal();
            return template;
        }

        private static FrameworkElementFactory CreateButton(string name, string content, string toolTip)
        {
            var button = new FrameworkElementFactory(typeof(Button), name);
            button.SetValue(ContentControl.ContentProperty, content);
            button.SetValue(FrameworkElement.ToolTipProperty, toolTip);
            button.SetValue(FrameworkElement.MinWidthProperty, 24.0);
            button.SetValue(FrameworkElement.MarginProperty, new Thickness(1, 0, 1, 0));
            return button;
        }
    }
}

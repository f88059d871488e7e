/*
 * Shows page numbers 1..N for a total item count and page size, and raises PageIndexChanged when
 * the selected page changes. SetupPages must be called first: it rebuilds the list, selects page 1
 * and enables the navigation buttons, while the _init flag keeps selection events quiet. The four
 * buttons move the list box selection and wrap at either end. The selection handler turns each
 * change into event arguments with the new and previous page numbers. Page numbers are 1-based;
 * list box indexes are 0-based.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.Utils
{
    public partial class DataPager : UserControl
    {
        public static readonly DependencyProperty TotalItemCountProperty = DependencyProperty.Register("TotalItemCount", typeof(ulong), typeof(DataPager), new PropertyMetadata((UInt64)0));
        public static readonly DependencyProperty ItemsPerPageProperty = DependencyProperty.Register("ItemsPerPage", typeof(uint), typeof(DataPager), new PropertyMetadata((uint)25));
        public static readonly DependencyProperty SelectedPageIndexProperty = DependencyProperty.Register("SelectedPageIndex", typeof(int), typeof(DataPager));
        public delegate void PageIndexChangedEventHandler(object sender, PageIndexChangedEventArgs e);
        public event PageIndexChangedEventHandler PageIndexChanged;
        /// <summary>
        /// False while SetupPages rebuilds the list, so the handler raises no events for its
        /// resets.
        /// </summary>
        bool _init = false;

        public ulong TotalItemCount
        {
            get { return (UInt64)this.GetValue(TotalItemCountProperty); }
        }

        /// <summary>
        /// The list has one entry per page, so its count is the page count.
        /// </summary>
        public int TotalPages
        {
            get { return lbPager.Items.Count; }
        }

        public uint ItemsPerPage
        {
            get { return (uint)this.GetValue(ItemsPerPageProperty); }
        }

        public int SelectedPageIndex
        {
            get
            {
                // With no pages or no selection, page 1 is reported.
                if (lbPager.Items.Count == 0 || lbPager.SelectedItem == null)
                    return 1;
                return (int)lbPager.SelectedItem;
            }
            set
            {
                if (lbPager.Items.Count == 0) return;

                if (value <= 0)
                {
                    lbPager.SelectedIndex = 0;
                }
                else
                {
                    // Out-of-range page numbers wrap: with 4 pages, a value of 6 gives (6 - 1) % 4
                    // = 1, which is page 2.
                    lbPager.SelectedIndex = (value - 1) % (lbPager.Items.Count);
                }
            }
        }

        public object SelectedItem
        {
            get
            {
                // Entries are the page numbers themselves. This returns the entry at the selected
                // position, or page 1's entry when nothing is selected.
                int index = SelectedPageIndex - 1;
                if (index >= 0 && index < lbPager.Items.Count)
                    return lbPager.Items[index];
                return null;
            }
        }
        
        public DataPager()
        {
            this.InitializeComponent();
        }

        #region Methods..
        public void SetupPages(UInt64 totalItemCount, uint itemsPerPage)
        {
            _init = false;
            this.SetValue(TotalItemCountProperty, totalItemCount);
            this.SetValue(ItemsPerPageProperty, itemsPerPage);

            // Rounded up so a partial last page counts: 51 items at 25 per page give 2.04, so 3
            // pages. 0 items give 0 pages.
            UInt32 numOfPages = (UInt32)Math.Ceiling(((double)totalItemCount / (double)itemsPerPage));
            int[] pages = new int[numOfPages];
            for (int i = 1; i <= numOfPages; i++)
            {
                pages[i - 1] = i;
            }
            // The selection is cleared, and page 1 is then selected, while _init is still false,
            // so neither step raises PageIndexChanged.
            lbPager.SelectedIndex = -1;
            lbPager.ItemsSource = pages;
            if (lbPager.Items.Count > 0)
            {
                lbPager.SelectedIndex = 0;
                // A single page leaves nowhere to move, so all navigation is disabled, as it is
                // with no pages.
                if (lbPager.Items.Count == 1)
                {
                    btnNext.IsEnabled = false;
                    btnPrev.IsEnabled = false;
                    btnFirst.IsEnabled = false;
                    btnLast.IsEnabled = false;
                }
                else
                {
                    btnNext.IsEnabled = true;
                    btnPrev.IsEnabled = true;
                    btnFirst.IsEnabled = true;
                    btnLast.IsEnabled = true;
                }
            }
            else
            {
                btnNext.IsEnabled = false;
                btnPrev.IsEnabled = false;
                btnFirst.IsEnabled = false;
                btnLast.IsEnabled = false;
            }
            _init = true;
        }

        #endregion

        #region Events..
        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            if (lbPager.Items.Count <= 0) return;
            // At the first page, or with nothing selected, First jumps to the last page, so the
            // button toggles between the ends.
            if (lbPager.SelectedIndex <= 0)
            {
                lbPager.SelectedIndex = lbPager.Items.Count - 1;
            }
            else
            {
                lbPager.SelectedIndex = 0;
            }
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (lbPager.Items.Count <= 0) return;
            // Moving back from the first page, or from no selection, wraps to the last page.
            if (lbPager.SelectedIndex <= 0)
            {
                lbPager.SelectedIndex = lbPager.Items.Count - 1;
            }
            else
            {
                lbPager.SelectedIndex = lbPager.SelectedIndex - 1;
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (lbPager.Items.Count <= 0) return;
            // Wraps from the last page to the first. From no selection (index -1) it lands on the
            // first page.
            lbPager.SelectedIndex = (lbPager.SelectedIndex + 1) % lbPager.Items.Count;
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            if (lbPager.Items.Count <= 0) return;
            // Pressed on the last page, Last jumps to the first, mirroring First.
            if (lbPager.SelectedIndex == (lbPager.Items.Count - 1))
            {
                lbPager.SelectedIndex = 0;
            }
            else
            {
                lbPager.SelectedIndex = lbPager.Items.Count - 1;
            }
        }

        private void lbPager_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_init) return;
            // Changes that only deselect raise nothing.
            if (e.AddedItems.Count == 0) return;
            // On the first selection nothing was deselected, so -1 is passed as the previous page.
            if (e.AddedItems.Count > 0 && e.RemovedItems.Count==0)
            {
                OnPageIndexChanged(new PageIndexChangedEventArgs((int)e.AddedItems[0],-1));
            }
            else
            {
                OnPageIndexChanged(new PageIndexChangedEventArgs((int)e.AddedItems[0],(int)e.RemovedItems[0]));
            }
        }
        protected virtual void OnPageIndexChanged(PageIndexChangedEventArgs e)
        {
            if (PageIndexChanged != null)
                PageIndexChanged(this, e);
        }
        #endregion
    }
}

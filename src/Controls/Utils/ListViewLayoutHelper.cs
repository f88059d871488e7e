using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Utils
{
    // Lays out a ListView control so that its auto width columns fill the remaining width.
    // In this case, we're using the 2nd column to be the description which expands longer and longer which causes
    // custom controls in each ListViewItem (the Product_SimpleView control) to shift/move/cut-off/mis-align.
    public class ListViewLayoutHelper : DependencyObject
    {
        #region Stretch

        public static bool GetStretch(DependencyObject obj)
        {
            return (bool)obj.GetValue(StretchProperty);
        }

        public static void SetStretch(DependencyObject obj, bool value)
        {
            obj.SetValue(StretchProperty, value);
        }

        // Using a DependencyProperty as the backing store for Stretch.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty StretchProperty = DependencyProperty.RegisterAttached("Stretch",
            typeof(bool),
            typeof(ListViewLayoutHelper),
            new UIPropertyMetadata(true, null, OnCoerceStretch));

        /// <summary>
        /// Coercion is used as a hook: it runs when Stretch is set and attaches the layout
        /// handlers. It throws for anything but a ListView and returns the value unchanged.
        /// </summary>
        public static object OnCoerceStretch(DependencyObject source, object value)
        {
            ListView lv = source as ListView;

            if (lv == null)
           {
               throw new Exception("This property can only be used on containers of type ListView");
           }

             

           lv.Loaded += new RoutedEventHandler(lv_Loaded);
           lv.SizeChanged += new System.Windows.SizeChangedEventHandler(lv_SizeChanged);

           return value;
        }

         static void lv_Loaded(object sender, RoutedEventArgs e)
        {
            ListView lv = sender as ListView;
            SetColumnWidths(lv);
        }

        static void lv_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView lv = sender as ListView;
            // SizeChanged can arrive before loading. Loaded performs the first pass.
            if (lv.IsLoaded)
            {
                SetColumnWidths(lv);
            }
        }

        static void SetColumnWidths(ListView listView)
        {
            // Tag caches the stretched columns. After the first pass they have explicit widths, so
            // the auto-width test would no longer find them. Tag must hold nothing else on this
            // ListView.
            List<GridViewColumn> columnsToStretch = listView.Tag as List<GridViewColumn>;

            double sumOfDefinedColumns = 0; // this is the sum of the widths of all columns that are not set to a auto width

            GridView gv = listView.View as GridView;
            if (gv == null)
                return;

            // If this is the first time stretch is being run, get the columns that need to be calculated
            if (columnsToStretch == null)
            {
                columnsToStretch = new List<GridViewColumn>();

                foreach (GridViewColumn col in gv.Columns)
                {
                    // Auto width is NaN, and every comparison with NaN is false, so only auto
                    // columns pass this test.
                    if (!(col.Width >= 0))  // This is an auto width column
                    {
                        columnsToStretch.Add(col);
                    }
                    else
                    {
                        sumOfDefinedColumns = sumOfDefinedColumns + col.ActualWidth; // sum up all defined columns
                    }
                }
            }
            else
            {
                foreach (GridViewColumn col in gv.Columns)
                {
                    if (!columnsToStretch.Contains(col))
                    {
                        sumOfDefinedColumns = sumOfDefinedColumns + col.ActualWidth;
                    }
                }
            }

            // Ten pixels are split across the stretched columns. For example, with a 500 wide
            // list, 200 of fixed columns and two stretched columns, each gets 150 - 5 = 145.
            double padding = 10;
            // With no auto columns the division is skipped and the loop below does nothing.
            if (columnsToStretch.Count > 0)
                padding /= columnsToStretch.Count;

            foreach (GridViewColumn col in columnsToStretch)
            {
                double newwidth = (listView.ActualWidth - sumOfDefinedColumns) / columnsToStretch.Count;
                // A negative share means the fixed columns already exceed the list width, so
                // widths are left as they are. A share no larger than the padding gives width 0.
                if (newwidth >= 0)
                {
                    if (newwidth - padding > 0)         
                        col.Width = (newwidth - padding);
                    else
                        col.Width = 0;
                }
            }

            listView.Tag = columnsToStretch;
        }

        #endregion

    }
}

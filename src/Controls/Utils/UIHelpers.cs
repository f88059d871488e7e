/*
 * Searches a WPF visual tree for elements. GetItemsPanel uses GetVisualChild to find the first
 * ItemsPresenter under a control and returns that presenter's first visual child as a Panel.
 * GetVisualChild searches recursively and returns the first element of the requested type, or
 * null. FindByName walks the tree with a stack instead of recursion and returns the first element
 * whose Name matches, or null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Belrezo.AvenueClient.Controls.Utils {
    public static class UIHelpers {
        public static Panel GetItemsPanel(DependencyObject itemsControl) {
            ItemsPresenter itemsPresenter = GetVisualChild<ItemsPresenter>(itemsControl);

            // The control's template must already be applied so that an ItemsPresenter exists; the
            // as cast gives null when the presenter's first child is not a Panel.
            Panel itemsPanel = VisualTreeHelper.GetChild(itemsPresenter, 0) as Panel;

            return itemsPanel;
        }

        public static T GetVisualChild<T>(DependencyObject parent) where T : Visual {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++) {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                // Each child is tested, then its whole subtree is searched before the next
                // sibling, so the match on the earliest branch wins, not the shallowest one.
                child = v as T;
                if (child == null) {
                    child = GetVisualChild<T>(v);
                }
                if (child != null) {
                    break;
                }
            }
            return child;
        }

        public static FrameworkElement FindByName(string name, FrameworkElement root) {
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0) {
                FrameworkElement current = tree.Pop();
                if (current.Name == name) {
                    return current;
                }

                // Children are pushed in index order, so the last child is popped and searched
                // first; children that are not FrameworkElements are skipped along with their
                // subtrees.
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i) {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement) {
                        tree.Push((FrameworkElement)child);
                    }
                }
            }

            return null;
        }
    }
}

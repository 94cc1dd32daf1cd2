// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop.Utilities, not served here): helpers that find
// the item container under the mouse and read or set an items control's selection.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class ItemsControlExtensions
    {
        /// <summary>The container (ListBoxItem, DataGridRow, …) of itemsControl holding element, or null.</summary>
        public static UIElement GetItemContainer(this ItemsControl itemsControl, DependencyObject element)
        {
            // Text elements (Run, Hyperlink) are not visuals: start from the visual that hosts them.
            while (element != null && !(element is Visual))
            {
                element = LogicalTreeHelper.GetParent(element);
            }
            return element == null ? null : ItemsControl.ContainerFromElement(itemsControl, element) as UIElement;
        }

        /// <summary>The data item of the container holding element, or null (also for a new-row placeholder).</summary>
        public static object GetItemAt(this ItemsControl itemsControl, DependencyObject element)
        {
            var container = itemsControl.GetItemContainer(element);
            var item = container == null ? null : itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            return item == DependencyProperty.UnsetValue || item == CollectionView.NewItemPlaceholder ? null : item;
        }

        /// <summary>The selected items of a multi-selection control (ListBox, ListView, DataGrid), else null.</summary>
        public static IList GetSelectedItems(this ItemsControl itemsControl)
        {
            return (itemsControl as ListBox)?.SelectedItems ?? (itemsControl as MultiSelector)?.SelectedItems;
        }

        /// <summary>Makes item the only selected item.</summary>
        public static void SelectOnly(this ItemsControl itemsControl, object item)
        {
            (itemsControl as ListBox)?.UnselectAll();
            (itemsControl as MultiSelector)?.UnselectAll();
            if (itemsControl is Selector selector)
            {
                selector.SelectedItem = item;
            }
        }
    }
}

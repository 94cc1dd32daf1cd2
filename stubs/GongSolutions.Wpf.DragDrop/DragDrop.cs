// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop, not served here): the DragDrop attached
// properties. A drag source starts WPF drag and drop with the item(s) under the mouse; a drop target hands
// drags over it and drops on it to its IDropTarget.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        /// <summary>The data format carrying the dragged item(s) from a drag source to a drop target.</summary>
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        /// <summary>The drop handler; when unset, the target's DataContext if it is an IDropTarget.</summary>
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        // One mouse, so one pending drag at a time.
        private static UIElement dragSource;
        private static object clickedItem;
        private static Point dragStart;
        private static bool dragging;
        private static bool selectOnMouseUp;
        private static DropTargetAdorner adorner;

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
            {
                return;
            }
            element.PreviewMouseLeftButtonDown -= SourceMouseDown;
            element.PreviewMouseMove -= SourceMouseMove;
            element.PreviewMouseLeftButtonUp -= SourceMouseUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += SourceMouseDown;
                element.PreviewMouseMove += SourceMouseMove;
                element.PreviewMouseLeftButtonUp += SourceMouseUp;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
            {
                return;
            }
            element.DragEnter -= TargetDragOver;
            element.DragOver -= TargetDragOver;
            element.DragLeave -= TargetDragLeave;
            element.Drop -= TargetDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.DragEnter += TargetDragOver;
                element.DragOver += TargetDragOver;
                element.DragLeave += TargetDragLeave;
                element.Drop += TargetDrop;
            }
        }

        private static void SourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            ResetPendingDrag();
            if (e.ClickCount > 1 || !(e.OriginalSource is DependencyObject source))
            {
                return;
            }
            if (element is ItemsControl itemsControl)
            {
                // Only a press on an item can start a drag (not on a scroll bar or header).
                clickedItem = itemsControl.GetItemAt(source);
                if (clickedItem == null)
                {
                    return;
                }
                // A plain press on one of several selected items would select it alone at once; keep the
                // selection so the drag carries them all, and select it alone on release if no drag began.
                var selected = itemsControl.GetSelectedItems();
                if (selected != null && selected.Count > 1 && selected.Contains(clickedItem)
                    && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0)
                {
                    selectOnMouseUp = true;
                    e.Handled = true;
                }
            }
            else if ((clickedItem = (element as FrameworkElement)?.DataContext) == null)
            {
                return;
            }
            dragSource = element;
            dragStart = e.GetPosition(element);
        }

        private static void SourceMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (selectOnMouseUp && sender == dragSource && sender is ItemsControl itemsControl)
            {
                itemsControl.SelectOnly(clickedItem);
            }
            ResetPendingDrag();
        }

        private static void ResetPendingDrag()
        {
            dragSource = null;
            clickedItem = null;
            selectOnMouseUp = false;
        }

        private static void SourceMouseMove(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            if (dragging || dragSource != element || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var delta = e.GetPosition(element) - dragStart;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            var data = DraggedData(element, clickedItem);
            ResetPendingDrag();
            dragging = true;
            try
            {
                // The library first asks a drag handler (its default one, unless DragHandler is
                // set) to allow the drag and choose the effects, normally Copy and Move, and it
                // can show a preview adorner. This stub always allows Copy, Move and Link and
                // shows no drag preview.
                System.Windows.DragDrop.DoDragDrop(element, new DataObject(DataFormat, data),
                    DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
            }
            finally
            {
                dragging = false;
                RemoveAdorner();
            }
            e.Handled = true;
        }

        /// <summary>The item, or a List&lt;object&gt; of the selected items (in display order) when the item
        /// is one of several selected.</summary>
        private static object DraggedData(UIElement element, object item)
        {
            var itemsControl = element as ItemsControl;
            var selected = itemsControl?.GetSelectedItems();
            if (selected == null || selected.Count < 2 || !selected.Contains(item))
            {
                return item;
            }
            var set = new HashSet<object>(selected.Cast<object>());
            // The library wraps several dragged items in a list typed to their common type, while
            // this stub always gives a List<object>.
            return itemsControl.Items.Cast<object>().Where(set.Contains).ToList();
        }

        private static IDropTarget DropHandlerOf(UIElement element) =>
            GetDropHandler(element) ?? (element as FrameworkElement)?.DataContext as IDropTarget;

        private static object DataOf(DragEventArgs e) =>
            e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) : e.Data;

        private static void TargetDragOver(object sender, DragEventArgs e)
        {
            var element = (UIElement)sender;
            var handler = DropHandlerOf(element);
            // Without a handler, the drag is ignored here; the library instead uses its default
            // drop handler, which inserts or moves the dragged items in the target's ItemsSource.
            if (handler == null)
            {
                return;
            }
            var dropInfo = new DropInfo(element, e, DataOf(e));
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            ShowAdorner(element, dropInfo);
            e.Handled = true;
        }

        private static void TargetDragLeave(object sender, DragEventArgs e)
        {
            // Moving between children of the target also raises DragLeave: keep the adorner then.
            var element = (UIElement)sender;
            if (!new Rect(element.RenderSize).Contains(e.GetPosition(element)))
            {
                RemoveAdorner();
            }
        }

        private static void TargetDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var element = (UIElement)sender;
            var handler = DropHandlerOf(element);
            if (handler == null)
            {
                return;
            }
            var data = DataOf(e);
            // Files from outside (Explorer) are copied into a managed data object, which stays readable after
            // the drop returns and from other threads (the handlers read it on a worker thread).
            if (data is IDataObject external && external.GetDataPresent(DataFormats.FileDrop)
                && external.GetData(DataFormats.FileDrop) is string[] files)
            {
                // The library passes the drag's own data object to the handler; this copy of the
                // file list is done only by this stub.
                data = new DataObject(DataFormats.FileDrop, files);
            }
            var dropInfo = new DropInfo(element, e, data);
            handler.DragOver(dropInfo);
            if (dropInfo.Effects != DragDropEffects.None)
            {
                handler.Drop(dropInfo);
            }
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void ShowAdorner(UIElement element, DropInfo dropInfo)
        {
            var type = dropInfo.DropTargetAdorner;
            if (type == null || dropInfo.Effects == DragDropEffects.None)
            {
                RemoveAdorner();
                return;
            }
            if (adorner == null || adorner.GetType() != type || adorner.AdornedElement != element)
            {
                RemoveAdorner();
                var layer = AdornerLayer.GetAdornerLayer(element);
                if (layer == null)
                {
                    return;
                }
                adorner = (DropTargetAdorner)Activator.CreateInstance(type, element, dropInfo);
                layer.Add(adorner);
            }
            adorner.DropInfo = dropInfo;
            adorner.InvalidateVisual();
        }

        private static void RemoveAdorner()
        {
            if (adorner != null)
            {
                AdornerLayer.GetAdornerLayer(adorner.AdornedElement)?.Remove(adorner);
                adorner = null;
            }
        }
    }
}

// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop 2.x shape, not served here): the drop target
// interface and the description of a drag over / drop on a target.
using System;
using System.Windows;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Decides what a drag over an element would do, and does the drop.</summary>
    public interface IDropTarget
    {
        /// <summary>Sets Effects (None refuses the drop) and, if wanted, DropTargetAdorner.</summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        /// <summary>The dragged item (or List&lt;object&gt; of items) from a drag source, else the IDataObject.</summary>
        object Data { get; }

        /// <summary>The data item under the mouse when the target is an items control, else null.</summary>
        object TargetItem { get; }

        /// <summary>The adorner type to show on the target (DropTargetAdorners.Highlight), or null.</summary>
        Type DropTargetAdorner { get; set; }

        DragDropEffects Effects { get; set; }

        DragDropKeyStates KeyStates { get; }
    }

    public class DropInfo : IDropInfo
    {
        /// <summary>Describes the drag event e over visualTarget carrying data.</summary>
        public DropInfo(UIElement visualTarget, DragEventArgs e, object data)
        {
            Data = data;
            KeyStates = e.KeyStates;
            if (visualTarget is ItemsControl itemsControl)
            {
                var source = e.OriginalSource as DependencyObject;
                VisualTargetItem = source == null ? null : itemsControl.GetItemContainer(source);
                if (VisualTargetItem != null)
                {
                    TargetItem = itemsControl.GetItemAt(source);
                }
            }
        }

        public object Data { get; }

        public object TargetItem { get; }

        public Type DropTargetAdorner { get; set; }

        public DragDropEffects Effects { get; set; } = DragDropEffects.None;

        public DragDropKeyStates KeyStates { get; }

        /// <summary>The item container under the mouse, or null.</summary>
        public UIElement VisualTargetItem { get; }
    }
}

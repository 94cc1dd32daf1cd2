// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop, not served here): the adorner a drop target
// can ask for, a rectangle around the target item.
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DropTargetAdorners
    {
        public static Type Highlight => typeof(DropTargetHighlightAdorner);
    }

    /// <summary>Base of the drop adorners: drawn over the drop target, never hit by the mouse.</summary>
    public abstract class DropTargetAdorner : Adorner
    {
        static DropTargetAdorner()
        {
            Pen.Freeze();
        }

        protected DropTargetAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement)
        {
            DropInfo = dropInfo;
            IsHitTestVisible = false;
        }

        public DropInfo DropInfo { get; set; }

        protected static readonly Pen Pen = new Pen(new SolidColorBrush(Color.FromRgb(0x21, 0x96, 0xF3)), 2);

        /// <summary>The target item's bounds in the adorned element, or the whole element when none.</summary>
        protected Rect TargetBounds()
        {
            var item = DropInfo?.VisualTargetItem;
            if (item == null || !AdornedElement.IsAncestorOf(item))
            {
                return new Rect(AdornedElement.RenderSize);
            }
            return item.TransformToAncestor(AdornedElement).TransformBounds(new Rect(item.RenderSize));
        }
    }

    public class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var bounds = TargetBounds();
            bounds.Inflate(-1, -1);
            if (!bounds.IsEmpty)
            {
                drawingContext.DrawRectangle(null, Pen, bounds);
            }
        }
    }
}

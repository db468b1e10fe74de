// Stand-in for GongSolutions.WPF.DragDrop (drag and drop for WPF items controls, not served): the
// attached properties that turn it on, the drop-handler interfaces and the default handler that
// moves the dragged items into the target collection. Plain: it starts no drag and draws no adorner.
using System.Collections;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragInfo
    {
        object Data { get; }
        IEnumerable SourceCollection { get; }
        UIElement VisualSource { get; }
    }

    public interface IDropInfo
    {
        object Data { get; }
        IDragInfo DragInfo { get; }
        object TargetItem { get; }
        IEnumerable TargetCollection { get; }
        int InsertIndex { get; }
        UIElement VisualTarget { get; }
        Type DropTargetAdorner { get; set; }
        DragDropEffects Effects { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
        void DragEnter(IDropInfo dropInfo) { }
        void DragLeave(IDropInfo dropInfo) { }
    }

    public static class DropTargetAdorners
    {
        public static Type Insert { get; } = typeof(InsertAdorner);

        private sealed class InsertAdorner { }
    }

    /// <summary>Moves the dragged item from its source collection to the target at the insert index.</summary>
    public class DefaultDropHandler : IDropTarget
    {
        public virtual void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo?.Data != null && dropInfo.TargetCollection is IList)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        public virtual void Drop(IDropInfo dropInfo)
        {
            if (dropInfo?.Data == null || dropInfo.TargetCollection is not IList target) return;
            var index = Math.Clamp(dropInfo.InsertIndex, 0, target.Count);
            if (dropInfo.DragInfo?.SourceCollection is IList source && source.Contains(dropInfo.Data))
            {
                var old = source.IndexOf(dropInfo.Data);
                source.RemoveAt(old);
                if (ReferenceEquals(source, target) && old < index) index--;
            }
            target.Insert(Math.Clamp(index, 0, target.Count), dropInfo.Data);
        }
    }

    /// <summary>The attached properties that make an element a drag source or drop target.</summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(DependencyObject target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(DependencyObject target, bool value) => target.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(DependencyObject target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(DependencyObject target, bool value) => target.SetValue(IsDropTargetProperty, value);
        public static IDropTarget GetDropHandler(DependencyObject target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(DependencyObject target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);
    }
}

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class ItemsControlExtensions
    {
    }
}

// Stand-in for GongSolutions.WPF.DragDrop (drag and drop for WPF items controls, not served): the
// attached properties that turn it on, the drop-handler interfaces and the default handler that
// moves the dragged item into the target collection (or inserts a copy when the handler chose
// Copy). A drag source starts a WPF drag (DoDragDrop) of the item pressed in it; a drop target hands
// the drag to its drop handler. Plain: one item at a time, no adorner.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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

    /// <summary>Moves the dragged item from its source collection to the target at the insert index; with the Copy effect
    /// it inserts a clone of the item (the item itself when it cannot be cloned) and leaves the source as it is.</summary>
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
            var copy = dropInfo.Effects.HasFlag(DragDropEffects.Copy);
            if (!copy && dropInfo.DragInfo?.SourceCollection is IList source && source.Contains(dropInfo.Data))
            {
                var old = source.IndexOf(dropInfo.Data);
                source.RemoveAt(old);
                if (ReferenceEquals(source, target) && old < index) index--;
            }
            var data = copy && dropInfo.Data is ICloneable cloneable ? cloneable.Clone() : dropInfo.Data;
            target.Insert(Math.Clamp(index, 0, target.Count), data);
        }
    }

    /// <summary>The attached properties that make an element a drag source or drop target. An items control that is a drag
    /// source starts a drag of the item pressed in it once the mouse moves with the button held; an element that is a
    /// drop target asks its drop handler (else the default one) for the effect while the drag is over it (DragOver) and
    /// hands it the drop (Drop) unless that effect is None.</summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
            new PropertyMetadata(false, OnIsDragSourceChanged));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
            new PropertyMetadata(false, OnIsDropTargetChanged));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        private static readonly IDropTarget DefaultHandler = new DefaultDropHandler();
        private static DragInfo _pressed;

        public static bool GetIsDragSource(DependencyObject target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(DependencyObject target, bool value) => target.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(DependencyObject target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(DependencyObject target, bool value) => target.SetValue(IsDropTargetProperty, value);
        public static IDropTarget GetDropHandler(DependencyObject target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(DependencyObject target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ItemsControl source) return;
            source.PreviewMouseLeftButtonDown -= OnSourceMouseDown;
            source.PreviewMouseMove -= OnSourceMouseMove;
            if (!(bool)e.NewValue) return;
            source.PreviewMouseLeftButtonDown += OnSourceMouseDown;
            source.PreviewMouseMove += OnSourceMouseMove;
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement target) return;
            target.AllowDrop = (bool)e.NewValue;
            target.PreviewDragOver -= OnTargetDragOver;
            target.PreviewDrop -= OnTargetDrop;
            if (!(bool)e.NewValue) return;
            target.PreviewDragOver += OnTargetDragOver;
            target.PreviewDrop += OnTargetDrop;
        }

        /// <summary>Remembers the item pressed in the source and where, to drag it when the mouse moves far enough.</summary>
        private static void OnSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            var source = (ItemsControl)sender;
            var container = ItemsControl.ContainerFromElement(source, (DependencyObject)e.OriginalSource);
            _pressed = container == null ? null
                : new DragInfo(source.ItemContainerGenerator.ItemFromContainer(container), source.ItemsSource ?? source.Items, source, e.GetPosition(source));
        }

        private static void OnSourceMouseMove(object sender, MouseEventArgs e)
        {
            var source = (ItemsControl)sender;
            if (_pressed?.VisualSource != source) return;
            var moved = e.GetPosition(source) - _pressed.Position;
            if (e.LeftButton != MouseButtonState.Pressed)
                _pressed = null;
            else if (Math.Abs(moved.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) >= SystemParameters.MinimumVerticalDragDistance)
            {
                var dragInfo = _pressed;
                _pressed = null;
                System.Windows.DragDrop.DoDragDrop(source, new DataObject(typeof(DragInfo), dragInfo), DragDropEffects.Copy | DragDropEffects.Move);
            }
        }

        private static void OnTargetDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(DragInfo)) is not DragInfo dragInfo) return;
            var dropInfo = new DropInfo(dragInfo, (UIElement)sender, e);
            (GetDropHandler((DependencyObject)sender) ?? DefaultHandler).DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void OnTargetDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(DragInfo)) is not DragInfo dragInfo) return;
            var dropInfo = new DropInfo(dragInfo, (UIElement)sender, e);
            var handler = GetDropHandler((DependencyObject)sender) ?? DefaultHandler;
            handler.DragOver(dropInfo);
            if (dropInfo.Effects != DragDropEffects.None) handler.Drop(dropInfo);
            e.Handled = true;
        }

        private sealed class DragInfo(object data, IEnumerable sourceCollection, UIElement visualSource, Point position) : IDragInfo
        {
            public object Data { get; } = data;
            public IEnumerable SourceCollection { get; } = sourceCollection;
            public UIElement VisualSource { get; } = visualSource;
            public Point Position { get; } = position;
        }

        /// <summary>A drop over an items control targets the item under the mouse and inserts before it, or after it when
        /// the mouse is in its lower half; elsewhere it inserts at the end.</summary>
        private sealed class DropInfo : IDropInfo
        {
            public DropInfo(DragInfo dragInfo, UIElement visualTarget, DragEventArgs e)
            {
                DragInfo = dragInfo;
                VisualTarget = visualTarget;
                if (visualTarget is not ItemsControl items) return;
                TargetCollection = items.ItemsSource ?? items.Items;
                InsertIndex = items.Items.Count;
                if (ItemsControl.ContainerFromElement(items, (DependencyObject)e.OriginalSource) is not FrameworkElement container) return;
                TargetItem = items.ItemContainerGenerator.ItemFromContainer(container);
                InsertIndex = items.ItemContainerGenerator.IndexFromContainer(container) + (e.GetPosition(container).Y > container.ActualHeight / 2 ? 1 : 0);
            }

            public object Data => DragInfo.Data;
            public IDragInfo DragInfo { get; }
            public object TargetItem { get; }
            public IEnumerable TargetCollection { get; }
            public int InsertIndex { get; }
            public UIElement VisualTarget { get; }
            public Type DropTargetAdorner { get; set; }
            public DragDropEffects Effects { get; set; }
        }
    }
}

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class ItemsControlExtensions
    {
    }
}

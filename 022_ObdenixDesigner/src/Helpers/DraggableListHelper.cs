/*
 * Lets a WPF ItemsControl move items by drag and drop through the GongSolutions library and then
 * report the move. Setting the ItemsDropped attached property installs a drop handler on the
 * control. On each drop the handler edits the source and target lists itself. It then reads the
 * same attached property back and calls the stored Action with the moved items, the first item's
 * old index and the insert index.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop;

namespace Obdenix.Designer.Helpers
{
    public class DraggableListHelper
    {
        public static readonly DependencyProperty ItemsDroppedProperty = DependencyProperty.RegisterAttached(
    "ItemsDropped", typeof(Action<IList, int, int>), typeof(DraggableListHelper),
    new PropertyMetadata(null, OnItemsDroppedChanged));

        public static void SetItemsDropped(DependencyObject element, Action<IList, int, int> value)
        {
            element.SetValue(ItemsDroppedProperty, value);
        }

        public static Action<IList, int, int> GetItemsDropped(DependencyObject element)
        {
            return (Action<IList, int, int>)element.GetValue(ItemsDroppedProperty);
        }

        /// <summary>
        /// Runs on every change of the value, including being cleared to null, and each time
        /// replaces the drop handler and enables dragging; it does nothing on controls that are not
        /// ItemsControls.
        /// </summary>
        private static void OnItemsDroppedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ItemsControl itemsControl)
            {
                GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(itemsControl, new InternalDropHandler(itemsControl));
                GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(itemsControl, true);
                GongSolutions.Wpf.DragDrop.DragDrop.SetIsDragSource(itemsControl, true);
            }
        }

        private class InternalDropHandler : IDropTarget
        {
            private readonly ItemsControl _control;

            public InternalDropHandler(ItemsControl control)
            {
                _control = control;
            }

            /// <summary>
            /// Every position over the control is accepted as an insert-style move, so no drop is
            /// rejected here.
            /// </summary>
            public void DragOver(IDropInfo dropInfo)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }

            public void Drop(IDropInfo dropInfo)
            {
                var sourceCollection = dropInfo.DragInfo?.SourceCollection as IList;
                var targetCollection = dropInfo.TargetCollection as IList;
                var data = dropInfo.Data;

                // A drop whose source or target is not an IList, or that carries no data, leaves
                // both lists untouched and fires no callback.
                if (sourceCollection == null || targetCollection == null || data == null)
                {
                    return;
                }

                // A single dragged object is wrapped in an array, so one item and a
                // multi-selection are moved alike. sourceIndex is read before any removal, so it
                // is the first item's position in the unchanged list, or -1 if that item is
                // absent.
                var sourceItems = (data as IList) ?? new[] { data };
                var sourceIndex = sourceCollection.IndexOf(sourceItems[0]);
                var targetIndex = dropInfo.InsertIndex;

                if (sourceCollection == targetCollection)
                {
                    // Within one list, removing items ahead of the insert point shifts it down.
                    // For example, moving index 1 to insert index 4 lands at 3. One shift is
                    // applied for each dragged item ahead of the insert point.
                    var shift = 0;
                    foreach (var dragged in sourceItems)
                    {
                        var draggedIndex = sourceCollection.IndexOf(dragged);
                        if (draggedIndex >= 0 && draggedIndex < targetIndex)
                        {
                            shift++;
                        }
                    }
                    targetIndex = targetIndex - shift;
                }

                // Every item is removed before any is inserted, which the shifted targetIndex
                // above relies on.
                foreach (var item in sourceItems)
                {
                    sourceCollection.Remove(item);
                }

                // insertIndex keeps the first insert position for the callback while targetIndex
                // advances, so several items land side by side in their dragged order.
                var insertIndex = targetIndex;
                foreach (var item in sourceItems)
                {
                    targetCollection.Insert(targetIndex++, item);
                }

                DraggableListHelper.GetItemsDropped(_control)?.Invoke(sourceItems, sourceIndex, insertIndex);
            }
        }
    }
}

/*
 * Decides drag-and-drop effects between the flow list boxes using only the source and target list
 * names. Reordering within the trigger list or the step list is a move. Dragging from a selectable
 * list into its matching list is a copy. Every other drag is refused. The drop itself is left to
 * the default handler, after which the step list regenerates its items.
 */
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop;

namespace Obdenix.Designer.Controls
{
    public class FlowItemListBoxDropHandler : DefaultDropHandler
    {
        public static FlowItemListBoxDropHandler Instance = new FlowItemListBoxDropHandler();
        public override void DragOver(IDropInfo dropInfo)
        {
            base.DragOver(dropInfo);
            // Replaces any effect the base chose, so an unmatched case or a thrown exception
            // leaves the drop refused.
            dropInfo.Effects = System.Windows.DragDropEffects.None;
            try
            {
                if (dropInfo != null && dropInfo.DragInfo.VisualSource is ListBox sourceBox && dropInfo.VisualTarget is ListBox targetBox)
                {
                    if (sourceBox == targetBox)
                    {
                        if (sourceBox.Name == "FlowTriggerListBox" || sourceBox.Name == "FlowStepListBox")
                        {
                            dropInfo.Effects = System.Windows.DragDropEffects.Move;
                            return;
                        }
                    }

                    if ((sourceBox.Name == "SelectableFlowTriggerListBox" && targetBox.Name == "FlowTriggerListBox") ||
                        (sourceBox.Name == "SelectableFlowStepListBox" && targetBox.Name == "FlowStepListBox"))
                    {
                        dropInfo.Effects = System.Windows.DragDropEffects.Copy;
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        public override void Drop(IDropInfo dropInfo)
        {
            base.Drop(dropInfo);

            if (dropInfo.VisualTarget is ListBox box && box.Name == "FlowStepListBox")
            {
                // Regenerates the step list's item views after the default handler has inserted or
                // moved the item.
                box.Items.Refresh();
            }
        }

    }
}

/*
 * Provides the rubberband chrome used on the main designer and the thumb that starts a rubberband
 * drag. RubberbandThumb creates an adorner when a drag begins, wraps the drag in
 * BeginBulkSelection and EndBulkSelection, and passes each delta to the adorner.
 * RubberbandGroupChrome draws the clamped rectangle like RubberbandChrome but reconciles against
 * the designer's whole current selection instead of a previous hit list. After selecting newly hit
 * controls, it drops single controls the rectangle no longer touches. It drops a group only when
 * none of that group's controls is hit.
 */
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Obdenix.Designer.Controls
{
    internal class RubberbandGroupChrome : TemplateControl
    {
        protected Point DragStartPosition { get; }
        /// <summary>
        /// Taken from the surface once in the constructor, unlike the lazy lookup in
        /// RubberbandChrome.
        /// </summary>
        protected Designer ContainingDesigner { get; }
        protected DesignerSurface ContainingSurface { get; }
        /// <summary>
        /// Bounds snapshot built once. Visible fixed controls are included here, so they count as
        /// hits when singles and groups are checked, though they are never selected themselves.
        /// </summary>
        protected Dictionary<Rect, List<DesignerControl>> ControlRectMap { get; }
        protected Rectangle Rubberband { get; set; }

        static RubberbandGroupChrome()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RubberbandGroupChrome), 
                new FrameworkPropertyMetadata(typeof(RubberbandGroupChrome)));
        }
        public RubberbandGroupChrome(DesignerSurface surface, Point dragStartPosition) : base()
        {
            ContainingDesigner = surface.GetDesigner();
            ContainingSurface = surface;
            DragStartPosition = dragStartPosition;

            ControlRectMap = new Dictionary<Rect, List<DesignerControl>>();
            // Einmalig die Rects mit ihren Controls in ein Dictionary sammeln.
            foreach (var control in ContainingSurface.Controls)
            {
                // Unsichtbare Fixxed Controls bzw. feste Bildschirmbestandteile nicht mit für den Auswahlrahmen verarbeiten
                if (control.IsFixed() && control.IsVisible() == false) continue;

                var controlRect = control.GetBoundsRelativeTo(ContainingSurface);

                if (!ControlRectMap.ContainsKey(controlRect))
                    ControlRectMap.Add(controlRect, new List<DesignerControl>() { control });
                else
                    ControlRectMap[controlRect].Add(control);
            }
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            Rubberband = GetTemplateChild("Rubberband") as Rectangle;
        }

        public virtual void Update(double horizontalChange, double verticalChange)
        {
            // Deltas arriving before the template is applied are ignored.
            if (this.TemplateApplied == false) return;

            try
            {
                var scale = ContainingDesigner.ContentScale;
                // The change is added to the fixed start, so it is the total offset since the drag
                // began.
                var dragPos = new Point(DragStartPosition.X + horizontalChange, DragStartPosition.Y + verticalChange);

                double width = 0d;
                double height = 0d;

                // Same clamping as RubberbandChrome: past an edge the rectangle reaches from the
                // start to that edge. E.g. surface width 500, start 400, change +200: dragPos 600,
                // width 100, corner X 400.
                if (dragPos.X < 0)
                    width = DragStartPosition.X;
                else if (dragPos.X > ContainingSurface.ActualWidth)
                    width = ContainingSurface.ActualWidth - DragStartPosition.X;
                else
                    width = Math.Abs(DragStartPosition.X - dragPos.X);

                if (width < 0 || height < 0) return;

                if (dragPos.Y < 0)
                    height = DragStartPosition.Y;
                else if (dragPos.Y > ContainingSurface.ActualHeight)
                    height = ContainingSurface.ActualHeight - DragStartPosition.Y;
                else
                    height = Math.Abs(DragStartPosition.Y - dragPos.Y);

                var corner = new Point(Math.Max(0, Math.Min(DragStartPosition.X, dragPos.X)), Math.Max(0, Math.Min(DragStartPosition.Y, dragPos.Y)));

                // The shape is drawn at content scale while rubberbandRect stays in unscaled
                // surface coordinates for the hit test.
                Rubberband.Width = width * scale;
                Rubberband.Height = height * scale;
                Rubberband.Margin = new Thickness(Math.Max(0, corner.X * scale), Math.Max(0, corner.Y * scale), 0, 0);

                var rubberbandRect = new Rect(corner.X, corner.Y, width, height);

                // Alle Keys im Dictionary sind ja die Rects der aktuell dargestellten Controls
                // Von diesen Rects schauen, die sich mit dem Rubberband-Rect schneiden.
                var selectedItems = ControlRectMap.Where(kvp => kvp.Key.IntersectsWith(rubberbandRect))
                    .Select(kvp => kvp.Value).SelectMany(v => v).ToList();

                // Create ISelectable list
                List<ISelectable> localSelectableItems = new List<ISelectable>();

                foreach (var item in selectedItems)
                {
                    // Only visible, non-fixed controls not already in the designer's selection are
                    // queued, so each Update selects just the new ones.
                    if (item.IsVisible() && !item.IsFixed() && !ContainingDesigner.SelectedItems.Contains(item as ISelectable))
                    {
                        localSelectableItems.Add(item as ISelectable);
                    }
                }

                // Select, Deselect and DeselectGroup run inside this scope with
                // ExplorerRubberbandSelection set to true.
                using (ObjectContext.BeginScope(true))
                {
                    ObjectContext.Set(ObjectContextID.ExplorerRubberbandSelection, true);

                    foreach (var ise in localSelectableItems)
                    {
                        ContainingDesigner.Select(ise);
                    }

                    // Read after the new selections, so the checks below cover earlier selections
                    // as well as this Update's hits; a control selected before the drag is also
                    // deselected once no hit matches it.
                    var selectedControlModels = ContainingDesigner.SelectedControlModels.ToArray();
                    var groupInfos = ContainingDesigner.GetSelectedGroupsAndSingleControls(selectedControlModels, true, out ControlInfo[] singleControls);

                    if (singleControls.Length > 0)
                    {
                        foreach (var selectedControl in singleControls)
                        {
                            // A single control is deselected when no hit control has it as its
                            // Model.
                            if (selectedItems.IndexOf(i => (i.Model as ControlInfo) == selectedControl) < 0)
                            {
                                ContainingDesigner.Deselect(selectedControl);
                            }
                        }
                    }

                    if (groupInfos.Length > 0)
                    {
                        foreach (var groupInfo in groupInfos)
                        {
                            var groupControls = ContainingDesigner.GetControlsForGroup(groupInfo);
                            // A group is deselected as a unit only when none of its controls is
                            // among the hits.
                            if (!selectedItems.Any(i => groupControls.Contains(i)))
                            {
                                ContainingDesigner.DeselectGroup(groupInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Thumb on the designer surface that turns a plain mouse drag into rubberband selection
    /// through an adorner.
    /// </summary>
    internal class RubberbandThumb : DesignerThumb
    {
        protected Point DragStartPosition { get; set; }
        protected RubberbandAdornerBase RubberbandAdorner { get; set; }

        static RubberbandThumb()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RubberbandThumb), 
                new FrameworkPropertyMetadata(typeof(RubberbandThumb)));
        }
        protected override Designer GetDesignerCore()
        {
            return this.GetParentOfTypeOrBaseType<DesignerSurface>()?.Designer;
        }
        /// <summary>
        /// Any modifier key, such as Shift or Ctrl, blocks the rubberband drag.
        /// </summary>
        protected override bool CanDrag()
        {
            // If any special keys are pressed
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return false;
            }

            return true;
        }
        protected override void OnDragStartedCore(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // The adorner is created before BeginBulkSelection; OnDragCompletedCore undoes the two
            // in reverse order.
            AddRubberbandAdorner(e);
            ContainingDesigner.BeginBulkSelection();
        }
        protected override void OnDragDeltaCore(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // move the rubberband
            this.RubberbandAdorner.Update(e.HorizontalChange, e.VerticalChange);
            // Marked handled so the delta does not travel further up the tree.
            e.Handled = true;
        }
        protected override void OnDragCompletedCore(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            ContainingDesigner.EndBulkSelection();
            RemoveRubberbandAdorner();
        }
        protected virtual void AddRubberbandAdorner(System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // The start is the offset reported by DragStarted; the chromes treat later changes as
            // offsets from it.
            DragStartPosition = new Point(e.HorizontalOffset, e.VerticalOffset);

            // The main designer gets the group-aware chrome; any other designer gets
            // RubberbandAdorner.
            if (ContainingDesigner.IsMainDesigner)
            {
                RubberbandAdorner = new RubberbandGroupAdorner(ContainingDesigner, ContainingSurface, DragStartPosition);
            }
            else
            {
                RubberbandAdorner = new RubberbandAdorner(ContainingDesigner, ContainingSurface, DragStartPosition);
            }
            var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(ContainingSurface);
            // With no adorner layer the adorner is still kept and updated but never shown.
            layer?.Add(this.RubberbandAdorner);
        }
        protected virtual void RemoveRubberbandAdorner()
        {
            if (this.RubberbandAdorner != null)
            {
                var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(ContainingSurface);
                // Without a layer nothing is reset, so RubberbandAdorner stays set.
                if (layer != null)
                {
                    layer.Remove(this.RubberbandAdorner);
                    DragStartPosition = new Point(0, 0);
                    this.RubberbandAdorner = null;
                }
            }
        }
    }
}

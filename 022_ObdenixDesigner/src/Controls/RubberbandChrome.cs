/*
 * Draws a rubberband rectangle on a designer surface during a drag and selects the non-fixed
 * controls it touches. The constructor takes a snapshot of each non-fixed control's bounds once.
 * Each Update then clamps the dragged rectangle to the surface and resizes the template's
 * Rubberband shape at the designer's content scale. It hit-tests the snapshot and applies only the
 * change in selection since the previous Update. Controls that share a group number with a hit
 * control stay selected when they leave the rectangle.
 */
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;

namespace Obdenix.Designer.Controls
{
    internal class RubberbandChrome : TemplateControl
    {
        /// <summary>
        /// Filled on the first read of ContainingDesigner and reused afterwards.
        /// </summary>
        private Designer _designer;
        /// <summary>
        /// Starts empty, so the first Update selects every hit control.
        /// </summary>
        private List<DesignerControl> _previousSelectedItems;
        /// <summary>
        /// Bounds snapshot taken once in the constructor; controls with identical bounds share one
        /// key and one list, and controls moved or added on the surface later are not seen during
        /// this drag.
        /// </summary>
        private readonly Dictionary<Rect, List<DesignerControl>> _controlRectMap;

        protected Point DragStartPosition { get; set; }
        protected DesignerSurface ContainingSurface { get; }
        /// <summary>
        /// Resolved from the surface on first use and kept in _designer; throws
        /// InvalidOperationException with the given message when the surface is null.
        /// </summary>
        protected Designer ContainingDesigner => _designer ?? (_designer = ContainingSurface.GetOrThrowIfNull<DesignerSurface, InvalidOperationException>("No designer surface instance available.").Designer);
        protected Rectangle Rubberband { get; set; }

        static RubberbandChrome()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RubberbandChrome), 
                new FrameworkPropertyMetadata(typeof(RubberbandChrome)));
        }
        public RubberbandChrome(DesignerSurface surface, Point dragStartPosition)
            : base()
        {
            ContainingSurface = surface;
            DragStartPosition = dragStartPosition;

            _controlRectMap = new Dictionary<Rect, List<DesignerControl>>();
            // Einmalig die Rects mit ihren Controls in ein Dictionary sammeln.
            foreach (var control in ContainingSurface.Controls)
            {
                // Alle Fixxed Controls bzw. festen Bildschirmbestandteile nicht mit für den Auswahlrahmen verarbeiten
                if (control.IsFixed()) continue;

                var controlRect = control.GetBoundsRelativeTo(ContainingSurface);
                // The ContainsKey check keeps a second control with the same bounds from throwing
                // on Add; it is appended to that key's list instead.
                if (!_controlRectMap.ContainsKey(controlRect))
                    _controlRectMap.Add(controlRect, new List<DesignerControl>() { control });
                else
                    _controlRectMap[controlRect].Add(control);
            }

            _previousSelectedItems = new List<DesignerControl>();
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            Rubberband = GetTemplateChild("Rubberband") as Rectangle;
        }

        /// <summary>
        /// Called for each drag delta. The changes are added to the fixed start position, so they
        /// are taken as the total offset since the drag began, not as steps. Any exception is
        /// caught and dropped, leaving the selection as far as it got.
        /// </summary>
        public virtual void Update(double horizontalChange, double verticalChange)
        {
            try
            {
                var scale = ContainingDesigner.ContentScale;
                var dragPos = new Point(DragStartPosition.X + horizontalChange, DragStartPosition.Y + verticalChange);

                double width = 0d;
                double height = 0d;

                // Clamps X to the surface: past the left edge the rectangle spans from 0 to the
                // start, past the right edge from the start to ActualWidth. E.g. start 100 and
                // change -150 give dragPos -50, width 100 and, below, corner X 0.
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

                // The top-left corner is the smaller coordinate on each axis, floored at 0; the
                // right and bottom edges need no cap because width and height already stop there.
                var corner = new Point(Math.Max(0, Math.Min(DragStartPosition.X, dragPos.X)), Math.Max(0, Math.Min(DragStartPosition.Y, dragPos.Y)));

                // Only the drawn shape is multiplied by scale; rubberbandRect below stays
                // unscaled, so it is compared with the snapshot keys in surface coordinates.
                Rubberband.Width = width * scale;
                Rubberband.Height = height * scale;
                Rubberband.Margin = new Thickness(Math.Max(0, corner.X * scale), Math.Max(0, corner.Y * scale), 0, 0);

                var rubberbandRect = new Rect(corner.X, corner.Y, width, height);

                // Alle Keys im Dictionary sind ja die Rects der aktuell dargestellten Controls
                // Von diesen Rects schauen, die sich mit dem Rubberband-Rect schneiden.
                var selectedItems = _controlRectMap.Where(kvp => kvp.Key.IntersectsWith(rubberbandRect))
                    .Select(kvp => kvp.Value).SelectMany(v => v).ToList();

                // Group numbers of hit controls, leaving out 0, so an ungrouped control is never
                // kept by the group rule below. E.g. hits A (group 3) and B (group 0), previously
                // also C (group 3) and D (group 0): C stays selected and D is deselected.
                var groupNumbers = selectedItems.Select(c => c.Model).OfType<ControlInfo>().Where(m => m.GroupNumber > 0).Select(m => m.GroupNumber).Distinct().ToArray();

                // Select and Deselect run inside this scope with ExplorerRubberbandSelection set
                // to true.
                using (ObjectContext.BeginScope(true))
                {
                    ObjectContext.Set(ObjectContextID.ExplorerRubberbandSelection, true);

                    // Wenn sich von den selected Items die Selection geändert hat.
                    selectedItems.Where(i => !_previousSelectedItems.Contains(i)).ForEach(i => ContainingDesigner.Select(i));

                    // Alle bisher selektierten Controls, welche nicht in den neu selektierten Items sind und deren GroupNumber nicht in den aktuell selektierten Items ist, deselektieren
                    _previousSelectedItems.Where(i => !selectedItems.Contains(i) && !groupNumbers.Contains((i.Model as ControlInfo).GroupNumber)).ToList().ForEach(i => ContainingDesigner.Deselect(i));
                }
                // The next delta is compared against this hit list plus the group members kept
                // selected, not against the designer's whole selection.
                _previousSelectedItems = selectedItems.Concat(_previousSelectedItems.Where(i => !selectedItems.Contains(i) && groupNumbers.Contains((i.Model as ControlInfo).GroupNumber))).ToList();
            }
            catch (Exception) { }
        }
    }
}

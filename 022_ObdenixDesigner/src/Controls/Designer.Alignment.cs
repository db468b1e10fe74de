/*
 * Moves and resizes the selected designer controls: it snaps them to the right half, the border or
 * the center of the surface, lines up their edges or centers against a reference rectangle, and
 * spreads three or more of them with equal gaps. Each method passes a per-control callback to
 * Arrange. When IsMainDesigner is true, the alignment methods also pass a per-group callback to
 * ArrangeGroup, and the spacing methods use ArrangeGroup3Plus; these shift every control of a
 * group by one offset so the group keeps its internal layout. Positions are read from Margin.Left
 * and Margin.Top and written through UpdateBounds.
 */
using Obdenix.Localization;
using Obdenix.Designer.DataModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Designer.Controls
{
    internal abstract partial class Designer : DataBoundControl<RootInfo>
    {
        /// <summary>
        /// Places each arranged control over the right half of the surface, either touching the
        /// surface edges or inset by a 20-pixel frame.
        /// </summary>
        public void AlignSurfaceRight()
        {
            Arrange((control) =>
            {
                // The check uses equality, so only Ctrl alone or Shift alone selects the inset
                // layout; Ctrl+Shift together falls to the full-edge branch.
                if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // For a surface of 840 by 600 this gives the point (420, 20) and the size
                    // (400, 560): half of the 800-pixel inner width, shifted past the left inset.
                    control.UpdateBounds(new Point((this.Surface.ActualWidth - 40) / 2.0 + 20, 20), new Size((this.Surface.ActualWidth - 40) / 2.0, this.Surface.ActualHeight - 40));
                }
                else
                {
                    // For an 840 by 600 surface this is the point (420, 0) and the size (420,
                    // 600).
                    control.UpdateBounds(new Point(this.Surface.ActualWidth / 2.0, 0), new Size(this.Surface.ActualWidth / 2.0, this.Surface.ActualHeight));
                }
            });
        }

        /// <summary>
        /// Stretches each control over the whole surface, or over the surface minus a 20-pixel
        /// frame when Ctrl or Shift alone is held.
        /// </summary>
        public void AlignSurfaceBorder()
        {
            Arrange((control) =>
            {
                if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // For an 840 by 600 surface this gives the point (20, 20) and the size (800,
                    // 560).
                    control.UpdateBounds(new Point(20, 20), new Size(this.Surface.ActualWidth - 40, this.Surface.ActualHeight - 40));
                }
                else
                {
                    control.UpdateBounds(new Point(0, 0), new Size(this.Surface.ActualWidth, this.Surface.ActualHeight));
                }
            });
        }

        public void AlignSurfaceCenter()
        {
            Arrange((control) =>
            {
                // Keeps the control's size and only moves it. A control larger than the surface
                // gets negative coordinates, because no clamping is done here.
                control.UpdateBounds(new Point((this.Surface.ActualWidth - control.ActualWidth) / 2, (this.Surface.ActualHeight - control.ActualHeight) / 2), new Size(control.ActualWidth, control.ActualHeight));
            });
        }

        public void AlignLefts()
        {
            // The rect is the reference rectangle that Arrange or ArrangeGroup supplies. Only X
            // changes; the vertical position is carried over from Margin.Top.
            Action<Rect, DesignerControl> exec = (Rect rect, DesignerControl control) =>
            {
                control.UpdateBounds(new Point(rect.X, control.Margin.Top), new Size(control.ActualWidth, control.ActualHeight));
            };

            // On the main designer, grouped controls are moved as one block by the second
            // callback, so members of a group keep their offsets from each other.
            if (this.IsMainDesigner)
            {
                ArrangeGroup(exec, (Rect masterRect, Rect groupRect, DesignerControl[] groupControls) =>
                {
                    // The absolute distance between the group's and the reference's left edges is
                    // subtracted from every member. For example, a group at X 150 and a reference
                    // at X 100 both give a diff of 50, and each member moves 50 to the left.
                    var diff = Math.Abs(groupRect.X - masterRect.X);
                    if (diff > 0)
                    {
                        foreach (var c in groupControls)
                        {
                            c.UpdateBounds(new Point(c.Margin.Left - diff, c.Margin.Top), new Size(c.ActualWidth, c.ActualHeight));
                        }
                    }
                });
            }
            else
            {
                Arrange(exec);
            }
        }

        public void AlignCenters()
        {
            Action<Rect, DesignerControl> exec = (Rect rect, DesignerControl control) =>
            {
                // The control is centered on the reference's center and clamped at the left
                // surface edge. For a center of 100 and a width of 300, 100 - 150 is -50, so x
                // becomes 0.
                var x = Math.Max(rect.CenterX() - control.ActualWidth / 2, 0.0);
                // If centering would push the control past the right surface edge, it is placed
                // flush against that edge instead. This check runs after the left clamp, so it
                // wins when both apply.
                if ((rect.CenterX() + control.ActualWidth / 2) > this.Surface.ActualWidth)
                    x = this.Surface.ActualWidth - control.ActualWidth;

                control.UpdateBounds(new Point(x, control.Margin.Top), new Size(control.ActualWidth, control.ActualHeight));
            };

            if (this.IsMainDesigner)
            {
                ArrangeGroup(exec, (Rect masterRect, Rect groupRect, DesignerControl[] groupControls) =>
                {
                    // Centers the group's bounding rectangle on the reference center, with the
                    // same left and right clamping as the single-control case.
                    var x = Math.Max(masterRect.CenterX() - groupRect.Width / 2, 0.0);
                    if ((masterRect.CenterX() + groupRect.Width / 2) > this.Surface.ActualWidth)
                        x = this.Surface.ActualWidth - groupRect.Width;

                    // The offset is signed here, so the group can move in either direction; every
                    // member gets the same shift.
                    var diff = x - groupRect.X;
                    if (diff != 0)
                    {
                        foreach (var c in groupControls)
                        {
                            c.UpdateBounds(new Point(c.Margin.Left + diff, c.Margin.Top), new Size(c.ActualWidth, c.ActualHeight));
                        }
                    }
                });
            }
            else
            {
                Arrange(exec);
            }
        }

        public void AlignRights()
        {
            Action<Rect, DesignerControl> exec = (Rect rect, DesignerControl control) =>
            {
                // Puts the control's right edge on the reference's right edge, but never lets x go
                // below 0.
                var x = Math.Max(rect.Right - control.ActualWidth, 0.0);
                control.UpdateBounds(new Point(x, control.Margin.Top), new Size(control.ActualWidth, control.ActualHeight));
            };

            if (this.IsMainDesigner)
            {
                ArrangeGroup(exec, (Rect masterRect, Rect groupRect, DesignerControl[] groupControls) =>
                {
                    // The absolute edge distance is added to each member's left, so the group
                    // always moves to the right by that amount.
                    var diff = Math.Abs(groupRect.Right - masterRect.Right);
                    if (diff > 0)
                    {
                        foreach (var c in groupControls)
                        {
                            c.UpdateBounds(new Point(c.Margin.Left + diff, c.Margin.Top), new Size(c.ActualWidth, c.ActualHeight));
                        }
                    }
                });
            }
            else
            {
                Arrange(exec);
            }
        }

        public void AlignTops()
        {
            Action<Rect, DesignerControl> exec = (Rect rect, DesignerControl control) =>
            {
                // Only Y changes; the horizontal position is kept from Margin.Left.
                control.UpdateBounds(new Point(control.Margin.Left, rect.Y), new Size(control.ActualWidth, control.ActualHeight));
            };

            if (this.IsMainDesigner)
            {
                ArrangeGroup(exec, (Rect masterRect, Rect groupRect, DesignerControl[] groupControls) =>
                {
                    // The absolute distance between the top edges is subtracted from each member's
                    // top, so the group always moves upward.
                    var diff = Math.Abs(groupRect.Y - masterRect.Y);
                    if (diff > 0)
                    {
                        foreach (var c in groupControls)
                        {
                            c.UpdateBounds(new Point(c.Margin.Left, c.Margin.Top - diff), new Size(c.ActualWidth, c.ActualHeight));
                        }
                    }
                });
            }
            else
            {
                Arrange(exec);
            }
        }

        public void AlignMiddles()
        {
            Action<Rect, DesignerControl> exec = (Rect rect, DesignerControl control) =>
            {
                // Vertical version of the center alignment: y is clamped at 0, then pulled back up
                // if the control would extend past the surface bottom.
                var y = Math.Max(rect.CenterY() - control.ActualHeight / 2, 0.0);
                if ((rect.CenterY() + control.ActualHeight / 2) > this.Surface.ActualHeight)
                    y = this.Surface.ActualHeight - control.ActualHeight;

                control.UpdateBounds(new Point(control.Margin.Left, y), new Size(control.ActualWidth, control.ActualHeight));
            };

            if (this.IsMainDesigner)
            {
                ArrangeGroup(exec, (Rect masterRect, Rect groupRect, DesignerControl[] groupControls) =>
                {
                    // Centers the group's bounding rectangle vertically on the reference, clamped
                    // to the top and bottom of the surface.
                    var y = Math.Max(masterRect.CenterY() - groupRect.Height / 2, 0.0);
                    if ((masterRect.CenterY() + groupRect.Height / 2) > this.Surface.ActualHeight)
                        y = this.Surface.ActualHeight - groupRect.Height;

                    // Signed offset, so the group moves up or down as needed.
                    var diff = y - groupRect.Y;
                    if (diff != 0)
                    {
                        foreach (var c in groupControls)
                        {
                            c.UpdateBounds(new Point(c.Margin.Left, c.Margin.Top + diff), new Size(c.ActualWidth, c.ActualHeight));
                        }
                    }
                });
            }
            else
            {
                Arrange(exec);
            }
        }

        public void AlignBottoms()
        {
            Action<Rect, DesignerControl> exec = (Rect rect, DesignerControl control) =>
            {
                // Puts the control's bottom edge on the reference's bottom edge, with y clamped at
                // 0.
                var y = Math.Max(rect.Bottom - control.ActualHeight, 0.0);
                control.UpdateBounds(new Point(control.Margin.Left, y), new Size(control.ActualWidth, control.ActualHeight));
            };

            if (this.IsMainDesigner)
            {
                ArrangeGroup(exec, (Rect masterRect, Rect groupRect, DesignerControl[] groupControls) =>
                {
                    // The absolute bottom-edge distance is added to each member's top, so the
                    // group always moves downward.
                    var diff = Math.Abs(groupRect.Bottom - masterRect.Bottom);

                    if (diff > 0)
                    {
                        foreach (var c in groupControls)
                        {
                            c.UpdateBounds(new Point(c.Margin.Left, c.Margin.Top + diff), new Size(c.ActualWidth, c.ActualHeight));
                        }
                    }
                });
            }
            else
            {
                Arrange(exec);
            }
        }

        public void MakeHSpaceEqual()
        {
            // With two or fewer selected items there are no inner gaps to even out, and nothing
            // happens.
            if (SelectedItems.Count > 2)
            {
                if (this.IsMainDesigner)
                {
                    ArrangeGroup3Plus((masterRect, selectedControls, selectedItems) =>
                    {
                        // Orders the items by their left edge. A SortedList rejects keys its
                        // comparer reports as equal, so items that share a left edge depend on
                        // DuplicateDoubleComparer.
                        var sortedList = new SortedList<double, Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>>(new DuplicateDoubleComparer());
                        foreach (var item in selectedItems)
                        {
                            sortedList.Add(item.Item1.Left, item);
                        }
                        // Reassigning the lambda parameter makes the following code see the items
                        // in left-to-right order.
                        selectedItems = sortedList.Values;
                        
                        var selectedControlsWidth = selectedItems.Sum(i => i.Item1.Width);

                        // When the reference rectangle is wider than the items laid end to end,
                        // the leftover width is shared out as equal gaps.
                        if (masterRect.Width > selectedControlsWidth)
                        {
                            //calculate distance
                            var freeSpace = masterRect.Width - selectedControlsWidth;
                            // For example, a reference 500 wide with three items 100 wide gives
                            // 200 of free space and a gap of 100, so the left edges land at L,
                            // L+200 and L+400.
                            var distance = freeSpace / (selectedItems.Count - 1);

                            // The running position starts at the leftmost item's left edge, so the
                            // first item stays in place.
                            var right = selectedItems[0].Item1.Left;
                            // This callback is called once per item in sorted order. Each call
                            // moves that item's controls as one block onto the running position,
                            // then advances the position by the item's width plus the gap.
                            Arrange(selectedItems, (Rect rect, DesignerControl[] controls) =>
                            {
                                var diff = right - rect.Left;
                                if (diff != 0)
                                {
                                    foreach (var c in controls)
                                    {
                                        c.UpdateBounds(new Point(c.Margin.Left + diff, c.Margin.Top), new Size(c.ActualWidth, c.ActualHeight));
                                    }
                                }

                                right += rect.Width + distance;
                            });
                        }
                        else
                        {
                            // When the items do not fit, they are packed edge to edge with no gap,
                            // starting from the leftmost.
                            var right = selectedItems[0].Item1.Left;
                            Arrange(selectedItems, (Rect rect, DesignerControl[] controls) =>
                            {
                                // An item that would cross the right surface edge is pulled back
                                // flush with that edge; the running position continues from there.
                                if (right + rect.Width > this.Surface.ActualWidth)
                                {
                                    right = this.Surface.ActualWidth - rect.Width;
                                }

                                var diff = right - rect.Left;
                                if (diff != 0)
                                {
                                    foreach (var c in controls)
                                    {
                                        c.UpdateBounds(new Point(c.Margin.Left + diff, c.Margin.Top), new Size(c.ActualWidth, c.ActualHeight));
                                    }
                                }

                                right += rect.Width;
                            });
                        }
                    });
                }
                else
                {
                    // Without groups, each selected control is handled on its own.
                    var selectedControls = SelectedItems.Cast<DesignerControl>().ToArray();

                    var orderedControls = new List<DesignerControl>();
                    foreach (var control in selectedControls)
                    {
                        if (orderedControls.Count == 0)
                        {
                            orderedControls.Add(control);
                        }
                        else
                        {
                            // Insertion sort by left edge: each control goes before the first one
                            // that lies further right. Equal left edges keep their selection
                            // order.
                            var b = orderedControls.FirstOrDefault(c => control.Margin.Left < c.Margin.Left);
                            if (b == null)
                            {
                                orderedControls.Add(control);
                            }
                            else
                            {
                                orderedControls.Insert(orderedControls.IndexOf(b), control);
                            }
                        }
                    }
                    var lastControl = orderedControls[orderedControls.Count - 1];
                    // The span runs from the first control's left edge to the right edge of the
                    // control that starts furthest right.
                    var width1 = (lastControl.Margin.Left + lastControl.ActualWidth) - orderedControls[0].Margin.Left;
                    double width2 = 0;
                    orderedControls.ForEach(c => width2 += c.ActualWidth);

                    // The gap is the unused span divided over count - 1 gaps. When the controls
                    // already overlap, the gap is 0 and they are packed side by side. Example:
                    // left edges 0, 150 and 400 with widths of 100 give a span of 500, a total
                    // width of 300 and a gap of 100, so x becomes 0, 200 and 400.
                    var distance = width1 > width2 ? (width1 - width2) / (orderedControls.Count - 1) : 0;
                    // Starting one gap before the first control makes the first computed x equal
                    // its current left edge.
                    var right = orderedControls[0].Margin.Left - distance;

                    Arrange(orderedControls, false, (_, control) =>
                    {
                        double x = right + distance;
                        // A control that would overflow the right surface edge is placed flush
                        // with it, and later controls continue from that position.
                        if (x + control.ActualWidth > this.Surface.ActualWidth)
                            x = this.Surface.ActualWidth - control.ActualWidth;

                        // The running position becomes this control's right edge, so the next one
                        // starts one gap after it.
                        right = x + control.ActualWidth;
                        control.UpdateBounds(new Point(x, control.Margin.Top), new Size(control.ActualWidth, control.ActualHeight));
                    });
                }
            }
        }

        public void MakeVSpaceEqual()
        {
            // Vertical counterpart of MakeHSpaceEqual: it needs three or more selected items.
            if (SelectedItems.Count > 2)
            {
                if (this.IsMainDesigner)
                {
                    ArrangeGroup3Plus((masterRect, selectedControls, selectedItems) =>
                    {
                        // Orders the items by their top edge, with the same reliance on
                        // DuplicateDoubleComparer for equal keys.
                        var sortedList = new SortedList<double, Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>>(new DuplicateDoubleComparer());
                        foreach (var item in selectedItems)
                        {
                            sortedList.Add(item.Item1.Top, item);
                        }
                        selectedItems = sortedList.Values;

                        // Despite its name, selectedControlsWidth holds the sum of the item
                        // heights.
                        var selectedControlsWidth = selectedItems.Sum(i => i.Item1.Height);

                        if (masterRect.Height > selectedControlsWidth)
                        {
                            //calculate distance
                            var freeSpace = masterRect.Height - selectedControlsWidth;
                            // For example, a reference 500 high with three items 100 high gives a
                            // gap of 100, so the tops land at T, T+200 and T+400.
                            var distance = freeSpace / (selectedItems.Count - 1);

                            var bottom = selectedItems[0].Item1.Top;
                            Arrange(selectedItems, (Rect rect, DesignerControl[] controls) =>
                            {
                                var diff = bottom - rect.Top;
                                if (diff != 0)
                                {
                                    foreach (var c in controls)
                                    {
                                        c.UpdateBounds(new Point(c.Margin.Left, c.Margin.Top + diff), new Size(c.ActualWidth, c.ActualHeight));
                                    }
                                }

                                bottom += rect.Height + distance;
                            });
                        }
                        else
                        {
                            // When the items do not fit vertically, they are stacked edge to edge
                            // from the topmost.
                            var bottom = selectedItems[0].Item1.Top;
                            Arrange(selectedItems, (Rect rect, DesignerControl[] controls) =>
                            {
                                // An item that would cross the bottom of the surface is pulled
                                // back flush with it.
                                if (bottom + rect.Height > this.Surface.ActualHeight)
                                {
                                    bottom = this.Surface.ActualHeight - rect.Height;
                                }

                                var diff = bottom - rect.Top;
                                if (diff != 0)
                                {
                                    foreach (var c in controls)
                                    {
                                        c.UpdateBounds(new Point(c.Margin.Left, c.Margin.Top + diff), new Size(c.ActualWidth, c.ActualHeight));
                                    }
                                }

                                bottom += rect.Height;
                            });
                        }
                    });
                }
                else
                {
                    var selectedControls = SelectedItems.Cast<DesignerControl>().ToArray();

                    var orderedControls = new List<DesignerControl>();
                    foreach (var control in selectedControls)
                    {
                        if (orderedControls.Count == 0)
                        {
                            orderedControls.Add(control);
                        }
                        else
                        {
                            // Insertion sort by top edge, keeping selection order for equal tops.
                            var b = orderedControls.FirstOrDefault(c => control.Margin.Top < c.Margin.Top);
                            if (b == null)
                            {
                                orderedControls.Add(control);
                            }
                            else
                            {
                                orderedControls.Insert(orderedControls.IndexOf(b), control);
                            }
                        }
                    }
                    var lastControl = orderedControls[orderedControls.Count - 1];
                    // The span runs from the first control's top to the bottom of the control that
                    // starts lowest.
                    var height1 = (lastControl.Margin.Top + lastControl.ActualHeight) - orderedControls[0].Margin.Top;
                    double height2 = 0;
                    orderedControls.ForEach(c => height2 += c.ActualHeight);

                    // The equal vertical gap, or 0 when the controls already overlap vertically.
                    var distance = height1 > height2 ? (height1 - height2) / (orderedControls.Count - 1) : 0;
                    // Starting one gap above the first control keeps the topmost control where it
                    // is.
                    var bottom = orderedControls[0].Margin.Top - distance;

                    Arrange(orderedControls, false, (_, control) =>
                    {
                        var y = bottom + distance;
                        // A control that would pass the surface bottom is placed flush with it.
                        if (y + control.ActualHeight > this.Surface.ActualHeight)
                            y = this.Surface.ActualHeight - control.ActualHeight;

                        bottom = y + control.ActualHeight;
                        control.UpdateBounds(new Point(control.Margin.Left, y), new Size(control.ActualWidth, control.ActualHeight));
                    });
                }
            }
        }
    }
}

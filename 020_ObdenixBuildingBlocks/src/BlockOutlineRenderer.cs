/*
 * Draws a block as a WPF element. The outline is built as path data with PathDataBuilder,
 * converted to frozen StreamGeometry by one shared GeometryConverter, and filled with the block's
 * colour. OnRender drives the whole process. It builds the outline, the output connector marker
 * and the inline input holes, stores them in OutlineGeometryInfo for GetOutlineGeometryInfo, and
 * then layers striped disable or error overlays, debug drawing switched by Constants flags, and
 * the non-candidate indicator with its balloon tooltip. The outline helpers share one builder and
 * must run in a fixed order, because each continues from the pen position the previous one left.
 */
#nullable enable

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Satisfies IGeometryInfo by handing out the geometries computed during the latest render, so
    /// every property stays null until the first OnRender.
    /// </summary>
    public class BlockOutlineRenderer : FrameworkElement, IGeometryInfo
    {
        /// <summary>
        /// Set from renderInfo.Block in the constructor, so Block and RenderInfo.Block refer to the
        /// same object.
        /// </summary>
        public Block Block { get; }
        public BlockRenderContext RenderInfo { get; }

        /// <summary>
        /// A single converter is reused for every path string; it parses path mini-language text
        /// into StreamGeometry.
        /// </summary>
        protected GeometryConverter GeometryConverter = new GeometryConverter();
        /// <summary>
        /// Overwritten on every OnRender; the same instance is returned by GetOutlineGeometryInfo,
        /// so holders of it see the latest values.
        /// </summary>
        protected OutlineGeometryInfo OutlineGeometryInfo = new OutlineGeometryInfo();

        public BlockOutlineRenderer(BlockRenderContext renderInfo)
        {
            this.Block = renderInfo.Block;
            this.RenderInfo = renderInfo;
        }

        /// <summary>
        /// Returns the live holder, not a copy.
        /// </summary>
        public OutlineGeometryInfo GetOutlineGeometryInfo()
        {
            return OutlineGeometryInfo;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Constants.ShowBackground)
            {
                this.DrawBackground(drawingContext);
            }

            // The outline is frozen before it is stored and combined, so the shared geometry can
            // no longer change after this render.
            var outline = this.DrawOutline();
            outline.Freeze();
            this.OutlineGeometryInfo.BlockOutline = outline;

            var outputConnectorMarkerOutline = this.DrawOutlineOutputConnector();
            if (outputConnectorMarkerOutline != null)
            {
                outputConnectorMarkerOutline.Freeze();
                this.OutlineGeometryInfo.OutputConnectorMarkerOutline = outputConnectorMarkerOutline;
            }
            else
            {
                // Clears any marker left from an earlier render when the block now has neither an
                // output nor a previous statement.
                this.OutlineGeometryInfo.OutputConnectorMarkerOutline = null;
            }

            var disabled = this.Block.IsDisabled();
            // Colour priority: the insertion marker brush wins, then the disabled colour, then the
            // block's own colour.
            var colour = disabled ? Constants.BlockDisableColor : this.Block.Colour;
            var brush = this.Block.GetIsInsertionMarker() ? Constants.BrushInsertionMarker : new SolidColorBrush(colour);
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            var inlineInputs = this.DrawInlineInputs();
            Geometry? combinedGeometry = null;
            if (inlineInputs != null)
            {
                inlineInputs.Freeze();

                // Exclude subtracts the inline input shapes from the outline, so the fill leaves
                // holes where inline inputs sit.
                combinedGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, outline, inlineInputs);
                combinedGeometry.Freeze();
                this.OutlineGeometryInfo.BlockOutlineWithInternals = combinedGeometry;

                drawingContext.DrawGeometry(brush, null, combinedGeometry);
            }
            else
            {
                drawingContext.DrawGeometry(brush, null, outline);
                // With no inline inputs, the outline "with internals" is simply the outline
                // itself.
                this.OutlineGeometryInfo.BlockOutlineWithInternals = this.OutlineGeometryInfo.BlockOutline;
            }

            // Stripes are clipped to the same shape that was filled, so inline input holes stay
            // unstriped. Disabled takes precedence over invalid, and insertion markers never get
            // error stripes.
            if (disabled)
            {
                this.DrawStripedDisableBackground(drawingContext, combinedGeometry ?? outline);
            }
            else if (!this.Block.IsValid && !this.Block.IsInsertionMarker)
            {
                this.DrawStripedErrorBackground(drawingContext, combinedGeometry ?? outline);
            }

            if (Constants.ShowInfo)
            {
                this.DrawInfo(drawingContext);
            }

            if (Constants.ShowRowLines)
            {
                this.DrawRowOutline(drawingContext);
            }

            if (Constants.ShowElementLines)
            {
                this.DrawElementOutline(drawingContext);
            }

            if (Constants.ShowConnectionPoints)
            {
                this.DrawConnectionPoints(drawingContext);
            }

            // When no connection ID is set, the tooltip is closed on every render so it does not
            // linger.
            if (!string.IsNullOrWhiteSpace(Block.HighlightedNonCandidateConnectionID))
            {
                this.DrawConnectionNonCandidate(drawingContext, Block.HighlightedNonCandidateConnectionID!);
            }
            else
            {
                this.HideNonCandidateToolTip();
            }

            if (this.Block.IsHighlighted)
            {
                drawingContext.DrawGeometry(null, Constants.PenOutlineSelected, outputConnectorMarkerOutline);
            }
        }

        protected virtual void DrawBackground(DrawingContext drawingContext)
        {
            // fill background so we get hit testing on the full area
            drawingContext.DrawRectangle(Brushes.AliceBlue, null, new Rect(this.RenderSize));
        }

        protected virtual void DrawStripedErrorBackground(DrawingContext drawingContext, Geometry clipGeometry)
        {
            this.DrawStripedBackground(drawingContext, clipGeometry, Constants.BlockErrorStripeColor,
                Constants.BlockErrorStripedBackgroundWidth, Constants.BlockErrorStripedBackgroundTickness);
        }

        protected virtual void DrawStripedDisableBackground(DrawingContext drawingContext, Geometry clipGeometry)
        {
            this.DrawStripedBackground(drawingContext, clipGeometry, Constants.BlockDisableStripeColor,
                Constants.BlockDisableStripedBackgroundWidth, Constants.BlockDisableStripedBackgroundTickness);
        }

        /// <summary>
        /// Tiles a square of side max(10, width) holding both diagonals, which forms a crosshatch
        /// across the block. The pen is at least 1 thick, and the brush fills the RenderInfo size
        /// clipped to the given geometry.
        /// </summary>
        protected virtual void DrawStripedBackground(DrawingContext drawingContext, Geometry? clipGeometry,
            Color tertiaryColour, double tertiaryWidth, double tertiaryThickness)
        {
            var stripeBrush = new SolidColorBrush(tertiaryColour);
            if (stripeBrush.CanFreeze)
            {
                stripeBrush.Freeze();
            }

            var stripePen = new Pen(stripeBrush, Math.Max(1, tertiaryThickness));
            if (stripePen.CanFreeze)
            {
                stripePen.Freeze();
            }

            // For example, a width of 4 gives a 10x10 tile, while a width of 16 keeps 16x16.
            var stripeOffset = Math.Max(10, tertiaryWidth);

            // Viewbox and viewport are the same absolute size, so the drawing maps 1:1 and stripe
            // spacing stays fixed whatever the block size.
            var stripedTeritaryBrush = new DrawingBrush();
            stripedTeritaryBrush.TileMode = TileMode.Tile;
            stripedTeritaryBrush.Viewbox = new Rect(0, 0, stripeOffset, stripeOffset);
            stripedTeritaryBrush.ViewboxUnits = BrushMappingMode.Absolute;
            stripedTeritaryBrush.Viewport = new Rect(0, 0, stripeOffset, stripeOffset);
            stripedTeritaryBrush.ViewportUnits = BrushMappingMode.Absolute;

            var gd = new GeometryDrawing();
            gd.Pen = stripePen;
            gd.Brush = stripeBrush;
            var gg = new GeometryGroup();
            gg.Children.Add(new LineGeometry(new Point(0, 0), new Point(stripeOffset, stripeOffset)));
            gg.Children.Add(new LineGeometry(new Point(stripeOffset, 0), new Point(0, stripeOffset)));
            gd.Geometry = gg;

            stripedTeritaryBrush.Drawing = gd;

            if (stripedTeritaryBrush.CanFreeze)
            {
                stripedTeritaryBrush.Freeze();
            }

            // PushClip must be balanced by the Pop below, or every later drawing call in this
            // context would stay clipped.
            drawingContext.PushClip(clipGeometry);
            drawingContext.DrawRectangle(stripedTeritaryBrush, null,
                new Rect(0, 0, this.RenderInfo.Width, this.RenderInfo.Height));
            drawingContext.Pop();
        }

        /// <summary>
        /// Debug text shows the RenderInfo size, plus the workspace position only for blocks
        /// without a parent. It is shifted 8 to the right on output blocks to clear the left tab;
        /// for example, it reads "120x40 (10,20)".
        /// </summary>
        protected virtual void DrawInfo(DrawingContext drawingContext)
        {
            var offsetX = Block.HasOutput ? 8d : 0d;
            var infoText = $"{RenderInfo.Width}x{RenderInfo.Height}";
            if (Block.ParentBlock == null)
            {
                infoText += $" ({Block.X},{Block.Y})";
            }

            // PixelsPerDip comes from the element's current DPI so the text renders at the right
            // size on scaled displays.
            var text = new FormattedText(infoText, System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, new Typeface("Sans Serif"), 8d,
                new SolidColorBrush(Block.GetSecondaryColour()), VisualTreeHelper.GetDpi(this).PixelsPerDip);
            drawingContext.DrawText(text, new Point(offsetX, 0));
        }

        protected virtual void DrawRowOutline(DrawingContext drawingContext)
        {
            foreach (var row in RenderInfo.Rows)
            {
                drawingContext.DrawRectangle(null, new Pen(Brushes.Black, 1), new Rect(row.X, row.Y, row.Width, row.Height));
            }
        }

        protected virtual void DrawElementOutline(DrawingContext drawingContext)
        {
            foreach (var row in RenderInfo.Rows)
            {
                foreach (var element in row.Elements)
                {
                    drawingContext.DrawRectangle(null, new Pen(Brushes.Honeydew, 1), new Rect(element.X, element.Y, element.Width, element.Height));
                }
            }
        }

        /// <summary>
        /// Debug markers for each connection: output and previous-statement connections always get
        /// a filled point, plus a ring when connected. Input, next-statement and statement-input
        /// connections get only a ring, and only while free. Connections with a negative offset are
        /// skipped.
        /// </summary>
        protected virtual void DrawConnectionPoints(DrawingContext drawingContext)
        {
            var connections = Block.GetConnections();
            foreach (var connection in connections)
            {
                if ((connection.OffsetX < 0) || (connection.OffsetY < 0))
                {
                    continue;
                }

                if (connection.IsOutputValue())
                {
                    // always draw point for output connections
                    drawingContext.DrawEllipse(Constants.DebugConnectionBrushValue, null, new Point(connection.OffsetX, connection.OffsetY), Constants.DebugConnectionPointRadius, Constants.DebugConnectionPointRadius);
                    if (connection.IsConnected())
                    {
                        //circle
                        drawingContext.DrawEllipse(null, new Pen(Constants.DebugConnectionBrushValue, 1), new Point(connection.OffsetX, connection.OffsetY), Constants.DebugConnectionCircleRadius, Constants.DebugConnectionCircleRadius);
                    }
                }
                else if (connection.IsInputValue())
                {
                    // draw circle, only for free connections
                    if (!connection.IsConnected())
                    {
                        drawingContext.DrawEllipse(null, new Pen(Constants.DebugConnectionBrushValue, 1), new Point(connection.OffsetX, connection.OffsetY), Constants.DebugConnectionCircleRadius, Constants.DebugConnectionCircleRadius);
                    }
                }
                else if (connection.IsPreviousStatement())
                {
                    // always draw point for previous statement connections
                    drawingContext.DrawEllipse(Constants.DebugConnectionBrushStatement, null, new Point(connection.OffsetX, connection.OffsetY), Constants.DebugConnectionPointRadius, Constants.DebugConnectionPointRadius);
                    if (connection.IsConnected())
                    {
                        //circle
                        drawingContext.DrawEllipse(null, new Pen(Constants.DebugConnectionBrushStatement, 1), new Point(connection.OffsetX, connection.OffsetY), Constants.DebugConnectionCircleRadius, Constants.DebugConnectionCircleRadius);
                    }
                }
                else if (connection.IsNextStatement() || connection.IsStatementInput())
                {
                    // draw circle, only for free connections
                    if (!connection.IsConnected())
                    {
                        drawingContext.DrawEllipse(null, new Pen(Constants.DebugConnectionBrushStatement, 1), new Point(connection.OffsetX, connection.OffsetY), Constants.DebugConnectionCircleRadius, Constants.DebugConnectionCircleRadius);
                    }
                }
            }
        }

        /// <summary>
        /// Handles only the first value input whose ID matches, because of the break. When
        /// ShowIndicatorForNonCandidate is off, nothing is drawn and the tooltip is left as it is.
        /// </summary>
        protected virtual void DrawConnectionNonCandidate(DrawingContext drawingContext, string connectionID)
        {
            if (Constants.ShowIndicatorForNonCandidate)
            {
                var connections = Block.GetConnections();
                foreach (var connection in connections)
                {
                    if (connection.IsInputValue() && (connection.ID == connectionID))
                    {
                        // The cross is centred 14 units left of the connection with arms of 3; a
                        // connection at (100,20) gives lines (83,23)-(89,17) and (83,17)-(89,23).
                        var off = new Point(connection.OffsetX - 14, connection.OffsetY);

                        drawingContext.DrawLine(Constants.PenNonCandidate2,
                            new Point(off.X - 3, off.Y + 3), new Point(off.X + 3, off.Y - 3));

                        drawingContext.DrawLine(Constants.PenNonCandidate2,
                            new Point(off.X - 3, off.Y - 3), new Point(off.X + 3, off.Y + 3));

                        if (!connection.IsConnected())
                        {
                            // For a free input, the tab outline starts 1 left of and 4 above the
                            // connection point, goes down 4, draws the downward tab, and then
                            // continues down 5 more.
                            var tabPoint = new Point(connection.OffsetX - 1, connection.OffsetY - 4);
                            var tabPath = new PathDataBuilder()
                                .MoveTo(tabPoint.X, tabPoint.Y)
                                .VerticalLineToR(4)
                                .Append(Constants.PuzzleTab.PathDown)
                                .VerticalLineToR(5)
                                .ToSvgString();
                            var tab = (StreamGeometry)GeometryConverter.ConvertFromString(tabPath)!;
                            drawingContext.DrawGeometry(null, Constants.PenNonCandidate2, tab);
                        }

                        ShowNonCandidateToolTip(connection);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an open path tracing only the connector edge: the left tab for output blocks,
        /// otherwise the top notch for previous-statement blocks. Output wins when both exist, and
        /// null is returned when neither exists.
        /// </summary>
        protected virtual Geometry? DrawOutlineOutputConnector()
        {
            var data = new PathDataBuilder();
            if (Block.HasOutput)
            {
                // y is the bottom of the marker, because the path is drawn upward from it: up by
                // the bottom margin, through the tab, then up by the top margin.
                var y = RenderInfo.Rows.TopRow.Height + Constants.TabOffsetFromTop + Constants.TabHeight + Constants.TabOffsetFromBottomForMarker;
                data
                    .MoveTo(RenderInfo.OffsetX + 1, y)
                    .VerticalLineToR(-Constants.TabOffsetFromBottomForMarker)
                    .Append(Constants.PuzzleTab.PathUp)
                    .VerticalLineToR(-Constants.TabOffsetFromTopForMarker);
            }
            else if (Block.HasPreviousStatement)
            {
                // Starts NotchPaddingLeft before the notch and ends NotchPaddingRight after it, so
                // the marker includes a short straight edge on both sides.
                data
                    .MoveTo(Constants.NotchOffsetLeft - Constants.NotchPaddingLeft, 0)
                    .HorizontalLineToR(Constants.NotchPaddingLeft)
                    .Append(Constants.Notch.PathLeft)
                    .HorizontalLineToR(Constants.NotchPaddingRight);
            }
            if (data.IsEmpty)
            {
                return null;
            }

            var svg = data.ToSvgString();
            var geo = (StreamGeometry)GeometryConverter.ConvertFromString(svg)!;
            return geo;
        }

        /// <summary>
        /// Traces clockwise. DrawTop ends at the right edge at topRow.Height, each input row
        /// extends the right side downward, DrawBottom runs right to left, and DrawLeft climbs and
        /// closes. y tracks the right edge's current depth so gaps between rows get filled.
        /// </summary>
        protected virtual Geometry DrawOutline()
        {
            var topRow = RenderInfo.Rows.TopRow;
            var y = topRow.Height;

            var data = new PathDataBuilder();
            this.DrawTop(data, topRow);
            foreach (var inputRow in RenderInfo.InputRows)
            {
                this.DrawRightRowSpacing(data, inputRow, ref y);
                if (inputRow.HasJaggedEdge)
                {
                    this.DrawJaggedEdge(data, inputRow);
                }
                else if (inputRow.HasExternalInput)
                {
                    this.DrawExternalInput(data, inputRow);
                }
                else if (inputRow.HasStatementInput)
                {
                    this.DrawStatementInput(data, inputRow);
                }
                else
                {
                    this.DrawRightRowSide(data, inputRow);
                }
            }
            this.DrawBottom(data, RenderInfo.Rows.BottomRow);
            this.DrawLeft(data);

            var outlineSvg = data.ToSvgString();
            var outline = (StreamGeometry)GeometryConverter.ConvertFromString(outlineSvg)!;
            return outline;
        }

        protected virtual void DrawTop(PathDataBuilder pb, TopRow row)
        {
            var block = RenderInfo.Block;
            var isBlockAfterPrevoiousBlock = false;
            var previousBlock = block.GetPreviousBlock();
            if (previousBlock != null && (block.HasPreviousStatement) && (previousBlock.GetNextBlock() == block))
            {
                isBlockAfterPrevoiousBlock = true;
            }

            // The top-left corner is square when the block has an output or is the next block of
            // its previous block; otherwise it is rounded.
            bool hasLeftCorner = (block.HasOutput) || (block.HasPreviousStatement && isBlockAfterPrevoiousBlock);
            double rowCornerStep = 0;

            // rowCornerStep is still 0 here, so the path starts exactly at OffsetX.
            if (hasLeftCorner)
            {
                // draw top left corner as right angles
                pb.MoveTo(RenderInfo.OffsetX + rowCornerStep, row.Height)
                    .VerticalLineToR(-row.Height);
            }
            else
            {
                // draw top left corner as a corner
                rowCornerStep = Constants.CornerRadius;
                // In this branch the path is begun by the PathTopLeft string instead of a MoveTo.
                pb.Append(Constants.OutsideCorners.PathTopLeft);
            }

            if (block.HasPreviousStatement)
            {
                // The notch lands NotchOffsetLeft from the left edge. For example, width 100,
                // offset 15, corner 8 and notch 15 give dist1 7 and dist2 70, and 8+7+15+70 = 100.
                var dist1 = (Constants.NotchOffsetLeft - rowCornerStep);
                var dist2 = (row.Width - dist1 - Constants.Notch.Width - rowCornerStep);
                pb
                    .HorizontalLineToR(dist1)
                    .Append(Constants.Notch.PathLeft)
                    .HorizontalLineToR(dist2);
            }
            else
            {
                pb.HorizontalLineToR(row.Width - rowCornerStep);
            }

            pb.VerticalLineToR(row.Height);
        }

        /// <summary>
        /// If the row starts below the current depth, this draws down to row.Y first. It then
        /// advances y by the row height that the row's side method draws; for example, y 30, row.Y
        /// 34 and height 20 give a 4-unit line and y 54.
        /// </summary>
        protected virtual void DrawRightRowSpacing(PathDataBuilder pb, InputRow row, ref double y)
        {
            if (y < row.Y)
            {
                pb.VerticalLineToR(row.Y - y);
                y = row.Y;
            }
            y += row.Height;
        }

        protected virtual void DrawRightRowSide(PathDataBuilder pb, InputRow row)
        {
            pb.VerticalLineToR(row.Height);
        }

        /// <summary>
        /// After the teeth, the edge continues down the remaining row.Height minus
        /// JaggedTeeth.Height.
        /// </summary>
        protected virtual void DrawJaggedEdge(PathDataBuilder pb, InputRow row)
        {
            var offset = row.Height - Constants.JaggedTeeth.Height;
            pb
                .Append(Constants.JaggedTeeth.Path)
                .VerticalLineToR(offset);
        }

        /// <summary>
        /// The three vertical parts, TabOffsetFromTop, the tab's height and offset, add up to
        /// row.Height.
        /// </summary>
        protected virtual void DrawExternalInput(PathDataBuilder pb, InputRow row)
        {
            var offset = row.Height - Constants.PuzzleTab.Height - Constants.TabOffsetFromTop;
            pb
                .VerticalLineToR(Constants.TabOffsetFromTop)
                .Append(Constants.PuzzleTab.PathDown)
                .VerticalLineToR(offset);
        }

        /// <summary>
        /// Cuts a C-shaped mouth into the right side. The path runs leftward past the notch to the
        /// inner corner, down the inner edge, and back right by width minus corner. The inner edge
        /// is 2.5 shorter and that 2.5 is drawn after returning, so the total descent still covers
        /// the row. It throws if the row has no input element.
        /// </summary>
        protected virtual void DrawStatementInput(PathDataBuilder pb, InputRow row)
        {
            var inputElement = row.GetLastInputElement();
            var connection = inputElement!.Control.Connection;
            var width = inputElement.Width;
            var height = row.Height;

            var cornerOffsetBottomRight = Constants.CornerRadius;
            // dist1 and dist2 plus the notch and one corner radius equal the element width, so the
            // leftward and rightward runs cancel out horizontally.
            var dist1 = (Constants.StatementInputNotchOffset + Constants.ConnectionSpacing - cornerOffsetBottomRight);
            var dist2 = (width - dist1 - Constants.Notch.Width - cornerOffsetBottomRight);
            pb
                .HorizontalLineToR(-dist2)
                .Append(Constants.Notch.PathRight)
                .HorizontalLineToR(-dist1)
                .Append(Constants.InsideCorners.PathTop)
                .VerticalLineToR((height - (2 * cornerOffsetBottomRight)) - 2.5)
                .Append(Constants.InsideCorners.PathBottom)
                .HorizontalLineToR(width - cornerOffsetBottomRight);
            pb
                .VerticalLineToR(2.5);
        }

        protected virtual void DrawBottom(PathDataBuilder pb, BottomRow row)
        {
            var block = RenderInfo.Block;

            // The bottom-left corner is square for output blocks and for blocks whose next
            // connection is connected; otherwise cornerOffsetBottom reserves the radius for a
            // rounded corner.
            bool hasRightCorner = block.HasOutput || (block.HasNextStatement && block.NextStatementConnection.IsConnected());
            var cornerOffsetBottom = hasRightCorner ? 0 : Constants.CornerRadius;

            // The first drop on the right edge: row.OffsetY for next-statement blocks, the full
            // row height for output blocks, and otherwise the height minus BottomRowFreeHeight.
            if (block.HasNextStatement)
            {
                pb.VerticalLineToR(row.OffsetY);
            }
            else if (block.HasOutput)
            {
                pb.VerticalLineToR(row.Height);
            }
            else
            {
                pb.VerticalLineToR(row.Height - Constants.BottomRowFreeHeight);
            }

            // Moving left, the notch is placed NotchOffsetLeft from the left edge, using the same
            // arithmetic as the top edge's notch.
            if (block.HasNextStatement)
            {
                var dist1 = (Constants.NotchOffsetLeft - cornerOffsetBottom);
                pb.HorizontalLineToR(-(row.Width - cornerOffsetBottom - dist1 - Constants.Notch.Width));
                pb.Append(Constants.Notch.PathRight);
                pb.HorizontalLineToR(-dist1);
            }
            else
            {
                pb.HorizontalLineToR(-(row.Width - cornerOffsetBottom));
            }

            if (!block.HasOutput && !hasRightCorner)
            {
                pb.Append(Constants.OutsideCorners.PathBottomLeft);
            }

            // Climbs back up the left side by the same amount, or by the height minus the corner
            // radius when the rounded corner already covered part of it.
            if (block.HasNextStatement)
            {
                pb.VerticalLineToR(-row.OffsetY);
            }
            else if (row.Height > cornerOffsetBottom)
            {
                pb.VerticalLineToR(-(row.Height - cornerOffsetBottom));
            }
            else
            {
                pb.VerticalLineToR(-row.Height);
            }
        }

        /// <summary>
        /// Output blocks get the upward tab so that it sits TabOffsetFromTop below the top row. For
        /// example, height 60, top row 5, offset 5, tab 15 and bottom row 5 give a 30-unit climb
        /// first, and no climb when the result is 0 or less. Close then joins back to the start.
        /// </summary>
        protected virtual void DrawLeft(PathDataBuilder pb)
        {
            if (this.Block.HasOutput)
            {
                double y1 = Constants.TabOffsetFromTop + RenderInfo.Rows.TopRow.Height;
                double y2 = Constants.TabHeight;
                var offset = RenderInfo.Height - y1 - y2 - RenderInfo.Rows.BottomRow.Height;
                if (offset > 0)
                {
                    pb.VerticalLineToR(-offset);
                }
                pb.Append(Constants.PuzzleTab.PathUp);
            }
            pb.Close();
        }

        /// <summary>
        /// Each inline input element becomes a closed rectangle with a tab on its left edge,
        /// collected in one GeometryGroup. The method returns null when no row has inline inputs,
        /// but an empty group when rows qualify yet none of their elements do.
        /// </summary>
        protected virtual Geometry? DrawInlineInputs()
        {
            GeometryGroup? combinedGeometry = null;

            foreach (var row in RenderInfo.InputRows.Where(r => r.HasInlineInput))
            {
                if (combinedGeometry == null)
                {
                    combinedGeometry = new GeometryGroup();
                }

                foreach (var element in row.Elements.Where(e => e.IsInlineInput()))
                {
                    var rect = new Rect(element.X, element.Y, element.Width, element.Height);

                    var pb = new PathDataBuilder();
                    var nudge = 0.5;
                    var round = 0;

                    // Starts TabWidth plus a 0.5 nudge right of the element's left edge; round is
                    // 0, so the top stays at rect.Top.
                    pb.MoveTo(rect.Left + Constants.TabWidth + nudge, rect.Top - round);
                    pb.HorizontalLineToR(rect.Width - Constants.TabWidth);
                    pb.VerticalLineToR(rect.Height);
                    pb.HorizontalLineToR(-(rect.Width - Constants.TabWidth));

                    var y1 = Constants.InlineInputTabOffsetFromTop;
                    var y2 = Constants.TabHeight;
                    // The climb stops below the tab; Close then covers the
                    // InlineInputTabOffsetFromTop left above it.
                    var off = (rect.Height - y1 - y2);
                    if (off > 0)
                    {
                        pb.VerticalLineToR(-off);
                    }
                    pb.Append(Constants.PuzzleTab.PathUp);
                    pb.Close();

                    var svg = pb.ToSvgString();
                    combinedGeometry.Children.Add((StreamGeometry)GeometryConverter.ConvertFromString(svg)!);
                }
            }

            return combinedGeometry;
        }

        /// <summary>
        /// The balloon tooltip is created once and kept in this.ToolTip; later calls only update
        /// its text and placement. It is anchored at the cross (OffsetX − 14, OffsetY) and shifted
        /// left by half of the text width plus 40, divided by the zoom. For example, text 160 wide
        /// at zoom 2 gives an offset of −50.
        /// </summary>
        protected virtual void ShowNonCandidateToolTip(Connection connection)
        {
            if (connection != null)
            {
                if (this.ToolTip == null)
                {
                    var textBlock = new TextBlock();
                    textBlock.FontFamily = new FontFamily("Sans Serif");
                    textBlock.FontSize = 14.6667;
                    textBlock.Padding = new Thickness(10, 6, 10, 6);
                    textBlock.Foreground = Constants.BrushMenuItem;

                    var balloonToolTip = new BalloonToolTip();
                    balloonToolTip.PlacementTarget = this;
                    balloonToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                    balloonToolTip.IsOpen = true;
                    balloonToolTip.Content = textBlock;

                    this.ToolTip = balloonToolTip;
                }

                if (this.ToolTip != null)
                {
                    var toolTip = this.ToolTip as ToolTip;
                    var textBlock = toolTip!.Content as TextBlock;
                    if (textBlock != null)
                    {
                        var text = CreateToolTipText(connection.GetCheck());

                        textBlock.Text = text;

                        var size = TextHelper.CalculateTextSize(textBlock);

                        // Falls back to a scale of 1 when there is no workspace surface.
                        var scale = (this.Block.Workspace.GetWorkspaceSurface()?.ZoomLevel ?? 1);
                        var dx = (((size.Width + 40) / 2) / scale);

                        toolTip.IsOpen = true;
                        toolTip.PlacementRectangle = new Rect(connection.OffsetX - 14, connection.OffsetY, 0, 0);
                        toolTip.VerticalOffset = 0;
                        toolTip.HorizontalOffset = -Math.Ceiling(dx);
                    }
                }
            }
        }

        /// <summary>
        /// Only closes the tooltip and keeps the object for reuse; does nothing if ToolTip is not a
        /// ToolTip.
        /// </summary>
        protected virtual void HideNonCandidateToolTip()
        {
            var toolTip = this.ToolTip as ToolTip;
            if (toolTip != null)
            {
                toolTip.IsOpen = false;
            }
        }

        /// <summary>
        /// A null or empty list means all types are accepted, and one entry gives a single
        /// sentence. Several entries give a heading and one bullet line each, ending in a newline;
        /// ["Number","String"] gives "Accepted types:\n ● Number\n ● String\n".
        /// </summary>
        private static string CreateToolTipText(string[] check)
        {
            if (check == null || check.Length == 0)
            {
                return "All types are accepted.";
            }
            else if (check.Length == 1)
            {
                return "Only type " + check[0] + " is accepted.";
            }
            else
            {
                var text = "Accepted types:\n";
                foreach (var c in check)
                {
                    text += " ● " + c + "\n";
                }

                return text;
            }
        }
    }
}

/*
 * Drives one mouse drag of a block stack across a workspace. The constructor captures the
 * workspace, its surface, the trashcan and the trashcan's bounds. HandleDragStarted detaches the
 * top block from its parent and adds hidden insertion markers. Each HandleDragDelta call limits
 * the move to the viewport, hit-tests inflated outline rectangles against other block outlines and
 * picks the nearest valid connection within the snap radius. That choice shows as a connected
 * marker, a highlighted block to replace, or a highlighted trashcan. HandleDragCompletedAsync then
 * deletes the block or makes the real connection, using the pair that the deltas stored in
 * _localConnection and _closestConnection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Obdenix.Common;
using Obdenix.Controls;


namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// One instance serves one drag, in the order constructor, HandleDragStarted, any number of
    /// HandleDragDelta calls, HandleDragCompletedAsync, then Dispose; CleanupAfterError can undo
    /// highlights and markers when that sequence fails.
    /// </summary>
    public class BlockDragger : IDisposable
    {
        #region fields

        /// <summary>
        /// Set by the first Dispose call; CanExecute reports its negation so callers can skip a
        /// disposed dragger.
        /// </summary>
        private   bool _disposed;
        private   Workspace      _workspace;
        private   WorkspaceSurface _workspaceSurface;
        private   Trashcan _trashcan;
        /// <summary>
        /// Computed once in the constructor in workspace coordinates and not refreshed during the
        /// drag; Rect.Empty when there is no trashcan, which makes HighlightTrashcanIfMouseOver
        /// return early.
        /// </summary>
        private   Rect _trashcanBounds;
        private   Block _topBlock;
        /// <summary>
        /// Marker copy of the dragged top block, added to the workspace as a top block and kept
        /// hidden until a delta connects it to a candidate.
        /// </summary>
        private   Block _topBlockMarker;
        /// <summary>
        /// Marker copy of the last block of the stack; created only when _lastConnectionOnStack is
        /// set.
        /// </summary>
        private   Block _lastBlockMarker;
        /// <summary>
        /// Hit-test rectangle: the top block's outline size placed at its position, inflated by
        /// SnapRadius on every side and shifted by each accepted delta.
        /// </summary>
        private   Rect _topBlockOutlineBounds;
        private   Rect _lastBlockOutlineBounds;
        private   Storyboard _wiggleAnimation;
        /// <summary>
        /// Block highlighted as about to be replaced when UseInsertionMarker refuses a marker;
        /// while it is set, _markerConnection is not used.
        /// </summary>
        private   Block _replacedBlock;
        /// <summary>
        /// The marker's connection that is temporarily connected to the current candidate;
        /// DisconnectInsertionMarker undoes it and clears it.
        /// </summary>
        private   Connection _markerConnection;
        /// <summary>
        /// Connections of the top block tried as local candidates; CreateRelevantConnections drops
        /// the top block's next-statement connection when the stack continues below.
        /// </summary>
        private   ConnectionCollection _topConnections;
        /// <summary>
        /// Last connection of the dragged stack, set only when it differs from the top block's own
        /// next-statement connection.
        /// </summary>
        private   Connection _lastConnectionOnStack;
        /// <summary>
        /// Blocks of the dragged stack, filled lazily on the first hit-test result so the dragged
        /// blocks never become their own targets.
        /// </summary>
        private   BlockCollection _descendantBlocks;
        /// <summary>
        /// Reused buffer of blocks hit by the outline rectangle; cleared before every hit test.
        /// </summary>
        private   BlockCollection _blockHitTestList = new BlockCollection();
        /// <summary>
        /// Together with _closestConnection and _closestConnectionDistance, the pair chosen during
        /// a delta; kept across deltas so an unchanged choice is not rebuilt, and consumed on
        /// completion. The distance is reset to -1 whenever the pair is cleared.
        /// </summary>
        private   Connection _localConnection;
        private   Connection _closestConnection;
        private   double _closestConnectionDistance;
        /// <summary>
        /// Input-value connection that is in range but rejected by the workspace ConnectionChecker;
        /// it carries the non-candidate highlight while stored here.
        /// </summary>
        private   Connection _closesConnectionNonCandidate;

        #endregion

        #region ctor

        /// <summary>
        /// Throws through GetOrThrowIfNull for a null block. When the workspace has no
        /// WorkspaceSurface ancestor, the surface and trashcan stay null and the trashcan bounds
        /// stay empty.
        /// </summary>
        public BlockDragger(Block topBlock)
        {
            _topBlock = topBlock.GetOrThrowIfNull(nameof(topBlock));
            _workspace = _topBlock.Workspace;
            _workspaceSurface = _workspace.GetParentOfTypeOrBaseType<WorkspaceSurface>();
            _trashcan = _workspaceSurface?.Trashcan;
            _trashcanBounds = _trashcan?.GetBoundsRelativeTo(_workspace) ?? Rect.Empty;

            // Keyboard focus is cleared before the drag starts.
            _workspace.ClearKeyboardFocus();
        }

        #endregion

        #region method IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Only the first call does work. The markers were added to the workspace as top blocks in
        /// HandleDragStarted, so they are removed from it before being disposed. Every reference is
        /// nulled afterwards, so a drag handler called after this point would meet null fields;
        /// CanExecute lets callers check first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true; // to detect redundant calls

                if (disposing)
                {
                    // free managed resources
                    _descendantBlocks?.Clear();
                    _descendantBlocks = null;

                    _topConnections?.Clear();
                    _topConnections = null;

                    _lastConnectionOnStack = null;

                    if (_topBlockMarker != null)
                    {
                        _workspace.RemoveTopBlock(_topBlockMarker);
                        _topBlockMarker.Dispose();
                        _topBlockMarker = null;
                    }

                    if (_lastBlockMarker != null)
                    {
                        _workspace.RemoveTopBlock(_lastBlockMarker);
                        _lastBlockMarker.Dispose();
                        _lastBlockMarker = null;
                    }

                    _workspace = null;
                    _topBlock = null;
                    _trashcan = null;

                    // A wiggle started by HandleDragStarted may still be running and is stopped
                    // here.
                    _wiggleAnimation?.Stop();
                    _wiggleAnimation = null;

                    _blockHitTestList.Clear();
                    _blockHitTestList = null;

                    _replacedBlock = null;
                    _markerConnection = null;
                    _localConnection = null;
                    _closestConnection = null;
                }
            }
        }

        public bool CanExecute()
        {
            return !_disposed;
        }

        /// <summary>
        /// The stack's last block bounds are read before the disconnect and move below, and the
        /// hit-test rectangles are built after them so they start from the block's final detached
        /// position.
        /// </summary>
        public virtual void HandleDragStarted(ElementDragStartedEventArgs e)
        {
            _topBlock.Cursor = Constants.CursorHandClosed;
            _topBlock.Select();

            _wiggleAnimation?.Stop();

            // update the locations of the stacks we need to check
            CreateRelevantConnections();

            // Null when CreateRelevantConnections found no separate last connection.
            var lastBlockOnStack = _lastConnectionOnStack?.SourceBlock;
            var lastBlockOnStackBoundsOrg = lastBlockOnStack?.GetBoundsRelativeTo(_workspace) ?? Rect.Empty;

            // disconnect block
            if (_topBlock.ParentBlock != null)
            {
                var parentConnection = _topBlock.GetParentConnection();
                if (parentConnection != null)
                {
                    // Bounds are taken before Disconnect so that the block, now a free top block,
                    // can be put back at the same workspace position with MoveTo.
                    var blockOrgBounds = _topBlock.GetBoundsRelativeTo(_workspace);

                    // disconnect block
                    parentConnection.Disconnect();
                    // Marks the detached block's outline geometry as changed.
                    _topBlock.SetOutlineGeometryChanged(true);

                    // set position of top block (no event fired here)
                    _topBlock.MoveTo(blockOrgBounds.X, blockOrgBounds.Y);

                    // bring top block to front
                    _topBlock.BringToFront();

                    // WIGGLE
                    _wiggleAnimation = _workspace.CreateWiggleAnimation(_topBlock);
                    // The workspace may return no animation, hence the null check.
                    _wiggleAnimation?.Begin();

                    SoundHelper.PlayDisconnectSound();
                }
            }

            // calc geometry
            var outlineInfoTopBlock = _topBlock.GetOutlineGeometryInfo();
            // Only the outline's size is kept, because X and Y are then set to the block's
            // workspace position. Example: a 100 by 40 outline at (50, 60) with a SnapRadius of r
            // becomes the rectangle (50 - r, 60 - r) sized 100 + 2r by 40 + 2r.
            _topBlockOutlineBounds = outlineInfoTopBlock.BlockOutline.Bounds;
            _topBlockOutlineBounds.X = _topBlock.X;
            _topBlockOutlineBounds.Y = _topBlock.Y;

            _topBlockOutlineBounds.Inflate(Constants.SnapRadius, Constants.SnapRadius);

            // set up the insertion markers
            _topBlockMarker       = _topBlock.CreateInsertionMarker();
            // The marker stays hidden until HandleDragDelta connects it and makes it visible.
            _topBlockMarker.Visibility = Visibility.Hidden;

            _workspace.AddTopBlock(_topBlockMarker);

            if (_lastConnectionOnStack != null)
            {
                var outlineInfoLastBlock = lastBlockOnStack.GetOutlineGeometryInfo();
                _lastBlockOutlineBounds = outlineInfoLastBlock.BlockOutline.Bounds;
                // Uses the bounds captured before the disconnect, placing this rectangle around
                // the stack's last block.
                _lastBlockOutlineBounds.X = lastBlockOnStackBoundsOrg.X;
                _lastBlockOutlineBounds.Y = lastBlockOnStackBoundsOrg.Y;

                _lastBlockOutlineBounds.Inflate(Constants.SnapRadius, Constants.SnapRadius);

                _lastBlockMarker       = lastBlockOnStack.CreateInsertionMarker();
                _lastBlockMarker.Visibility    = Visibility.Hidden;

                _workspace.AddTopBlock(_lastBlockMarker);
            }
        }

        /// <summary>
        /// Each delta's change is applied as an increment: it is added to both hit-test rectangles
        /// and then passed to MoveBy. All lookups use positions shifted by that change, and the
        /// block itself moves only at the end.
        /// </summary>
        public virtual void HandleDragDelta(ElementDragDeltaEventArgs e)
        {
            // Without a surface there is no scroll offset, and the clamp below is skipped.
            var offset = _workspaceSurface?.GetOffsetPoint() ?? new Point(0, 0);

            // get the total amount that the block has moved since the drag started
            var verticalChange = e.VerticalChange;
            var horizontalChange = e.HorizontalChange;

            // check that the block is not moved outside the workspace viewport
            // or it will be almost out of the viewport scrollable area
            // works only if it is a child of the workspace surface
            // real drags of dragged blocks are not restricted
            if (_workspaceSurface != null)
            {
                var topBlockBounds = _topBlock.GetOutlineGeometryInfo().BlockOutline.Bounds;
                // With no scroll offset the block's right edge must stay past the cut-off constant
                // plus its full width. When the surface is scrolled, a smaller part must stay
                // visible. Example: width 100 and offset.X 200 give max(min(30, 100), 40) = 40, so
                // minX is the constant plus 240, and at least 40 pixels of the block stay right of
                // the scrolled-in edge.
                var minX = Constants.OffsetXToAvoidSelectionCutOff + (offset.X == 0
                    ? topBlockBounds.Width
                    : Math.Max(Math.Min(30, topBlockBounds.Width), topBlockBounds.Width * 0.4) + offset.X);
                var minY = Constants.OffsetXToAvoidSelectionCutOff + (offset.Y == 0
                    ? topBlockBounds.Height
                    : Math.Max(Math.Min(30, topBlockBounds.Height), topBlockBounds.Height * 0.4) + offset.Y);

                // The whole change on an axis is dropped rather than cut down, so a move that
                // would cross a limit leaves that axis where it is.
                if (_topBlock.X + topBlockBounds.Width + horizontalChange < minX)
                {
                    horizontalChange = 0;
                }

                if (_topBlock.Y + topBlockBounds.Height + verticalChange < minY)
                {
                    verticalChange = 0;
                }

                var surfaceSize = _workspaceSurface.GetViewportSize();
                // The left edge may reach the viewport's right edge less min(30, 40% of the
                // width). Example: a viewport 800 wide, offset 0 and block width 100 give maxX =
                // 800 - 30 = 770.
                var maxX = surfaceSize.Width + offset.X - Math.Min(30, topBlockBounds.Width * 0.4);
                var maxY = surfaceSize.Height + offset.Y - Math.Min(30, topBlockBounds.Height * 0.4);

                if (_topBlock.X + horizontalChange > maxX)
                {
                    horizontalChange = 0;
                }

                if (_topBlock.Y + verticalChange > maxY)
                {
                    verticalChange = 0;
                }
            }

            // With no movement left, the markers, highlights and block position are all left as
            // they are.
            if (verticalChange == 0 && horizontalChange == 0)
            {
                return;
            }

            _topBlockOutlineBounds.X += horizontalChange;
            _topBlockOutlineBounds.Y += verticalChange;

            var rg = new RectangleGeometry(_topBlockOutlineBounds);

            // The buffer is reused, so results from the previous delta are cleared first.
            _blockHitTestList.Clear();

            // Geometry hit test over the workspace; OnHitTestFilter limits testing to block
            // outline renderers, and OnHitTestResultCallback fills _blockHitTestList.
            VisualTreeHelper.HitTest(
                _workspace,
                new HitTestFilterCallback(OnHitTestFilter),
                OnHitTestResultCallback,
                new GeometryHitTestParameters(rg));

            Connection localConnection = null;
            // Stays true unless the last-connection lookup wins, which decides whether the top
            // marker or the last marker is used.
            var closestIsForTopBlock = true;
            var closestDistance = double.MaxValue;
            Connection closestOppositeConnection = null;

            var closestDistanceNonCandiate = double.MaxValue;
            Connection closestOppositeConnectionNonCandidate = null;

            // lookup connection targets for top block
            if (_blockHitTestList.Count > 0)
            {
                // Searches the blocks overlapping the top rectangle; this may also report an
                // in-range input that the checker rejects.
                LookupCandiateForTopConnections(_blockHitTestList, horizontalChange, verticalChange,
                    ref localConnection, ref closestOppositeConnection, ref closestDistance,
                    ref closestOppositeConnectionNonCandidate, ref closestDistanceNonCandiate);
            }

            // The stack's last connection is searched against its own rectangle. Because
            // closestDistance is passed on from the top search, it wins only when it is strictly
            // closer.
            if (_lastConnectionOnStack != null)
            {
                _lastBlockOutlineBounds.X += horizontalChange;
                _lastBlockOutlineBounds.Y += verticalChange;

                var lastBlockRectangleGeometry = new RectangleGeometry(_lastBlockOutlineBounds);

                _blockHitTestList.Clear();

                VisualTreeHelper.HitTest(
                    _workspace,
                    new HitTestFilterCallback(OnHitTestFilter),
                    OnHitTestResultCallback,
                    new GeometryHitTestParameters(lastBlockRectangleGeometry));

                if (_blockHitTestList.Count > 0)
                {
                    LookupCandiateForLastConnection(_blockHitTestList, horizontalChange, verticalChange,
                        ref localConnection, ref closestOppositeConnection, ref closestDistance,
                        ref closestIsForTopBlock);
                }
            }

            // Remove the highlight and insertion marker that may have been setup last time
            // unless we found a new connection that overwrites it

            var newClosestOppositeConnection = closestOppositeConnection;

            // updateMarker goes false when the previous marker or replacement can stay as it is,
            // or when there is nothing to show.
            var updateMarker = true;
            var dontPlaySound = false;

            if (newClosestOppositeConnection != null)
            {
                // A pending replacement is kept only when both the target and the local connection
                // are unchanged; otherwise its highlight and the stored pair are dropped.
                if (_replacedBlock != null)
                {
                    // leave the fading block if we expect to replace it
                    if (newClosestOppositeConnection == _closestConnection &&
                        localConnection == _localConnection)
                    {
                        updateMarker = false;
                    }
                    else
                    {
                        RemoveReplacementFade();
                    }
                }
                else if (_markerConnection != null)
                {
                    // leave markers if we expect to connect it
                    if (newClosestOppositeConnection == _markerConnection.TargetConnection &&
                        localConnection == _localConnection)
                    {
                        updateMarker = false;
                    }
                    else
                    {
                        dontPlaySound = true;
                        DisconnectInsertionMarker();
                    }
                }
            }
            else  // no marker this time, remove old marker and fading block
            {
                // No candidate this time, so any marker or replacement from earlier is removed.
                // DisconnectInsertionMarker returns at once when no marker is connected.
                updateMarker = false;

                if (_replacedBlock != null)
                {
                    RemoveReplacementFade();
                }
                else
                {
                    if (_markerConnection != null)
                    {
                        dontPlaySound = true;
                    }

                    DisconnectInsertionMarker();
                }
            }

            // Add highlighting and markers
            if (updateMarker)
            {
                // don't connect if it is a previous statement connection AND already connected
                if (ConnectionExtensions.IsPreviousStatement(newClosestOppositeConnection) && newClosestOppositeConnection.IsConnected())
                {
                    updateMarker = false;
                }

                if (updateMarker)
                {
                    if (dontPlaySound)
                    {
                        // Runs only when an old marker was disconnected in this same delta, before
                        // the new marker is connected.
                        Application.Current.DoEvents();
                    }

                    var okToUseMarker = true;

                    // prevent orphan blocks (not connected to a row)
                    // from being inserted between a row and the orphan
                    if (closestIsForTopBlock)
                    {
                        // Checked only for the top block; a candidate found for the stack's last
                        // connection always uses the marker.
                        okToUseMarker = UseInsertionMarker(newClosestOppositeConnection, localConnection, _topBlock);
                    }

                    if (okToUseMarker)
                    {
                        var marker = closestIsForTopBlock
                            ? _topBlockMarker
                            : _lastBlockMarker;

                        // The marker's connection that matches the chosen local connection, so the
                        // marker copy takes the place the real block would take.
                        _markerConnection = marker?.GetMatchingConnection(localConnection);

                        // A temporary connection; DisconnectInsertionMarker reverses it when the
                        // candidate changes or the drag ends.
                        _markerConnection?.Connect(newClosestOppositeConnection);

                        // block into row
                        if (_markerConnection.IsConnected())
                        {
                            // superior
                            if (_markerConnection.IsSuperior())
                            {
                                var targetBlock = _markerConnection.TargetBlock;

                                // statement
                                if (ConnectionExtensions.IsNextStatement(_markerConnection))
                                {
                                    // Places the marker above the target: it is shifted left by
                                    // TabWidth if the marker has an output, and up by the
                                    // connection's offset plus ConnectionSpacing.
                                    var x = targetBlock.X - (marker.HasOutput ? Constants.TabWidth : 0);
                                    var y = targetBlock.Y - _markerConnection.OffsetY - Constants.ConnectionSpacing;

                                    marker.MoveTo(x, y);
                                }
                                else if (ConnectionExtensions.IsStatementInput(_markerConnection))
                                {
                                    // Nested statement.
                                    var x = targetBlock.X - _markerConnection.OffsetX + Constants.NotchOffsetLeft;
                                    var y = targetBlock.Y - _markerConnection.OffsetY;

                                    marker.MoveTo(x, y);
                                }
                                else if (ConnectionExtensions.IsInputValue(_markerConnection))
                                {
                                    // Places the marker so that the target lines up with the
                                    // marker's input-value connection, shifted by TabWidth and
                                    // ConnectionSpacing.
                                    var x = targetBlock.X - _markerConnection.OffsetX + Constants.TabWidth - Constants.ConnectionSpacing;
                                    var y = targetBlock.Y - _markerConnection.OffsetY + 4.5;

                                    marker.MoveTo(x, y);
                                }

                                newClosestOppositeConnection.SourceBlock.Highlight();
                            }
                            else  // opposite
                            {
                                marker.Highlight();
                                newClosestOppositeConnection.SourceBlock.SetOutlineDirty();
                            }

                            // The marker becomes visible only after it is connected and placed,
                            // and the pair is stored for HandleDragCompletedAsync.
                            marker.Visibility = Visibility.Visible;
                            _localConnection = localConnection;
                            _closestConnection = newClosestOppositeConnection;
                            _closestConnectionDistance = closestDistance;
                        }
                        else
                        {
                            // The connect did not take, so no pair is stored and the marker is not
                            // shown.
                            updateMarker = false;

                            _markerConnection = null;
                        }

                    }
                    else
                    {
                        // the orphan block belongs to a row
                        // use only block replacement

                        CreateReplacementFade(newClosestOppositeConnection.TargetBlock);
                        _localConnection = localConnection;
                        _closestConnection = newClosestOppositeConnection;
                        _closestConnectionDistance = closestDistance;
                    }
                }
            }
            else
            {
                // The trashcan is considered only when no marker or replacement was set up in this
                // delta.
                HighlightTrashcanIfMouseOver(e.MouseInfo);
            }

            var newClosestOppositeConnectionNonCandidate = closestOppositeConnectionNonCandidate;
            if (newClosestOppositeConnectionNonCandidate != null)
            {
                // A non-candidate with a different ID replaces the stored one and receives the
                // highlight; one with the same ID keeps its existing highlight.
                if ((_closesConnectionNonCandidate != null) &&
                    (_closesConnectionNonCandidate.ID != newClosestOppositeConnectionNonCandidate.ID))
                {
                    _closesConnectionNonCandidate = null;
                }

                if (_closesConnectionNonCandidate == null)
                {
                    CreateReplacementNonCandidateFade(newClosestOppositeConnectionNonCandidate);
                }
            }
            else
            {
                if (_closesConnectionNonCandidate != null)
                {
                    RemoveReplacementNonCandidateFade();
                }
            }

            // Moves the real block last, after every lookup has used the same shifted positions.
            _topBlock.MoveBy(horizontalChange, verticalChange);
        }

        /// <summary>
        /// The cursor is reset in the finally block even when an exception escapes; it is skipped
        /// if the dragger was disposed.
        /// </summary>
        public virtual async Task HandleDragCompletedAsync(ElementDragCompletedEventArgs e)
        {
            try
            {
                _wiggleAnimation?.Stop();

                // fading connection == not possible connection
                if (_closesConnectionNonCandidate != null)
                {
                    RemoveReplacementNonCandidateFade();
                }

                var wasRemoved = false;
                // With no stored pair, the drop can only be a delete, and only when the trashcan
                // is highlighted.
                if ((_localConnection == null) || (_closestConnection == null))
                {
                    if ((_trashcan != null) && _trashcan.IsHighlighted)
                    {
                        _topBlock.Cursor = Constants.CursorHandClosed;
                        wasRemoved = true;
                        // wasRemoved is set first so that the grid snap and the moved event below
                        // are skipped for a deleted block.
                        await _topBlock.Dispatcher.InvokeAsync(() =>
                        {
                            _workspace.RemoveBlockWithEffectAsync(_topBlock, false, true, true);
                        });
                        _trashcan.IsHighlighted = false;
                    }
                }
                else
                {
                    // Block events are disabled for the scope of the using block while the
                    // connection is made.
                    using (Blockx.Events.BeginDisable())
                    {
                        // Copied into locals because RemoveReplacementFade and
                        // DisconnectInsertionMarker clear these fields.
                        var local = _localConnection;
                        var closest = _closestConnection;

                        // Fade opacity on block to be replaced (this block is about to be eaten!)
                        if (_replacedBlock != null)
                        {
                            RemoveReplacementFade();
                        }
                        else
                        {
                            // The temporary marker connection is broken first, so the target
                            // connection is free for the real one.
                            DisconnectInsertionMarker();
                        }

                        // Swap - so everything is perfect when connected to block - gives a swap effect on the block as it pop's in
                        local.Connect(closest);

                        // The ripple is centred on the non-superior side of the new connection, at
                        // its block's X and Y plus the connection offsets.
                        var connection = local.IsSuperior() ? closest : local;
                        var irb = connection.SourceBlock;

                        connection.TargetBlock?.SetOutlineDirty();

                        // Introducing the jiggle effect
                        var anim = _workspace.CreateRippleAnimation(new Point(irb.X + connection.OffsetX, irb.Y + connection.OffsetY));
                        anim.Begin();

                        SoundHelper.PlayConnectSound();

                        _topBlock.SetOutlineDirty();
                        _topBlock.SetOutlineGeometryChanged(true);

                        // The whole root stack is brought to the front, not just the dragged
                        // block.
                        _topBlock.GetRootBlock()?.BringToFront();
                    }
                }

                // snap block to grid if it is still on workspace
                if (!wasRemoved)
                {
                    // Only a block left unconnected is snapped; a connected block is positioned by
                    // its parent.
                    if (_topBlock.ParentBlock == null)
                    {
                        var x = _topBlock.X.SnapToGrid();
                        var y = _topBlock.Y.SnapToGrid();

                        // A snapped value of zero or less becomes the cut-off offset. Example: a
                        // block dropped at x = -3 that snaps to 0 ends at
                        // OffsetXToAvoidSelectionCutOff.
                        if (x <= 0)
                        {
                            x = Constants.OffsetXToAvoidSelectionCutOff;
                        }

                        if (y <= 0)
                        {
                            y = Constants.OffsetYToAvoidSelectionCutOff;
                        }

                        _topBlock.MoveTo(x, y);
                    }
                }

                // raize block moved event if block is not removed
                if (!wasRemoved)
                {
                    Blockx.Events.RaiseBlockMovedEvent(_topBlock);
                }
            }

            finally
            {
                if (_topBlock != null)
                {
                    _topBlock.Cursor = Constants.CursorHandOpen;
                }
            }
        }

        /// <summary>
        /// Removes the replacement highlight or, if there is none, unhighlights the markers'
        /// targets and unplugs both markers, then clears the trashcan highlight. Any exception is
        /// swallowed so that cleanup never raises.
        /// </summary>
        public void CleanupAfterError()
        {
            try
            {
                if (_replacedBlock != null)
                {
                    _replacedBlock.Unhighlight();
                }
                else
                {
                    if (_topBlockMarker != null)
                    {
                        // The block below a marker is unhighlighted before Unplug(true) detaches
                        // the marker.
                        if (_topBlockMarker.NextStatementConnection?.IsConnected() ?? false)
                        {
                            _topBlockMarker.NextStatementConnection.TargetBlock?.Unhighlight();
                        }
                        _topBlockMarker?.Unplug(true);
                    }

                    if (_lastBlockMarker != null)
                    {
                        if (_lastBlockMarker.NextStatementConnection?.IsConnected() ?? false)
                        {
                            _lastBlockMarker.NextStatementConnection.TargetBlock?.Unhighlight();
                        }
                        _lastBlockMarker?.Unplug(true);
                    }
                }

                if (_trashcan != null)
                {
                    _trashcan.IsHighlighted = false;
                }

            }
            catch (Exception)
            {
                // who cares
            }
        }

        #region write operations

        /// <summary>
        /// Only BlockOutlineRenderer visuals are tested. Every other visual is skipped itself, but
        /// its children are still visited, so nested outlines are found.
        /// </summary>
        private HitTestFilterBehavior OnHitTestFilter(DependencyObject o)
        {
            // Test for collision between the dragged block and the outlines of other blocks
            return o is BlockOutlineRenderer
                ? HitTestFilterBehavior.Continue
                : HitTestFilterBehavior.ContinueSkipSelf;
        }

        /// <summary>
        /// Any overlap counts: the rectangle intersecting, containing or lying inside an outline.
        /// Blocks of the dragged stack are excluded, and Continue keeps the walk going so every hit
        /// is collected.
        /// </summary>
        private HitTestResultBehavior OnHitTestResultCallback(HitTestResult result)
        {
            var intersection = ((GeometryHitTestResult)result).IntersectionDetail;

            if (intersection == IntersectionDetail.FullyContains ||
                intersection == IntersectionDetail.Intersects ||
                intersection == IntersectionDetail.FullyInside)
            {
                if (result.VisualHit is BlockOutlineRenderer hitOutlineRenderer)
                {
                    if (_descendantBlocks == null)
                    {
                        // Computed once per drag, on the first hit, then reused by every later
                        // delta.
                        _descendantBlocks = _topBlock.GetDescendantBlocks(false);
                    }

                    var block = hitOutlineRenderer.RenderInfo.Block;
                    if (!(_descendantBlocks?.Contains(block) ?? false))
                    {
                        _blockHitTestList.Add(block);
                    }
                }
            }
            return HitTestResultBehavior.Continue;
        }

        // update the locations of the stacks we need to check
        private void CreateRelevantConnections()
        {
            // Example: dragging A with B and C below it. A's next-statement connection is already
            // taken by B, so it is removed and the free end of the stack is tried through C's last
            // connection instead.
            _topConnections = _topBlock.GetConnections();

            var lastConnectionOnStack = _topBlock.LastConnectionInStack();
            if (lastConnectionOnStack != null && lastConnectionOnStack != _topBlock.NextStatementConnection)
            {
                _lastConnectionOnStack = lastConnectionOnStack;
                _topConnections.Remove(_topBlock.NextStatementConnection);
            }
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Tries every hit block against every top connection and each of its opposite connections.
        /// The distance is measured between the top connection, shifted by the pending change, and
        /// the opposite connection. A pair replaces the current best only when it is within
        /// SnapRadius, strictly closer and valid. The parameter is the same list as the field it
        /// shadows.
        /// </summary>
        private void LookupCandiateForTopConnections(
           BlockCollection _blockHitTestList,
           double horizontalChange,
           double verticalChange,
           ref Connection localConnection,
           ref Connection closestOppositeConnection,
           ref double closestDistance,
           ref Connection closestOppositeConnectionNonCandidate,
           ref double closestDistanceNonCandidate)
        {
            foreach (var loopBlock in _blockHitTestList)
            {
                // Marker blocks are never targets.
                if (loopBlock.GetIsInsertionMarker())
                {
                    continue;
                }

                var loopBlockRelativeToWorkspace = loopBlock.GetBoundsRelativeTo(_workspace);

                foreach (var topConnection in _topConnections)
                {
                    var topBlock = topConnection.SourceBlock;

                    var topBlockRelativeToWorkspace = topBlock.GetBoundsRelativeTo(_workspace);

                    // Don't go any further if the loop block doesn't have any opposite connections
                    var oppositeConnections = loopBlock.GetOppositeConnections(topConnection);
                    if (oppositeConnections.Count <= 0)
                    {
                        continue;
                    }

                    foreach (var oppositeConnection in oppositeConnections)
                    {
                        // It would be better to do this beforehand so that we don't do
                        // the calculations multiple times, but at the moment we're just
                        // calculating the values where we use them.
                        var topConnectionX = topBlockRelativeToWorkspace.X + horizontalChange + topConnection.OffsetX;
                        var topConnectionY = topBlockRelativeToWorkspace.Y + verticalChange + topConnection.OffsetY;

                        var oppositeConnectionX = loopBlockRelativeToWorkspace.X + oppositeConnection.OffsetX;
                        var oppositeConnectionY = loopBlockRelativeToWorkspace.Y + oppositeConnection.OffsetY;

                        // See if the two connections are within range.
                        var distance = Math.Sqrt(
                            Math.Pow(oppositeConnectionX - topConnectionX, 2) +
                            Math.Pow(oppositeConnectionY - topConnectionY, 2));

                        if (distance > Constants.SnapRadius ||
                            distance >= closestDistance)
                        {
                            continue;
                        }

                        var isValid = true;

                        // A previous-statement target counts only when it is free, or when it
                        // holds a marker that has no previous block of its own.
                        if (ConnectionExtensions.IsPreviousStatement(oppositeConnection))
                        {
                            if (oppositeConnection.IsConnected())
                            {
                                var tmpTargetBlock = oppositeConnection.TargetBlock;
                                if (!tmpTargetBlock.GetIsInsertionMarker())
                                {
                                    isValid = false;
                                }
                                else if (tmpTargetBlock.GetPreviousBlock() != null)
                                {
                                    // we are pretty sure that we have the correct detection of the opposite row block
                                    isValid = false;
                                }
                            }
                        }
                        else if (ConnectionExtensions.IsOutputValue(oppositeConnection))
                        {
                            if (oppositeConnection.IsConnected())
                            {
                                var tmpTargetBlock = oppositeConnection.TargetBlock;
                                if (!tmpTargetBlock.GetIsInsertionMarker())
                                {
                                    isValid = false;
                                }
                                else if (tmpTargetBlock.HasOutput &&
                                         tmpTargetBlock.OutputValueConnection.IsConnected())
                                {
                                    isValid = false;
                                }
                            }
                        }
                        else if (ConnectionExtensions.IsInputValue(oppositeConnection))
                        {
                            // An input rejected by the checker is recorded as the non-candidate,
                            // so HandleDragDelta can show it as an impossible target.
                            if (!_workspace.ConnectionChecker.CanConnect(topConnection, oppositeConnection))
                            {
                                isValid = false;
                                closestOppositeConnectionNonCandidate = oppositeConnection;
                            }
                        }

                        // A top input-value connection that is already connected is never used as
                        // the local side.
                        if (ConnectionExtensions.IsInputValue(topConnection) && topConnection.IsConnected())
                        {
                            isValid = false;
                        }

                        if (isValid)
                        {
                            localConnection = topConnection;
                            closestDistance = distance;
                            closestOppositeConnection = oppositeConnection;
                        }

                    }   // oppositeConnections foreach

                }   // _topConnections foreach

            }   // _blockHitTestList foreach

            // Only one result is kept: when both exist, the distances decide which one is cleared,
            // and a lone result clears the other.
            if (closestOppositeConnection != null && closestOppositeConnectionNonCandidate != null)
            {
                if (closestDistance < closestDistanceNonCandidate)
                {
                    closestOppositeConnectionNonCandidate = null;
                    closestDistanceNonCandidate = double.MaxValue;
                }
                else
                {
                    localConnection = null;
                    closestDistance = double.MaxValue;
                    closestOppositeConnection = null;
                }
            }
            else if (closestOppositeConnection != null)
            {
                closestOppositeConnectionNonCandidate = null;
                closestDistanceNonCandidate = double.MaxValue;
            }
            else if (closestOppositeConnectionNonCandidate != null)
            {
                localConnection = null;
                closestDistance = double.MaxValue;
                closestOppositeConnection = null;
            }
        }

        /// <summary>
        /// Same distance rule as the top lookup, applied only to _lastConnectionOnStack. It
        /// continues from the top lookup's best distance, and a win marks the result as belonging
        /// to the last block.
        /// </summary>
        private void LookupCandiateForLastConnection(
            BlockCollection _blockHitTestList,
            double horizontalChange,
            double verticalChange,
            ref Connection localConnection,
            ref Connection closestOppositeConnection,
            ref double closestDistance,
            ref bool closestForTopBlock)
        {
            var lastBlock = _lastConnectionOnStack.SourceBlock;
            var lastBlockRelativeToWorkspace = lastBlock.GetBoundsRelativeTo(_workspace);

            foreach (var loopBlock in _blockHitTestList)
            {
                if (loopBlock.GetIsInsertionMarker())
                {
                    continue;
                }

                var loopOffset = loopBlock.GetBoundsRelativeTo(_workspace);

                // Don't go any further if the loop block doesn't have any opposite connections
                var oppositeConnections = loopBlock.GetOppositeConnections(_lastConnectionOnStack);
                if (oppositeConnections.Count <= 0)
                {
                    continue;
                }

                foreach (var oppositeConnection in oppositeConnections)
                {
                    // It would be better to do this beforehand so that we don't do
                    // the calculations multiple times, but at the moment we're just
                    // calculating the values where we use them.
                    var topConnectionX = (lastBlockRelativeToWorkspace.X + horizontalChange) + _lastConnectionOnStack.OffsetX;
                    var topConnectionY = (lastBlockRelativeToWorkspace.Y + verticalChange) + _lastConnectionOnStack.OffsetY;

                    var oppositeConnectionX = (loopOffset.X + oppositeConnection.OffsetX);
                    var oppositeConnectionY = (loopOffset.Y + oppositeConnection.OffsetY);

                    // See if the two connections are within range.
                    var distance = Math.Sqrt(
                        Math.Pow(oppositeConnectionX - topConnectionX, 2) +
                        Math.Pow(oppositeConnectionY - topConnectionY, 2));

                    if (distance > Constants.SnapRadius || 
                        distance >= closestDistance)
                    {
                        continue;
                    }

                    var isValid = true;

                    // Unlike the top lookup, both checks apply: a previous-statement target held
                    // by a non-marker block, or by a block that has a previous block, is rejected.
                    if (ConnectionExtensions.IsPreviousStatement(oppositeConnection))
                    {
                        if (oppositeConnection.IsConnected())
                        {
                            var tmpTargetBlock = oppositeConnection.TargetBlock;
                            if (!tmpTargetBlock.GetIsInsertionMarker())
                            {
                                isValid = false;
                            }

                            if (tmpTargetBlock.GetPreviousBlock() != null)
                            {
                                // we are pretty sure that we have the correct detection of the opposite row block
                                isValid = false;
                            }
                        }
                    }

                    if (isValid)
                    {
                        localConnection = _lastConnectionOnStack;
                        closestForTopBlock = false;

                        closestDistance = distance;
                        closestOppositeConnection = oppositeConnection;
                    }

                }   // oppositeConnections foreach

            }   // _blockHitTestList foreach
        }

        private void CreateReplacementFade(Block targetBlock)
        {
            _replacedBlock = targetBlock;
            _replacedBlock.Highlight();
        }

        /// <summary>
        /// Clearing the replacement also clears the stored pair, so a completion right after it
        /// finds nothing to connect.
        /// </summary>
        private void RemoveReplacementFade()
        {
            if (_replacedBlock != null)
            {
                _replacedBlock.Unhighlight();
                _replacedBlock = null;

                _localConnection = null;
                _closestConnection = null;
                _closestConnectionDistance = -1;
            }
        }

        private void CreateReplacementNonCandidateFade(Connection nonCandidate)
        {
            _closesConnectionNonCandidate = nonCandidate;
            _closesConnectionNonCandidate.HighlightNonCandidate();
        }
        private void RemoveReplacementNonCandidateFade()
        {
            if (_closesConnectionNonCandidate != null)
            {
                _closesConnectionNonCandidate.UnhighlightNonCandidate();
                
                _closesConnectionNonCandidate = null;
            }
        }

        /// <summary>
        /// Reverses the temporary marker connection. References to the marker's connections are
        /// taken before the connection is broken, and three cases are handled: a stack or side
        /// connection, a statement input, and everything else. It throws BlockException if the
        /// marker stays connected, and it clears the stored pair.
        /// </summary>
        private void DisconnectInsertionMarker()
        {
            if (_markerConnection == null)
            {
                return;
            }

            var markerConnection = _markerConnection;

            // Get references to all the fields in the marker connection so we can reconnect
            // them after the temporary connection is broken
            var markerBlock = markerConnection.SourceBlock;
            var nextStatement = markerBlock.NextStatementConnection;
            var outputValue = markerBlock.OutputValueConnection;
            var previousStatement = markerBlock.PreviousStatementConnection;

            // Side connection: the marker connects through an input value while its own output is
            // free. Stack connection: the marker connects through its next statement while its
            // previous statement is free. In both cases only the target block is unplugged from
            // the marker.
            var onSideConnection = ConnectionExtensions.IsInputValue(markerConnection) && outputValue?.TargetConnection == null;
            var isStackConnection = markerConnection == nextStatement && previousStatement?.TargetConnection == null;

            if (_markerConnection.IsSuperior())
            {
                _markerConnection.TargetConnection?.SourceBlock.Unhighlight();
            }
            else
            {
                _markerConnection.SourceBlock.Unhighlight();
                _markerConnection.TargetConnection?.SourceBlock.SetOutlineDirty();
            }

            if (isStackConnection || onSideConnection)
            {
                markerConnection.TargetBlock.Unplug(false);
            }
            else if (ConnectionExtensions.IsStatementInput(markerConnection))
            {
                // Inline statement block.
                var connection = markerConnection.TargetConnection;

                connection.SourceBlock.Unplug(false);

                // Disconnect the rest of the blocks under the inline statement.
                var previousConnection = previousStatement?.TargetConnection;
                markerBlock.Unplug(true);

                // Reconnect the blocks under the inline statement.
                previousConnection?.Connect(connection);
            }
            else
            {
                // The marker sits inside a stack or row; Unplug(true) takes it out of the stack or
                // row.
                markerBlock.Unplug(true);
            }

            if (markerConnection.TargetConnection != null)
            {
                throw new BlockException("Marker connection still connected at the end of method 'DisconnectInsertionMarker'.");
            }

            // The marker is hidden and kept for reuse on later deltas; Dispose removes it from the
            // workspace.
            markerBlock.Visibility = Visibility.Hidden;

            _markerConnection = null;
            _localConnection = null;
            _closestConnection = null;
            _closestConnectionDistance = -1;
        }

        /// <summary>
        /// For an output or previous-statement local connection whose target is already occupied, a
        /// marker is allowed only when the occupying block can reattach at the end of the dragged
        /// row or stack. Otherwise false is returned and the caller falls back to replacement.
        /// Other connection kinds always return true.
        /// </summary>
        private bool UseInsertionMarker(Connection closest, Connection local, Block topBlock)
        {
            if (ConnectionExtensions.IsOutputValue(local) || ConnectionExtensions.IsPreviousStatement(local))
            {
                if (!closest.IsConnected() || OrphanCanConnectAtEnd(topBlock, closest.TargetBlock, local))
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Output connections look up the last connection in the row that joins the two blocks;
        /// statements look up the last connection of the dragged stack. When no end connection is
        /// found, the result is false.
        /// </summary>
        private bool OrphanCanConnectAtEnd(Block topBlock, Block orphanBlock, Connection local)
        {
            var orphanConnection = default(Connection);
            var lookupConnection = default(Connection);

            if (ConnectionExtensions.IsOutputValue(local))
            {
                orphanConnection = orphanBlock.OutputValueConnection;
                lookupConnection = Connection.LastConnectionInRow(topBlock, orphanBlock);
            }
            else
            {
                orphanConnection = orphanBlock.PreviousStatementConnection;
                lookupConnection = topBlock?.LastConnectionInStack();
            }

            if (lookupConnection == null)
            {
                return false;
            }

            return _workspace.ConnectionChecker.CanConnect(lookupConnection, orphanConnection);
        }

        /// <summary>
        /// Returns early without a trashcan, trashcan bounds or mouse data. The trashcan lights up
        /// only when no marker or replacement is pending and the mouse lies inside its bounds, and
        /// the cursor follows that state.
        /// </summary>
        private void HighlightTrashcanIfMouseOver(MouseEventArgs mouseInfo)
        {
            if (_trashcan == null || 
                _trashcanBounds.IsEmpty || 
                mouseInfo == null)
            {
                return;
            }

            if (_replacedBlock == null &&
                _markerConnection == null)
            {
                var point = mouseInfo.GetPosition(_workspace);
                _trashcan.IsHighlighted = _trashcanBounds.Contains(point);
            }
            else
            {
                _trashcan.IsHighlighted = false;
            }
            _topBlock.Cursor = _trashcan.IsHighlighted ?
                Constants.CursorHandDelete : Constants.CursorHandClosed;
        }

        #endregion
    }
}

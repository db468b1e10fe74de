/*
 * Models one end of a link between two blocks and keeps both ends pointing at each other. The
 * superior end (input value, next statement or statement input) acts as parent, and Connect runs
 * the linking on that side. There, the child's end is freed first, then any block already plugged
 * into the parent is re-plugged or bumped away, and only then are both ends linked. Disconnect and
 * SetCheck undo a link in the same parent/child terms. Every link change is followed by refreshing
 * both blocks and their descendants and raising the moved event. The five subclasses differ only
 * in type, which the Is... checks use to tell the kinds apart.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Obdenix.BuildingBlocks
{
    [System.Diagnostics.DebuggerDisplay("{ToFormattedString()}")]
    public abstract class Connection : IDisposable
    {
        /// <summary>
        /// Makes the body of Dispose(bool) run once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// A fresh GUID, formatted as 32 digits without hyphens. It is the value written to the
        /// block's HighlightedNonCandidateConnectionID.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Connection point relative to the source block. It stays -1 until a layout pass calls
        /// UpdateConnectionPoint.
        /// </summary>
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        /// <summary>
        /// Set through SetCheck, which stores null for an empty or null array. ConnectionChecker
        /// decides what the entries mean.
        /// </summary>
        public string[] Check { get; private set; }
        public Block SourceBlock { get; }
        /// <summary>
        /// Taken from the other end, so it is null whenever this connection is not linked.
        /// </summary>
        public Block TargetBlock => TargetConnection?.SourceBlock;
        public Connection TargetConnection { get; private set; }
        public ConnectionChecker ConnectionChecker => SourceBlock.Workspace.ConnectionChecker;

        public Connection(Block sourceBlock)
        {
            ID = Guid.NewGuid().ToString("N");
            OffsetX = -1;
            OffsetY = -1;
            SourceBlock = sourceBlock.GetOrThrowIfNull(nameof(sourceBlock));
        }

        /// <summary>
        /// Builds the debugger text: the type name without "Connection", the source block's type
        /// name, then " =&gt; " and the target's type name when linked. " (MARKER)" follows any
        /// insertion-marker block. Example: "NextStatement: A =&gt; B (MARKER)".
        /// </summary>
        public string ToFormattedString()
        {
            return $"{GetType().Name.Replace("Connection", string.Empty)}: {SourceBlock.TypeName}{(SourceBlock.GetIsInsertionMarker() ? " (MARKER)" : string.Empty)}{(IsConnected() ? " => " : string.Empty)}{TargetConnection?.SourceBlock?.TypeName ?? string.Empty}{(TargetConnection?.SourceBlock?.GetIsInsertionMarker() == true ? " (MARKER)" : string.Empty)}";
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds no resources; it only records that disposal happened.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        /// <summary>
        /// Replacing the check can make an existing link invalid. In that case the child side's
        /// block, which is the target when this end is superior and otherwise this block, records
        /// its position and is unplugged without healing the stack. It is then bumped away from the
        /// parent's connection. An empty or null argument stores null without rechecking the link.
        /// </summary>
        public virtual void SetCheck(params string[] check)
        {
            if (check != null && check.Length > 0)
            {
                Check = check;

                // Connection has changed, reevaluate any existing connections.
                if (IsConnected())
                {
                    if (!ConnectionChecker.CanConnect(this, TargetConnection))
                    {
                        Connection otherConnection = TargetConnection;

                        bool isSuperior = IsSuperior();
                        Block block = isSuperior ? TargetBlock : SourceBlock;

                        block.SetCurrentPosition();
                        block.Unplug(healStack: false);

                        if (isSuperior)
                        {
                            otherConnection.BumpAwayFrom(this);
                        }
                        else
                        {
                            BumpAwayFrom(otherConnection);
                        }
                    }
                }
            }
            else
            {
                Check = null;
            }
        }

        public virtual string[] GetCheck()
        {
            return Check;
        }

        public virtual void UpdateConnectionPoint(double offsetX, double offsetY)
        {
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        /// <summary>
        /// A rejected pair, or a link that already exists, returns without any change or error.
        /// Whichever end is superior runs ConnectCore with the other end as child, so Connect can
        /// be called from either end.
        /// </summary>
        public void Connect(Connection otherConnection)
        {
            if (TargetConnection == otherConnection)
            {
                return;
            }

            if (!ConnectionChecker.CanConnect(this, otherConnection))
            {
                return;
            }

            if (IsSuperior())
            {
                ConnectCore(otherConnection);
            }
            else
            {
                otherConnection.ConnectCore(this);
            }
        }

        /// <summary>
        /// The order matters. The child is freed from its old parent first, then the block already
        /// on the parent end (the orphan) is moved, and only after that are the two ends linked.
        /// </summary>
        private void ConnectCore(Connection childConnection)
        {
            Connection parentConnection = this;
            Block parentBlock = parentConnection.SourceBlock;
            Block childBlock = childConnection.SourceBlock;
            Block orphanBlock;

            if (childConnection.IsConnected())
            {
                // Output and statement are single connections, disconnect from previous block.
                childConnection.Disconnect();
            }

            if (parentConnection.IsConnected())
            {
                orphanBlock = parentConnection.TargetBlock;

                // A displaced value block is re-plugged into the empty input that
                // LastConnectionInRow finds along the child's chain. Otherwise it stays an orphan.
                if (parentConnection.IsInputValue())
                {
                    if (!orphanBlock.HasOutput)
                    {
                        throw new BlockException("Orphan block does not have an output connection.");
                    }

                    // Input connections use first available connection, using other child connections first.
                    Connection connection = LastConnectionInRow(childBlock, orphanBlock);

                    if (connection != null)
                    {
                        orphanBlock.OutputValueConnection.Connect(connection);

                        orphanBlock = null;
                    }
                }
                else if (parentConnection.IsNextStatementOrStatementInput())
                {
                    if (!orphanBlock.HasPreviousStatement)
                    {
                        throw new BlockException("Orphan block does not have a previous connection.");
                    }

                    // Statement connections go to the bottom of the stack.
                    Block currentBlock = childBlock;

                    // Walks the next-statement links to the first block whose next connection is
                    // empty. If the stack's last block has no next-statement connection at all,
                    // the loop ends and the orphan is not re-plugged.
                    while (currentBlock.HasNextStatement)
                    {
                        Block nextBlock = currentBlock.GetNextBlock();

                        if (nextBlock != null)
                        {
                            currentBlock = nextBlock;

                            continue;
                        }

                        ConnectionChecker checker = orphanBlock.Workspace.ConnectionChecker;

                        // Found the last child block.
                        if (checker.CanConnect(orphanBlock.PreviousStatementConnection, currentBlock.NextStatementConnection))
                        {
                            currentBlock.NextStatementConnection.Connect(orphanBlock.PreviousStatementConnection);

                            orphanBlock = null;
                        }

                        break;
                    }
                }

                // The orphan block is not compatible with any of the child block's connections. Disconnect the orphan block and put it adjacent to one end of the parent block.
                if (orphanBlock != null)
                {
                    orphanBlock.SetCurrentPosition();

                    parentConnection.Disconnect();

                    // Delay bumping the orphan block for a bit.
                    DispatcherTimer timer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromMilliseconds(Constants.BumpDelay)
                    };

                    timer.Start();
                    timer.Tick += (s, e) =>
                    {
                        timer.Stop();

                        // The timer fires once. The bump is skipped if the orphan has found a
                        // parent by then. An orphan with an output is moved by its output,
                        // otherwise by its previous-statement connection.
                        if (orphanBlock.ParentBlock == null)
                        {
                            if (orphanBlock.HasOutput)
                            {
                                orphanBlock.OutputValueConnection.BumpAwayFrom(parentConnection);
                            }
                            else if (orphanBlock.HasPreviousStatement)
                            {
                                orphanBlock.PreviousStatementConnection.BumpAwayFrom(parentConnection);
                            }
                        }
                    };
                }
            }

            // Connection was successful.
            ConnectReciprocally(parentConnection, childConnection);

            // The parent is refreshed first, then the child, each followed by its descendants. A
            // disabled parent then marks the child's descendants dirty, and the moved event for
            // the child block is raised last.
            childBlock.SetParent(parentBlock);
            parentBlock.UpdateAfterConnectionChanged();
            UpdateRelatedBlocksAboutChange(parentBlock);

            childBlock.UpdateAfterConnectionChanged();
            UpdateRelatedBlocksAboutChange(childBlock);

            UpdateChildBlocksIfParentOrSurroundingParentBlocksAreDisabled(parentBlock, childBlock);

            Blockx.Events.RaiseBlockMovedEvent(childBlock);
        }

        /// <summary>
        /// Throws BlockException if this end is unlinked or its target points elsewhere, so a
        /// half-made link is reported, not cleared. Otherwise the superior end's block is treated
        /// as the parent.
        /// </summary>
        public void Disconnect()
        {
            Connection otherConnection = TargetConnection;

            if (otherConnection == null)
            {
                throw new BlockException("Source connection not connected.");
            }

            if (otherConnection.TargetConnection != this)
            {
                throw new BlockException("Target connection not connected to source connection.");
            }

            Block parentBlock;
            Block childBlock;

            // Is the source connection superior?
            if (IsSuperior())
            {
                parentBlock = SourceBlock;
                childBlock = otherConnection.SourceBlock;
            }
            else
            {
                parentBlock = otherConnection.SourceBlock;
                childBlock = SourceBlock;
            }

            DisconnectCore(parentBlock, childBlock);
        }

        private void DisconnectCore(Block parentBlock, Block childBlock)
        {
            // followingConnection is this connection itself, read before the links are cleared. In
            // each valid pairing the parent-side end has its connector redrawn: this end when the
            // other is an output or previous statement, and otherwise the other end.
            Connection otherConnection = TargetConnection;
            Connection followingConnection = otherConnection.TargetConnection;

            otherConnection.TargetConnection = null;
            TargetConnection = null;

            // Update connection shapes.
            if (otherConnection.IsOutputValue())
            {
                if (followingConnection.IsInputValue())
                {
                    followingConnection.UpdateConnector();
                }
            }
            else if (otherConnection.IsPreviousStatement())
            {
                if (followingConnection.IsNextStatementOrStatementInput())
                {
                    followingConnection.UpdateConnector();
                }
            }
            else
            {
                otherConnection.UpdateConnector();
            }

            // Same refresh order as ConnectCore, except that the child is left without a parent.
            childBlock.SetParent(null);
            parentBlock.UpdateAfterConnectionChanged();

            UpdateRelatedBlocksAboutChange(parentBlock);

            childBlock.UpdateAfterConnectionChanged();

            UpdateRelatedBlocksAboutChange(childBlock);
            UpdateChildBlocksIfParentOrSurroundingParentBlocksAreDisabled(parentBlock, childBlock);

            Blockx.Events.RaiseBlockMovedEvent(childBlock);
        }

        public void UpdateConnector()
        {
            SourceBlock.UpdateConnectorForConnection(this);
        }

        public bool IsConnected()
        {
            return TargetConnection != null;
        }

        /// <summary>
        /// These are the parent-side kinds. Output and previous-statement ends are the child side
        /// of any link.
        /// </summary>
        public bool IsSuperior()
        {
            return this.IsInputValue() || this.IsNextStatementOrStatementInput();
        }

        private void UpdateRelatedBlocksAboutChange(Block block)
        {
            foreach (Block descendantBlock in block.GetDescendantBlocks(ordered: false))
            {
                descendantBlock.UpdateAfterConnectionChanged();
            }
        }

        /// <summary>
        /// Only a disabled parent triggers this. Every descendant of the child block is then marked
        /// dirty and outline-dirty.
        /// </summary>
        private void UpdateChildBlocksIfParentOrSurroundingParentBlocksAreDisabled(Block parentBlock, Block childBlock)
        {
            if (parentBlock.IsDisabled())
            {
                foreach (Block descendentBlock in childBlock.GetDescendantBlocks(ordered: false))
                {
                    descendentBlock.SetDirty();
                    descendentBlock.SetOutlineDirty();
                }
            }
        }

        /// <summary>
        /// This class sets TargetConnection to a non-null value only here, and always on both ends
        /// together.
        /// </summary>
        private void ConnectReciprocally(Connection first, Connection second)
        {
            if (first == null || second == null)
            {
                throw new BlockException("Cannot connect null connections.");
            }

            first.TargetConnection = second;
            second.TargetConnection = first;
        }

        /// <summary>
        /// Returns the block's single input-value connection that passes the checker for the
        /// orphan's output. It returns null when there is none or more than one, so no choice is
        /// made between several candidates.
        /// </summary>
        private static Connection GetSingleConnection(Block block, Block orphanBlock)
        {
            Connection suitableConnection = null;
            OutputValueConnection orphanConnection = orphanBlock.OutputValueConnection;

            for (int index = 0; index < block.Inputs.Count; index++)
            {
                Connection connection = block.Inputs[index].Connection;
                ConnectionChecker checker = block.Workspace.ConnectionChecker;

                // We're checking if the orphan block's output connection can connect to an empty input connection on the child block.
                if (connection.IsInputValue() && checker.CanConnect(orphanConnection, connection))
                {
                    if (suitableConnection != null)
                    {
                        return null; // More than one suitable connection found.
                    }

                    suitableConnection = connection;
                }
            }

            return suitableConnection; // Only None or one suitable connection found.
        }

        /// <summary>
        /// Follows a chain of single compatible inputs downward. Example: the child block has one
        /// compatible input holding block B, and B has one compatible input that is empty, so B's
        /// input is returned. If a block along the way has no compatible input or several, the
        /// result is null.
        /// </summary>
        public static Connection LastConnectionInRow(Block startBlock, Block orphanBlock)
        {
            Block block = startBlock;
            Connection lastConnection;

            // Follow all blocks until the connected block has no connection that the orphan block can plug into in its place, return that connection.
            while ((lastConnection = GetSingleConnection(block, orphanBlock)) != null)
            {
                block = lastConnection.TargetBlock;

                if (block == null)
                {
                    return lastConnection;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves the root of this connection's stack, not just its own block. The target is the
        /// other connection's position in the workspace plus Constants.SnapRadius and a random
        /// whole-number jitter below Constants.BumpRandomness on each axis, rounded up.
        /// </summary>
        public void BumpAwayFrom(Connection otherConnection)
        {
            Block block = SourceBlock.GetRootBlock();
            Block otherBlock = otherConnection.SourceBlock;
            Rect otherBounds = otherBlock.GetBoundsRelativeTo(otherBlock.Workspace);
            Random random = new Random();

            double offsetX = Math.Ceiling(otherBounds.X + otherConnection.OffsetX + Constants.SnapRadius + Math.Floor(random.NextDouble() * Constants.BumpRandomness));
            double offsetY = Math.Ceiling(otherBounds.Y + otherConnection.OffsetY + Constants.SnapRadius + Math.Floor(random.NextDouble() * Constants.BumpRandomness));

            block.MoveTo(offsetX, offsetY);
        }

        /// <summary>
        /// Marks this connection as the highlighted non-candidate connection of the source <see cref="Block"/>.
        /// </summary>
        public virtual void HighlightNonCandidate()
        {
            if (SourceBlock != null)
            {
                SourceBlock.HighlightedNonCandidateConnectionID = ID;
            }
        }

        /// <summary>
        /// Clears the highlighted non-candidate connection of the source <see cref="Block"/>.
        /// </summary>
        public virtual void UnhighlightNonCandidate()
        {
            if (SourceBlock != null)
            {
                SourceBlock.HighlightedNonCandidateConnectionID = null;
            }
        }

        /// <summary>
        /// Determines whether the <see cref="SourceBlock"/> has a DefaultQuickAddBlock for this <see cref="Connection"/>.
        /// </summary>
        public virtual bool HasDefaultQuickAddBlock()
        {
            return SourceBlock?.HasDefaultQuickAddBlock(this) ?? false;
        }

        /// <summary>
        /// Gets the tooltip of the DefaultQuickAddBlock for this <see cref="Connection"/>.
        /// </summary>
        /// <returns>A string describing the DefaultQuickAddBlock.</returns>
        public virtual string GetDefaultQuickAddTooltip()
        {
            return SourceBlock?.GetDefaultQuickAddTooltip(this);
        }

        /// <summary>
        /// Gets the DefaultQuickAddBlock for this <see cref="Connection"/> from the source block.
        /// </summary>
        /// <returns>The DefaultQuickAddBlock.</returns>
        public virtual object GetDefaultQuickAddBlock()
        {
            return SourceBlock?.GetDefaultQuickAddBlock(this);
        }
    }

    /// <summary>
    /// Connection point on the right side of a block for plugging in blocks that supply values.
    /// </summary>
    public class InputValueConnection : Connection
    {
        public InputValueConnection(Block sourceBlock) : base(sourceBlock)
        { }
    }

    /// <summary>
    /// Connection point on the bottom of a block for plugging in blocks that contain code to execute.
    /// </summary>
    public class NextStatementConnection : Connection
    {
        public NextStatementConnection(Block sourceBlock) : base(sourceBlock)
        { }
    }

    /// <summary>
    /// Connection point on the left side of a block for plugging in blocks that supply values.
    /// </summary>
    public class OutputValueConnection : Connection
    {
        public OutputValueConnection(Block sourceBlock) : base(sourceBlock)
        { }
    }

    /// <summary>
    /// Connection point on the top of a block for pluging in blocks that contain code to execute.
    /// </summary>
    public class PreviousStatementConnection : Connection
    {
        public PreviousStatementConnection(Block sourceBlock) : base(sourceBlock)
        { }
    }

    public class StatementInputConnection : Connection
    {
        public StatementInputConnection(Block sourceBlock) : base(sourceBlock)
        { }
    }
}

/*
 * Defines the abstract base for one visual block in a WPF block editor. A block holds ordered
 * inputs with their fields and up to three outer connections: output, previous statement and next
 * statement. Parent and child links, the workspace's top-block list and the selection all stay in
 * step with those connections. Drawing runs through the WPF layout pass: state setters call
 * SetDirty, which invalidates measure, and MeasureOverride rebuilds the child elements from
 * RenderInfo only while Dirty is set. ToXml and FromXml write and read the same element shape, and
 * WrapInBlock, duplication and insertion markers are built on them. Subclasses customise behaviour
 * through virtual hooks such as GenerateCode, ValidateCore, UpdateDynamicInputsForMarker and the
 * positional CreateContextMenu overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;

using Obdenix.BuildingBlocks;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// The debugger view shows the block's TypeName followed by its ID in brackets, which makes it
    /// easy to tell blocks apart in watch windows.
    /// </summary>
    [DebuggerDisplay("{TypeName} [{ID}]")]
    public abstract class Block : DraggableElement, IDisposable
    {
        /// <summary>
        /// Guards Dispose(bool) so its body runs only once, even if Dispose is called again.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Set to true by either SetColour overload. SetIsValid saves the current colour for a
        /// later restore only when this flag is set, so a block that never had a colour has nothing
        /// to restore.
        /// </summary>
        private bool _colourDefined;
        /// <summary>
        /// Read and written only through HasOutlineGeometryChanged and SetOutlineGeometryChanged.
        /// Nothing in this class resets it to false; callers do that.
        /// </summary>
        private bool _hasOutlineGeometryChanged;
        /// <summary>
        /// Exists only for the length of one drag. It is created in OnDragStarted and disposed and
        /// set to null when the drag completes or an error occurs.
        /// </summary>
        private BlockDragger _dragger;
        /// <summary>
        /// Non-null exactly while SelectInternal has added the adorner and Deselect has not yet
        /// removed it. Its null check also decides whether Workspace.SelectedBlock is set or
        /// cleared.
        /// </summary>
        private BlockSelectionAdorner _selectionAdorner;
        /// <summary>
        /// Holds the callback given to SetOnChange. Dispose uses its non-null state to decide
        /// whether the Changed handler still has to be detached.
        /// </summary>
        private ChangeListener _listener;
        /// <summary>
        /// Created lazily by the Children property. Until then VisualChildrenCount reports zero.
        /// </summary>
        private UIElementCollection _uiElementCollection;
        /// <summary>
        /// Created at most once, in MeasureOverride, and only for blocks with an output connection.
        /// Later rebuilds add the same instance back instead of creating a new one.
        /// </summary>
        private QuickWrapButton _quickWrapButton;
        /// <summary>
        /// At most one of these two is non-null at a time. Together they hold the colour that was
        /// in force before SetIsValid(false) painted the error colour.
        /// </summary>
        private uint? _savedHue;
        private Color? _savedColour;

        /// <summary>
        /// Entries are lowercase because GetSurroundLoopBlock compares them against the lowercased
        /// TypeName.
        /// </summary>
        private string[] _loopTypeNames = new[] { "controls_for", "controls_repeat", "controls_whileuntil" };

        /// <summary>
        /// Output descriptions for BlockDescription.
        /// </summary>
        public static class Category
        {
            /// <summary>
            /// Text used for the statement category in block descriptions.
            /// </summary>
            public const string Statement = "Statement";
        }

        /// <summary>
        /// The order of inputs matters. Rendering, positional field copying in
        /// CreateInsertionMarker, index pairing in GetMatchingConnection, the sequential assignment
        /// in SetVariables and the XML output all walk this list front to back.
        /// </summary>
        public InputCollection Inputs { get; private set; } = new InputCollection();
        /// <summary>
        /// The constructor fills this from the encoded state string. ToXml writes it back as the
        /// "state" attribute when it has entries, and insertion markers receive a copy of its
        /// encoded values.
        /// </summary>
        public BlockState State { get; } = new BlockState();
        /// <summary>
        /// An unordered set kept up to date only by SetParent, through AddChildBlock and
        /// RemoveChildBlock. GetChildBlocks(true) ignores it and derives the children from the
        /// connections instead.
        /// </summary>
        public BlockCollection ChildBlocks { get; } = new BlockCollection();
        public Workspace Workspace { get; protected set; }
        public string TypeName { get; protected set; }
        public string ID { get; protected set; }
        public string Data { get; protected set; }
        /// <summary>
        /// Changed only by SetParent, which also keeps both blocks' ChildBlocks sets and the
        /// workspace's top-block list consistent with it.
        /// </summary>
        public Block ParentBlock { get; private set; } // aka the block into which the child block is nested
        public bool IsValid { get; protected set; } = true;
        /// <summary>
        /// True means the next MeasureOverride has to rebuild the child elements. Only
        /// MeasureOverride clears it, after the rebuild.
        /// </summary>
        public bool Dirty { get; private set; }
        public bool Enabled { get; private set; }
        public bool Collapsed { get; private set; }
        /// <summary>
        /// Set at the end of the first ArrangeOverride and never reset here. Select defers
        /// selection to the dispatcher until this is true.
        /// </summary>
        public bool Rendered { get; private set; }
        public string Warning { get; protected set; }
        public string Comment { get; protected set; }
        /// <summary>
        /// Null whenever the colour was set from a Color value instead of a hue number. SetIsValid
        /// and the colour menu item branch on this.
        /// </summary>
        public uint? Hue { get; private set; }
        public Color Colour { get; private set; }
        public Color SecondaryColour { get; private set; }
        public Color TertiaryColour { get; private set; }
        public NextStatementConnection NextStatementConnection { get; protected set; }
        public OutputValueConnection OutputValueConnection { get; protected set; }
        public PreviousStatementConnection PreviousStatementConnection { get; protected set; }
        public bool HasPreviousStatement => PreviousStatementConnection != null;
        public bool HasOutput => OutputValueConnection != null;
        public bool HasNextStatement => NextStatementConnection != null;
        /// <summary>
        /// Null means no explicit choice has been made, and GetInputsInline then infers a layout
        /// from the input kinds.
        /// </summary>
        public bool? InputsInline { get; protected set; }
        public bool IsInsertionMarker { get; protected set; }
        public BlockRenderContext RenderInfo { get; protected set; }
        /// <summary>
        /// Read only when MeasureOverride rebuilds, to decide whether a dragging renderer is
        /// appended. Changing it does not mark the block dirty by itself.
        /// </summary>
        public bool IsOutsideDraggingActive { get; set; } // no underlying dependency property since performance reasons

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Registered with AffectsRender, so any change schedules a redraw before the instance
        /// callback runs.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(Block),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnIsSelectedPropertyChanged)));

        /// <summary>
        /// Routes the static property-changed notification to the overridable instance method.
        /// </summary>
        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var block = (Block)d;
            block.OnIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Calls Workspace.DeselectAll with this block whenever IsSelected turns true. A change to
        /// false triggers nothing here.
        /// </summary>
        protected virtual void OnIsSelectedChanged(bool oldValue, bool newValue)
        {
            if (newValue == true)
            {
                Workspace.DeselectAll(this);
            }
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        /// <summary>
        /// Also registered with AffectsRender. The instance handler only repaints the outline,
        /// because a highlight does not change the block's size.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(Block),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnIsHighlightedPropertyChanged)));

        private static void OnIsHighlightedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var block = (Block)d;
            block.OnIsHighlightedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Repaints the outline renderer without re-measuring.
        /// </summary>
        protected virtual void OnIsHighlightedChanged(bool oldValue, bool newValue)
        {
            SetOutlineDirty();
        }

        public string HighlightedNonCandidateConnectionID
        {
            get { return (string)GetValue(HighlightedNonCandidateConnectionIDProperty); }
            set { SetValue(HighlightedNonCandidateConnectionIDProperty, value); }
        }

        /// <summary>
        /// Holds the ID string of a connection to be drawn with a highlight. Any change repaints
        /// the outline, and null means no connection is highlighted.
        /// </summary>
        public static readonly DependencyProperty HighlightedNonCandidateConnectionIDProperty =
            DependencyProperty.Register("HighlightedNonCandidateConnectionID", typeof(string), typeof(Block),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnHighlightedNonCandidateConnectionIDPropertyChanged)));

        private static void OnHighlightedNonCandidateConnectionIDPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var block = (Block)d;
            block.OnHighlightedNonCandidateConnectionIDChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnHighlightedNonCandidateConnectionIDChanged(string oldValue, string newValue)
        {
            SetOutlineDirty();
        }

        /// <summary>
        /// Reports zero before the lazy collection exists, so WPF never asks GetVisualChild for a
        /// child that is not there.
        /// </summary>
        protected override int VisualChildrenCount => _uiElementCollection != null ? _uiElementCollection.Count : 0;

        /// <summary>
        /// Creates the collection on first use, with this block as both visual parent and logical
        /// parent.
        /// </summary>
        protected UIElementCollection Children => _uiElementCollection
            ?? (_uiElementCollection = new UIElementCollection(this, this));

        /// <summary>
        /// Stored as the Canvas.Left attached property. An unset value reads back as NaN, which is
        /// reported as 0 so that MoveBy arithmetic never produces NaN.
        /// </summary>
        public double X
        {
            get
            {
                var x = Canvas.GetLeft(this);
                return !double.IsNaN(x) ? x : 0.0;
            }
            set
            {
                Canvas.SetLeft(this, value);
            }
        }

        /// <summary>
        /// Uses the same NaN-to-0 rule as X, applied to Canvas.Top.
        /// </summary>
        public double Y
        {
            get
            {
                var value = Canvas.GetTop(this);
                return !double.IsNaN(value) ? value : 0.0;
            }
            set
            {
                Canvas.SetTop(this, value);
            }
        }

        /// <summary>
        /// Both short constructors pass null for the missing data and state arguments to the full
        /// constructor.
        /// </summary>
        public Block(Workspace workspace, string typeName, string id)
            : this(workspace, typeName, id, null, null)
        {
        }

        public Block(Workspace workspace, string typeName, string id, string data)
            : this(workspace, typeName, id, data, null)
        {
        }

        /// <summary>
        /// The encoded state is decoded before RenderInfo is created, so the render context sees
        /// the loaded state. RenderTransform starts as a SkewTransform with default values.
        /// </summary>
        public Block(Workspace workspace, string typeName, string id, string data, string state)
        {
            Workspace = workspace;

            TypeName = typeName;
            ID = id;
            Data = data;

            // New blocks start enabled. Collapsed, Dirty, Rendered and the insertion-marker flag
            // keep their false defaults.
            Enabled = true;

            if (state != null)
            {
                State.LoadFromEncodedValues(state);
            }

            RenderInfo = new BlockRenderContext(this);

            RenderTransform = new SkewTransform();
        }

        /// <summary>
        /// Standard dispose pattern: runs the managed cleanup and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The flag is set before any cleanup, so a re-entrant call made during the cascade
                // below returns at once.
                _disposed = true;

                if (disposing)
                {
                    // A non-null listener means the Changed handler was attached by SetOnChange,
                    // so it is detached here.
                    if (_listener != null)
                    {
                        Blockx.Events.Changed -= new EventHandler(OnWorkspaceChanged);
                        _listener = null;
                    }

                    // Events are suspended for the whole cascade, so deselecting and disposing the
                    // parts do not raise change notifications one at a time.
                    using (Blockx.Events.BeginDisable())
                    {
                        // Deselecting first clears Workspace.SelectedBlock, so the workspace does
                        // not keep pointing at a disposed block.
                        if (Workspace.SelectedBlock == this)
                        {
                            Deselect();
                        }

                        // Nested and following blocks are disposed recursively before this block's
                        // own inputs and connections.
                        foreach (var childBlock in ChildBlocks)
                        {
                            childBlock.Dispose();
                        }

                        foreach (var input in Inputs)
                        {
                            input.Dispose();
                        }
                        // Inputs is cleared before GetConnections runs, so the loop below reaches
                        // only the output, previous and next connections.
                        Inputs.Clear();

                        foreach (var connection in GetConnections())
                        {
                            connection.Dispose();
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Returns the child at the given index from the lazy UIElementCollection that
        /// VisualChildrenCount reports on.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 && index > _uiElementCollection.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return _uiElementCollection[index];
        }

        /// <summary>
        /// For blocks without an output, the comment is emitted as a Lua-style comment before the
        /// block's code. For example, "check" becomes "-- check" plus a newline, while "a",
        /// newline, "b" becomes a "--[[ ... --]]" block on separate lines. The returned string
        /// becomes a CodeInfo through an implicit conversion.
        /// </summary>
        public virtual CodeInfo GeneratePrefixCode()
        {
            if (Comment.IsNotNullOrWhiteSpace() && !HasOutput)
            {
                if (Comment.Contains("\n") || Comment.Contains("\r"))
                {
                    return $"--[[\n{Comment}\n--]]\n";
                }
                else
                {
                    return $"-- {Comment}\n";
                }
            }

            return null;
        }

        /// <summary>
        /// The base class produces no code; subclasses override this to return their own code.
        /// </summary>
        public virtual CodeInfo GenerateCode()
        {
            return null;
        }

        /// <summary>
        /// For value blocks, the comment follows the expression. A single-line comment "x" becomes
        /// " --[[ x --]]" on the same line, and a multi-line comment uses the same block form as
        /// the prefix.
        /// </summary>
        public virtual CodeInfo GenerateSuffixCode()
        {
            if (Comment.IsNotNullOrWhiteSpace() && HasOutput)
            {
                if (Comment.Contains("\n") || Comment.Contains("\r"))
                {
                    return $"--[[\n{Comment}\n--]]\n";
                }
                else
                {
                    return $" --[[ {Comment} --]]";
                }
            }

            return null;
        }

        /// <summary>
        /// Repaints the outline and flags a geometry change after the block's visible content
        /// changes.
        /// </summary>
        public void UpdateAfterContentChange()
        {
            SetOutlineDirty();

            SetOutlineGeometryChanged(true); // Necessary because of right border spacing.
        }

        protected string GetDefaultToolTip()
        {
            return $"Block of type {GetType().Name}";
        }

        /// <summary>
        /// A Func tooltip is evaluated when the tooltip opens and replaced by the resulting string,
        /// or by the default text when that string is blank. The function therefore runs only at
        /// the first opening, and GetToolTip afterwards sees a plain string.
        /// </summary>
        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            if (ToolTip is Func<string> func)
            {
                var value = func();

                ToolTip = value.IsNotNullOrWhiteSpace() ? value : GetDefaultToolTip();
            }
        }

        /// <summary>
        /// Wraps this value block in another block described by an XML template containing the
        /// {CURRENTBLOCKXML} placeholder. This block's XML is substituted into the template, this
        /// instance is removed from the workspace, and the combined XML is loaded as a new
        /// top-level block at this block's old position. Errors are logged and not rethrown.
        /// </summary>
        protected virtual void WrapInBlock(string xml)
        {
            if (HasOutput)
            {
                if (xml.IsNullOrWhiteSpace())
                {
                    return;
                }

                try
                {
                    // If the block sits in a parent's input, its drawn position is first written
                    // into X and Y. The point captured below is then where the block appears, even
                    // after it has been disconnected and bumped.
                    if (OutputValueConnection.IsConnected())
                    {
                        SetCurrentPosition();

                        // Break the connection.
                        var connection = OutputValueConnection
                            .TargetConnection;
                        connection.Disconnect();
                        OutputValueConnection.BumpAwayFrom(connection);
                    }

                    // Get the xml for this block.
                    var blockXml = ToXml(true);

                    // Replace the indicator with this block xml.
                    var newXml = xml.Replace("{CURRENTBLOCKXML}", blockXml);

                    // Store position for this block.
                    var point = new Point(X, Y);

                    // Remove this block from the workspace.
                    Workspace.DeselectAll();
                    // This instance is not disposed here; the freshly parsed copy inside the
                    // wrapper takes its place on the workspace.
                    Workspace.RemoveTopBlock(this);

                    // Create the new block.
                    var newBlock = FromXml(newXml, Workspace, true);
                    // Coordinates are rounded up, so a stored X of 12.3 places the wrapper at 13.
                    Workspace.AddBlock(newBlock,
                        Math.Ceiling(point.X), Math.Ceiling(point.Y), true, true);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            }
            else
            {
                LogHelper.Warning($"Call to the {nameof(WrapInBlock)} method is invalid because the current block of type '{TypeName}' has no output connection.");
            }
        }

        /// <summary>
        /// Converts the absolute target into a delta. For example, with X at 10, MoveTo(25, y)
        /// calls MoveBy with a dx of 15.
        /// </summary>
        public void MoveTo(double x, double y)
        {
            var dx = x - X;
            var dy = y - Y;
            MoveBy(dx, dy);
        }

        public void MoveBy(double dx, double dy)
        {
            X += dx;
            Y += dy;
        }

        /// <summary>
        /// Builds a preview copy of this block for drag feedback. The copy has the same type, Data
        /// and encoded state and a null ID, and receives this block's warning, comment, collapsed
        /// state, inline layout and field values.
        /// </summary>
        public virtual Block CreateInsertionMarker()
        {
            var markerBlock = Workspace.CreateBlock(TypeName, null, Data, State.EncodeValues(), false);
            markerBlock.SetIsInsertionMarker(true);
            markerBlock.SetWarningText(Warning);
            markerBlock.SetCommentText(Comment);
            markerBlock.SetCollapsed(Collapsed);
            markerBlock.SetInputsInline(GetInputsInline());

            // If this block has gained or lost inputs since creation, the subclass hook must make
            // the marker's inputs match. When the counts still differ afterwards, no field values
            // are copied and the marker keeps its defaults.
            if (Inputs.Count != markerBlock.Inputs.Count)
            {
                UpdateDynamicInputsForMarker(markerBlock);
            }

            if (Inputs.Count == markerBlock.Inputs.Count)
            {
                for (var i = 0; i < Inputs.Count; i++)
                {
                    var sourceInput = Inputs[i];
                    // The collapsed summary input is skipped, because its label is regenerated
                    // from the block's contents.
                    if (sourceInput.Name == Constants.CollapsedInputName)
                    {
                        continue;
                    }
                    var targetInput = markerBlock.Inputs[i];

                    // Special handling for comment field.
                    if (i == 0 && sourceInput.Fields.Count > 0 && targetInput.Fields.Count < sourceInput.Fields.Count)
                    {
                        if (sourceInput.Fields.GetFirstFieldOfType<FieldCommentBox>() != null)
                        {
                            targetInput.InsertFieldAt(0, new FieldCommentBox());
                        }
                        if (sourceInput.Fields.GetFirstFieldOfType<FieldWarningBox>() != null)
                        {
                            targetInput.InsertFieldAt(0, new FieldWarningBox());
                        }
                    }

                    // Values are copied by position, so the marker's input must have at least as
                    // many fields as the source input at the same index.
                    for (var j = 0; j < sourceInput.Fields.Count; j++)
                    {
                        var sourceField = sourceInput.Fields[j];
                        var targetField = targetInput.Fields[j];
                        targetField.SetValue(sourceField.GetValue());
                    }
                }
            }
            return markerBlock;
        }

        /// <summary>
        /// Default does nothing. Blocks whose input count changes at run time override this to add
        /// or remove inputs on the marker.
        /// </summary>
        protected virtual void UpdateDynamicInputsForMarker(Block markerBlock) 
        {
        }

        /// <summary>
        /// Called by UpdateCollapsed on every collapse and expand, before the collapsed text is
        /// built, so subclasses can adjust inputs first.
        /// </summary>
        protected virtual void UpdateAfterCollapsedChanged() 
        { 
        }

        public void Highlight()
        {
            IsHighlighted = true;
        }

        public void Unhighlight()
        {
            IsHighlighted = false;
        }

        /// <summary>
        /// Passing null detaches the Changed handler. A non-null listener is stored and the handler
        /// is attached.
        /// </summary>
        public void SetOnChange(ChangeListener listener)
        {
            if (listener == null)
            {
                Blockx.Events.Changed -= new EventHandler(OnWorkspaceChanged);
            }
            _listener = listener;
            if (listener != null)
            {
                Blockx.Events.Changed += new EventHandler(OnWorkspaceChanged);
            }
        }

        /// <summary>
        /// Forwards every Changed event to the current listener, if one is set.
        /// </summary>
        protected virtual void OnWorkspaceChanged(object sender, EventArgs e)
        {
            _listener?.Invoke(e);
        }

        public virtual void UpdateAfterConnectionChanged()
        {
        }

        protected void RaiseBlockChangedCustomEvent(CustomEventInfo customInfo)
        {
            Blockx.Events.RaiseBlockChangedCustomEvent(this, customInfo);
        }

        /// <summary>
        /// Uses the same heal flag for both row healing and stack healing.
        /// </summary>
        public void Unplug(bool healStack = false)
        {
            Unplug(healStack, healStack);
        }

        /// <summary>
        /// Value blocks are taken out of their row and statement blocks out of their stack. A block
        /// with neither connection is left as it is.
        /// </summary>
        public void Unplug(bool healRow, bool healStack)
        {
            if (OutputValueConnection != null)
            {
                UnplugFromRow(healRow);
            }
            else if (PreviousStatementConnection != null)
            {
                UnplugFromStack(healStack);
            }
        }

        /// <summary>
        /// Despite its name, the flag here controls row healing. If this block was plugged in and
        /// has exactly one attached value input, the block in that input is moved up into the slot
        /// this block left. For example, A(in) holding this(X) holding C becomes A(in) holding C.
        /// The child is detached first, so if the connection checker refuses the move, C is
        /// detached from both.
        /// </summary>
        public void UnplugFromRow(bool healStack)
        {
            Connection target = null;

            if (OutputValueConnection.IsConnected())
            {
                target = OutputValueConnection.TargetConnection;
                OutputValueConnection.Disconnect();
            }

            if (target == null || !healStack)
            {
                return;
            }

            // Returns null when zero or two or more value inputs are attached, and in either case
            // nothing is healed.
            var child = GetOnlyInputValueConnection();

            if (child == null || !child.IsConnected())
            {
                return;
            }

            var connection = child.TargetConnection;
            connection.Disconnect();

            if (Workspace.ConnectionChecker.CanConnect(connection, target))
            {
                target.Connect(connection);
            }            
        }

        /// <summary>
        /// Returns the single connected value input. It returns null when none are connected or
        /// when two or more are. Inputs without a Connection, such as dummy inputs, are skipped.
        /// </summary>
        public Connection GetOnlyInputValueConnection()
        {
            Connection connection = null;

            foreach (var input in Inputs)
            {
                var current = input.Connection;

                if (current != null && current.IsInputValue() && current.TargetConnection != null)
                {
                    if (connection != null)
                    {
                        return null;
                    }
                    connection = current;
                }
            }

            return connection;
        }

        /// <summary>
        /// Detaches this block from the block above. With healing, the block below is detached and
        /// joined to the block above when the connection checker allows it, so the stack closes the
        /// gap. Otherwise the block below is left where it was drawn.
        /// </summary>
        public void UnplugFromStack(bool healStack)
        {
            Connection previousTarget = null;

            if (PreviousStatementConnection.IsConnected())
            {
                previousTarget = PreviousStatementConnection.TargetConnection;
                PreviousStatementConnection.Disconnect();
            }

            if (healStack)
            {
                var nextBlock = GetNextBlock();
                if (nextBlock != null)
                {
                    // The position is read while the block is still attached, so MoveTo can keep
                    // it at the same spot on screen after it has been detached.
                    var coord = nextBlock.GetBoundsRelativeTo(Workspace);
                    var nextTarget = NextStatementConnection.TargetConnection;
                    nextTarget.Disconnect();

                    if (previousTarget != null && Workspace.ConnectionChecker.CanConnect(previousTarget, nextTarget))
                    {
                        previousTarget.Connect(nextTarget);
                    }
                    else
                    {
                        nextBlock.MoveTo(coord.X, coord.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the connector child that draws the given connection and asks it to update. A
        /// next-statement connection uses the single NextStatementConnector. A value input checks
        /// external and inline input connectors, and a statement input checks statement input
        /// connectors. The search stops at the first match.
        /// </summary>
        public void UpdateConnectorForConnection(Connection connection)
        {
            if (connection.IsNextStatement() && HasNextStatement)
            {
                var nextconnector = this.Children
                    .OfType<NextStatementConnector>()
                    .FirstOrDefault();
                if (connection != null)
                {
                    if (nextconnector?.Connection == connection)
                    {
                        nextconnector.Update();
                    }
                }
            }
            else if (connection.IsInputValue())
            {
                foreach (var child in Children)
                {
                    if (child is ExternalInputConnector || child is InlineInputConnector)
                    {
                        var connector = (Connector)child;
                        if (connection != null)
                        {
                            if (connector?.Connection == connection)
                            {
                                connector.Update();
                                break;
                            }
                        }
                    }
                }
            }
            else if (connection.IsStatementInput())
            {
                foreach (var child in Children)
                {
                    if (child is StatementInputConnector)
                    {
                        var connector = (Connector)child;
                        if (connection != null)
                        {
                            if (connector?.Connection == connection)
                            {
                                connector.Update();
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delegates z-ordering to the workspace.
        /// </summary>
        public void BringToFront()
        {
            Workspace.BringToFront(this);
        }

        /// <summary>
        /// The order is fixed: output, previous, next, then each input's connection in input order.
        /// GetMatchingConnection relies on this order. Input connections are left out while the
        /// block is collapsed.
        /// </summary>
        public ConnectionCollection GetConnections()
        {
            var connections = new ConnectionCollection();

            if (HasOutput)
            {
                connections.Add(OutputValueConnection);
            }

            if (HasPreviousStatement)
            {
                connections.Add(PreviousStatementConnection);
            }

            if (HasNextStatement)
            {
                connections.Add(NextStatementConnection);
            }

            if (!Collapsed)
            {
                foreach (var input in Inputs)
                {
                    if (input.HasConnection)
                    {
                        connections.Add(input.Connection);
                    }
                }
            }

            return connections;
        }

        /// <summary>
        /// Lists this block's connections that could pair with a connection from another block. A
        /// previous statement pairs with next or statement inputs, an output pairs with value
        /// inputs, a value input pairs with the output, and a next or statement input pairs with
        /// the previous statement. Inputs are left out while the block is collapsed.
        /// </summary>
        public ConnectionCollection GetOppositeConnections(Connection otherConnection)
        {
            var connections = new ConnectionCollection();

            if (otherConnection.IsPreviousStatement())
            {
                if (HasNextStatement)
                {
                    connections.Add(NextStatementConnection);
                }

                if (!Collapsed)
                {
                    var statementInputs = Inputs
                        .Where(i => i.IsStatementInput());
                    foreach (var input in statementInputs)
                    {
                        connections.Add(input.Connection);
                    }
                }
            }
            else if (otherConnection.IsOutputValue())
            {
                if (!Collapsed)
                {
                    var valueInputs = Inputs
                        .Where(i => i.IsValueInput());
                    foreach (var input in valueInputs)
                    {
                        connections.Add(input.Connection);
                    }
                }
            }
            else if (otherConnection.IsInputValue())
            {
                if (HasOutput)
                {
                    connections.Add(OutputValueConnection);
                }
            }
            else if (otherConnection.IsNextStatementOrStatementInput())
            {
                if (HasPreviousStatement)
                {
                    connections.Add(PreviousStatementConnection);
                }
            }

            return connections;
        }

        /// <summary>
        /// Walks down the stack through next connections and returns the first one with no block
        /// attached. For example, in A→B with B's next empty, it returns B's next connection. It
        /// returns null if this block or any block in the chain has no next connection.
        /// </summary>
        public Connection LastConnectionInStack()
        {
            var connection = NextStatementConnection;
            while (connection != null)
            {
                var block = connection.TargetBlock;
                if (block == null)
                {
                    return connection;
                }
                connection = block.NextStatementConnection;
            }
            return null;
        }

        /// <summary>
        /// Returns the first input whose attached block is the given block. Passing null returns
        /// the first input that has no attached block.
        /// </summary>
        public Input GetInputWithBlock(Block block)
        {
            foreach (var input in Inputs)
            {
                if (input.Connection?.TargetBlock == block)
                {
                    return input;
                }
            }

            return null;
        }

        /// <summary>
        /// A block has either an output or a previous statement, not both, so whichever exists is
        /// the connection that attaches it to its parent.
        /// </summary>
        public Connection GetParentConnection()
        {
            if (HasOutput)
            {
                return OutputValueConnection;
            }
            else if (HasPreviousStatement)
            {
                return PreviousStatementConnection;
            }

            return null;
        }

        public Block GetPreviousBlock()
        {
            return PreviousStatementConnection?.TargetBlock;
        }

        public Block GetNextBlock()
        {
            return NextStatementConnection?.TargetBlock;
        }

        /// <summary>
        /// Follows ParentBlock to the top. It never returns null, and returns this block when it
        /// has no parent.
        /// </summary>
        public Block GetRootBlock()
        {
            Block root = null;
            Block current = this;
            do
            {
                root = current;
                current = root.ParentBlock;
            } while (current != null);
            return root;
        }

        /// <summary>
        /// Climbs the stack as long as the block above really holds current through its next
        /// connection. The climb stops at a block nested in a statement input, whose parent holds
        /// it through that input rather than through next. For example, with S holding B in its
        /// statement input and B followed by C, starting from C returns B.
        /// </summary>
        public Block GetTopStackBlock()
        {
            Block start = null;
            Block current = this;
            Block prev;
            do
            {
                prev = current.GetPreviousBlock();
                if (prev?.GetNextBlock() != current)
                {
                    break;
                }

                start = prev;
                current = start;
            } while (start != null);
            return current;
        }

        /// <summary>
        /// Climbs parents as long as each parent is simply the previous block in the same stack,
        /// and returns the first parent that holds the chain in one of its inputs. For example,
        /// with L holding A in a statement input and A followed by B, starting from B passes A and
        /// returns L. Returns null for a top-level block.
        /// </summary>
        public Block GetSurroundParentBlock()
        {
            Block start = null;
            Block current = this;
            do
            {
                start = current;
                current = current.ParentBlock;
                if (current == null)
                {
                    return null;
                }
            } while (current.GetNextBlock() == start);
            return current;
        }

        /// <summary>
        /// Collects the enclosing blocks from nearest to outermost by repeatedly calling
        /// GetSurroundParentBlock.
        /// </summary>
        public BlockCollection GetSurroundParentBlocks()
        {
            var blocks = new BlockCollection();
            for (var block = GetSurroundParentBlock(); block != null; block = block.GetSurroundParentBlock())
            {
                blocks.Add(block);
            }
            return blocks;
        }

        /// <summary>
        /// Lazy form of the same walk, so callers that find what they need early can stop without
        /// visiting every ancestor.
        /// </summary>
        public IEnumerable<Block> GetSurroundParentBlocksAsEnumerable()
        {
            var surroundParent = GetSurroundParentBlock();
            while (surroundParent != null)
            {
                yield return surroundParent;
                surroundParent = surroundParent.GetSurroundParentBlock();
            }
        }

        /// <summary>
        /// Returns the nearest enclosing block whose type name, compared in lowercase, is one of
        /// the loop types. Returns null when there is none.
        /// </summary>
        public Block GetSurroundLoopBlock()
        {
            foreach (var block in GetSurroundParentBlocksAsEnumerable())
            {
                var typeName = block.TypeName.ToLowerInvariant();
                if (_loopTypeNames.Contains(typeName))
                {
                    return block;
                }
            }

            return null;
        }

        /// <summary>
        /// True when any enclosing block is disabled. IsDisabled and the context menu use this, so
        /// a disabled block also greys out the blocks nested inside it.
        /// </summary>
        public bool IsOneOfTheSurroundParentBlocksDisabled()
        {
            foreach (var block in GetSurroundParentBlocksAsEnumerable())
            {
                if (!block.Enabled)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unordered requests return the live ChildBlocks collection itself, not a copy. Ordered
        /// requests build a new list: the attached blocks of each input in input order, followed by
        /// the next block.
        /// </summary>
        public BlockCollection GetChildBlocks(bool ordered = false)
        {
            if (!ordered)
            {
                return ChildBlocks;
            }

            var collection = new BlockCollection();
            foreach (Input input in Inputs)
            {
                if (input.Connection != null)
                {
                    var target = input.Connection.TargetBlock;
                    if (target != null)
                    {
                        collection.Add(target);
                    }
                }
            }

            var next = GetNextBlock();
            if (next != null)
            {
                collection.Add(next);
            }

            return collection;
        }

        /// <summary>
        /// Depth-first, with this block first. Because child blocks include the next block, the
        /// result also contains every block below this one in the stack.
        /// </summary>
        public BlockCollection GetDescendantBlocks(bool ordered)
        {
            var collection = new BlockCollection { this };
            foreach (Block block in GetChildBlocks(ordered))
            {
                collection.AddRange(block.GetDescendantBlocks(ordered));
            }
            return collection;
        }

        /// <summary>
        /// Ignores null and blocks that are already present, so calling this twice with the same
        /// block leaves one entry.
        /// </summary>
        public void AddChildBlock(Block childBlock)
        {
            if (childBlock != null && !ChildBlocks.Contains(childBlock))
            {
                ChildBlocks.Add(childBlock);
            }
        }

        public void RemoveChildBlock(Block childBlock)
        {
            if (childBlock != null)
            {
                ChildBlocks.Remove(childBlock);
            }
        }

        /// <summary>
        /// Moves this block between parents and keeps three structures in step: the old parent's
        /// ChildBlocks, the new parent's ChildBlocks and the workspace's top-block list. When
        /// leaving a parent, the previous and output connections must already be disconnected, or a
        /// BlockException is thrown.
        /// </summary>
        public void SetParent(Block newParent)
        {
            var oldParent = ParentBlock;

            if (newParent == oldParent)
            {
                return; // Nothing to do.
            }

            if (oldParent != null)
            {
                oldParent.RemoveChildBlock(this);

                if (PreviousStatementConnection?.IsConnected() == true)
                {
                    throw new BlockException($"Still connected to previous block.");
                }

                if (OutputValueConnection?.IsConnected() == true)
                {
                    throw new BlockException($"Still connected to parent block.");
                }
            }
            else
            {
                // Having no old parent means this block was a top-level block, so it is removed
                // from the top-block list.
                Workspace.RemoveTopBlock(this);
            }

            ParentBlock = newParent;

            if (newParent != null)
            {
                newParent.AddChildBlock(this);
            }
            else
            {
                // A failure to register as a top-level block is logged and not rethrown.
                try
                {
                    Workspace.AddTopBlock(this);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            }

            // The parent that gained or lost the child is marked dirty so that it re-measures
            // around the change.
            if (newParent == null)
            {
                if (oldParent != null)
                {
                    oldParent.SetDirty();
                }
            }
            else
            {
                newParent?.SetDirty();
            }
        }

        /// <summary>
        /// Pairs connections by their position in GetConnections on both blocks; this is used for
        /// insertion markers, which mirror a real block. For example, if the other block lists
        /// [output, input A, input B] and the other connection is input B at index 2, this block's
        /// index-2 connection is returned. Throws when the list lengths differ, and returns null
        /// when the connection is not in its own block's list.
        /// </summary>
        public Connection GetMatchingConnection(Connection otherConnection)
        {
            var thisConnections = GetConnections();
            var otherConnections = otherConnection
                .GetOrThrowIfNull(nameof(otherConnection))
                .SourceBlock.GetConnections();
            if (thisConnections.Count != otherConnections.Count)
            {
                throw new BlockException("The length of the connection lists did not match. The block may need to override the UpdateDynamicInputsForMarker method to work correctly.");
            }
            for (int i = 0; i < otherConnections.Count; i++)
            {
                if (otherConnections[i] == otherConnection)
                {
                    return thisConnections[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Searches every input's fields in order and returns the first field with the given name,
        /// or null when none matches.
        /// </summary>
        public Field GetField(string name)
        {
            foreach (var input in Inputs)
            {
                foreach (var field in input.Fields)
                {
                    if (field.Name == name)
                    {
                        return field;
                    }
                }
            }

            return null;
        }

        public object GetFieldValue(string name)
        {
            var field = GetField(name);
            return field?.GetValue();
        }

        /// <summary>
        /// When T is a non-nullable value type and the field is missing or holds null, the unboxing
        /// cast throws.
        /// </summary>
        public T GetFieldValue<T>(string name)
        {
            var field = GetField(name);
            return (T)field?.GetValue();
        }

        /// <summary>
        /// Unlike GetFieldValue, a missing field is an error here. A successful set flags a change
        /// in outline geometry.
        /// </summary>
        public void SetFieldValue(object newValue, string name)
        {
            var field = GetField(name);

            if (field == null)
            {
                throw new BlockException($"Field {name} not found.");
            }

            field.SetValue(newValue);

            SetOutlineGeometryChanged(true);
        }

        /// <summary>
        /// Unnamed inputs are always appended. Named inputs are checked for duplicates by the
        /// collection. SetDirty schedules the re-measure that draws the new row.
        /// </summary>
        public DummyInput AppendDummyInput(string name = null)
        {
            var input = new DummyInput(this, name);
            if (StringExtensions.IsNullOrEmpty(name))
            {
                Inputs.Add(input);
            }
            else
            {
                Inputs.AddOrThrowIfNameExists(input);
            }

            SetDirty();

            return input;
        }

        /// <summary>
        /// Same rules as AppendDummyInput, applied to a value input.
        /// </summary>
        public ValueInput AppendValueInput(string name)
        {
            var input = new ValueInput(this, name);
            if (StringExtensions.IsNullOrEmpty(name))
            {
                Inputs.Add(input);
            }
            else
            {
                Inputs.AddOrThrowIfNameExists(input);
            }

            SetDirty();

            return input;
        }

        /// <summary>
        /// Inserts at the reference input's index, which pushes the reference input one place back.
        /// A BlockException is thrown when referenceName is empty or names no input. With
        /// throwIfNameExists set to false, duplicate handling is left to the collection's ignore
        /// variant.
        /// </summary>
        public ValueInput AppendValueInputBefore(string name, string referenceName, bool throwIfNameExists = true)
        {
            if (StringExtensions.IsNotNullOrEmpty(referenceName))
            {
                var referenceInput = Inputs[referenceName];
                if (referenceInput != null)
                {
                    var insertIndex = Inputs.IndexOf(referenceInput);
                    var newInput = new ValueInput(this, name);

                    if (StringExtensions.IsNullOrEmpty(name))
                    {
                        Inputs.Insert(insertIndex, newInput);
                    }
                    else if (throwIfNameExists)
                    {
                        Inputs.InsertAtOrThrowIfNameExists(insertIndex, newInput);
                    }
                    else
                    {
                        Inputs.InsertAtOrIgnoreIfNameExists(insertIndex, newInput);
                    }

                    SetDirty();

                    return newInput;
                }
            }

            throw new BlockException("Unable to append new value input.");
        }

        /// <summary>
        /// Inserts one place after the reference input and appends when that position is past the
        /// end. For example, with inputs [A, B] and reference B at index 1, the insert index
        /// becomes 2, which equals Count, so the input is added at the end.
        /// </summary>
        public ValueInput AppendValueInputAfter(string name, string referenceName, bool throwIfNameExists = true)
        {
            if (StringExtensions.IsNotNullOrEmpty(referenceName))
            {
                var referenceInput = Inputs[referenceName];
                if (referenceInput != null)
                {
                    var insertIndex = Inputs.IndexOf(referenceInput);
                    var newInput = new ValueInput(this, name);

                    insertIndex++;

                    if (StringExtensions.IsNullOrEmpty(name))
                    {
                        if (insertIndex == Inputs.Count)
                        {
                            Inputs.Add(newInput);
                        }
                        else
                        {
                            Inputs.Insert(insertIndex, newInput);
                        }
                    }
                    else if (insertIndex == Inputs.Count)
                    {
                        if (throwIfNameExists)
                        {
                            Inputs.AddOrThrowIfNameExists(newInput);
                        }
                        else
                        {
                            Inputs.AddOrIgnoreIfNameExists(newInput);
                        }
                    }
                    else if (throwIfNameExists)
                    {
                        Inputs.InsertAtOrThrowIfNameExists(insertIndex, newInput);
                    }
                    else
                    {
                        Inputs.InsertAtOrIgnoreIfNameExists(insertIndex, newInput);
                    }

                    SetDirty();

                    return newInput;
                }
            }

            throw new BlockException("Unable to append new value input.");
        }

        /// <summary>
        /// Same rules as AppendDummyInput, applied to a statement input.
        /// </summary>
        public StatementInput AppendStatementInput(string name)
        {
            var input = new StatementInput(this, name);
            if (StringExtensions.IsNullOrEmpty(name))
            {
                Inputs.Add(input);
            }
            else
            {
                Inputs.AddOrThrowIfNameExists(input);
            }

            SetDirty();

            return input;
        }

        /// <summary>
        /// Mirrors AppendValueInputBefore for statement inputs, including the exception thrown when
        /// the reference input is missing.
        /// </summary>
        public StatementInput AppendStatementInputBefore(string name, string referenceName, bool throwIfNameExists = true)
        {
            if (StringExtensions.IsNotNullOrEmpty(referenceName))
            {
                var referenceInput = Inputs[referenceName];
                if (referenceInput != null)
                {
                    var insertIndex = Inputs.IndexOf(referenceInput);
                    var newInput = new StatementInput(this, name);

                    if (StringExtensions.IsNullOrEmpty(name))
                    {
                        Inputs.Insert(insertIndex, newInput);
                    }
                    else if (throwIfNameExists)
                    {
                        Inputs.InsertAtOrThrowIfNameExists(insertIndex, newInput);
                    }
                    else
                    {
                        Inputs.InsertAtOrIgnoreIfNameExists(insertIndex, newInput);
                    }

                    SetDirty();

                    return newInput;
                }
            }

            throw new BlockException("Unable to append new value input.");
        }

        /// <summary>
        /// Mirrors AppendValueInputAfter for statement inputs, including appending when the
        /// reference input is last.
        /// </summary>
        public StatementInput AppendStatementInputAfter(string name, string referenceName, bool throwIfNameExists = true)
        {
            if (StringExtensions.IsNotNullOrEmpty(referenceName))
            {
                var referenceInput = Inputs[referenceName];
                if (referenceInput != null)
                {
                    var insertIndex = Inputs.IndexOf(referenceInput);
                    var newInput = new StatementInput(this, name);

                    insertIndex++;

                    if (StringExtensions.IsNullOrEmpty(name))
                    {
                        if (insertIndex == Inputs.Count)
                        {
                            Inputs.Add(newInput);
                        }
                        else
                        {
                            Inputs.Insert(insertIndex, newInput);
                        }
                    }
                    else if (insertIndex == Inputs.Count)
                    {
                        if (throwIfNameExists)
                        {
                            Inputs.AddOrThrowIfNameExists(newInput);
                        }
                        else
                        {
                            Inputs.AddOrIgnoreIfNameExists(newInput);
                        }
                    }
                    else if (throwIfNameExists)
                    {
                        Inputs.InsertAtOrThrowIfNameExists(insertIndex, newInput);
                    }
                    else
                    {
                        Inputs.InsertAtOrIgnoreIfNameExists(insertIndex, newInput);
                    }

                    SetDirty();

                    return newInput;
                }
            }

            throw new BlockException("Unable to append new value input.");
        }

        /// <summary>
        /// Returning right after the removal means the foreach never continues over the changed
        /// collection. By default a missing name returns false; with quiet set to false it throws
        /// instead.
        /// </summary>
        public bool RemoveInput(string name, bool quiet = true)
        {
            foreach (var input in Inputs)
            {
                if (input.Name == name)
                {
                    Inputs.Remove(name);
                    input.Dispose();
                    SetDirty();
                    return true;
                }
            }

            if (!quiet)
            {
                throw new BlockException($"Input not found: {name}");
            }

            return false;
        }

        /// <summary>
        /// Works on a snapshot array, so inputs can be removed while looping. For example, the
        /// prefix "ITEM" removes "ITEM0" and "ITEM1" in one call. With bumpAway set, an attached
        /// block is disconnected and bumped away before its input is disposed. Inputs without a
        /// name are never matched.
        /// </summary>
        public bool RemoveInputWhereNameStartsWith(string value, bool quiet = true, bool bumpAway = false)
        {
            var removed = 0;

            foreach (var input in Inputs.ToArray())
            {
                if (input.Name != null && input.Name.StartsWith(value))
                {
                    if (bumpAway && input.IsConnected())
                    {
                        var connection = input.Connection.TargetConnection;
                        input.Connection.Disconnect();
                        connection.BumpAwayFrom(input.Connection);
                    }
                    Inputs.Remove(input.Name);
                    input.Dispose();
                    removed++;
                }
            }

            if (removed > 0)
            {
                SetDirty();
                return true;
            }

            if (!quiet)
            {
                throw new BlockException($"Input not found where name starts with: {value}");
            }

            return false;
        }

        /// <summary>
        /// Returns the first value input in input order, or null when the block has none.
        /// </summary>
        public Input GetFirstValueInput()
        {
            return Inputs.OfType<ValueInput>().FirstOrDefault();
        }

        public Input GetInput(string name)
        {
            return Inputs[name];
        }

        public IEnumerable<Input> GetInputsWhereNameStartsWith(string value)
        {
            foreach (var input in Inputs)
            {
                if (input.Name != null && input.Name.StartsWith(value))
                {
                    yield return input;
                }
            }
        }

        /// <summary>
        /// Each link in the chain is null-propagated, so a missing input or an empty input both
        /// return null.
        /// </summary>
        public Block GetInputTargetBlock(string name)
        {
            var input = GetInput(name);
            return input?.Connection?.TargetBlock;
        }

        public Type GetInputTargetBlockType(string name)
        {
            var input = GetInput(name);
            return input?.Connection?.TargetBlock?.GetType();
        }

        public string GetInputTargetBlockTypeName(string name)
        {
            var input = GetInput(name);
            return input?.Connection?.TargetBlock?.TypeName;
        }

        /// <summary>
        /// Ignored while the block is invalid, so the error colour cannot be painted over. The
        /// number goes through ColorHelper to become the stored Hue, and the primary, secondary and
        /// tertiary colours are derived from it. forceUpdate re-applies an unchanged value.
        /// </summary>
        public void SetColour(uint value, bool forceUpdate = false)
        {
            if (!IsValid)
            {
                return;
            }

            if (forceUpdate || Hue == null || Hue.Value != value)
            {
                _colourDefined = true;
                Hue = (uint)ColorHelper.ConvertValueToHue(value);
                Colour = ColorHelper.ConvertHsvToColor(Hue.Value);
                SecondaryColour = ColorHelper.CreateSecondaryColour(Colour);
                TertiaryColour = ColorHelper.CreateTertiaryColour(Colour);
                SetDirty();
                SetOutlineDirty();
            }
        }

        /// <summary>
        /// Setting a Color directly clears Hue, so the colour menu item and SetIsValid then treat
        /// the block as having a colour and no hue.
        /// </summary>
        public void SetColour(Color value, bool forceUpdate = false)
        {
            if (!IsValid)
            {
                return;
            }

            if (forceUpdate || Colour != value)
            {
                _colourDefined = true;
                Hue = null;
                Colour = value;
                SecondaryColour = ColorHelper.CreateSecondaryColour(Colour);
                TertiaryColour = ColorHelper.CreateTertiaryColour(Colour);
                SetDirty();
                SetOutlineDirty();
            }
        }

        /// <summary>
        /// A block that is disabled, either itself or through any enclosing block, uses the fixed
        /// disabled colours instead of its own.
        /// </summary>
        public Color GetSecondaryColour()
        {
            if (IsDisabled())
            {
                return Constants.BlockDisableSecondaryColour;
            }

            return SecondaryColour;
        }

        public Color GetTertiaryColour()
        {
            if (IsDisabled())
            {
                return Constants.BlockDisableTertiaryColour;
            }

            return TertiaryColour;
        }

        /// <summary>
        /// Comparing the nullable property with a bool treats null as different, so the first call
        /// always stores a value and marks the block dirty.
        /// </summary>
        public void SetInputsInline(bool value)
        {
            if (InputsInline != value)
            {
                InputsInline = value;
                SetDirty();
                SetOutlineGeometryChanged(true);
            }
        }

        /// <summary>
        /// An explicit setting always wins. Otherwise two adjacent dummy inputs mean external
        /// layout (false), and a value input followed by a dummy input means inline (true). For
        /// example, [Value, Dummy] gives true, [Dummy, Dummy, Value] gives false, and anything else
        /// gives false.
        /// </summary>
        public bool GetInputsInline()
        {
            if (InputsInline.HasValue)
            {
                return InputsInline.Value;
            }

            for (var i = 1; i < Inputs.Count; i++)
            {
                if (Inputs[i - 1].IsDummyInput() && Inputs[i].IsDummyInput())
                {
                    return false;
                }
            }

            for (var i = 1; i < Inputs.Count; i++)
            {
                if (Inputs[i - 1].IsValueInput() && Inputs[i].IsDummyInput())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A previous-statement connection and an output cannot exist together, so adding one while
        /// an output exists throws. The type check list is re-applied even when the connection
        /// already existed. Removal requires the connection to be disconnected first.
        /// </summary>
        public void SetPreviousStatement(bool value, params string[] check)
        {
            if (value)
            {
                if (PreviousStatementConnection == null)
                {
                    if (OutputValueConnection != null)
                    {
                        throw new BlockException($"Remove output connection prior to adding previous statement connection.");
                    }

                    PreviousStatementConnection = new PreviousStatementConnection(this);
                    SetDirty();
                }

                PreviousStatementConnection.SetCheck(check);
            }
            else
            {
                if (PreviousStatementConnection != null)
                {
                    if (PreviousStatementConnection.IsConnected())
                    {
                        throw new BlockException($"Must disconnect previous statement connection before removing connection.");
                    }

                    PreviousStatementConnection.Dispose();
                    PreviousStatementConnection = null;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Mirror of SetPreviousStatement: adding an output while a previous-statement connection
        /// exists throws, and removing it requires it to be disconnected.
        /// </summary>
        public void SetOutput(bool value, params string[] check)
        {
            if (value)
            {
                if (OutputValueConnection == null)
                {
                    if (PreviousStatementConnection != null)
                    {
                        throw new BlockException($"Remove previous connection prior to adding output connection.");
                    }

                    OutputValueConnection = new OutputValueConnection(this);
                    SetDirty();
                }

                OutputValueConnection.SetCheck(check);
            }
            else
            {
                if (OutputValueConnection != null)
                {
                    if (OutputValueConnection.IsConnected())
                    {
                        throw new BlockException($"Must disconnect output connection before removing connection.");
                    }

                    OutputValueConnection.Dispose();
                    OutputValueConnection = null;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// No exclusivity check is made here, so a next-statement connection can coexist with
        /// either of the other two connections.
        /// </summary>
        public virtual void SetNextStatement(bool value, params string[] check)
        {
            if (value)
            {
                if (NextStatementConnection == null)
                {
                    NextStatementConnection = new NextStatementConnection(this);
                    SetDirty();
                }

                NextStatementConnection.SetCheck(check);
            }
            else
            {
                if (NextStatementConnection != null)
                {
                    if (NextStatementConnection.IsConnected())
                    {
                        throw new BlockException($"Must disconnect next statement before removing connection.");
                    }

                    NextStatementConnection.Dispose();
                    NextStatementConnection = null;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// A string tooltip is returned as it is. A function tooltip is evaluated on every call.
        /// Any other kind of tooltip gives null.
        /// </summary>
        public virtual string GetToolTip()
        {
            if (ToolTip is string toolTip)
            {
                return toolTip;
            }
            else if (ToolTip is Func<string> function)
            {
                return function();
            }

            return null;
        }

        /// <summary>
        /// Blank text is ignored, so the existing tooltip is kept rather than cleared.
        /// </summary>
        public virtual void SetToolTip(string text)
        {
            if (text.IsNotNullOrWhiteSpace())
            {
                ToolTip = text;
            }
        }

        public virtual void SetToolTip(Func<string> func)
        {
            if (func != null)
            {
                ToolTip = func;
            }
        }

        public bool HasWarningText()
        {
            return StringExtensions.IsNotNullOrWhiteSpace(Warning);
        }

        public string GetWarningText()
        {
            return Warning.IsNullOrWhiteSpace() ? null : Warning;
        }

        /// <summary>
        /// Blank text is stored as null, so HasWarningText and GetWarningText agree.
        /// </summary>
        public void SetWarningText(string text)
        {
            Warning = text.IsNullOrWhiteSpace() ? null : text;

            SetDirty();

            SetOutlineGeometryChanged(true); // Necessary because of right border spacing.
        }

        public bool HasCommentText()
        {
            return StringExtensions.IsNotNullOrWhiteSpace(Comment);
        }

        public string GetCommentText()
        {
            return Comment.IsNullOrWhiteSpace() ? null : Comment;
        }

        /// <summary>
        /// Same normalisation as SetWarningText. Code generation and ToXml skip the comment when it
        /// is null.
        /// </summary>
        public void SetCommentText(string text)
        {
            Comment = text.IsNullOrWhiteSpace() ? null : text;

            SetDirty();

            SetOutlineGeometryChanged(true); // Necessary because of right border spacing.
        }

        public bool GetIsInsertionMarker()
        {
            return IsInsertionMarker;
        }

        /// <summary>
        /// Only an actual change marks the block dirty.
        /// </summary>
        public void SetIsInsertionMarker(bool value)
        {
            if (IsInsertionMarker != value)
            {
                IsInsertionMarker = value;
                SetDirty();
            }
        }

        /// <summary>
        /// Changes the collapsed state and rebuilds the summary row. If the currently selected
        /// block lies inside this block's subtree, which includes the stack below it, it is
        /// deselected. This block keeps its own selection. The check runs on expand as well as on
        /// collapse.
        /// </summary>
        public void SetCollapsed(bool value)
        {
            if (Collapsed != value)
            {
                Collapsed = value;

                UpdateCollapsed();

                var workspace = Workspace;
                var selectedBlock = workspace.SelectedBlock;
                if (selectedBlock != null && selectedBlock != this)
                {
                    var descendants = GetDescendantBlocks(false);
                    foreach (var descendant in descendants)
                    {
                        if (descendant == selectedBlock)
                        {
                            descendant.Deselect();
                            break;
                        }
                    }
                }

                SetDirty();
                SetOutlineGeometryChanged(true);
            }
        }

        /// <summary>
        /// Every descendant is marked dirty and repainted, because their colours come from
        /// IsDisabled, which also looks at enclosing blocks. An Enabled or Disabled event is raised
        /// for this block only.
        /// </summary>
        public void SetEnabled(bool value)
        {
            if (Enabled != value)
            {
                Enabled = value;

                var descendants = GetDescendantBlocks(false);
                foreach (var block in descendants)
                {
                    block.SetDirty();
                    block.SetOutlineDirty();
                }

                Blockx.Events.RaiseBlockChangedEvent(this, value ? EventIDs.Enabled : EventIDs.Disabled);
            }
        }

        public bool IsDisabled()
        {
            return !Enabled || IsOneOfTheSurroundParentBlocksDisabled();
        }
        
        /// <summary>
        /// Shows or hides every input except the summary input. Expanding removes the summary
        /// input. Collapsing computes the summary text and either updates the existing label or
        /// creates the summary input with an optional warning box and a label. The subclass hook
        /// runs before the text is built.
        /// </summary>
        public void UpdateCollapsed()
        {
            var inputName = Constants.CollapsedInputName;
            var fieldName = Constants.CollapsedFieldName;

            foreach (var input in Inputs)
            {
                if (input.Name != inputName)
                {
                    input.SetVisible(!Collapsed);
                }
            }

            if (!Collapsed)
            {
                // Removal is quiet by default, so expanding a block that has no summary input is
                // not an error.
                RemoveInput(inputName);

                UpdateAfterCollapsedChanged();

                return;
            }

            UpdateAfterCollapsedChanged();

            // The text is computed after the hook runs, so it reflects any inputs the subclass has
            // changed.
            var collapsedText = ToCollapsedText();

            // An existing label only has its text updated, and nothing new is appended.
            if (GetField(fieldName) is FieldLabel fieldLabel)
            {
                fieldLabel.Text = collapsedText;
                return;
            }

            // Reuses the summary input if it exists without a label. The warning box is appended
            // before the label, so it appears first in the row.
            var collapsed = GetInput(inputName) ?? AppendDummyInput(inputName);
            if (HasWarningText())
            {
                collapsed.AppendField(new FieldWarningBox());
            }
            collapsed.AppendField(new FieldLabel(collapsedText), fieldName);
        }

        /// <summary>
        /// Builds the summary from ToTokens. Parentheses around a single token are removed, and the
        /// tokens are joined with spaces, except after "(" and before ")". The result is trimmed
        /// and cut to maxLength including "...". For example, a 40-character text with a maxLength
        /// of 30 becomes its first 27 characters plus "..."; a maxLength of 0 or less disables the
        /// cut.
        /// </summary>
        protected virtual string ToCollapsedText(int maxLength = 30, string emptyToken = "?")
        {
            if (Constants.ShowHumanReadableCollapseText)
            {
                var tokens = ToTokens();
                if (tokens.Count > 2)
                {
                    // Here we remove parentheses that surround a single token.
                    for (var i = 2; i < tokens.Count; i++)
                    {
                        if ("(" == tokens[i - 2] && ")" == tokens[i])
                        {
                            // The inner token moves into the slot of "(". Then ")" is removed
                            // before "(", removing the higher index first, so the lower index
                            // stays valid.
                            tokens[i - 2] = tokens[i - 1];
                            tokens.RemoveAt(i);       // Paren: ")"
                            tokens.RemoveAt(i - 1);   // Paren: "("
                            // Stepping back by two, together with the loop's own increment,
                            // resumes at i - 1, but never below 2. This lets nested single-token groups collapse
                            // repeatedly. Example: ["(", "(", "x", ")", ")"] first becomes ["(",
                            // "x", ")"] and then ["x"].
                            i = Math.Max(i - 2, 1);   // Start again at previous index!
                        }
                    }
                }

                // prev holds the last character of the previous token, so any token ending in "("
                // also suppresses the following space.
                var prev = string.Empty;
                // For example, ["len", "(", "a", "b", ")"] joins to " len (a b)", and the trim
                // below gives "len (a b)".
                var text = tokens.Aggregate(string.Empty, (acc, cur) =>
                {
                    var toadd = prev == "(" || cur == ")" ? string.Empty : " ";
                    var result = acc + toadd + cur;
                    prev = cur.Length > 0 ? cur[cur.Length - 1].ToString() : string.Empty;
                    return result;
                });

                text = text?.Trim() ?? "???";
                if (maxLength > 0 && text.Length > maxLength)
                {
                    text = text.Substring(0, maxLength - 3) + "...";
                }

                return text;
            }
            else
            {
                // With human-readable text turned off, every collapsed block shows the same fixed
                // label.
                return "COLLAPSED";
            }
        }

        /// <summary>
        /// Collects the text of each field in input order. It then recurses into each attached
        /// block, wrapping the result in parentheses when the connection's type check names Boolean
        /// or Number. An empty input connection contributes "?". Only the first block of a
        /// statement input is visited, because ToTokens never follows next connections.
        /// </summary>
        protected virtual IList<string> ToTokens()
        {
            var tokens = new List<string>();

            // Uses this connection's type check and falls back to the connected side's check when
            // this one is empty. The element match is exact, so "Number" matches but "number" does
            // not.
            bool shouldAddParentheses(Connection connection)
            {
                // Grab the expected 'type' of the remote input.
                var expectedType = connection.GetCheck();

                // If the type is not defined yet, we also check the target connection (local input) for its type.
                if ((expectedType == null || expectedType.Length == 0) && connection.TargetConnection != null)
                {
                    expectedType = connection.TargetConnection.GetCheck();
                }

                // The type of the connection is defined, so we check for a known 'type' to see if it's a value type (bool or number).
                return expectedType != null && expectedType.Length != 0
                    && (expectedType.Contains("Boolean") || expectedType.Contains("Number"));
            }

            foreach (var input in Inputs)
            {
                if (input.Name == Constants.CollapsedInputName)
                {
                    continue;
                }

                foreach (var field in input.Fields)
                {
                    tokens.Add(field.GetText());
                }

                if (input.Connection != null)
                {
                    var block = input.Connection.TargetBlock;
                    if (block != null)
                    {
                        // Wrap with parentheses if input type is 'Boolean' or 'Number'.
                        var addParens = shouldAddParentheses(input.Connection);

                        if (addParens)
                        {
                            tokens.Add("(");
                        }

                        tokens.AddRange(block.ToTokens());

                        if (addParens)
                        {
                            tokens.Add(")");
                        }
                    }
                    else
                    {
                        tokens.Add("?");
                    }
                }
            }

            return tokens;
        }

        /// <summary>
        /// Reads the flag that SetOutlineGeometryChanged stores. This class never resets it itself.
        /// </summary>
        public bool HasOutlineGeometryChanged()
        {
            return _hasOutlineGeometryChanged;
        }

        public void SetOutlineGeometryChanged(bool value)
        {
            _hasOutlineGeometryChanged = value;
        }

        /// <summary>
        /// Relies on the outline renderer sitting at index 0. Before the first measure, Children is
        /// empty and indexing it throws.
        /// </summary>
        public OutlineGeometryInfo GetOutlineGeometryInfo()
        {
            if (Children[0] is BlockOutlineRenderer renderer)
            {
                return renderer.GetOutlineGeometryInfo();
            }

            return null;
        }

        /// <summary>
        /// Writes the block's bounds relative to the workspace into X and Y, so the Canvas position
        /// matches where the block is drawn. WrapInBlock calls this before detaching the block.
        /// Errors are logged.
        /// </summary>
        public void SetCurrentPosition()
        {
            try
            {
                var bounds = this.GetBoundsRelativeTo(Workspace);
                MoveTo(bounds.X, bounds.Y);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        public bool HasValueInputs()
        {
            return Inputs.Any(i => i.IsValueInput());
        }

        public int GetValueInputCount()
        {
            return Inputs.Count(i => i.IsValueInput());
        }

        /// <summary>
        /// The inline toggle is offered only when some pair of adjacent inputs contains no
        /// statement input, and never while collapsed. For example, [Value, Value] gives true and
        /// [Value, Statement, Value] gives false.
        /// </summary>
        public bool CanValueInputSwitch()
        {
            if (!Collapsed)
            {
                for (var i = 1; i < Inputs.Count; i++)
                {
                    if (!Inputs[i - 1].IsStatementInput() && !Inputs[i].IsStatementInput())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Default blocks offer no quick-wrap. IsQuickWrapPossible needs this to be true, together
        /// with an output and not being an insertion marker.
        /// </summary>
        public virtual bool HasDefaultQuickWrapBlock()
        {
            return false;
        }

        public virtual string GetDefaultQuickWrapTooltip()
        {
            return null;
        }

        public virtual string GetDefaultQuickWrapBlockXml()
        {
            return null;
        }

        /// <summary>
        /// Looks only at the first entry of the connection's type check. Any of the four listed
        /// type names returns true.
        /// </summary>
        public virtual bool HasDefaultQuickAddBlock(Connection connection)
        {
            if (connection != null)
            {
                var check = connection.GetCheck();

                if (check?.Length > 0)
                {
                    if (check[0] == "String" ||
                        check[0] == "Number" ||
                        check[0] == "Boolean" ||
                        check[0] == "Luadate")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fills the format resource with the type's display text. For example, a "Number" check
        /// gets the number type text. Other checks return null.
        /// </summary>
        public virtual string GetDefaultQuickAddTooltip(Connection connection)
        {
            if (connection != null)
            {
                var check = connection.GetCheck();

                if (check?.Length > 0)
                {
                    var tooltip = Loc("Block_QuickAdd_AddSimple_0_Block");

                    if (check[0] == "String")
                    {
                        return string.Format(tooltip, Loc("_General_TypeText_String"));
                    }
                    else if (check[0] == "Number")
                    {
                        return string.Format(tooltip, Loc("_General_TypeText_Number"));
                    }
                    else if (check[0] == "Boolean")
                    {
                        return string.Format(tooltip, Loc("_General_TypeText_Boolean"));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the block type name to create, as an object so that subclasses can return other
        /// kinds of value. For example, a "String" check gives "text_2".
        /// </summary>
        public virtual object GetDefaultQuickAddBlock(Connection connection)
        {
            if (connection != null)
            {
                var check = connection.GetCheck();

                if (check?.Length > 0)
                {
                    if (check[0] == "String")
                    {
                        return "text_2";
                    }
                    else if (check[0] == "Number")
                    {
                        return "math_number";
                    }
                    else if (check[0] == "Boolean")
                    {
                        return "logic_boolean";
                    }
                }
            }

            return null;
        }

        protected virtual bool UseWrappingBlockOptionsForContextMenu()
        {
            return true;
        }

        protected virtual ContextMenuOptions GetWrappingBlockOptionsForContextMenu()
        {
            return null;
        }

        /// <summary>
        /// Context menu actions are identified by each MenuItem's Tag string.
        /// </summary>
        protected virtual string GetContextMenuActionID(object sender)
        {
            return (sender as MenuItem)?.Tag as string;
        }

        /// <summary>
        /// Builds the menu once, lazily, from OnContextMenuOpening. Each item carries a Tag that
        /// OnContextMenuItemClicked and UpdateContextMenu switch on, and the headers set here are
        /// rewritten by UpdateContextMenu on every opening. The positional overload is called at
        /// fixed points so that subclasses can insert their own items.
        /// </summary>
        protected virtual void CreateContextMenu()
        {
            var contextMenu = new FlatContextMenu();

            CreateContextMenu(contextMenu, ContextMenuBlockPositions.AtTheStart);

            // Duplicate
            var menuItem = new MenuItem { Header = Loc("_General_Duplicate"), Tag = "DUPLICATE" };
            menuItem.Click += OnContextMenuItemClicked;
            contextMenu.Items.Add(menuItem);

            // Copy
            menuItem = new MenuItem { Header = Loc("_General_Copy"), Tag = "COPY" };
            menuItem.Click += OnContextMenuItemClicked;
            contextMenu.Items.Add(menuItem);

            // Add | Edit comment
            if (!(this is ICommentBlock))
            {
                menuItem = new MenuItem { Header = Loc("Block_AddComment"), Tag = "ADDCOMMENT" };
                menuItem.Click += OnContextMenuItemClicked;
                contextMenu.Items.Add(menuItem);
            }

            CreateContextMenu(contextMenu, ContextMenuBlockPositions.BeforeInputSwitch);
            // The inline toggle appears only when CanValueInputSwitch finds a pair of adjacent
            // inputs without a statement input.
            if (CanValueInputSwitch())
            {
                // Switch inputs
                menuItem = new MenuItem { Header = Loc("Block_InlineInputs"), Tag = "INPUTSINLINE" };
                menuItem.Click += OnContextMenuItemClicked;
                contextMenu.Items.Add(menuItem);
            }

            CreateContextMenu(contextMenu, ContextMenuBlockPositions.BeforeCollapse);

            // Collapse
            menuItem = new MenuItem { Header = Loc("Block_CollapseBlock"), Tag = "COLLAPSE" };
            menuItem.Click += OnContextMenuItemClicked;
            contextMenu.Items.Add(menuItem);

            CreateContextMenu(contextMenu, ContextMenuBlockPositions.BeforeSaveBlock);

            // Save as block
            menuItem = new MenuItem { Header = Loc("_General_SaveBlock"), Tag = "SAVEBLOCK" };
            menuItem.Click += OnContextMenuItemClicked;
            contextMenu.Items.Add(menuItem);

            CreateContextMenu(contextMenu, ContextMenuBlockPositions.BeforeDeleteBlock);

            // Delete
            menuItem = new MenuItem { Header = Loc("_General_DeleteBlock_1"), Tag = "DELETE" };
            menuItem.Click += OnContextMenuItemClicked;
            contextMenu.Items.Add(menuItem);

            CreateContextMenu(contextMenu, ContextMenuBlockPositions.BeforeDisableBlock);

            // Disable
            menuItem = new MenuItem { Header = Loc("_General_DisableBlock"), Tag = "DISABLE" };
            menuItem.Click += OnContextMenuItemClicked;
            contextMenu.Items.Add(menuItem);

            CreateContextMenu(contextMenu, ContextMenuBlockPositions.BeforeWrapIn);

            // Wrap in <custom from here>
            var options = GetWrappingBlockOptionsForContextMenu();
            // Each option becomes a "WRAPIN-" item with its key in upper case; for example,
            // "TONUMBER" gives "WRAPIN-TONUMBER". The base click handler has no branch for these
            // tags, and HandleDefaultQuickWrapActionID strips the prefix again for subclasses that
            // use it.
            if (options != null && options.Count > 0)
            {
                foreach (var pair in options)
                {
                    menuItem = new MenuItem { Header = Loc("Block_Wrap_in_0", pair.Value), Tag = $"WRAPIN-{pair.Key.ToUpperInvariant()}" };
                    menuItem.Click += OnContextMenuItemClicked;
                    contextMenu.Items.Add(menuItem);
                }
            }

            CreateContextMenu(contextMenu, ContextMenuBlockPositions.BeforeDebugItems);

            // Show blocks ...
            if (Workspace.ShowBlockParentOptionInContextMenu)
            {
                menuItem = new MenuItem { Header = Loc("_General_ShowRelatedBlocks"), Tag = "SHOWRELATEDBLOCKS" };
                menuItem.Click += OnContextMenuItemClicked;
                contextMenu.Items.Add(menuItem);
            }

            // Switch colour
            if (Workspace.ShowBlockColourOptionInContextMenu)
            {
                menuItem = new MenuItem { Header = Loc("_General_SwitchColour"), Tag = "SWITCHCOLOUR" };
                menuItem.Click += OnContextMenuItemClicked;
                contextMenu.Items.Add(menuItem);
            }

            if (Workspace.CopyBlockTypeNameToClipboardInContextMenu)
            {
                // Get block type name
                menuItem = new MenuItem { Header = Loc("Block_CopyType"), Tag = "COPYTYPENAME" };
                menuItem.Click += OnContextMenuItemClicked;
                contextMenu.Items.Add(menuItem);
            }

            CreateContextMenu(contextMenu, ContextMenuBlockPositions.AtTheEnd);

            ContextMenu = contextMenu;
        }

        protected virtual void CreateContextMenu(ContextMenu contextMenu, ContextMenuBlockPositions position)
        {
        }

        /// <summary>
        /// Blocks shown in the trash can get a separate menu whose only action is restoring the
        /// block.
        /// </summary>
        protected virtual void CreateContextMenuForTrashcan()
        {
            var contextMenu = new FlatContextMenu();

            var menuItem = new MenuItem { Header = "Restore", Tag = "RESTORE" };
            menuItem.Click += OnContextMenuItemForTrashcanClicked;
            contextMenu.Items.Add(menuItem);

            ContextMenu = contextMenu;
        }

        /// <summary>
        /// Runs on every opening, so headers and enabled states reflect the block's current
        /// collapsed, enabled, comment, layout and colour state.
        /// </summary>
        protected virtual void UpdateContextMenu()
        {
            if (ContextMenu != null)
            {
                var enabledAction = new Action<MenuItem, bool>((menuItem, value) =>
                {
                    if (value)
                    {
                        menuItem.IsEnabled = true;
                        menuItem.Foreground = FlatContextMenu.ForegroundActiveBrush;
                    }
                    else
                    {
                        menuItem.IsEnabled = false;
                        menuItem.Foreground = FlatContextMenu.ForegroundDeactiveBrush;
                    }
                });

                var useWrappingBlockOptions = UseWrappingBlockOptionsForContextMenu();

                var items = ContextMenu.Items
                    .OfType<MenuItem>();

                foreach (var item in items)
                {
                    var tag = item.Tag as string;

                    if (tag == "COLLAPSE")
                    {
                        item.Header = Loc(Collapsed ? "Block_ExpandBlock" : "Block_CollapseBlock");
                    }
                    else if (tag == "DISABLE")
                    {
                        item.Header = Loc(Enabled ? "_General_DisableBlock" : "_General_EnableBlock");
                        // The enable and disable item is greyed out whenever an enclosing block is
                        // disabled.
                        enabledAction(item, !IsOneOfTheSurroundParentBlocksDisabled());
                    }
                    else if (tag == "ADDCOMMENT")
                    {
                        item.Header = Loc(Comment.IsNotNullOrWhiteSpace() ? "Block_DeleteComment" : "Block_AddComment");
                    }
                    else if (tag == "SAVEBLOCK")
                    {
                        // The count covers this block, everything nested in it and the stack
                        // below. A count of 1 uses the singular label; for example, 3 uses the
                        // plural format with the arguments 3 and "s".
                        var descendants = GetDescendantBlocks(false);
                        var children = descendants.Count;
                        item.Header = children == 1 ? Loc("_General_SaveBlock") : Loc("Block_Save_0_Block_1_", children, children > 1 ? "s" : string.Empty);
                    }
                    else if (tag == "DELETE")
                    {
                        // The delete label leaves out the stack below. For example, 5 descendants
                        // minus 2 for the next block and its followers gives "3".
                        var descendants = GetDescendantBlocks(false);
                        var children = descendants.Count;
                        var nextBlock = GetNextBlock();
                        if (nextBlock != null)
                        {
                            children -= nextBlock.GetDescendantBlocks(false).Count;
                        }
                        item.Header = children == 1 ? Loc("_General_DeleteBlock_1") : Loc("Block_Delete_0_Block_1_", children, children > 1 ? "s" : string.Empty);
                    }
                    else if (tag == "INPUTSINLINE")
                    {
                        var inline = GetInputsInline();
                        item.Header = Loc(inline ? "Block_ExternalInputs" : "Block_InlineInputs");
                    }
                    else if (tag == "SWITCHCOLOUR")
                    {
                        item.Header = Hue != null ? Loc("Block_SwitchColour_0__1", Hue.Value) : Loc("_General_SwitchColour");
                    }
                    else if (tag == "COPYTYPENAME")
                    {
                        // Underscores are doubled because WPF menu headers treat a single
                        // underscore as an access-key marker and would hide it.
                        item.Header = Loc("Block_CopyType_0__1", TypeName.Replace("_", "__"));
                    }
                    else if (tag?.StartsWith("WRAPIN-") == true)
                    {
                        // Wrap-in items are hidden, not removed, when the subclass turns them off.
                        item.Visibility = useWrappingBlockOptions ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }

        protected virtual void UpdateContextMenuForTrashcan()
        {
        }

        /// <summary>
        /// An async void event handler cannot pass exceptions to a caller, so every branch runs
        /// inside the try and failures are logged.
        /// </summary>
        protected virtual async void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is MenuItem menuItem)
                {
                    var tag = menuItem.Tag as string;

                    if (tag == "DUPLICATE")
                    {
                        // Duplicating goes through the same text format as the clipboard: the
                        // block is serialized, a new block is parsed from that text, and it is
                        // pasted using the parsed bounds' size. NaN is passed for both
                        // coordinates.
                        var value = ClipboardHelper.CreateTextFormatFromBlock(this, double.NaN, double.NaN, true);
                        if (value != null)
                        {
                            var workspace = Workspace;
                            var block = ClipboardHelper.CreateBlockFromTextFormat(workspace, value, out Rect rect);

                            if (block != null)
                            {
                                workspace.PasteBlock(block, rect.Width, rect.Height);
                            }
                        }
                    }
                    else if (tag == "COPY")
                    {
                        ClipboardHelper.SetBlock(this, double.NaN, double.NaN);
                    }
                    else if (tag == "ADDCOMMENT")
                    {
                        if (HasCommentText())
                        {
                            SetCommentText(null);
                        }
                        else
                        {
                            // Sets a fixed placeholder comment and pumps the dispatcher, so the
                            // comment box field exists before its popup is opened.
                            SetCommentText("~*!^Comment##!!+~");

                            // The added field value is not yet available at this point,
                            // so we need to update the UI, and for this we need to give
                            // the dispatcher a chance to update the UI not just to render.
                            Application.Current.DoEvents();

                            if (Inputs.Count > 0)
                            {
                                // A collapsed block holds its comment box in the summary input.
                                // Otherwise it is looked for in the first input.
                                var input = Collapsed ? GetInput(Constants.CollapsedInputName) : Inputs[0];
                                var commentBox = input.Fields.GetFirstFieldOfType<FieldCommentBox>();
                                if (commentBox != null)
                                {
                                    commentBox.Control.OpenPopup();
                                }
                            }
                        }
                    }
                    else if (tag == "COLLAPSE")
                    {
                        SetCollapsed(!Collapsed);
                    }
                    else if (tag == "DISABLE")
                    {
                        SetEnabled(!Enabled);
                    }
                    else if (tag == "INPUTSINLINE")
                    {
                        var inline = GetInputsInline();
                        SetInputsInline(!inline);
                    }
                    else if (tag == "DELETE")
                    {
                        await Workspace.RemoveBlockWithWithDescendantBlocksAsync(this);
                    }
                    else if (tag == "SAVEBLOCK")
                    {
                        // The dialog comes from the workspace's factory. If the factory is missing
                        // or returns something other than an ISaveBlockDialog, a message is shown
                        // instead and nothing is saved.
                        var xml = ToXml();
                        var window = Workspace.HandleSaveBlockDialogCreateFunc?.Invoke(xml);
                        if (!(window is ISaveBlockDialog dialog) || window == null)
                        {
                            Workspace.ShowMessageBox("SaveBlock dialog not implemented.");
                            return;
                        }

                        window.ShowDialog();
                    }
                    else if (tag == "SHOWRELATEDBLOCKS")
                    {
                        // Builds a diagnostic text listing the block's root, parent, previous,
                        // next, top-of-stack, descendant and enclosing blocks, and shows it in a
                        // message box.
                        var sb = new StringBuilder();
                        var root = GetRootBlock();
                        var parent = ParentBlock;
                        var previous = GetPreviousBlock();
                        var next = GetNextBlock();
                        var topstack = GetTopStackBlock();
                        var descendants = GetDescendantBlocks(true);
                        var surrounding = GetSurroundParentBlock();
                        var surroundings = GetSurroundParentBlocks();

                        sb.AppendLine($"Current block: {GetType().Name}")
                            .AppendLine($"  > ID={ID}");

                        if (root != null)
                        {
                            sb.AppendLine($"Root block: {root.GetType().Name}")
                                .AppendLine($"  > ID={root.ID}");
                        }
                        else
                        {
                            sb.AppendLine("Root block:")
                                .AppendLine($"  > NONE");
                        }

                        if (parent != null)
                        {
                            sb.AppendLine($"Parent block: {parent.GetType().Name}")
                                .AppendLine($"  > ID={parent.ID}");
                        }
                        else
                        {
                            sb.AppendLine("Parent block:")
                                .AppendLine($"  > NONE");
                        }

                        if (previous != null)
                        {
                            sb.AppendLine($"Previous block: {previous.GetType().Name}")
                                .AppendLine($"  > ID={previous.ID}");
                        }
                        else
                        {
                            sb.AppendLine("Previous block:")
                                .AppendLine($"  > NONE");
                        }

                        if (next != null)
                        {
                            sb.AppendLine($"Next block: {next.GetType().Name}")
                                .AppendLine($"  > ID={next.ID}");
                        }
                        else
                        {
                            sb.AppendLine("Next block:")
                                .AppendLine($"  > NONE");
                        }

                        if (topstack != null)
                        {
                            sb.AppendLine($"Top stack block: {topstack.GetType().Name}")
                                .AppendLine($"  > ID={topstack.ID}");
                        }
                        else
                        {
                            sb.AppendLine("Top stack block:")
                                .AppendLine($"  > NONE");
                        }

                        if (descendants != null && descendants.Count > 0)
                        {
                            sb.AppendLine("Descendant blocks:");
                            foreach (var item in descendants)
                            {
                                sb.AppendLine($"  > {item.GetType().Name}");
                            }
                        }

                        if (surrounding != null)
                        {
                            sb.AppendLine($"Surround parent block: {surrounding.GetType().Name}")
                                .AppendLine($"  > ID={surrounding.ID}");

                            if (surroundings != null && surroundings.Count > 0)
                            {
                                sb.AppendLine("All surround parent blocks:");
                                foreach (var item in surroundings)
                                {
                                    sb.AppendLine($"  > {item.GetType().Name}");
                                }
                            }
                        }
                        else
                        {
                            sb.AppendLine("Surround parent block:")
                                .AppendLine($"  > NONE");
                        }

                        Workspace.ShowMessageBox(sb.ToString());
                    }
                    else if (tag == "SWITCHCOLOUR")
                    {
                        // A block without a hue starts the dialog at 0. When no factory dialog is
                        // available, the built-in dialog is created and owned by the workspace's
                        // window, so it is modal to that window. A confirmed value goes through
                        // SetColour, so it is ignored while the block is invalid.
                        var hue = Hue ?? 0;

                        var dialog = Workspace.HueValueDialogCreateFunc?.Invoke(hue, TypeName);
                        if (!(dialog is IHueValueDialog hueDialog) || dialog == null)
                        {
                            dialog = new HueValueDialog(Workspace, hue, TypeName)
                            {
                                Owner = Workspace.GetParentOfBaseType<Window>()
                            };
                            hueDialog = dialog as IHueValueDialog;
                        }

                        if (dialog.ShowDialog() == true)
                        {
                            SetColour(hueDialog.NewHue);
                        }
                    }
                    else if (tag == "COPYTYPENAME")
                    {
                        ClipboardHelper.SetBlockTypeName(this);
                    }
                    else if (tag == "COPYFORDESC")
                    {
                        // The base menu never creates this tag. A subclass item carrying it copies
                        // the block's compressed XML, passed through a helper's preparation
                        // method, to the clipboard.
                        Clipboard.SetText(Obdenix.Common.Helpers.GPTHelper.XmlCleaner.PrepareBlocksForAI(ToXml(true)));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Restoring looks up the enclosing trash can container and, when it has an ID, asks the
        /// trash can to add the block back at the root block's current workspace position.
        /// </summary>
        protected virtual async void OnContextMenuItemForTrashcanClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is MenuItem menuItem)
                {
                    var tag = menuItem.Tag as string;

                    if (tag == "RESTORE")
                    {
                        var container = this.GetParentOfTypeOrBaseType<TrashcanBlockContainer>();
                        if (container != null)
                        {
                            if (container.ID.IsNotNullOrWhiteSpace())
                            {
                                var root = GetRootBlock();
                                var block = root ?? this;
                                var coord = block.GetBoundsRelativeTo(block.Workspace);
                                block.Workspace.GetWorkspaceSurface()?.Trashcan?.AddBlockToWorkspace(container.ID, coord.TopLeft);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Opens the menu manually and marks the event handled, which replaces WPF's default
        /// opening. Inside the trash can the restore menu is used. Otherwise an active trash can
        /// view is hidden first, and the normal menu is built once and refreshed.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            if (!e.Handled)
            {
                if (IsInTrashcan())
                {
                    if (ContextMenu == null)
                    {
                        CreateContextMenuForTrashcan();
                    }

                    UpdateContextMenuForTrashcan();
                }
                else
                {
                    var workspace = Workspace;
                    var workspaceSurface = workspace.GetWorkspaceSurface();
                    if (workspaceSurface != null)
                    {
                        if (workspaceSurface.IsTrashcanViewActive())
                        {
                            workspaceSurface.HideTrashcanView();
                        }
                    }

                    // Show the block context menu.
                    if (ContextMenu == null)
                    {
                        CreateContextMenu();
                    }

                    UpdateContextMenu();
                }

                ContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shows the open-hand cursor over the block, and restores the default cursor when the
        /// mouse leaves.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            Cursor = Constants.CursorHandOpen;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            Cursor = null;
        }

        /// <summary>
        /// Any left click selects the block. Marking the event handled stops it from reaching
        /// ancestor handlers that are not registered for handled events. A second click within the
        /// double-click interval calls the subclass hook, and its errors are logged.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            Select();

            e.Handled = true;

            try
            {
                if (e.ClickCount == 2)
                {
                    HandleMouseDoubleClick();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        protected virtual void HandleMouseDoubleClick()
        {
        }

        /// <summary>
        /// A right click also selects the block, so the context menu always acts on the selected
        /// block.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);

            Select();

            e.Handled = true;
        }

        /// <summary>
        /// Does nothing when the block is already selected or lies in the trash can. Before the
        /// first arrange, the selection is queued at Background priority so it runs after layout.
        /// </summary>
        public void Select()
        {
            if (!IsSelected && !IsInTrashcan())
            {
                if (Rendered)
                {
                    SelectInternal();
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() => { SelectInternal(); }), DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// The adorner, BringToFront and Workspace.SelectedBlock are handled only when no adorner
        /// exists yet, so repeated calls do not stack adorners. The adorner layer lookup can return
        /// null, in which case no adorner is shown.
        /// </summary>
        private void SelectInternal()
        {
            IsSelected = true;
            SetOutlineDirty();

            var adornerLayer = AdornerLayer.GetAdornerLayer(Workspace);
            if (_selectionAdorner == null)
            {
                _selectionAdorner = new BlockSelectionAdorner(Workspace, this);
                adornerLayer?.Add(_selectionAdorner);
                BringToFront();
                Workspace.SelectedBlock = this;
            }
        }

        /// <summary>
        /// Reverses SelectInternal. Workspace.SelectedBlock is cleared only when an adorner
        /// existed.
        /// </summary>
        public void Deselect()
        {
            if (IsSelected)
            {
                IsSelected = false;
                SetOutlineDirty();

                var adornerLayer = AdornerLayer.GetAdornerLayer(Workspace);
                if (_selectionAdorner != null)
                {
                    adornerLayer?.Remove(_selectionAdorner);
                    _selectionAdorner = null;
                    Workspace.SelectedBlock = null;
                }
            }
        }

        /// <summary>
        /// Only the first call after a rebuild invalidates measure. Later calls leave the pending
        /// rebuild as it is until MeasureOverride clears Dirty.
        /// </summary>
        public void SetDirty()
        {
            if (!Dirty)
            {
                Dirty = true;
                InvalidateMeasure();
            }
        }

        /// <summary>
        /// Repaints only the outline renderer at index 0. Before the first measure there are no
        /// children, and the first measure draws the outline anyway.
        /// </summary>
        public void SetOutlineDirty()
        {
            if (Children.Count > 0)
            {
                Children[0].InvalidateVisual();
            }
        }

        protected bool IsQuickWrapPossible()
        {
            return HasOutput && !IsInsertionMarker && HasDefaultQuickWrapBlock();
        }

        /// <summary>
        /// The button takes its colours from the secondary colour at creation time. Later colour
        /// changes do not refresh them here.
        /// </summary>
        protected virtual QuickWrapButton CreateQuickWrapButton()
        {
            var brush = new SolidColorBrush(GetSecondaryColour());
            return new QuickWrapButton()
            {
                ToolTip = GetDefaultQuickWrapTooltip() ?? "QuickWrap",
                Fill = brush,
                Stroke = brush,
            };
        }

        /// <summary>
        /// Wrapping is queued with InvokeAsync, so the click event finishes before WrapInBlock
        /// removes this block, and with it the button, from the workspace. A null template means
        /// nothing happens.
        /// </summary>
        protected virtual void OnQuickWrapButtonClick(object sender, RoutedEventArgs e)
        {
            string xml;
            try
            {
                xml = GetDefaultQuickWrapBlockXml();
                if (xml != null)
                {
                    Dispatcher.InvokeAsync(new Action(() =>
                    {
                        WrapInBlock(xml);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Child layout is fixed: the outline renderer at index 0, the quick-wrap button at index 1
        /// for blocks with an output, then the row controls, and optionally a dragging renderer
        /// last. ArrangeOverride and SetOutlineDirty rely on these positions.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            BlockOutlineRenderer outlineRenderer = null;

            // A block with no inputs gets a placeholder label and the hue value 135, so that it
            // still has a visible shape.
            if (Inputs.Count == 0)
            {
                var input = AppendDummyInput();
                input.AppendField("empty block");
                SetColour(135);
            }

            if (Dirty)
            {
                RenderInfo.Create();

                if (Children.Count > 0)
                {
                    // Keeps the outline renderer and, when present, the quick-wrap button, and
                    // removes everything after them so that the row controls are added again from
                    // the new RenderInfo.
                    var index = 1;
                    // We increment the start index for the quick wrap button (if there is one).
                    if (HasOutput && _quickWrapButton != null)
                    {
                        index++;
                    }

                    while (Children.Count > index)
                    {
                        Children.RemoveAt(index);
                    }
                    // The existing outline renderer is reused. It was built over the same
                    // RenderInfo instance, which Create has just refreshed.
                    outlineRenderer = Children[0] as BlockOutlineRenderer;
                }
                else
                {
                    outlineRenderer = new BlockOutlineRenderer(RenderInfo);
                    Children.Add(outlineRenderer);

                    if (HasOutput)
                    {
                        // Add QuickWrap button to canvas just before the outline renderer is arranged,
                        // but only once and ONLY if there is an output connection.
                        if (_quickWrapButton == null)
                        {
                            _quickWrapButton = CreateQuickWrapButton();
                            _quickWrapButton.Click += OnQuickWrapButtonClick;
                        }
                        Children.Add(_quickWrapButton);
                    }
                    else
                    {
                        // A block without an output drops any button reference, so none is
                        // re-added or arranged.
                        _quickWrapButton = null;
                    }
                }

                var childElements = RenderInfo.Rows.GetControls();

                foreach (var element in childElements)
                {
                    // Skips elements that are already present, so no control is added to the
                    // collection twice.
                    if (!Children.Contains(element))
                    {
                        Children.Add(element);
                    }
                }

                // We add an outside dragging renderer that will act as the destructor for the 'outlineRenderer' instance internally.
                if (IsOutsideDraggingActive)
                {
                    Children.Add(new BlockOutlineDraggingRenderer(outlineRenderer));
                }

                Dirty = false;
            }

            // Measuring runs on every pass, even when nothing was rebuilt, because the available
            // size can change.
            RenderInfo.Measure(availableSize);

            if (outlineRenderer == null)
            {
                outlineRenderer = Children[0] as BlockOutlineRenderer;
            }

            outlineRenderer.Measure(availableSize);

            if (Children.Count > 1)
            {
                if (Children[1] is QuickWrapButton button)
                {
                    button.Measure(availableSize);
                }
            }

            // The width includes attached blocks, so a parent's layout makes room for nested value
            // blocks.
            return new Size(RenderInfo.WidthWithConnectedBlocks, RenderInfo.Height);
        }

        /// <summary>
        /// The outline renderer is arranged over the full size. The quick-wrap button goes at x =
        /// 2, below TabOffsetFromTop plus the top row's height plus 5, and is not arranged at all
        /// when quick-wrap is not possible. Rendered is set at the end, which releases the
        /// selection that Select deferred.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var bounds = new Rect(finalSize);
            RenderInfo.Arrange(bounds);
            var outlineRenderer = Children[0] as BlockOutlineRenderer; // outlineRenderer has index 0.
            outlineRenderer.Arrange(new Rect(finalSize));

            var childrenCount = Children.Count;

            // Arrange quick wrap button.
            if (childrenCount > 1)
            {
                if (Children[1] is QuickWrapButton button)
                {
                    if (IsQuickWrapPossible())
                    {
                        var offsetTop = Constants.TabOffsetFromTop + (RenderInfo.Rows?.TopRow?.Height ?? 0);

                        button?.Arrange(new Rect(new Point(2, offsetTop + 5), button.DesiredSize));
                    }
                }
            }

            // Arrange BlockOutlineDraggingRenderer.
            if (childrenCount > 0)
            {
                // The dragging renderer is looked for only in the last slot, where MeasureOverride
                // appends it.
                if (Children[childrenCount - 1] is BlockOutlineDraggingRenderer renderer)
                {
                    renderer.Arrange(new Rect(finalSize));
                }
            }

            Rendered = true;

            return finalSize;
        }

        /// <summary>
        /// A new dragger is created for each drag. On failure an error is shown, the dragger is
        /// cleaned up, disposed and set to null, so the later delta and completed calls skip it
        /// through their null checks.
        /// </summary>
        protected override void OnDragStarted(ElementDragStartedEventArgs e)
        {
            try
            {
                _dragger = new BlockDragger(this);
                _dragger.HandleDragStarted(e);
                base.OnDragStarted(e);
            }
            catch (Exception ex)
            {
                var message = ex.ToString();
                Workspace.ShowErrorMessageBox(
                    "An error occurred during block dragging. Trying to heal stack." +
                    $"\n\nError:\n{message}");

                _dragger?.CleanupAfterError();
                _dragger?.Dispose();
                _dragger = null;
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Deltas are forwarded only while a dragger exists and reports that it can execute.
        /// </summary>
        protected override void OnDragDelta(ElementDragDeltaEventArgs e)
        {
            try
            {
                if (_dragger?.CanExecute() == true)
                {
                    _dragger.HandleDragDelta(e);
                }
                base.OnDragDelta(e);
            }
            catch (Exception ex)
            {
                var message = ex.ToString();
                Workspace.ShowErrorMessageBox(
                    "An error occurred during block dragging. Trying to heal stack." +
                    $"\n\nError:\n{message}");

                _dragger?.CleanupAfterError();
                _dragger?.Dispose();
                _dragger = null;
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Completion is awaited inside an async void handler. The finally block disposes and
        /// clears the dragger whether or not completion succeeded. The base handler runs only after
        /// the await finishes without error.
        /// </summary>
        protected override async void OnDragCompleted(ElementDragCompletedEventArgs e)
        {
            try
            {
                if (_dragger?.CanExecute() == true)
                {
                    await _dragger.HandleDragCompletedAsync(e);
                }
                base.OnDragCompleted(e);
            }
            catch (Exception ex)
            {
                var message = ex.ToString();
                Workspace.ShowErrorMessageBox(
                    "An error occurred during block dragging. Trying to heal stack." +
                    $"\n\nError:\n{message}");

                _dragger?.CleanupAfterError();
                LogHelper.Error(ex);
            }
            finally
            {
                _dragger?.Dispose();
                _dragger = null;
            }
        }

        protected CultureInfo CurrentCulture => Obdenix.Localization.LocalizationManager.CurrentCulture;

        /// <summary>
        /// Each formatted overload passes Blockx.Loc a callback that looks up a resource key with
        /// the given arguments. When that callback is invoked is up to Blockx.Loc.
        /// </summary>
        protected string Loc(string resourceKey, Func<string, string> getLocalizedTextFunc)
        {
            return Blockx.Loc(resourceKey, getLocalizedTextFunc);
        }

        protected string Loc(string text)
        {
            return Blockx.Loc(text);
        }

        protected string Loc(string text, object arg)
        {
            return Blockx.Loc(text, resourceKey => ResourcesHelper.GetValue(resourceKey, arg));
        }

        protected string Loc(string text, object arg1, object arg2)
        {
            return Blockx.Loc(text, resourceKey => ResourcesHelper.GetValue(resourceKey, arg1, arg2));
        }

        protected string Loc(string text, object arg1, object arg2, object arg3)
        {
            return Blockx.Loc(text, resourceKey => ResourcesHelper.GetValue(resourceKey, arg1, arg2, arg3));
        }

        protected string Loc(string text, object arg1, object arg2, object arg3, object arg4)
        {
            return Blockx.Loc(text, resourceKey => ResourcesHelper.GetValue(resourceKey, arg1, arg2, arg3, arg4));
        }

        protected string Loc(string text, object[] formatArgs)
        {
            return Blockx.Loc(text, resourceKey => ResourcesHelper.GetValue(resourceKey, formatArgs));
        }

        protected string[] LocArray(string[] texts)
        {
            return Blockx.Loc(texts);
        }

        /// <summary>
        /// Null or empty input gives "". A single text returns its Loc result as it is. With
        /// several texts, the first whose Loc result differs from the input wins; for example, in
        /// ["A", "B"] where only "B" maps to something different, that result is returned. When
        /// none differ, "" is returned.
        /// </summary>
        protected string LocFirst(params string[] texts)
        {
            if (texts == null || texts.Length == 0)
            {
                return string.Empty;
            }

            var length = texts.Length;
            if (length == 1)
            {
                return Loc(texts[0]);
            }

            for (var i = 0; i < texts.Length; i++)
            {
                var text = texts[i];
                var loc = Loc(text);
                if (loc != text)
                {
                    return loc;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// A Loc result equal to its input counts as not found, so the default is returned instead,
        /// or "" when the default is null.
        /// </summary>
        protected string LocOrDefault(string text, string defaultText)
        {
            var loc = Loc(text);
            return loc == text ? (defaultText ?? string.Empty) : loc;
        }

        /// <summary>
        /// Known actions use the header text from the map as the format argument. Unknown or null
        /// actions get the generic wrap text.
        /// </summary>
        protected string GetTooltipForQuickWrapActionID(string action)
        {
            if (action != null && QuickWrapActionToHeaderMap.TryGetValue(action, out string value))
            {
                return Loc("Block_QuickWrap_WrapIn_0_Block", value);
            }

            return Loc("Block_QuickWrap_WrapInOtherBlock");
        }

        /// <summary>
        /// Returns the XML template for an action, or null for null and unknown actions.
        /// </summary>
        protected string GetWrapXmlForQuickWrapActionID(string action)
        {
            if (action != null && QuickWrapActionToXmlMap.TryGetValue(action, out string value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Adds only the actions found in the header map, with their header text, and silently
        /// skips unknown names. The options object is created only when the first action matches,
        /// so the result is null when options was null and nothing matched.
        /// </summary>
        protected ContextMenuOptions CreateDefaultQuickWrapActions(ContextMenuOptions options, params string[] quickWrapActions)
        {
            if (quickWrapActions != null && quickWrapActions.Length > 0)
            {
                foreach (var action in quickWrapActions)
                {
                    if (QuickWrapActionToHeaderMap.TryGetValue(action, out string value))
                    {
                        if (options == null)
                        {
                            options = new ContextMenuOptions();
                        }
                        options.Add(action, value);
                    }
                }
            }

            return options;
        }

        /// <summary>
        /// Accepts both tagged and bare IDs; for example, "WRAPIN-TONUMBER" and "TONUMBER" both
        /// find the TONUMBER template. Returns true only when a template was found and WrapInBlock
        /// was called.
        /// </summary>
        protected bool HandleDefaultQuickWrapActionID(string action)
        {
            if (StringExtensions.IsNotNullOrEmpty(action))
            {
                var id = action.Replace("WRAPIN-", string.Empty);
                if (QuickWrapActionToXmlMap.TryGetValue(id, out string xml))
                {
                    WrapInBlock(xml);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when GetParent finds an enclosing TrashcanBlockContainer.
        /// </summary>
        public bool IsInTrashcan()
        {
            return this.GetParent<TrashcanBlockContainer>() != null;
        }

        /// <summary>
        /// Marking the block invalid saves the current hue or colour and paints the error colour
        /// while IsValid is still true; the order matters because SetColour ignores calls on
        /// invalid blocks. Marking it valid again sets IsValid first and then restores the saved
        /// value.
        /// </summary>
        public void SetIsValid(bool value)
        {
            if (IsValid != value)
            {
                if (value)
                {
                    IsValid = value;

                    if (_savedHue != null)
                    {
                        SetColour((uint)_savedHue);
                    }
                    else if (_savedColour != null)
                    {
                        SetColour((Color)_savedColour);
                    }

                    _savedHue = null;
                    _savedColour = null;
                }
                else
                {
                    // If no colour was ever set, nothing is saved, so revalidation restores
                    // nothing and the error colour remains.
                    if (_colourDefined)
                    {
                        // stored for re-validation
                        if (Hue != null)
                        {
                            _savedHue = Hue;
                            _savedColour = null;
                        }
                        else
                        {
                            _savedHue = null;
                            _savedColour = Colour;
                        }
                    }

                    SetColour(GetErrorColor());

                    IsValid = value;
                }

                SetDirty();

                SetOutlineGeometryChanged(true); // Necessary because of right border spacing.
            }
        }

        public virtual Color GetErrorColor()
        {
            return Constants.BlockErrorColor;
        }

        /// <summary>
        /// A block that is already invalid returns false at once. Because IsValid is true past that
        /// check, SetIsValid is only ever called here to mark the block invalid. Exceptions are
        /// logged and rethrown.
        /// </summary>
        public bool Validate()
        {
            try
            {
                if (!IsValid)
                {
                    return false; // This method does not re-validate an invalid block.
                }

                var valid = ValidateCore();

                if (valid != IsValid)
                {
                    SetIsValid(valid);
                }

                return valid;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);

                throw;
            }
        }

        /// <summary>
        /// The base check always passes; subclasses override it with their own rules.
        /// </summary>
        protected virtual bool ValidateCore()
        {
            return true;
        }

        /// <summary>
        /// Resolves every variable-referencing field through TryGetVariableFromField. Two fields
        /// that name the same variable add it twice.
        /// </summary>
        public virtual VariableCollection GetVariables()
        {
            var variables = new VariableCollection();

            foreach (var input in Inputs)
            {
                foreach (Field field in input.Fields)
                {
                    if (TryGetVariableFromField(field, out Variable variable))
                    {
                        variables.Add(variable);
                    }
                }
            }

            return variables;
        }

        /// <summary>
        /// Assigns the variables' IDs to variable fields in encounter order. For example, with 3
        /// variable fields and 2 variables, only the first two fields change. Extra variables are
        /// ignored, and a null or empty collection changes nothing.
        /// </summary>
        public virtual void SetVariables(VariableCollection variables)
        {
            if (variables == null || variables.Count == 0)
            {
                return;
            }

            var index = 0;

            foreach (var input in Inputs)
            {
                foreach (Field field in input.Fields)
                {
                    if (field.ReferencesVariables())
                    {
                        if (index < variables.Count)
                        {
                            field.SetValue(variables[index].ID);
                            index++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields IDs lazily and uses the same resolution as GetVariables.
        /// </summary>
        public virtual IEnumerable<string> GetVariableIDs()
        {
            foreach (var input in Inputs)
            {
                foreach (Field field in input.Fields)
                {
                    if (TryGetVariableFromField(field, out Variable variable))
                    {
                        yield return variable.ID;
                    }
                }
            }
        }

        /// <summary>
        /// Updates only the fields whose resolved variable has the same ID as the given variable.
        /// </summary>
        public virtual void UpdateVariableName(Variable variable)
        {
            foreach (var input in Inputs)
            {
                foreach (Field field in input.Fields)
                {
                    if (TryGetVariableFromField(field, out Variable v))
                    {
                        if (v.ID == variable.ID)
                        {
                            field.UpdateVariable(variable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fields whose value resolves to the old variable receive the new ID as their raw value.
        /// Because resolution falls back to lookup by name, a field that stores a name can also be
        /// rewritten to hold an ID.
        /// </summary>
        public virtual void RenameVariableByID(string oldVariableID, string newVariableID)
        {
            foreach (var input in Inputs)
            {
                foreach (Field field in input.Fields)
                {
                    if (TryGetVariableFromField(field, out Variable v))
                    {
                        if (v.ID == oldVariableID)
                        {
                            field.SetValue(newVariableID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The field's value is first treated as a variable ID. If that lookup fails, it is treated
        /// as a name combined with the field's variable type; for example, a value "count" that is
        /// not an ID is looked up as GetVariable("count", type).
        /// </summary>
        private bool TryGetVariableFromField(Field field, out Variable variable)
        {
            if (field != null && field.ReferencesVariables())
            {
                var oldVariableID = field.GetValue() as string;

                var oldVariable = Workspace.GetVariableByID(oldVariableID);
                // If the id lookup fails then use the name 
                if (oldVariable == null)
                {
                    var type = field.GetVariableType();
                    oldVariable = Workspace.GetVariable(oldVariableID, type);
                }

                if (oldVariable != null)
                {
                    variable = oldVariable;

                    return true;
                }
            }

            variable = null;

            return false;
        }

        /// <summary>
        /// Compressed output has no indentation. This overload always passes false for the
        /// coordinate flag, so the string form never contains x or y.
        /// </summary>
        public string ToXml(bool compressed = true, bool ignoreID = false, bool ignoreNextStatement = false)
        {
            using var stringWriter = new StringWriter();
            using (var xmlTextWriter = new XmlTextWriter(stringWriter) { Formatting = compressed ? Formatting.None : Formatting.Indented })
            {
                ToXml(xmlTextWriter, false, ignoreID, ignoreNextStatement);
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Writes the attributes, then the comment element, then for each input its serializable
        /// fields followed by the input's own element, then the next block. X and Y use the
        /// invariant culture, so 12.5 is written as "12.5" in every locale.
        /// </summary>
        public void ToXml(XmlTextWriter writer, bool writeCoordinate = false, bool ignoreID = false,
            bool ignoreNextStatement = false)
        {
            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("block", Constants.XmlNamespace);

            writer.WriteAttributeString("type", TypeName);

            if (!ignoreID)
            {
                writer.WriteAttributeString("id", ID);
            }

            if (Data != null)
            {
                writer.WriteAttributeString("data", Data);
            }

            if (State?.Count > 0)
            {
                writer.WriteAttributeString("state", State.EncodeValues());
            }

            if (Collapsed)
            {
                writer.WriteAttributeString("collapsed", "true");
            }

            if (!Enabled)
            {
                writer.WriteAttributeString("disabled", "true");
            }

            if (InputsInline != null)
            {
                // bool.ToString writes "True" or "False". FromXml reads the value back with
                // bool.TryParse, which ignores case.
                writer.WriteAttributeString("inputsInline", InputsInline.Value.ToString());
            }

            if (writeCoordinate)
            {
                writer.WriteAttributeString("x", X.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("y", Y.ToString(CultureInfo.InvariantCulture));
            }

            if (Comment.IsNotNullOrWhiteSpace())
            {
                writer.WriteStartElement("comment");
                writer.WriteString(Comment);
                writer.WriteEndElement();
            }

            foreach (var input in Inputs)
            {
                // Fields are written before their input's element. FromXml then finds them through
                // GetField by name.
                var fields = input.Fields.Where(f => f.CanSerialize());
                foreach (var field in fields)
                {
                    field.ToXml(writer);
                }

                if (input.CanSerialize())
                {
                    input.ToXml(writer, ignoreID);
                }
            }

            if (!ignoreNextStatement && HasNextStatement && NextStatementConnection.IsConnected())
            {
                writer.WriteStartElement("next");
                // The next block is written without coordinates, and with the next-statement skip
                // turned off, so the whole remainder of the stack is nested. The skip flag affects
                // only this call's own block.
                NextStatementConnection?.TargetBlock?.ToXml(writer, false, ignoreID, false);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Throws for null or whitespace text before parsing.
        /// </summary>
        public static Block FromXml(string xml, Workspace workspace, bool overrideIDIfExists = false)
        {
            return FromXml(XElement.Parse(xml.GetOrThrowIfNullOrWhiteSpace(nameof(xml))), workspace, overrideIDIfExists);
        }

        /// <summary>
        /// Creates the block through the workspace, then applies the disabled, inline and position
        /// attributes. It then builds the inputs, the next block, fields and the comment from the
        /// child elements, recursing for each nested block. Collapsing is applied last, so the
        /// summary text covers the loaded contents.
        /// </summary>
        public static Block FromXml(XElement element, Workspace workspace, bool overrideIDIfExists = false)
        {
            element.ThrowIfNameAndTypeIsNotValid("block");

            // The workspace can rewrite the element before any attribute is read.
            workspace.UpdateXmlElementBeforeLoading(element);

            var typeName = element.AttributeValueOrDefault("type");
            var id = element.AttributeValueOrDefault("id");
            var data = element.AttributeValueOrDefault("data");
            // When there is no "state" attribute, unknown attributes can supply the state instead.
            var state = element.AttributeValueOrDefault("state") ?? CreateStateFromUnknownAttributesIfPossible(element);

            var block = workspace.GetOrThrowIfNull(nameof(workspace)).CreateBlock(typeName, id, data, state, overrideIDIfExists);
            if (block == null)
            {
                throw new BlockException("Unable to create block of type " + typeName + ".");
            }

            // SetEnabled raises its Disabled event for the loaded block.
            var disabled = element.AttributeValueOrDefault("disabled", false);
            if (disabled)
            {
                block.SetEnabled(false);
            }

            var inline = element.AttributeValueOrDefault("inputsInline");
            if (StringExtensions.IsNotNullOrEmpty(inline) && bool.TryParse(inline, out bool result))
            {
                // Assigned directly instead of through SetInputsInline, so loading does not mark
                // the block dirty here.
                block.InputsInline = result;
            }

            // Missing coordinates default to 10, and values are rounded up; for example, "12.2"
            // becomes 13.
            var x = Math.Ceiling(element.AttributeValueOrDefault<double>("x", 10, CultureInfo.InvariantCulture));
            var y = Math.Ceiling(element.AttributeValueOrDefault<double>("y", 10, CultureInfo.InvariantCulture));

            block.MoveTo(x, y);

            // Child elements are matched by local name only, ignoring their namespace. Unknown
            // element names, and unknown input or field names, are skipped silently.
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName.Equals("value", StringComparison.InvariantCulture))
                {
                    var name = child.AttributeValueOrDefault("name");
                    if (StringExtensions.IsNotNullOrEmpty(name))
                    {
                        var input = block.GetInput(name);
                        if (input != null)
                        {
                            if (input.IsDummyInput() || input.IsStatementInput())
                            {
                                throw new BlockException($"Input {name} is not a valid input and connot be connected for block '{id}'.");
                            }

                            if (input.IsConnected())
                            {
                                throw new BlockException($"Input {name} already connected for block '{id}'.");
                            }

                            // Only the first "block" element inside a value element is used.
                            foreach (var grandchild in child.Elements())
                            {
                                if (grandchild.Name.LocalName.Equals("block", StringComparison.InvariantCulture))
                                {
                                    var childBlock = FromXml(grandchild, workspace, overrideIDIfExists);
                                    if (childBlock == null)
                                    {
                                        throw new BlockException($"Unable to create child block for input {name} of block '{id}'.");
                                    }

                                    if (!childBlock.HasOutput)
                                    {
                                        throw new BlockException($"Child block has no ouput connection to connect with input {name} of block '{id}'.");
                                    }

                                    input.Connection.Connect(childBlock.OutputValueConnection);

                                    break;
                                }
                            }
                        }
                    }
                }
                else if (child.Name.LocalName.Equals("statement", StringComparison.InvariantCulture))
                {
                    var name = child.AttributeValueOrDefault("name");
                    if (StringExtensions.IsNotNullOrEmpty(name))
                    {
                        var input = block.GetInput(name);
                        if (input != null)
                        {
                            if (input.IsDummyInput() || input.IsValueInput())
                            {
                                throw new BlockException($"Input {name} is not a valid input and connot be connected for block '{id}'.");
                            }

                            if (input.IsConnected())
                            {
                                throw new BlockException($"Input {name} already connected for block '{id}'.");
                            }

                            foreach (var grandchild in child.Elements())
                            {
                                if (grandchild.Name.LocalName.Equals("block", StringComparison.InvariantCulture))
                                {
                                    var childBlock = FromXml(grandchild, workspace, overrideIDIfExists);
                                    if (childBlock == null)
                                    {
                                        throw new BlockException($"Unable to create child block for input {name} of block '{id}'.");
                                    }

                                    if (!childBlock.HasPreviousStatement)
                                    {
                                        throw new BlockException($"Child block has no previous connection to connect with input {name} of block '{id}'.");
                                    }

                                    input.Connection.Connect(childBlock.PreviousStatementConnection);

                                    break;
                                }
                            }
                        }
                    }
                }
                else if (child.Name.LocalName.Equals("next", StringComparison.InvariantCulture))
                {
                    // A "next" element is ignored when the block has no next connection.
                    if (block.HasNextStatement)
                    {
                        foreach (var grandchild in child.Elements())
                        {
                            if (grandchild.Name.LocalName.Equals("block", StringComparison.InvariantCulture))
                            {
                                var nextBlock = FromXml(grandchild, workspace, overrideIDIfExists);
                                if (nextBlock == null)
                                {
                                    throw new BlockException($"Unable to create next block for next statement of block '{id}'.");
                                }

                                if (!nextBlock.HasPreviousStatement)
                                {
                                    throw new BlockException($"Child block has no previous connection to connect with block '{id}'.");
                                }

                                block.NextStatementConnection.Connect(nextBlock.PreviousStatementConnection);

                                break;
                            }
                        }
                    }
                }
                else if (child.Name.LocalName.Equals("field", StringComparison.InvariantCulture))
                {
                    var name = child.AttributeValueOrDefault("name");
                    if (StringExtensions.IsNotNullOrEmpty(name))
                    {
                        var field = block.GetField(name);
                        if (field != null)
                        {
                            // A field that cannot be serialized but appears in the XML causes a
                            // BlockException.
                            if (!field.CanSerialize())
                            {
                                throw new BlockException($"Value of field {name} cannot be deserialized for block '{id}'.");
                            }

                            field.FromXml(child);
                        }
                    }
                }
                else if (child.Name.LocalName.Equals("comment", StringComparison.InvariantCulture))
                {
                    // A blank comment element is stored as null, which matches SetCommentText's
                    // own rule.
                    string comment = child.Value.IsNullOrWhiteSpace() ? null : child.Value;
                    block.SetCommentText(comment);
                }
            }

            var collapsed = element.AttributeValueOrDefault("collapsed", false);
            if (collapsed)
            {
                block.SetCollapsed(true);
            }

            return block;
        }

        /// <summary>
        /// Attributes that FromXml reads directly. Any other attribute on a block element can be
        /// turned into state.
        /// </summary>
        private static readonly string[] _knownAttributes =
        {
            "type",
            "id",
            "x",
            "y",
            "data",
            "state",
            "disabled",
            "collapsed",
            "inputsInline"
        };

        /// <summary>
        /// Works only when the constants flag is on and at least one unknown attribute exists. Each
        /// unknown attribute's local name and value become one state entry; for example, a "mode"
        /// attribute with the value "fast" gives a state entry mode=fast. The encoded result is
        /// returned.
        /// </summary>
        private static string CreateStateFromUnknownAttributesIfPossible(XElement element)
        {
            if (!Constants.ConvertUnknownBlockAttributesIntoBlockState)
            {
                return null;
            }

            var unknownAttributes = element.Attributes()
                .Where(a => !_knownAttributes.Contains(a.Name.LocalName))
                .ToArray();

            if (unknownAttributes.Length == 0)
            {
                return null;
            }

            var state = new BlockState();

            foreach (var attribute in unknownAttributes)
            {
                var name = attribute.Name.LocalName;
                var value = attribute.Value ?? string.Empty;
                state.Set(name, value);
            }

            return state.EncodeValues();
        }

        /// <summary>
        /// Action keys shared by the header map, the template map and the "WRAPIN-" menu tags.
        /// </summary>
        public static readonly string QuickWrapLengthOf = "LENGTHOF";
        public static readonly string QuickWrapToNumber = "TONUMBER";
        public static readonly string QuickWrapToString = "TOSTRING";
        public static readonly string QuickWrapReplaceString = "REPLACESTRING";

        /// <summary>
        /// Header text for each quick-wrap action. It is used as a menu header and as the format
        /// argument of the quick-wrap tooltip.
        /// </summary>
        public static readonly IDictionary<string, string> QuickWrapActionToHeaderMap = new Dictionary<string, string>
        {
            { QuickWrapLengthOf, "Length of" },
            { QuickWrapToNumber, "Convert to number" },
            { QuickWrapToString, "Convert to string" },
            { QuickWrapReplaceString, "Replace string" },
        };

        /// <summary>
        /// Each template places the {CURRENTBLOCKXML} placeholder inside a named value input of the
        /// wrapper block, and WrapInBlock substitutes the wrapped block's XML there.
        /// </summary>
        public static readonly IDictionary<string, string> QuickWrapActionToXmlMap = new Dictionary<string, string>
        {
            { QuickWrapLengthOf,
@"<block type=""text_length"" xmlns=""http://schemas.obdenix.com/buildingblocks/xml"">
                    <value name=""VALUE"">
                        {CURRENTBLOCKXML}
                    </value>
                </block>"
            },
            { QuickWrapToNumber,
@"<block type=""math_convert"" xmlns=""http://schemas.obdenix.com/buildingblocks/xml"">
                    <value name=""VALUE"">
                        {CURRENTBLOCKXML}
                    </value>
                </block>"
            },
            { QuickWrapToString,
@"<block type=""text_convert"" xmlns=""http://schemas.obdenix.com/buildingblocks/xml"">
                    <value name=""VALUE"">
                        {CURRENTBLOCKXML}
                    </value>
                </block>"
            },
            { QuickWrapReplaceString,
@"<block type=""text_replace"" xmlns=""http://schemas.obdenix.com/buildingblocks/xml"">
                    <value name=""TEXT"">
                        {CURRENTBLOCKXML}
                    </value>
                </block>"
            }
        };
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Linq;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// The canvas that holds the blocks of one script. Top blocks are its children; connected
    /// blocks sit inside their parents. It creates blocks by type name, keeps their IDs and the
    /// variables, and reads and writes the whole script as "xml" with a "variables" element and
    /// the top blocks with their coordinates.
    /// </summary>
    public class Workspace : Canvas
    {
        private readonly BlockCollection _topBlocks = new BlockCollection();

        public BlockIDCollection BlockIDs { get; } = new BlockIDCollection();

        public VariableMap VariableMap { get; }

        public ConnectionChecker ConnectionChecker { get; set; } = new ConnectionChecker();

        public Block SelectedBlock { get; set; }

        public bool IsModified { get; private set; }

        public bool ShowBlockParentOptionInContextMenu { get; set; } = true;

        public bool ShowBlockColourOptionInContextMenu { get; set; } = true;

        public bool CopyBlockTypeNameToClipboardInContextMenu { get; set; } = true;

        /// <summary>
        /// Creates the dialog that picks a block's hue (current hue, block type name); the
        /// built-in dialog is used when it is not set.
        /// </summary>
        public Func<uint, string, Window> HueValueDialogCreateFunc { get; set; }

        /// <summary>
        /// Creates the dialog that renames a variable (current name).
        /// </summary>
        public Func<string, Window> VariableRenameDialogCreateFunc { get; set; }

        /// <summary>
        /// Creates the dialog that saves a block (block XML); it must implement ISaveBlockDialog.
        /// </summary>
        public Func<string, Window> HandleSaveBlockDialogCreateFunc { get; set; }

        public Workspace()
        {
            VariableMap = new VariableMap(this);
            Focusable = true;
            Background = Brushes.Transparent;

            // Changes are tracked only while the workspace is shown, so a closed editor is not
            // kept alive by the shared event.
            Loaded += (s, e) =>
            {
                Blockx.Events.Changed -= OnEventsChanged;
                Blockx.Events.Changed += OnEventsChanged;
            };
            Unloaded += (s, e) => Blockx.Events.Changed -= OnEventsChanged;
        }

        /// <summary>
        /// An edit of this workspace's blocks or of a variable leaves the workspace modified.
        /// Loading raises its events while they are disabled, so a loaded script starts unmodified.
        /// </summary>
        private void OnEventsChanged(object sender, EventArgs e)
        {
            if (sender is Block block ? block.Workspace == this : sender == this ? e is MultipleBlocksRemovedEventArgs : sender is Variable)
            {
                SetModified(true);
            }
        }

        #region Blocks

        /// <summary>
        /// Creates a block of a registered type. A missing ID gets a new one; an ID in use throws
        /// unless overrideIDIfExists is set, which gives the block a new ID instead.
        /// </summary>
        public Block CreateBlock(string typeName, string id = null, string data = null, string state = null, bool overrideIDIfExists = false)
        {
            if (id.IsNullOrEmpty())
            {
                id = BlockIDs.CreateID();
            }
            else if (BlockIDs.Contains(id))
            {
                if (!overrideIDIfExists)
                {
                    throw new BlockException($"A block with the ID '{id}' already exists.");
                }

                id = BlockIDs.CreateID();
            }

            var block = Blockx.BlockTypes.CreateInstance(typeName, this, id, data, state);
            BlockIDs.Add(block);

            return block;
        }

        /// <summary>
        /// Puts a created block on the canvas as a top block; NaN keeps the block's own position.
        /// </summary>
        public void AddBlock(Block block, double x, double y, bool select = false, bool raiseEvent = false)
        {
            block.ThrowIfNull(nameof(block));

            if (!double.IsNaN(x) && !double.IsNaN(y))
            {
                block.MoveTo(x, y);
            }

            AddTopBlock(block);
            SetModified(true);

            if (raiseEvent)
            {
                Blockx.Events.RaiseBlockAddedEvent(block);
            }

            if (select)
            {
                block.Select();
            }
        }

        public void AddTopBlock(Block block)
        {
            if (block != null && !_topBlocks.Contains(block))
            {
                _topBlocks.Add(block);

                if (!Children.Contains(block))
                {
                    Children.Add(block);
                }

                UpdateEmptyState();
            }
        }

        /// <summary>
        /// Takes the block off the canvas and out of the top blocks. An insertion marker also
        /// gives up its ID, since it is never saved.
        /// </summary>
        public void RemoveTopBlock(Block block)
        {
            if (block != null)
            {
                _topBlocks.Remove(block);
                Children.Remove(block);

                if (block.IsInsertionMarker)
                {
                    BlockIDs.Remove(block.ID);
                }

                UpdateEmptyState();
            }
        }

        /// <summary>
        /// The surface shows its hint while no block is on the workspace.
        /// </summary>
        private void UpdateEmptyState()
        {
            if (_topBlocks.Count == 0)
            {
                GetWorkspaceSurface()?.ShowEmptyState();
            }
            else
            {
                GetWorkspaceSurface()?.HideEmptyState();
            }
        }

        public BlockCollection TopBlocks(bool ordered)
        {
            var blocks = new BlockCollection();
            blocks.AddRange(ordered ? _topBlocks.OrderBy(b => b, new BlockPositionComparer()) : _topBlocks);
            return blocks;
        }

        /// <summary>
        /// Every block on the workspace, the top blocks followed by their descendants. Insertion
        /// markers are left out.
        /// </summary>
        public IEnumerable<Block> AllBlocks()
        {
            return TopBlocks(false)
                .SelectMany(b => b.GetDescendantBlocks(false))
                .Where(b => !b.IsInsertionMarker)
                .ToList();
        }

        /// <summary>
        /// Removes the block with its descendants. healStack reconnects the blocks around it,
        /// moveToTrashcan keeps it in the trashcan so it can be restored.
        /// </summary>
        public void RemoveBlock(Block block, bool healStack, bool raiseEvent, bool moveToTrashcan)
        {
            if (block == null)
            {
                return;
            }

            if (SelectedBlock != null && block.GetDescendantBlocks(false).Contains(SelectedBlock))
            {
                SelectedBlock.Deselect();
            }

            block.Unplug(healStack);

            var surface = GetWorkspaceSurface();
            if (moveToTrashcan && Blockx.Trashcan.IsEnabled() && surface?.Trashcan != null
                && surface.Trashcan.AddRemovedBlock(block))
            {
                surface.TrashcanView?.AddBlock(surface.Trashcan.GetDeletedBlockXmlMap(), block.ID);
            }

            RemoveTopBlock(block);

            foreach (var descendant in block.GetDescendantBlocks(false))
            {
                BlockIDs.Remove(descendant.ID);
            }

            block.Dispose();
            SetModified(true);

            if (raiseEvent)
            {
                SoundHelper.PlayDeleteSound();
                Blockx.Events.RaiseBlockRemovedEvent(block);
            }
        }

        /// <summary>
        /// Fades the block out before it is removed.
        /// </summary>
        public async Task RemoveBlockWithEffectAsync(Block block, bool healStack, bool raiseEvent, bool moveToTrashcan)
        {
            if (block == null)
            {
                return;
            }

            var fade = new DoubleAnimation(1.0, 0.0, TimeSpan.FromMilliseconds(200));
            var storyboard = new Storyboard();
            storyboard.Children.Add(fade);
            Storyboard.SetTarget(fade, block);
            Storyboard.SetTargetProperty(fade, new PropertyPath(OpacityProperty));

            await storyboard.BeginAsync();

            RemoveBlock(block, healStack, raiseEvent, moveToTrashcan);
        }

        /// <summary>
        /// Removes the block and everything below it in its stack.
        /// </summary>
        public Task RemoveBlockWithWithDescendantBlocksAsync(Block block)
        {
            return RemoveBlockWithEffectAsync(block, false, true, true);
        }

        public async Task RemoveSelectedBlockAndCopyToClipboardAsync()
        {
            var block = SelectedBlock;
            if (block != null)
            {
                CopySelectedBlockToClipboard();
                await RemoveBlockWithEffectAsync(block, true, true, true);
            }
        }

        public void CopySelectedBlockToClipboard()
        {
            if (SelectedBlock != null)
            {
                ClipboardHelper.SetBlock(SelectedBlock, double.NaN, double.NaN, true);
            }
        }

        public bool CanPasteBlocksFromClipboard()
        {
            return ClipboardHelper.ContainsBlocks();
        }

        public void PasteBlocksFromClipboard()
        {
            if (ClipboardHelper.TryGetBlocks(this, out var blockInfos))
            {
                foreach (var blockInfo in blockInfos)
                {
                    PasteBlock(blockInfo.Item1, blockInfo.Item2.Width, blockInfo.Item2.Height);
                }
            }
        }

        /// <summary>
        /// Adds a pasted block at its position, moved down and right while another top block
        /// already starts there, so the copy does not hide its original.
        /// </summary>
        public void PasteBlock(Block block, double width, double height)
        {
            var x = block.X;
            var y = block.Y;

            while (_topBlocks.Any(b => Math.Abs(b.X - x) <= 1 && Math.Abs(b.Y - y) <= 1))
            {
                x += Constants.SnapRadius;
                y += Constants.SnapRadius;
            }

            AddBlock(block, x, y, true, true);
        }

        /// <summary>
        /// A free spot for a new block beside the given one, or below it.
        /// </summary>
        public Point FindPositionNearBy(Block block, double width, double height, bool below = false)
        {
            var bounds = block.Parent != null ? block.GetBoundsRelativeTo(this) : new Rect(block.X, block.Y, width, height);

            var x = below ? bounds.X : bounds.X + width + Constants.SnapRadius;
            var y = below ? bounds.Y + height + Constants.SnapRadius : bounds.Y;

            while (_topBlocks.Any(b => Math.Abs(b.X - x) <= 1 && Math.Abs(b.Y - y) <= 1))
            {
                y += Constants.SnapRadius;
            }

            return new Point(Math.Ceiling(x), Math.Ceiling(y));
        }

        public void DeselectAll(Block except = null)
        {
            foreach (var block in AllBlocks())
            {
                if (block != except && block.IsSelected)
                {
                    block.Deselect();
                }
            }
        }

        public void BringToFront(Block block)
        {
            var top = block?.GetRootBlock();
            if (top != null && Children.Contains(top))
            {
                var max = Children.OfType<UIElement>().Select(GetZIndex).DefaultIfEmpty(0).Max();
                SetZIndex(top, max + 1);
            }
        }

        /// <summary>
        /// Runs every block's validation; true when all are valid.
        /// </summary>
        public bool Validate()
        {
            var valid = true;
            foreach (var block in AllBlocks())
            {
                valid &= block.Validate();
            }
            return valid;
        }

        public void Clear()
        {
            using (Blockx.Events.BeginDisable())
            {
                foreach (var block in _topBlocks.ToList())
                {
                    RemoveTopBlock(block);
                    block.Dispose();
                }
            }

            SelectedBlock = null;
            BlockIDs.Clear();
            VariableMap.Clear();

            // Removed blocks of the previous script cannot be restored into another one.
            var surface = GetWorkspaceSurface();
            surface?.Trashcan?.Clear();
            surface?.ClearTrashcanView();

            Blockx.Events.RaiseWorkspaceClearedEvent(this);
        }

        public void SetModified(bool modified)
        {
            IsModified = modified;
        }

        /// <summary>
        /// A click on the empty canvas deselects the blocks and takes the keyboard focus.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (e.OriginalSource == this)
            {
                DeselectAll();
                Focus();

                if (Constants.ShowRippleAnimationWhenCanvasClicked)
                {
                    CreateRippleAnimation(e.GetPosition(this)).Begin();
                }
            }
        }

        #endregion

        #region Xml

        public string ToXml(bool compressed = true)
        {
            using var stringWriter = new StringWriter();
            using (var writer = new XmlTextWriter(stringWriter) { Formatting = compressed ? Formatting.None : Formatting.Indented })
            {
                writer.WriteStartElement("xml", Constants.XmlNamespace);

                writer.WriteStartElement("variables", Constants.XmlNamespace);
                foreach (var variable in VariableMap.GetAllVariables())
                {
                    variable.ToXml(writer);
                }
                writer.WriteEndElement();

                foreach (var block in TopBlocks(true).Where(b => !b.IsInsertionMarker))
                {
                    block.ToXml(writer, true);
                }

                writer.WriteEndElement();
            }

            return stringWriter.ToString();
        }

        public string ToXmlBase64()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(ToXml()));
        }

        /// <summary>
        /// Replaces the workspace's blocks and variables with those of the xml.
        /// </summary>
        public void FromXml(string xml)
        {
            xml = GetWorkspaceSurface()?.UpdateXmlBeforeLoading(xml) ?? xml;
            FromXml(XElement.Parse(xml.GetOrThrowIfNullOrWhiteSpace(nameof(xml))));
        }

        public void FromXmlBase64(string base64)
        {
            FromXml(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
        }

        public void FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("xml");

            Clear();

            using (Blockx.Events.BeginDisable())
            {
                foreach (var child in element.Elements())
                {
                    if (child.Name.LocalName.Equals("variables", StringComparison.InvariantCulture))
                    {
                        foreach (var variable in VariableCollection.FromXml(child))
                        {
                            VariableMap.CreateVariable(variable.Name, variable.Type, variable.ID);
                        }
                    }
                    else if (child.Name.LocalName.Equals("block", StringComparison.InvariantCulture))
                    {
                        var block = Block.FromXml(child, this);
                        AddBlock(block, block.X, block.Y);
                    }
                }
            }

            SetModified(false);
            Blockx.Events.RaiseWorkspaceLoadedEvent(this);
        }

        /// <summary>
        /// Lets the surface migrate a block element of an older version before it is read.
        /// </summary>
        public void UpdateXmlElementBeforeLoading(XElement element)
        {
            GetWorkspaceSurface()?.UpdateBlockXmlElementBeforeLoading(element);
        }

        #endregion

        #region Variables

        public Variable GetVariable(string name, string type = null) => VariableMap.GetVariable(name, type);

        public Variable GetVariableByID(string id) => VariableMap.GetVariableByID(id);

        public IEnumerable<string> GetVariableTypes() => VariableMap.GetVariableTypes();

        public VariableCollection GetVariablesOfType(string type) => VariableMap.GetVariablesOfType(type);

        public IEnumerable<Variable> GetAllVariables() => VariableMap.GetAllVariables();

        public IEnumerable<string> GetAllVariableNames() => VariableMap.GetAllVariableNames();

        public IEnumerable<Block> GetVariableUsesByID(string id) => VariableMap.GetVariableUsesByID(id);

        public Variable CreateVariable(string name, string type = null, string id = null, bool userCreated = false) => VariableMap.CreateVariable(name, type, id, userCreated);

        public void RenameVariableByID(string id, string newName) => VariableMap.RenameVariableByID(id, newName);

        public void RemoveVariable(Variable variable) => VariableMap.RemoveVariable(variable);

        /// <summary>
        /// The variables the blocks refer to, in the order of the variable map. With
        /// includeTrashcan, those of blocks in the trashcan count too, since they can come back.
        /// </summary>
        public VariableCollection GetUsedVariables(bool includeTrashcan)
        {
            var ids = new HashSet<string>(AllBlocks().SelectMany(b => b.GetVariableIDs()));

            if (includeTrashcan)
            {
                var trashcan = GetWorkspaceSurface()?.Trashcan;
                if (trashcan != null)
                {
                    ids.UnionWith(trashcan.GetUsedBlockVariables().Select(v => v.ID));
                }
            }

            var used = new VariableCollection();
            used.AddRange(VariableMap.GetAllVariables().Where(v => ids.Contains(v.ID)));
            return used;
        }

        #endregion

        #region Surface, dialogs and effects

        public WorkspaceSurface GetWorkspaceSurface()
        {
            return this.GetParentOfTypeOrBaseType<WorkspaceSurface>();
        }

        public Point GetWorkspaceOffsetPoint()
        {
            return GetWorkspaceSurface()?.GetOffsetPoint() ?? new Point(0, 0);
        }

        public void ClearKeyboardFocus()
        {
            Keyboard.ClearFocus();
        }

        public void ShowMessageBox(string message)
        {
            MessageBox.Show(this.GetParentOfBaseType<Window>(), message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ShowErrorMessageBox(string message)
        {
            MessageBox.Show(this.GetParentOfBaseType<Window>(), message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public bool ConfirmMessageBox(string message)
        {
            return MessageBox.Show(this.GetParentOfBaseType<Window>(), message, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Skews the block back and forth around its bottom edge, as if it shook loose.
        /// </summary>
        public Storyboard CreateWiggleAnimation(Block block)
        {
            var skew = new SkewTransform(0, 0, 0, block.ActualHeight);
            block.RenderTransform = skew;

            var animation = new WiggleAnimation { Height = Math.Max(block.ActualHeight, 1), Duration = TimeSpan.FromMilliseconds(400) };
            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            Storyboard.SetTarget(animation, block);
            Storyboard.SetTargetProperty(animation, new PropertyPath("RenderTransform.AngleX"));
            return storyboard;
        }

        /// <summary>
        /// A circle that grows and fades at the point, then leaves the canvas.
        /// </summary>
        public Storyboard CreateRippleAnimation(Point point)
        {
            var ripple = new Ellipse { Stroke = Brushes.Gray, StrokeThickness = 1, Width = 1, Height = 1, IsHitTestVisible = false };
            var scale = new ScaleTransform(1, 1, 0.5, 0.5);
            ripple.RenderTransform = scale;
            SetLeft(ripple, point.X);
            SetTop(ripple, point.Y);
            Children.Add(ripple);

            var duration = TimeSpan.FromMilliseconds(300);
            var storyboard = new Storyboard();
            var grow = new DoubleAnimation(1, Constants.SnapRadius, duration);
            var growY = new DoubleAnimation(1, Constants.SnapRadius, duration);
            var fade = new DoubleAnimation(1, 0, duration);
            storyboard.Children.Add(grow);
            storyboard.Children.Add(growY);
            storyboard.Children.Add(fade);
            Storyboard.SetTarget(grow, ripple);
            Storyboard.SetTargetProperty(grow, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTarget(growY, ripple);
            Storyboard.SetTargetProperty(growY, new PropertyPath("RenderTransform.ScaleY"));
            Storyboard.SetTarget(fade, ripple);
            Storyboard.SetTargetProperty(fade, new PropertyPath(OpacityProperty));
            storyboard.Completed += (s, e) => Children.Remove(ripple);
            return storyboard;
        }

        #endregion
    }
}

/*
 * A WPF content control that renders one connection of a block. When the connection has a target,
 * the target block itself is the content. When it has none, subclasses that allow quick add show a
 * button; clicking it creates the connection's default block, adds it to the workspace and
 * connects its output here. Failures in that handler are logged rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    public abstract class Connector : ContentControl
    {
        #region Instance Variables

        QuickAddButton _quickAddButton;

        #endregion


        #region Instance Properties

        public Connection Connection { get; }

        #endregion


        #region Instance Constructors

        /// <summary>
        /// Update runs inside this base constructor, so overrides of IsQuickAddPossible and
        /// CreateQuickAddButton execute before any derived constructor body and must not depend on
        /// state it sets.
        /// </summary>
        public Connector(Connection connection)
        {
            this.Connection = connection.GetOrThrowIfNull(nameof(connection));

            Update();

            this.Focusable        = false;
            this.FocusVisualStyle = null;
        }

        #endregion


        #region Public methods

        /// <summary>
        /// The button is created at most once, and only when the subclass allows quick add and the
        /// connection has a default quick-add block; otherwise the content becomes null and the
        /// slot shows nothing.
        /// </summary>
        public void Update()
        {
            if (this.Connection.IsConnected())
            {
                this.Content = this.Connection.TargetBlock;
            }
            else
            {
                if (_quickAddButton == null && IsQuickAddPossible() && this.Connection.HasDefaultQuickAddBlock())
                {
                    _quickAddButton = CreateQuickAddButton();
                    _quickAddButton.Click += OnQuickAddButtonClick;
                }

                this.Content = _quickAddButton;
            }
        }

        #endregion


        #region Private methods

        protected virtual bool IsQuickAddPossible()
        {
            return false;
        }

        protected virtual QuickAddButton CreateQuickAddButton()
        {
            var button = new QuickAddButton();
            button.Margin = new Thickness(0, -3, 0, 0);
            button.ToolTip = this.Connection.GetDefaultQuickAddTooltip() ?? "QuickAdd";

            return button;
        }

        #endregion


        #region Event Handlers

        protected virtual void OnQuickAddButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsQuickAddPossible())
                {
                    var block = this.Connection.SourceBlock;
                    var workspace = block.Workspace;
                    var targetBlock = null as Block;
                    var value = this.Connection.GetDefaultQuickAddBlock();
                    var blockType = value as string;

                    // Create target block from block type.
                    if (blockType != null)
                        targetBlock = workspace.CreateBlock(blockType);

                    // Create target block from block.
                    else if (value is Block)
                        targetBlock = value as Block;

                    if (targetBlock != null)
                    { 
                        // NaN coordinates are passed to AddBlock. DoEvents lets the UI process the
                        // addition before the new block's output is connected to this input.
                        workspace.AddBlock(targetBlock, double.NaN, double.NaN, true, true);
                        Application.Current.DoEvents();

                        this.Connection.Connect(targetBlock.OutputValueConnection);

                        // With inline inputs, the source block is marked dirty and its outline
                        // geometry is flagged as changed after another DoEvents.
                        if (block.GetInputsInline())
                        {
                            Application.Current.DoEvents();
                            block.SetDirty();
                            block.SetOutlineGeometryChanged(true);
                        }
                    }
                    else
                    {
                        LogHelper.Warning("The return value of the GetDefaultQuickAddBlock method of the connection source block of type '" + this.Connection.SourceBlock.TypeName + "' is not valid.");
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        #endregion 
    }
}

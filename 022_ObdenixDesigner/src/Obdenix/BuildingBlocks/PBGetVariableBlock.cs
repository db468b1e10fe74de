/*
 * Defines a value block that reads one global variable chosen from a dropdown and emits a
 * `data.<name>` expression. The constructor loads the name-to-type map and picks the first
 * selection, either the saved data or the first name. It sets the block's output check from that
 * variable's type. A selection-change handler re-derives the check whenever the user picks another
 * name. Code generation falls back to an empty string literal for an unknown name. The context
 * menu offers to create a matching pb_set_variable block, with its header rewritten to show the
 * current name.
 */
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_variable")]
    [BlockDescription(
        "Get variable.",
        ReturnInfo = "String, Boolean or Number",
        Parameters = "—",
        Example = "<block type=\"pb_get_variable\"><field name=\"VAR\">CurrentAssemblyTime</field></block>")]
    internal class PBGetVariableBlock : Block
    {
        /// <summary>
        /// Captured once in the constructor; the output check and GenerateCode both resolve a
        /// variable's type through this map.
        /// </summary>
        private readonly IReadOnlyDictionary<string, Type> _variableTypeMap;
        /// <summary>
        /// Keys of the map in enumeration order, used as the dropdown options; index 0 is the
        /// default selection.
        /// </summary>
        private readonly string[] _variables;

        public PBGetVariableBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            _variableTypeMap = DataHelper.GetPrimitiveVariableNameTypeMap();
            _variables = _variableTypeMap.Select(kvp => kvp.Key).ToArray();

            // Basic check
            string selectedOption = null;
            Type valueType = null;
            FieldDropdown variablesDropdown = null;
            // With no variables the block is flagged invalid and gets an empty dropdown, and
            // valueType stays null for the output check below.
            if (_variables == null || _variables.Length == 0)
            {
                SetIsValid(false);
                variablesDropdown = new FieldDropdown(Array.Empty<string>());
            }
            else
            {
                // Saved data is kept only if it names a known variable; a saved name missing from
                // the map falls back to the first entry.
                selectedOption = _variables.Contains(data) ? data : _variables[0];
                valueType = _variableTypeMap[selectedOption];
                variablesDropdown = new FieldDropdown(_variables, selectedOption);
            }
            // Subscribed in both branches, so every later pick keeps the output check in step with
            // the chosen variable's type.
            variablesDropdown.Control.SelectionChanged += OnVariableFieldSelectionChanged;

            // Setup ui
            AppendDummyInput()
                .AppendField(Loc("_General_Variable"))
                .AppendField(variablesDropdown, "VAR");
            SetColour(Constants.BlocksHueGlobalVariables);
            // The output check follows the initial selection's type; valueType is still null here
            // when there were no variables.
            SetOutput(true, new[] { DataHelper.ConvertTypeToCheckType(valueType) });

            // ToolTip
            SetToolTip(Loc("_General_GetVariable_Tooltip"));
        }

        private void OnVariableFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Re-reads the dropdown and replaces the output check, so the block's output matches
            // the newly chosen variable's type.
            string selectedOption = (string)this.GetFieldValue("VAR");
            Type valueType = _variableTypeMap[selectedOption];
            SetOutput(true, new[] { DataHelper.ConvertTypeToCheckType(valueType) });
        }

        public override CodeInfo GenerateCode()
        {
            string selectedOption = (string)this.GetFieldValue("VAR");
            // Contains guards against a field value that is not among the known names, including
            // null, before the map is indexed.
            Type valueType = _variables.Contains(selectedOption) ? _variableTypeMap[selectedOption] : null;
            if (valueType == null)
            {
                // An unknown or missing selection yields an empty string literal, so the
                // surrounding code still receives an expression.
                return ("''", Order.Atomic);
            }
            // For example, the selection CurrentAssemblyTime yields data.CurrentAssemblyTime with
            // atomic order.
            return ("data." + selectedOption, Order.Atomic);
        }

        /// <summary>
        /// Adds the create-setter entry only at the BeforeWrapIn position and only when
        /// GetStringVariableNames returns at least one name. The tag lets the click handler and
        /// UpdateContextMenu find the item.
        /// </summary>
        protected override void CreateContextMenu(ContextMenu contextMenu, ContextMenuBlockPositions position)
        {
            // WorkbenchContextMenu
            if (position == ContextMenuBlockPositions.BeforeWrapIn &&
                DataHelper.GetStringVariableNames().Any())
            {
                MenuItem createButton = new MenuItem();
                createButton.Header = Loc("_General_Create_setVariable_");
                createButton.Tag = Constants.ContextMenuActionId.CreateOppositeBlock;
                createButton.Click += OnContextMenuItemClicked;
                contextMenu.Items.Add(createButton);
            }
        }

        protected override void UpdateContextMenu()
        {
            // Update context menu as the input changes
            string selectedOption = (string)this.GetFieldValue("VAR");
            // Enable action
            if (ContextMenu != null && selectedOption.IsNotNullOrEmpty())
            {
                // Create Opposite Block
                foreach (MenuItem item in ContextMenu.Items.OfType<MenuItem>())
                {
                    if (
                        item.Tag is string tag && 
                        tag == Constants.ContextMenuActionId.CreateOppositeBlock)
                    {
                        // Replaces the generic label from CreateContextMenu with one naming the
                        // selected variable; only the first tagged item is changed.
                        item.Header = Loc("_General_Create_Set_0_", selectedOption);
                        break;
                    }
                }
            }

            // The base update runs whether or not the header was rewritten.
            base.UpdateContextMenu();
        }

        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Create Opposite Block
                if (GetContextMenuActionID(sender) == Constants.ContextMenuActionId.CreateOppositeBlock)
                {
                    // Records the current position first; FindPositionNearBy then places the new
                    // block relative to this block's ActualWidth and ActualHeight.
                    SetCurrentPosition();
                    string selectedOption = (string)this.GetFieldValue("VAR");
                    // The selected name is passed as the new block's data, and the pb_set_variable
                    // constructor preselects it when it is a known variable.
                    Block newBlock = Workspace.CreateBlock("pb_set_variable", null, selectedOption);
                    Point newBlockPosition = Workspace.FindPositionNearBy(this, ActualWidth, ActualHeight);
                    Workspace.AddBlock(newBlock, newBlockPosition.X, newBlockPosition.Y);
                }
                else
                {
                    base.OnContextMenuItemClicked(sender, e);
                }
            }
            catch (Exception ex)
            {
                // Any failure while creating or placing the block is logged here and not rethrown
                // from the click handler.
                Obdenix.Designer.Helpers.LogHelper.Error(ex);
            }
        }
    }
}

/*
 * Defines a statement block that assigns a value to any primitive global variable chosen from one
 * dropdown, emitting `data.<name> = <value>`. The name-to-type map loaded in the constructor
 * drives three things: the initial selection, the type check on the VALUE socket, and the default
 * literal used when the socket is empty. A selection-change handler retypes the socket whenever
 * another variable is picked. The context menu can create a pb_get_variable block preset to the
 * same name.
 */
using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_set_variable")]
    [BlockDescription(
        "Set variable.",
        ReturnInfo = "Statement",
        Parameters = "VALUE:`String`, `Boolean` oder `Number`",
        Example = "<block type=\"pb_set_variable\"><field name=\"VAR\">VarB_Show_Import_Popup</field><value name=\"VALUE\"><block type=\"logic_boolean\"><field name=\"BOOL\">FALSE</field></block></value><next><block type=\"pb_show_notification\"><field name=\"TYPE\">INFO</field><value name=\"MESSAGE\"><block type=\"text\"><field name=\"TEXT\">Die Daten wurden erfolgreich importiert.</field></block></value><field name=\"DURATION\">2</field><field name=\"DURATIONSELECTOR\">SEC</field></block></next></block>")]
    internal class PBSetVariableBlock : Block
    {
        /// <summary>
        /// Loaded once in the constructor; the socket check and the default literal in GenerateCode
        /// both look types up here.
        /// </summary>
        private readonly IReadOnlyDictionary<string, Type> _variableTypeMap;
        /// <summary>
        /// Map keys in enumeration order, shown in the dropdown; the first one is the fallback
        /// selection.
        /// </summary>
        private readonly string[] _variables;

        public PBSetVariableBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            _variableTypeMap = DataHelper.GetPrimitiveVariableNameTypeMap();
            _variables = _variableTypeMap.Select(kvp => kvp.Key).ToArray();

            // Basic check
            string selectedOption = null;
            Type valueType = null;

            FieldDropdown variablesDropdown = null;
            // With no variables, the block is invalid, the dropdown is empty, and valueType stays
            // null for the socket check.
            if (_variables == null || _variables.Length == 0)
            {
                SetIsValid(false);
                variablesDropdown = new FieldDropdown(Array.Empty<string>());
            }
            else
            {
                // Keeps the saved name only when it is a known variable; otherwise the first name
                // is selected.
                selectedOption = _variables.Contains(data) ? data : _variables[0];
                valueType = _variableTypeMap[selectedOption];
                variablesDropdown = new FieldDropdown(_variables, selectedOption);
            }
            // The handler is attached in both branches. The VALUE socket created below starts with
            // the initial variable's type check, and the handler replaces that check on each later
            // pick.
            variablesDropdown.Control.SelectionChanged += OnVariableFieldSelectionChanged;

            // Setup ui
            AppendValueInput("VALUE")
                .SetCheck(DataHelper.ConvertTypeToCheckType(valueType))
                .AppendField(Loc("_General_SetVariable"))
                .AppendField(variablesDropdown, "VAR")
                .AppendField(Loc("_General_To"));
            SetColour(Constants.BlocksHueGlobalVariables);
            SetPreviousStatement(true);
            SetNextStatement(true);

            // ToolTip
            SetToolTip(Loc("_General_SetVariable_Tooltip"));
        }

        /// <summary>
        /// Looks up the VALUE socket created in the constructor by name and swaps its check for the
        /// new variable's type.
        /// </summary>
        private void OnVariableFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedOption = (string)this.GetFieldValue("VAR");
            Type valueType = _variableTypeMap[selectedOption];
            this.GetInput("VALUE")
                .SetCheck(DataHelper.ConvertTypeToCheckType(valueType));
        }

        public override CodeInfo GenerateCode()
        {
            string varName = (string)this.GetFieldValue("VAR");
            if (varName.IsNullOrEmpty())
            {
                return "-- !!! The block lacks the variable !!!\n";
            }

            // The type is looked up before the value is generated because the default literal for
            // an empty socket depends on it.
            Type valueType = _variableTypeMap[varName];
            string value = Lua.ValueToCode(this, "VALUE", Order.None);
            // An empty socket gets a type-dependent default: a string variable gets '', a bool
            // gets false, and every other type gets 0. For example, VarB_Show_Import_Popup of type
            // bool with nothing plugged in gives data.VarB_Show_Import_Popup = false.
            if (value == null)
            {
                if (valueType == typeof(string))
                {
                    value = "''";
                }
                else if (valueType == typeof(bool))
                {
                    value = "false";
                }
                else
                {
                    value = "0";
                }
            }
            return $"data.{varName} = {value}\n";
        }

        /// <summary>
        /// The create-getter entry is added only at BeforeWrapIn and only when
        /// GetStringVariableNames returns at least one name.
        /// </summary>
        protected override void CreateContextMenu(ContextMenu contextMenu, ContextMenuBlockPositions position)
        {
            // WorkbenchContextMenu
            if (position == ContextMenuBlockPositions.BeforeWrapIn &&
                DataHelper.GetStringVariableNames().Any())
            {
                MenuItem createButton = new MenuItem();
                createButton.Header = Loc("_General_Create_getVariable_");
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
                        // Rewrites the first tagged item's header to include the selected name.
                        item.Header = Loc("_General_Create_Get_0_", selectedOption);
                        break;
                    }
                }
            }

            base.UpdateContextMenu();
        }

        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Create Opposite Block
                if (GetContextMenuActionID(sender) == Constants.ContextMenuActionId.CreateOppositeBlock)
                {
                    // Records the position so the new block can be placed near this one using its
                    // rendered width and height.
                    SetCurrentPosition();
                    string selectedOption = (string)this.GetFieldValue("VAR");
                    // Passes the selected name to the new pb_get_variable block, whose constructor
                    // keeps it when it is a known variable.
                    Block newBlock = Workspace.CreateBlock("pb_get_variable", null, selectedOption);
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
                // Errors from creating or placing the new block are logged instead of escaping the
                // handler.
                Obdenix.Designer.Helpers.LogHelper.Error(ex);
            }
        }
    }
}

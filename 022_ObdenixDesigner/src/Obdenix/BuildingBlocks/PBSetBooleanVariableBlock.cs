/*
 * Defines a statement block that assigns the value in its Boolean-checked VALUE socket to a chosen
 * boolean variable, emitting `data.<name> = <value>`. The class is registered under two type
 * names, and its description points to pb_set_variable instead. The constructor fills the dropdown
 * from the boolean variable names. ValidateCore checks the selection through ValidationHelper. The
 * context menu offers to spawn a pb_get_boolean_variable block for the same name.
 */
using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.Designer.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Both listed type names are bound to this one class.
    /// </summary>
    [TypeName("pb_set_boolean_variable", "pb_set_boolean_variable_2")]
    [BlockDescription("Not used anymore - use pb_set_variable instead")]
    internal class PBSetBooleanVariableBlock : Block
    {
        public PBSetBooleanVariableBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            // Basic check
            string[] booleanVariables = DataHelper.GetBooleanVariableNames();
            string selectedOption = null;

            FieldDropdown variablesDropdown = null;
            // With no boolean variables, the block is flagged invalid and shown with an empty
            // dropdown.
            if (booleanVariables == null || booleanVariables.Length == 0)
            {
                SetIsValid(false);
                variablesDropdown = new FieldDropdown(Array.Empty<string>());
            }
            else
            {
                // Any non-null saved name is used as given, even one not in the list; only null
                // falls back to the first boolean variable.
                selectedOption = data ?? booleanVariables[0];
                variablesDropdown = new FieldDropdown(booleanVariables, selectedOption);
            }


            // Setup ui
            AppendValueInput("VALUE")
                .SetCheck("Boolean")
                .AppendField(Loc("_General_SetBooleanVariable"))
                .AppendField(variablesDropdown, "VAR")
                .AppendField(Loc("_General_To"));
            SetColour(Constants.BlocksHueGlobalVariables);
            SetPreviousStatement(true);
            SetNextStatement(true);

            // ToolTip
            SetToolTip(Loc("_General_SetBooleanVariable__1"));
        }

        public override CodeInfo GenerateCode()
        {
            // An empty value socket produces "false".
            string value = Lua.ValueToCode(this, "VALUE", Order.None) ?? "false";
            // The variable name is read after the value, so an empty socket has already been
            // replaced by false.
            string varName = (string) this.GetFieldValue("VAR");
            // A missing selection emits a script comment instead of an assignment; for example,
            // VAR = Flag with an empty socket gives data.Flag = false.
            if (varName.IsNullOrEmpty())
            {
                return "-- !!! The block lacks the variable !!!\n";
            }
            return $"data.{varName} = {value}\n";
        }

        /// <summary>
        /// Validity comes from ValidationHelper checking the selected name, replacing the default
        /// validation.
        /// </summary>
        protected override bool ValidateCore()
        {
            // Override default validation for warning

            string selectedOption = (string)this.GetFieldValue("VAR");
            return ValidationHelper.IsBooleanVariableValid(selectedOption);
        }

        /// <summary>
        /// Adds the create-getter entry only at the BeforeWrapIn position and only when at least
        /// one boolean variable exists; the tag identifies it later.
        /// </summary>
        protected override void CreateContextMenu(ContextMenu contextMenu, ContextMenuBlockPositions position)
        {
            // WorkbenchContextMenu
            if (position == ContextMenuBlockPositions.BeforeWrapIn &&
                DataHelper.GetBooleanVariableNames().Any())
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
                        // The header is rewritten to include the chosen name, and the loop stops
                        // at the first tagged item.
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
                    // Records the position before placing the new block next to this one using its
                    // rendered size.
                    SetCurrentPosition();
                    string selectedOption = (string)this.GetFieldValue("VAR");
                    // The selected name becomes the data of the new pb_get_boolean_variable block.
                    Block newBlock = Workspace.CreateBlock("pb_get_boolean_variable", null, selectedOption);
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
                // Exceptions from block creation or placement are logged instead of leaving the
                // click handler.
                Obdenix.Designer.Helpers.LogHelper.Error(ex);
            }
        }
    }
}

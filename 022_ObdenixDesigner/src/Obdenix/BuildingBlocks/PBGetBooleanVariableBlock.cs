/*
 * Defines a value block that reads a boolean variable from the data table, with a dropdown of the
 * boolean variable names from DataHelper. Its context menu offers an item that places a matching
 * pb_set_boolean_variable block for the selected variable next to this one. CreateContextMenu adds
 * the item, UpdateContextMenu relabels it with the current name, and OnContextMenuItemClicked acts
 * on it through its CREATEOPPOSITEBLOCK tag.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Controls;
using Obdenix.Designer;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_boolean_variable", "pb_get_boolean_variable_2"), BlockDescription("Not used anymore")]
    internal class PBGetBooleanVariableBlock : Block
    {
        public PBGetBooleanVariableBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            string[] booleanVariableNames = DataHelper.GetBooleanVariableNames();
            string text = null;
            FieldDropdown field = null;
            // With no boolean variables the block is marked invalid and shows an empty dropdown.
            if (booleanVariableNames == null || booleanVariableNames.Length == 0)
            {
                SetIsValid(false);
                field = new FieldDropdown(Array.Empty<string>());
            }
            else
            {
                // A name passed in data takes precedence over the first listed variable as the
                // initial selection.
                text = data ?? booleanVariableNames[0];
                field = new FieldDropdown(booleanVariableNames, text);
            }
            AppendDummyInput().AppendField(Loc("_General_BooleanVariable")).AppendField(field, "VAR");
            SetColour(Constants.BlocksHueGlobalVariables);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("_General_GetBooleanVariable_"));
        }

        /// <summary>
        /// Returns data.&lt;name&gt; for the selection, or the literal false when none is selected,
        /// so the output socket still receives a boolean expression.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string varName = (string)GetFieldValue("VAR");
            if (varName.IsNullOrEmpty())
            {
                return ("false", Order.None);
            }
            return ("data." + varName, Order.None);
        }

        protected override bool ValidateCore()
        {
            return ValidationHelper.IsBooleanVariableValid((string)GetFieldValue("VAR"));
        }

        protected override void CreateContextMenu(ContextMenu contextMenu, ContextMenuBlockPositions position)
        {
            // The item is added only at the BeforeWrapIn slot and only while at least one boolean
            // variable exists.
            if (position == ContextMenuBlockPositions.BeforeWrapIn && DataHelper.GetBooleanVariableNames().Any())
            {
                var createDeltaBlockMenuItem = new MenuItem();
                createDeltaBlockMenuItem.Header = Loc("_General_Create_setVariable_");
                createDeltaBlockMenuItem.Tag = "CREATEOPPOSITEBLOCK";
                createDeltaBlockMenuItem.Click += OnContextMenuItemClicked;
                contextMenu.Items.Add(createDeltaBlockMenuItem);
            }
        }

        protected override void UpdateContextMenu()
        {
            var varName = (string)GetFieldValue("VAR");
            if (ContextMenu != null && varName.IsNotNullOrEmpty())
            {
                foreach (var menuItem in ContextMenu.Items.OfType<MenuItem>())
                {
                    // The tag identifies the item added in CreateContextMenu; only the first match
                    // is relabelled.
                    if (menuItem.Tag is string actionID && actionID == "CREATEOPPOSITEBLOCK")
                    {
                        menuItem.Header = Loc("_General_Create_Set_0_", varName);
                        break;
                    }
                }
            }
            base.UpdateContextMenu();
        }

        protected override void OnContextMenuItemClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var actionID = GetContextMenuActionID(sender);
                if (actionID == "CREATEOPPOSITEBLOCK")
                {
                    // SetCurrentPosition runs before FindPositionNearBy, which picks a spot beside
                    // this block using its actual size.
                    SetCurrentPosition();

                    var varName = (string)GetFieldValue("VAR");
                    // The setter is created with the selected variable name passed along, so both
                    // blocks refer to the same variable.
                    var opposite = Workspace.CreateBlock("pb_set_boolean_variable", null, varName, null, false);
                    var position = Workspace.FindPositionNearBy(this, ActualWidth, ActualHeight, true);
                    Workspace.AddBlock(opposite, position.X, position.Y, true, true);
                }
                else
                {
                    base.OnContextMenuItemClicked(sender, e);
                }
            }
            catch (Exception ex)
            {
                Obdenix.Designer.Helpers.LogHelper.Error(ex);
            }
        }
    }
}

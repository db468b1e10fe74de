/*
 * A statement block that assigns a value to a local variable. The constructor builds a VALUE input
 * labelled with the variable, type-checked against the variable's type when that is known, and
 * keeps the type for code generation. GenerateCode emits name = value, with fallbacks when the
 * input is empty. As in the getter, a context menu entry creates the opposite variables_get block
 * beside this one.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("variables_set")]
    [BlockDescription("Sets a temporary variable `VAR` to `VALUE`.", 
                      "Statement",
                      "VALUE:Any; VAR:VariableRef",
                      "<block type=\"variables_set\" data=\"index~Number\"><field name=\"VAR\" variabletype=\"Number\">index</field><value name=\"VALUE\"><block type=\"pb_list_indexof\"><field name=\"LIST\">Orders</field><field name=\"COLUMN\">Ordernumber</field><value name=\"VALUE\"><block type=\"pb_get_listitem_string_column_index\" data=\"False~True\"><field name=\"LIST\">CurrentAssembly</field><field name=\"COLUMN\">OrderNumber</field><value name=\"INDEX\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value></block></value></block></value></block>")]
    public class VariablesSetBlock : Block
    {
        /// <summary>
        /// The type parsed from data, or null when the data gave no variable or no type;
        /// GenerateCode uses it to look up the variable for its default value.
        /// </summary>
        private string _variableType;

        #region Constructor 

        public VariablesSetBlock(Workspace workspace, string typeName, string id, string data) 
            : base(workspace, typeName, id, data)
        {
            var variable = VariableHelper.GetVariableFromString(data);
            var typeText = variable?.Type;
            var tooltip = string.Empty;

            if (typeText != null)
            {
                tooltip  = this.Loc($"_General_Set{variable.Type}Variable__1");
                typeText = this.Loc($"_General_TypeText_{typeText}");
            }
            else
                tooltip  = this.Loc("_General_SetsThisVariableToBeEqualToTheInput_");

            _variableType = variable?.Type;

            var valueInput = this.AppendValueInput("VALUE")
                                 .AppendField(this.Loc("_General_Set_0_variable", typeText))
                                 .AppendFieldVariable(variable == null ? "item" : variable.Name, _variableType, "VAR")
                                 .AppendField(this.Loc("_General_To"));

            // SetCheck limits the input to blocks of the variable's type; an untyped variable gets
            // no check.
            if (variable != null && variable.Type != null)
            {
                valueInput.SetCheck(variable.Type);
            }

            SetColour(Constants.BlocksHueLocalVariables);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(tooltip);
        }

        #endregion 


        #region Lua specific

        /// <summary>
        /// ValueToCode gets Order.None as its outer order. An empty VALUE falls back to the
        /// variable's default value string, and without a matching variable to the literal 0: with
        /// nothing connected and no variable found, x yields x = 0 followed by a newline.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            var variableName = Blockx.Lua.Names.GetName((string)GetFieldValue("VAR"), NameType.Variable);
            var variable = this.Workspace.GetVariable(variableName, _variableType);
            var value = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ??
                        variable?.GetDefaultValueString() ??
                        "0";

            return $"{variableName} = {value}\n";
        }

        #endregion 


        #region Overrides

        protected override void CreateContextMenu(ContextMenu contextMenu, ContextMenuBlockPositions position)
        {
            // The entry is added only for TypeName variables_set at the BeforeWrapIn position; its
            // click is identified by the CREATEOPPOSITEBLOCK tag.
            if (TypeName == "variables_set" && position == ContextMenuBlockPositions.BeforeWrapIn)
            {
                var create = new MenuItem();
                create.Header = this.Loc("_General_CreateOppositeBlock");
                create.Tag = "CREATEOPPOSITEBLOCK";
                create.Click += OnContextMenuItemClicked;
                contextMenu.Items.Add(create);
            }
        }

        /// <summary>
        /// Shows the variable's current name in the create-getter entry; an unknown ID leaves the
        /// header unchanged.
        /// </summary>
        protected override void UpdateContextMenu()
        {
            if (this.ContextMenu != null)
            {
                foreach (MenuItem menuItem in this.ContextMenu.Items)
                {
                    if (menuItem.Tag as string == "CREATEOPPOSITEBLOCK")
                    {
                        var variable = this.Workspace.GetVariableByID((string)GetFieldValue("VAR"));

                        if (variable != null)
                            menuItem.Header = this.Loc("_General_Create_Get_0_", variable.Name);
                    }
                }
            }

            base.UpdateContextMenu();
        }

        /// <summary>
        /// Other actions go to the base handler, and exceptions from either path are logged instead
        /// of propagating out of the WPF event.
        /// </summary>
        protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                var actionID = GetContextMenuActionID(sender);

                if (actionID == "CREATEOPPOSITEBLOCK")
                {
                    var variable = this.Workspace.GetVariableByID((string)GetFieldValue("VAR"));

                    if (variable != null)
                    {
                        SetCurrentPosition();

                        // The getter receives data in the same name~type form this block was built
                        // from, so it shows the same variable and output type.
                        var block    = this.Workspace.CreateBlock("variables_get", null, $"{variable.Name}~{variable.Type}");
                        var position = this.Workspace.FindPositionNearBy(this, ActualWidth, ActualHeight);

                        this.Workspace.AddBlock(block, position.X, position.Y);
                    }
                }
                else
                    base.OnContextMenuItemClicked(sender, e);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        #endregion 
    }
}

/*
 * A block that reads a local variable as a value. The constructor builds its label, tooltip and
 * output type from the variable parsed out of the block's data. Code generation treats the VAR
 * field as a variable ID, resolves it to a unique Lua name and returns it with Order.Atomic. A
 * context menu entry creates the matching variables_set block for the same variable next to this
 * one.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("variables_get")]
    [BlockDescription("References a temporary variable (as input for other blocks).",
                      // returns
                      "String|Boolean|Number",
                      // parameter
                      "VAR:VariableRef",
                      // example
                      "<block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block>")]
    public class VariablesGetBlock : Block
    {

        #region Constructor 

        /// <summary>
        /// With no type parsed, the label text gets null, the field shows item, the output is
        /// untyped and a generic tooltip is used. A known type selects type-specific localization
        /// keys and restricts the output to that type.
        /// </summary>
        public VariablesGetBlock(Workspace workspace, string typeName, string id, string data) 
            : base(workspace, typeName, id, data)
        {
            var variable = VariableHelper.GetVariableFromString(data);

            var typeText = variable?.Type;
            var tooltip  = string.Empty;

            if (typeText != null)
            {
                tooltip  = this.Loc($"_General_Get{variable.Type}Variable_");
                typeText = this.Loc($"_General_TypeText_{typeText}");
            }
            else
                tooltip = this.Loc("_General_ReturnsTheValueOfThisVariable_");

            this.AppendDummyInput()
                .AppendField(this.Loc("_General_Get_0_Variable", typeText))
                .AppendFieldVariable(variable == null ? "item" : variable.Name, variable?.Type, "VAR");

            if (variable != null && variable.Type != null)
            {
                SetOutput(true, variable.Type);
            }
            else
            {
                SetOutput(true);
            }

            SetColour(Constants.BlocksHueLocalVariables);
            SetToolTip(tooltip);
        }

        #endregion 


        #region Lua specific

        /// <summary>
        /// GetName maps the field's ID to the variable's name and then to its unique Lua
        /// identifier: a variable named my var yields my_var, or my_var2 if my_var was already
        /// taken in this run.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string codeName = Blockx.Lua.Names.GetName((string)GetFieldValue("VAR"), NameType.Variable);

            return (codeName, Order.Atomic);
        }

        #endregion 


        #region Overrides

        protected override void CreateContextMenu(ContextMenu contextMenu, ContextMenuBlockPositions position)
        {
            // The entry is added only for TypeName variables_get at the BeforeWrapIn position, and
            // its click is matched later by the CREATEOPPOSITEBLOCK tag.
            if (TypeName == "variables_get" && position == ContextMenuBlockPositions.BeforeWrapIn)
            {
                var create = new MenuItem();
                create.Header = this.Loc("_General_CreateOppositeBlock");
                create.Tag = "CREATEOPPOSITEBLOCK";
                create.Click += OnContextMenuItemClicked;
                contextMenu.Items.Add(create);
            }
        }

        /// <summary>
        /// Sets the entry's label to the variable's current name; an unknown ID leaves the previous
        /// header.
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
                            menuItem.Header = this.Loc("_General_Create_Set_0_", variable.Name);
                    }
                }
            }

            base.UpdateContextMenu();
        }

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

                        // Data in the form name~type matches what the constructor parses, so the
                        // new setter refers to the same variable and type; it is placed near this
                        // block using this block's actual size.
                        var block    = this.Workspace.CreateBlock("variables_set", null, $"{variable.Name}~{variable.Type}");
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

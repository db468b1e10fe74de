namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Number block giving the index of the current item inside a list or tile view script.
    /// </summary>
    [TypeName("pb_get_view_current_index")]
    [BlockDescription(
        Description = "Get the index of the current item.",
        Outputs = "Number",
        Block_I = "-",
        Xml = "<block type=\"pb_log_text\">" +
                "<value name=\"VALUE\">" +
                    "<block type=\"pb_get_listitem_column_index\" data=\"False~True\">" +
                        "<field name=\"LIST\">Medals</field>" +
                        "<field name=\"COLUMN\">BronzeMedals</field>" +
                        "<value name=\"INDEX\">" +
                            "<block type=\"pb_get_view_current_index\" data=\"Screen1~StyledList1\" />" +
                        "</value>" +
                    "</block>" +
                "</value>" +
              "</block>",
        Warning = "Only available in scripts in ListView or TileView")]
    public class PBGetViewCurrentIndexBlock : Block
    {
        #region - Member -

        private string _screen;
        private string _control;

        #endregion

        #region - Constructor -
        /// <summary>
        /// Creates a new instance of the PBGetViewCurrentIndexBlock.
        /// </summary>
        /// <param name="workspace">The workspace the block is put in.</param>
        /// <param name="typeName">The name of the block type.</param>
        /// <param name="id">The id of the block.</param>
        /// <param name="data">Data of the block containing the name of the screen</param>
        public PBGetViewCurrentIndexBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // Data holds the screen and the view control; the control is used only for validation.
            var (screen, control) = DataHelper.SplitData<string, string>(data);

            _screen = screen;
            _control = control;

            AppendDummyInput()
                .AppendField(Loc("_General_GetRowNumber_1"));

            #region Initialize UI

            // Color
            SetColour(Constants.BlocksHueObdenixRuntime);

            SetOutput(true, "Number");

            #endregion

            // Initialize Tooltip
            SetToolTip(Loc("_General_GetTheIndexOfTheCurrentItem_"));
        }
        #endregion

        #region Implementation of Block abstract functions
        /// <summary>
        /// Generates the corresponding Lua code to the block.
        /// </summary>
        /// <returns>Returns the generated Lua code.</returns>
        public override CodeInfo GenerateCode()
        {
            // "this" is passed so the script resolves the item that is running the script; e.g.
            // screens['Screen1'].getCurrentViewControlIndex(this).
            return ("screens['" + _screen + "'].getCurrentViewControlIndex(this)", 0);
        }

        protected override bool ValidateCore()
        {
            // An empty template means a direct screen control check.
            return ValidationHelper.IsScreenControlValid(_screen, _control,"");
        }
        #endregion
    }
}

/*
 * Defines a value block that reads one column of the current item of a list view control on a
 * screen. It is configured entirely from its data string rather than from inputs.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_listview_column", new string[] { }), BlockDescription("—", "None", "—", "<block type=\"pb_get_listview_column\" data=\"Instructions~StyledList1~DF_OpenSteps~ID~Number\" />")]
    public class PBGetListViewColumnBlock : Block
    {
        private string _screen;
        private string _control;
        private string _colName;

        public PBGetListViewColumnBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // The data holds five tilde-separated parts in the order screen, control, data name,
            // column name and type, as in Instructions~StyledList1~DF_OpenSteps~ID~Number. The
            // type becomes the output check and, lower-cased, part of the label.
            var (screen, control, dataName, colName, type) = DataHelper.SplitData<string, string, string, string, string>(data);
            _screen = screen;
            _control = control;
            _colName = colName;

            AppendDummyInput().AppendField(string.Format(ResourcesHelper.GetValue("PBGetListViewColumnBlock_GetTypeOfColumn"), type.ToLower(), colName));
            SetColour(Constants.BlocksHueGlobalVariables);
            this.SetOutput(true, type);
        }

        // For that example the code is screens['Instructions'].getCurrentViewControlItem(this).ID.
        public override CodeInfo GenerateCode()
        {
            return ($"screens['{_screen}'].getCurrentViewControlItem(this).{_colName}", Order.None);
        }

        // Only the screen and control pair is checked here, with an empty third argument.
        protected override bool ValidateCore()
        {
            return ValidationHelper.IsScreenControlValid(_screen, _control, "");
        }
    }
}

using Obdenix.BuildingBlocks;

namespace Obdenix.Designer
{
    /// <summary>
    /// The block editor's "Save block" dialog: asks for a name and saves the block's XML under it to
    /// the saved blocks of the script editor.
    /// </summary>
    public class HandleSaveBlockDialog : GeneralTextInputDialog, ISaveBlockDialog
    {
        public HandleSaveBlockDialog(EditScriptDataUserControl editorControl, string blockXml)
            : base(ResourcesHelper.GetValue("HandleSaveBlockDialog_SaveBlock"), ResourcesHelper.GetValue("HandleSaveBlockDialog_DefineBlockName_"), name => name.IsNotNullOrWhiteSpace())
        {
            Owner = editorControl.OwnerWindow;
            Closed += (sender, e) =>
            {
                if (DialogResult == true)
                {
                    editorControl.AddSaveBlock(NewValue, blockXml);
                }
            };
        }
    }
}

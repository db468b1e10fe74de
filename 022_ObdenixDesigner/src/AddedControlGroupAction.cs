using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// Records adding a control group, so undo removes the group by ID and redo restores it at its
    /// stored parent and index. Only the main window's designer is affected; in the edit dialogs
    /// both directions do nothing.
    /// </summary>
    internal class AddedControlGroupAction : UndoAction
    {
        //### public properties - start ###
        /// <summary>
        /// Gets the index of the screen where the control was added.
        /// </summary>
        public int ScreenIndex { get; protected set; }

        /// <summary>
        /// Gets the group ID of the added control group.
        /// </summary>
        public int GroupID { get; }

        /// <summary>
        /// Gets the group name of the added control group.
        /// </summary>
        public string GroupName { get; }

        /// <summary>
        /// Gets the conditional formatting of the added control group.
        /// </summary>
        public string GroupConditionalFormatting { get; }

        /// <summary>
        /// Gets the ID of the parent control group of the added control group.
        /// </summary>
        public int ParentGroupID { get; }

        /// <summary>
        /// Gets the index of the parent control group of the added control group.
        /// </summary>
        public int ParentGroupIndex { get; }

        /// <summary>
        /// Gets the package explorer item info.
        /// </summary>
        public DataModels.PackageExplorerItemInfo PackageExplorerItemInfo { get; }
        //### public properties - stop ###

        //### constructors - start ###
        /// <summary>
        /// Initializes a new instance of the <see cref="AddedControlGroupAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="groupID"></param>
        /// <param name="groupName"></param>
        /// <param name="conditionalFormatting"></param>
        /// <param name="parentGroupID"></param>
        /// <param name="parentGroupIndex"></param>
        /// <param name="packageExplorerItemInfo"></param>
        public AddedControlGroupAction(int screenIndex, int groupID, string groupName, string conditionalFormatting, int parentGroupID, int parentGroupIndex, DataModels.PackageExplorerItemInfo packageExplorerItemInfo)
        {
            // The screen index is zero-based; titles show it plus one, and undo and redo switch to
            // this screen before touching the designer.
            this.ScreenIndex = screenIndex;
            this.GroupID = groupID;
            this.GroupName = groupName;
            this.GroupConditionalFormatting = conditionalFormatting;
            this.ParentGroupID = parentGroupID;
            this.ParentGroupIndex = parentGroupIndex;
            this.PackageExplorerItemInfo = packageExplorerItemInfo;
        }
        //### constructors - end ###

        //### protected methods - start ###
        /// <summary>
        /// Gets the title of this undo action.
        /// </summary>
        /// <returns>The title.</returns>
        protected override string GetTitle()
        {
            // Screen numbers are shown only in the main window, because the edit dialogs hold a
            // single layout with no screens.
            if (App.UndoManager.Window == MainWindow.Current)
            {
                // A screen index of 0 reads as "screen 1" here.
                return $"Added control group '{this.GroupName}' ({this.GroupID}) on screen {this.ScreenIndex + 1}";
            }
            else
            {
                return $"Added control group '{this.GroupName}' ({this.GroupID})";
            }
        }
        //### protected methods - stop ###

        //### public methods - start ###
        /// <summary>
        /// Undoes this undo action.
        /// </summary>
        public override void Undo()
        {
            if (App.UndoManager.Window == MainWindow.Current)
            {
                // Switches screens only when needed, since the group has to be removed from the
                // designer showing the screen it was added on.
                if (this.ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
                {
                    MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(this.ScreenIndex);
                }

                // The group is removed by ID alone, so the ID must still match the group that was
                // added.
                MainWindow.Current.Designer.RemoveGroup(this.GroupID);
            }
            else if (App.UndoManager.Window == EditLiveTileDialog.Current)
            {
                // Nothing to undo because group banners can't be moved in edit dialog.
            }
            else if (App.UndoManager.Window == EditTemplateDialog.Current)
            {
                // Nothing to undo because group banners can't be moved in edit dialog.
            }
        }

        /// <summary>
        /// Redoes this undo action.
        /// </summary>
        public override void Redo()
        {
            if (App.UndoManager.Window == MainWindow.Current)
            {
                // The screen has to be switched before the add, or the group would land on
                // whichever screen is showing.
                if (this.ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
                {
                    MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(this.ScreenIndex);
                }

                // Re-creates the group with its original name, formatting, parent and index, so
                // the layout order comes back as it was before the undo.
                MainWindow.Current.Designer.AddControlGroupAtIndex(this.GroupID, this.GroupName, this.GroupConditionalFormatting,
                                                                   this.ParentGroupID, this.ParentGroupIndex, false, this.PackageExplorerItemInfo);
            }
            else if (App.UndoManager.Window == EditLiveTileDialog.Current)
            {
                // Nothing to redo because group banners can't be moved in edit dialog.
            }
            else if (App.UndoManager.Window == EditTemplateDialog.Current)
            {
                // Nothing to redo because group banners can't be moved in edit dialog.
            }
        }
        //### public methods - stop ###
    }
}

namespace Obdenix.Designer
{
    /// <summary>
    /// Shows ID, name, parent placement and title in the debugger.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{GroupID,nq}, {GroupName} ({ParentGroupID,nq}, {ParentGroupIndex,nq}) - {Title}")]
    internal class RemovedGroupAction : UndoAction
    {
        //### public properties - start ###
        /// <summary>
        /// Gets the index of the screen where the group was removed.
        /// </summary>
        public int ScreenIndex { get; protected set; }

        /// <summary>
        /// Gets the group ID of the removed control group.
        /// </summary>
        public int GroupID { get; }

        /// <summary>
        /// Gets the group name of the removed control group.
        /// </summary>
        public string GroupName { get; }

        /// <summary>
        /// Gets the conditional formatting of the removed control group.
        /// </summary>
        public string GroupConditionalFormatting { get; }

        /// <summary>
        /// Gets the ID of the parent control group of the removed control group.
        /// </summary>
        public int ParentGroupID { get; }

        /// <summary>
        /// Gets the index of the parent control group of the removed control group.
        /// </summary>
        public int ParentGroupIndex { get; }

        /// <summary>
        /// Gets the package explorer item info.
        /// </summary>
        public DataModels.PackageExplorerItemInfo PackageExplorerItemInfo { get; }
        //### public properties - stop ###

        //### constructors - start ###
        /// <summary>
        /// Initializes a new instance of the <see cref="RemovedGroupAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="groupID"></param>
        /// <param name="groupName"></param>
        /// <param name="groupConditionalFormatting"></param>
        /// <param name="parentGroupID"></param>
        /// <param name="parentGroupIndex"></param>
        /// <param name="packageExplorerItemInfo"></param>
        public RemovedGroupAction(int screenIndex, int groupID, string groupName, string groupConditionalFormatting, int parentGroupID, int parentGroupIndex, DataModels.PackageExplorerItemInfo packageExplorerItemInfo)
        {
            this.ScreenIndex = screenIndex;
            this.GroupID = groupID;
            this.GroupName = groupName;
            this.GroupConditionalFormatting = groupConditionalFormatting;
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
            if (App.UndoManager.Window == MainWindow.Current)
            {
                return $"Removed control group '{this.GroupName}' on screen {this.ScreenIndex + 1}";
            }
            else
            {
                return "Removed control group '" + this.GroupName + "'";
            }
        }
        //### protected methods - stop ###

        //### public methods - start ###
        /// <summary>
        /// Undoes this undo action.
        /// </summary>
        public override void Undo()
        {
            // Undo has to rebuild the group with its original name, formatting and placement, or
            // nested layout order would be lost.
            if (App.UndoManager.Window == MainWindow.Current)
            {
                if (this.ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
                {
                    // Switches to the screen the group was removed from before re-adding it.
                    MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(this.ScreenIndex);
                }

                // Passes the stored package explorer info so the explorer entry is restored with
                // the group.
                MainWindow.Current.Designer.AddControlGroupAtIndex(this.GroupID, this.GroupName, this.GroupConditionalFormatting,
                                                                   this.ParentGroupID, this.ParentGroupIndex, false, this.PackageExplorerItemInfo);
            }
            else if (App.UndoManager.Window == EditLiveTileDialog.Current)
            {
                // Nothing to undo because group banners can't be removed in edit dialog.
            }
            else if (App.UndoManager.Window == EditTemplateDialog.Current)
            {
                // Nothing to undo because group banners can't be removed in edit dialog.
            }
        }

        /// <summary>
        /// Redoes this undo action.
        /// </summary>
        public override void Redo()
        {
            if (App.UndoManager.Window == MainWindow.Current)
            {
                if (this.ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
                {
                    MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(this.ScreenIndex);
                }

                // Redo removes by ID, so this assumes the ID restored by undo is unchanged.
                MainWindow.Current.Designer.RemoveGroup(this.GroupID);
            }
            else if (App.UndoManager.Window == EditLiveTileDialog.Current)
            {
                // Nothing to redo because group banners can't be removed in edit dialog.
            }
            else if (App.UndoManager.Window == EditTemplateDialog.Current)
            {
                // Nothing to redo because group banners can't be removed in edit dialog.
            }
        }
        //### public methods - stop ###
    }
}

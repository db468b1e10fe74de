namespace Obdenix.HUB.Data.Models
{
    /*
     * Keeps track of the user settings for the columns in a SharedVariableList. (sorting, order, width, visibility)
     * Uses SharedVariableList.Id -> UserId -> Column settings.
     */
    public partial class SharedVariableListColumnUserSettings
    {
        /// <summary>
        /// One row per user, list and column, holding that user's layout for the column.
        /// </summary>
        public int SharedVariableListColumnUserSettingsId { get; set; }
        public int SharedVariableListId { get; set; }
        public int UserId { get; set; }
        public string ColumnName { get; set; }
        /// <summary>
        /// Null means the column keeps its natural position.
        /// </summary>
        public int? DisplayIndex { get; set; }
        public int Width { get; set; }
        public bool Visible { get; set; }
        public int? SortOrder { get; set; }
        /// <summary>
        /// The sort direction is stored as a bool. IsDefault ignores it.
        /// </summary>
        public bool SortDirection { get; set; }

        public virtual SharedVariableList SharedVariableList { get; set; }
        public virtual User User { get; set; }
        
        /// <summary>
        /// True when the row holds no customisation: no DisplayIndex, Width -1, visible and
        /// SortOrder -1. Such rows carry nothing beyond the defaults.
        /// </summary>
        public bool IsDefault()
        {
            return DisplayIndex == null && Width == -1 && Visible && SortOrder == -1;
        }
    }
}

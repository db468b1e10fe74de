namespace Obdenix.HUB.Data.Models
{
    /// <summary>
    /// Keeps track of all columns from a user who changed (or added) settings.
    /// </summary>
    public partial class SharedVariableListUserSettings
    {
        /// <summary>
        /// One row per user and list for paging and filter state. Column layout is kept in
        /// SharedVariableListColumnUserSettings.
        /// </summary>
        public int SharedVariableListUserSettingsId { get; set; }
        public int SharedVariableListId { get; set; }
        public int UserId { get; set; }
        public int? RowsPerPage { get; set; }
        public string FilterJson { get; set; }

        public virtual SharedVariableList SharedVariableList { get; set; }
        public virtual User User { get; set; }
    }
}

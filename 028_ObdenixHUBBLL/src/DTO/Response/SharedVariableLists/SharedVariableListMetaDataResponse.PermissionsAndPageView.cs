namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists
{
    /// <summary>
    /// This response contains information about the structure of the shared variable list and the defined page view
    /// </summary>
    public class SharedVariableListMetaDataResponse
    {
        /// <summary>
        /// Defines whether the user can add lines to the shared variable list (depending on various permissions)
        /// </summary>
        public bool CanAddRows { get; internal set; }

        /// <summary>
        /// Defines whether the user can delete lines from the shared variable list (depending on various permissions)
        /// </summary>
        public bool CanDeleteRows { get; internal set; }

        /// <summary>
        /// Defines whether the user can modify the structure of the shared variable list (depending on various permissions)
        /// </summary>
        public bool CanModifyStructure { get; internal set; }

        /// <summary>
        /// Defines whether the user can clear the content of the shared variable list (depending on various permissions)
        /// </summary>
        public bool CanClear { get; internal set; }

        /// <summary>
        /// Specifies how many lines are displayed per page
        /// </summary>
        public int? RowsPerPage { get; internal set; }

        /// <summary>
        /// Specifies which column the shared variable list should be sorted by
        /// </summary>
        public string SortColumn { get; internal set; }

        /// <summary>
        /// Specifies whether the sorting should be ascending
        /// </summary>
        public bool SortAscending { get; internal set; }

        /// <summary>
        /// Specifies a filter of the shared variable list
        /// </summary>
        public string FilterJson { get; internal set; }

        /// <summary>
        /// The id of the shared variable list
        /// </summary>
        public int SharedVariableListId { get; set; }

        /// <summary>
        /// Contains the column information of the shared variable list
        /// </summary>
        public List<SharedVariableListColumnMetaDataResponse> Columns { get; set; } = [];
    }
}

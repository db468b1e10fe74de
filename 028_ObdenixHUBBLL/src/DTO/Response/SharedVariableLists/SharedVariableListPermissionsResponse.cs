using Obdenix.HUB.Data.Common.Enums;

namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists
{
    /// <summary>
    /// This response contains information about user group permissions for a shared variable list
    /// </summary>
    public class SharedVariableListPermissionsResponse
    {
        /// <summary>
        /// The ID of the shared variable list
        /// </summary>
        public int SharedVariableListID { get; set; }

        /// <summary>
        /// The name of the shared variable list
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// This value defines whether the user can delete entire rows (for a user group and overall).
        /// </summary>
        public bool CanDeleteRows { get; set; }

        /// <summary>
        /// This value defines whether the user can add new rows (for a user group and overall).
        /// </summary>
        public bool CanAddRows { get; set; }

        /// <summary>
        /// This value defines whether the user can modify the structure of the list (for a user group and overall).
        /// </summary>
        public bool CanModifyStructure { get; set; }

        /// <summary>
        /// This value defines whether the user can empty the list (for a user group and overall).
        /// </summary>
        public bool CanClear { get; set; }

        /// <summary>
        /// The user group for which the rights are listed. 0 = belongs to super-group
        /// </summary>
        public int UserGroupId { get; set; }

        /// <summary>
        /// This list contains the column detail permissions of the user group
        /// </summary>
        public List<SharedVariableListColumnPermissionsResponse> ColumnPermissions { get; set; } = [];
    }
}

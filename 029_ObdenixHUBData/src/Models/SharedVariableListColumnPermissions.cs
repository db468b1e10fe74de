/*
 * Marks one column, by name, as read-only or not within one set of shared variable list
 * permissions.
 */
#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class SharedVariableListColumnPermissions
    {
        public int SharedVariableListColumnPermissionsId { get; set; }
        public virtual SharedVariableListPermissions SharedVariableListPermissions { get; set; }
        public string ColumnName { get; set; }
        public bool IsReadOnly { get; set; }
    }
}

/*
 * Holds the row, structure and clear permissions for one user group's link to a shared variable
 * list, plus per-column read-only settings.
 */
using System.Collections.Generic;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class SharedVariableListPermissions
    {
        public int SharedVariableListPermissionsId { get; set; }
        public virtual UserGroupSharedVariableList UserGroupSharedVariableList { get; set; }
        public bool CanDeleteRows { get; set; }
        public bool CanAddRows { get; set; }
        public bool CanModifyStructure { get; set; }
        public bool CanClear { get; set; }
        /// <summary>
        /// Starts as an empty set on construction.
        /// </summary>
        public ISet<SharedVariableListColumnPermissions> ColumnPermissions { get; set; } = new HashSet<SharedVariableListColumnPermissions>();
    }
}

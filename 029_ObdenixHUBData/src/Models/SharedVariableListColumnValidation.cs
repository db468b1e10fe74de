/*
 * Attaches a validation rule to one column of a shared variable list: a type and value, and
 * optionally a column of another shared variable list given by ValidationListId and
 * ValidationListColumnName.
 */
namespace Obdenix.HUB.Data.Models
{
    public partial class SharedVariableListColumnValidation
    {
        public int SharedVariableListColumnSettingsId { get; set; }
        public int SharedVariableListId { get; set; }
        public string ColumnName { get; set; }
        public string ValidationType { get; set; }
        public string ValidationValue { get; set; }
        public int? ValidationListId { get; set; }
        public string ValidationListColumnName { get; set; }

        public virtual SharedVariableList SharedVariableList { get; set; }
        public virtual SharedVariableList ValidationList { get; set; }
    }
}

/*
 * Describes a shared variable list backed by a database object given by id and name, with an
 * optional owner, the user groups it is linked to, per-column validation rules, MQTT variables and
 * an MQTT exchange config.
 */
using System.Collections.Generic;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class SharedVariableList
    {
        public SharedVariableList()
        {
            UserGroupSharedVariableLists = new HashSet<UserGroupSharedVariableList>();
            SharedVariableListColumnValidations = new HashSet<SharedVariableListColumnValidation>();
        }

        public int SharedVariableListId { get; set; }
        public int SharedVariableListDbobjectId { get; set; }
        public string SharedVariableListDbobjectName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int? OwnerUserId { get; set; }

        public virtual User OwnerUser { get; set; }
        public virtual ICollection<UserGroupSharedVariableList> UserGroupSharedVariableLists { get; set; }
        public virtual ICollection<SharedVariableListColumnValidation> SharedVariableListColumnValidations { get; set; }
        /// <summary>
        /// Not created in the constructor, unlike the two collections above, so it is null on a new
        /// instance until assigned.
        /// </summary>
        public virtual ICollection<MqttVariable> MqttVariables { get; set; }
        public virtual MqttDataExchangeListConfig MqttDataExchangeConfig { get; set; }
    }
}

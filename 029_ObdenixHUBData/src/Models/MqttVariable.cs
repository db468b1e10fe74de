using System;
using System.Collections.Generic;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class MqttDataExchangeListConfig
    {
        /// <summary>
        /// MQTT publishing settings for a whole shared list, one row per list.
        /// </summary>
        public int MqttDataExchangeListConfigId { get; set; }
        public int SharedVariableListId { get; set; }
        public string Topic { get; set; }
        /// <summary>
        /// QoS is stored as a plain int with no range check at this level.
        /// </summary>
        public int QoS { get; set; }
        public bool Retain { get; set; }

        public virtual SharedVariableList SharedVariableList { get; set; }
    }

    public partial class MqttDataExchangeVariableConfig
    {
        /// <summary>
        /// MQTT publishing settings for one single variable, one row per variable.
        /// </summary>
        public int MqttDataExchangeVariableConfigId { get; set; }
        public int MqttVariableId { get; set; }
        public string Topic { get; set; }
        public int QoS { get; set; }
        public bool Retain { get; set; }

        public virtual MqttVariable MqttVariable { get; set; }
    }

    public partial class MqttVariable
    {
        /// <summary>
        /// A value published or received on an MQTT topic, owned by one user group.
        /// </summary>
        public int MqttVariableId { get; set; }
        public int UserGroupId { get; set; }
        public string Topic { get; set; }
        /// <summary>
        /// The value is stored as text whatever DataType says, so readers must convert it using
        /// DataType.
        /// </summary>
        public string LastValue { get; set; }
        public string DataType { get; set; }
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Set when the variable publishes a cell of a shared list, together with RowKey and
        /// ColumnName.
        /// </summary>
        public int? SharedVariableListId { get; set; }
        
        /// <summary>
        /// Set when the variable publishes a cell of a flow output list, as the list counterpart of
        /// SharedVariableListId.
        /// </summary>
        public int? HubFlowOutputListId { get; set; }

        /// Identifies which row of the table/list this variable publishes.
        /// For SharedVariableList: the SharedVariableList row id.
        /// For HubFlowOutputList: the source row id (after output columns).
        /// Null when not publishing list cell data.
        public long? RowKey { get; set; }

        /// Name of the column within the table/list this variable publishes.
        public string ColumnName { get; set; }

        /// <summary>
        /// When true, the regex constraint allows empty strings as valid values.
        /// This flag is managed automatically by the server and should NOT be set through the REST API.
        /// </summary>
        public bool? AllowConstraintEmptyString { get; set; }

        public virtual UserGroup UserGroup { get; set; }
        
        /// <summary>
        /// Each of the constraint kinds below is optional and limits which values the variable
        /// accepts.
        /// </summary>
        public virtual MqttVariableNumberConstraint NumberConstraint { get; set; }
        public virtual MqttVariableRegexConstraint RegexConstraint { get; set; }
        public virtual IEnumerable<MqttVariableStringConstraint> StringConstraints { get; set; }

        public virtual SharedVariableList SharedVariableList { get; set; }
        public virtual HubFlowOutputList HubFlowOutputList { get; set; }

        public virtual MqttDataExchangeVariableConfig MqttDataExchangeConfig { get; set; }
    }

    public partial class MqttVariableNumberConstraint
    {
        /// <summary>
        /// Numeric bounds for one variable, stored as text so decimal precision is kept as entered.
        /// </summary>
        public int MqttVariableNumberConstraintId { get; set; }
        public int MqttVariableId { get; set; }
        
        /// <summary>
        /// Null or empty bounds leave that side open.
        /// </summary>
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        /// <summary>
        /// Step size between allowed values, kept as text like the bounds.
        /// </summary>
        public string TickSize { get; set; }
        
        public virtual MqttVariable MqttVariable { get; set; }
    }

    public partial class MqttVariableRegexConstraint
    {
        /// <summary>
        /// A regular expression every accepted value must match. Empty strings are governed by
        /// AllowConstraintEmptyString on the variable.
        /// </summary>
        public int MqttVariableRegexConstraintId { get; set; }
        public int MqttVariableId { get; set; }
        
        public string Regex { get; set; }
        
        public virtual MqttVariable MqttVariable { get; set; }
    }

    public partial class MqttVariableStringConstraint
    {
        /// <summary>
        /// Each row adds one allowed value, so several rows together form the accepted set.
        /// </summary>
        public int MqttVariableStringConstraintId { get; set; }
        public int MqttVariableId { get; set; }
        
        public string Value { get; set; }
        
        public virtual MqttVariable MqttVariable { get; set; }
    }
}

/*
 * Describes an MQTT variable to add or edit: its topic, its data type as a string, an initial
 * value and value constraints, an optional binding to a row and column of a variable list or hub
 * flow list, and its own data exchange settings. The constraint and data exchange settings are the
 * two nested classes declared below.
 */
namespace Obdenix.HUB.BLL.DTO.Request.MqttVariables
{
    public class MqttVariableAddEditRequest
    {
        /// <summary>
        /// Nullable, so a request can leave the variable id out entirely.
        /// </summary>
        public int? MqttVariableId { get; set; }
        public string Topic { get; set; }
        public string DataType { get; set; }
        public string InitialValue { get; set; }
        public MqttVariableAddParamsConstraint Constraint { get; set; }
        public int? VariableListId { get; set; }
        public int? HubFlowListId { get; set; }
        /// <summary>
        /// RowKey is a long while both list ids are ints; all three are null when left out.
        /// </summary>
        public long? RowKey { get; set; }
        public string ColumnName { get; set; }

        public MqttDataExchangeVariableConfigParam MqttDataExchangeConfig { get; set; }
    }

    /// <summary>
    /// Data exchange settings nested in the add/edit request: enabled flag, topic, QoS and retain.
    /// </summary>
    public class MqttDataExchangeVariableConfigParam
    {
        public bool Enabled { get; set; }
        public string Topic { get; set; }
        public int QoS { get; set; }
        public bool Retain { get; set; }
    }

    /// <summary>
    /// Bounds and tick size are strings whatever DataType says, so they carry no numeric type here;
    /// AllowedValues, Regex and AllowEmptyString sit alongside them.
    /// </summary>
    public class MqttVariableAddParamsConstraint
    {
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string TickSize { get; set; }
        public bool IsRegex { get; set; }
        public string[] AllowedValues { get; set; }
        public string Regex { get; set; }
        public bool AllowEmptyString { get; set; }
    }
}

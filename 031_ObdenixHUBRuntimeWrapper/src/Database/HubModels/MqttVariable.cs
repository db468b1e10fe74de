/*
 * Holds one MQTT topic entry as plain settable properties with no logic; the nullable timestamp,
 * list IDs and row key can stay unset, while non-nullable IDs default to zero.
 */
using System;

namespace Obdenix.HUB.RuntimeWrapper.Database.HubModels;

internal class MqttVariable
{
    public int MqttVariableID { get; set; }
    public string Topic { get; set; }
    public int UserGroupID { get; set; }
    public string LastValue { get; set; }
    public string DataType { get; set; }
    public DateTime? Timestamp { get; set; }
    public int? SharedVariableListID { get; set; }
    public long? RowKey { get; set; }
    public string ColumnName { get; set; }
    public int? HubFlowOutputListID { get; set; }
    public string DbObjectName { get; set; }
}

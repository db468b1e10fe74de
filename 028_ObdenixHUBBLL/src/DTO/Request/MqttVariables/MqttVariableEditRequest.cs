/*
 * Changes the data type and value constraints of an existing MQTT variable, given by id.
 */
namespace Obdenix.HUB.BLL.DTO.Request.MqttVariables;

public class MqttVariableEditRequest
{
	public int MqttVariableId { get; set; }
	public string DataType { get; set; }
	public MqttVariableEditParamsConstraint Constraint { get; set; }
}

/// <summary>
/// Unlike the add/edit constraint class, this one has no AllowEmptyString flag; bounds and tick
/// size are likewise strings.
/// </summary>
public class MqttVariableEditParamsConstraint
{
	public string MinValue { get; set; }
	public string MaxValue { get; set; }
	public string TickSize { get; set; }
	public string[] AllowedValues { get; set; }
	public bool IsRegex { get; set; }
	public string Regex { get; set; }
}

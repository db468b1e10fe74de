/*
 * Plain data holders for MQTT hub variables and the response envelope that carries a list of them.
 * None of the classes has logic, so any parsing or validation happens wherever they are filled or
 * read.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.Designer.Core.DataClients.MQTT.HubVariables
{
	public class MqttNumberConstraint
	{
		public int MqttVariableNumberConstraintId { get; set; }
		public int MqttVariableId { get; set; }
		/// <summary>
		/// Bounds and step are kept as text, so nothing here checks that they are numeric or that
		/// the minimum lies below the maximum.
		/// </summary>
		public string MinValue { get; set; }
		public string MaxValue { get; set; }
		public string TickSize { get; set; }
	}

	public class MqttStringConstraint
	{
		public int MqttVariableStringConstraintId { get; set; }
		public int MqttVariableId { get; set; }
		public string Value { get; set; }
	}

	public class MqttStringRegexConstraint
	{
		public int MqttVariableNumberConstraintId { get; set; }
		public int MqttVariableId { get; set; }
		public string Regex { get; set; }
		public bool IsRegex { get; set; }
	}

	public class MqttVariable
	{
		public int MqttVariableId { get; set; }
		public int UserGroupId { get; set; }
		public string Topic { get; set; }
		public string LastValue { get; set; }
		public string DataType { get; set; }
		public DateTime DateTime { get; set; }
		/// <summary>
		/// Typed as object, so which constraint shape it holds is not fixed by this class.
		/// </summary>
		public object Constraint { get; set; }
	}

	public class MqttVariablesData
	{
		public List<MqttVariable> MqttVariables { get; set; }
	}

	public class MqttVariablesResponse
	{
		public MqttVariablesData Data { get; set; }
		public List<object> Errors { get; set; }
		public int StatusCode { get; set; }
		public bool HasErrors { get; set; }
	}
}

/*
 * Builds MQTT variable responses from stored MqttVariable entities. The MqttVariableResponse
 * constructor copies the plain fields and strips the first backslash-separated segment from the
 * topic. It then reads names from loaded navigation properties and picks at most one constraint
 * object based on the data type. That constraint is a list of string constraints, a regex
 * constraint or a number constraint, and each shape has its own small response class.
 * MqttVariableListResponse groups the variables with the exchange's base topic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class MqttVariableListResponse
    {
        public MqttVariableListResponse()
        {

        }
        public List<MqttVariableResponse> MqttVariables { get; set; }
        public string MqttDataExchangeBaseTopic { get; set; }
    }

    public class MqttVariableResponse
    {
        public int    MqttVariableId                   { get; set; }
        public int    UserGroupId                      { get; set; }
        public string Topic                            { get; set; }
        public string LastValue                        { get; set; }
        public string DataType                         { get; set; }
        public DateTime DateTime                       { get; set; }
        /// <summary>
        /// Declared as object so it can hold any of three shapes: a List of
        /// MqttVariableStringConstraintResponse, a MqttVariableRegexConstraintResponse, or a
        /// MqttVariableNumberConstraintResponse. It is null when no constraint applies.
        /// </summary>
        public object Constraint                      { get; set; }
        public int?    VariableListId                   { get; set; }
        public string  VariableListName                 { get; set; }
        public int?    HubFlowOutputListId              { get; set; }
        public string  HubFlowOutputListName            { get; set; }
        public string  HubFlowProjectName               { get; set; }
        public long?   RowKey                           { get; set; }
        public string  ColumnName                       { get; set; }
        public bool?                                AllowConstraintEmptyString     { get; set; }

        /// <summary>
        /// Topic, QoS and retain flag for this variable in the data exchange. It stays null when
        /// the entity has no such config.
        /// </summary>
        public MqttDataExchangeVariableConfigResponse MqttDataExchangeConfig { get; set; }

        public MqttVariableResponse(MqttVariable dbModel)
        {
            AllowConstraintEmptyString = dbModel.AllowConstraintEmptyString;

            // Measures the topic's first segment before a backslash. The topic must contain at
            // least one backslash; otherwise the Remove call below asks for one character more
            // than the string has and throws ArgumentOutOfRangeException.
            var inputVariableListNameLength = dbModel.Topic.Split('\\')[0].Length;

            MqttVariableId                   = dbModel.MqttVariableId;
            UserGroupId                      = dbModel.UserGroupId;
            // Drops that segment together with its separator. For example, ListA\temp\x gives a
            // length of 5, then Remove(0, 6), leaving temp\x.
            Topic                            = dbModel.Topic.Remove(0, inputVariableListNameLength + 1);
            LastValue                        = dbModel.LastValue;
            DataType                         = dbModel.DataType;
            DateTime                         = dbModel.Timestamp;
            VariableListId                   = dbModel.SharedVariableListId;
            // The navigation properties may be unloaded. The null-conditional reads then leave
            // these names null instead of throwing.
            VariableListName                 = dbModel.SharedVariableList?.Name;
            HubFlowOutputListId              = dbModel.HubFlowOutputListId;
            HubFlowOutputListName            = dbModel.HubFlowOutputList?.DataName;
            // The project name is set only when the whole chain from the output list through the
            // flow to its project is loaded.
            HubFlowProjectName               = dbModel?.HubFlowOutputList?.HubFlow?.HubFlowProject != null ? dbModel.HubFlowOutputList.HubFlow.HubFlowProject.DisplayName : null;
            RowKey                           = dbModel.RowKey;
            ColumnName                       = dbModel.ColumnName;

            if (dbModel.MqttDataExchangeConfig != null)
            {
                MqttDataExchangeConfig = new MqttDataExchangeVariableConfigResponse { Topic = dbModel.MqttDataExchangeConfig.Topic, QoS = dbModel.MqttDataExchangeConfig.QoS, Retain = dbModel.MqttDataExchangeConfig.Retain };
            }

            Constraint = null;

            // DataType must be non-null. The comparison goes through ToLower, so String and STRING
            // also match.
            if (DataType.ToLower() == "string")
            {
                // A non-empty set of string constraints wins. The regex constraint is checked only
                // when there are none, so a variable never reports both.
                if (dbModel.StringConstraints != null && dbModel.StringConstraints.ToList().Count > 0)
                {
                    var constraints = new List<MqttVariableStringConstraintResponse>();
                    foreach (var constraint in dbModel.StringConstraints)
                    {
                        constraints.Add(new MqttVariableStringConstraintResponse(constraint));
                    }
                    Constraint = constraints;
                    return;
                }
                else
                {
                    if (dbModel.RegexConstraint != null)
                    {
                        var regexToSet = new MqttVariableRegexConstraintResponse(dbModel.RegexConstraint);
                        Constraint = regexToSet;
                        return;
                    }
                }
            }
            else
            {
                // Number variables take only a number constraint. Any other data type, or a
                // missing constraint, leaves Constraint null.
                if (DataType.ToLower() == "number")
                {
                    if (dbModel.NumberConstraint != null)
                    {
                        var constraint = new MqttVariableNumberConstraintResponse(dbModel.NumberConstraint);
                        Constraint = constraint;
                        return;
                    }
                }
            }
        }
    }

    public class MqttVariableStringConstraintResponse
    {
        /// <summary>
        /// Each allowed string value is carried with its own id and the id of the variable it
        /// belongs to.
        /// </summary>
        public int  MqttVariableStringConstraintId      { get; set; }
        public int  MqttVariableId                      { get; set; }
        public string Value { get; set; }

        public MqttVariableStringConstraintResponse(MqttVariableStringConstraint dbModel)
        {
            MqttVariableStringConstraintId = dbModel.MqttVariableStringConstraintId;
            MqttVariableId                 = dbModel.MqttVariableId;
            Value                          = dbModel.Value;
            
        }
    }

    public class MqttVariableNumberConstraintResponse
    {
        public int MqttVariableNumberConstraintId { get; set; }
        public int       MqttVariableId           { get; set; }
        /// <summary>
        /// Min, max and tick size stay strings, exactly as the entity stores them; no numeric
        /// parsing happens here.
        /// </summary>
        public string    MinValue                  { get; set; }
        public string    MaxValue                  { get; set; }
        public string    TickSize                  { get; set; }

        public MqttVariableNumberConstraintResponse(MqttVariableNumberConstraint dbModel)
        {
            MqttVariableNumberConstraintId = dbModel.MqttVariableNumberConstraintId;
            MqttVariableId                 = dbModel.MqttVariableId;
            MinValue                       = dbModel.MinValue;
            MaxValue                       = dbModel.MaxValue;
            TickSize                       = dbModel.TickSize;
        }
    }

    public class MqttVariableRegexConstraintResponse
    {
        public int MqttVariableNumberConstraintId { get; set; }
        public int MqttVariableId { get; set; }
        public string Regex { get; set; }
        /// <summary>
        /// Always true and get-only, so a serialized regex constraint has a marker field that the
        /// string-list and number shapes do not have.
        /// </summary>
        public bool   IsRegex                    { get; } = true;

        public MqttVariableRegexConstraintResponse(MqttVariableRegexConstraint dbModel)
        {
            // This property receives the regex constraint's id from MqttVariableRegexConstraintId.
            MqttVariableNumberConstraintId = dbModel.MqttVariableRegexConstraintId;
            MqttVariableId = dbModel.MqttVariableId;
            Regex = dbModel.Regex;
        }
    }

    /// <summary>
    /// Filled with an object initializer from the entity's data exchange config when the variable
    /// has one.
    /// </summary>
    public class MqttDataExchangeVariableConfigResponse
    {
        public MqttDataExchangeVariableConfigResponse()
        {

        }

        public string Topic { get; set; }
        public int QoS { get; set; }
        public bool Retain { get; set; }
    }
}

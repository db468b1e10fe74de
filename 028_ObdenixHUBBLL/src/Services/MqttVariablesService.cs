/*
 * Manages MQTT variables stored through IObdenixHUBDatabase: it creates and edits them with their
 * string, regex or number constraints, lists them, deletes them, binds them to lists and publishes
 * values to a broker. There are two families of entry points. One resolves the user group from the
 * current session user. The other takes a group key and returns explicit HTTP-style status codes.
 * Topics are stored as the group key, a backslash and the short name, and name clashes are checked
 * against that full string; for additions, edits and deletions a SignalR notification follows the
 * save, and every public method logs exceptions with Serilog and returns a failure ResponseResult
 * instead of throwing.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.MqttVariables;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BLL.SignalR.Services.Variable;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services
{
    /// <summary>
    /// The session is used only for UserID, which the session-based methods use to find the
    /// caller's user group.
    /// </summary>
    public class MqttVariablesService : IMqttVariablesService
    {
        readonly IObdenixHUBDatabase _obdenixDatabase;
        IAuthSessionService _session;
        readonly ISignalrVariableNotificationService _signalrVariableNotificationService;
        /// <summary>
        /// The constructor lets this be null, but AddEditMqttVariableAsync and
        /// RemoveMqttVariableAsync call it without a null check, so both need it supplied to finish
        /// outside their catch blocks.
        /// </summary>
        readonly IMqttDataExchangeService _mqttDataExchangeService;

        public MqttVariablesService(IObdenixHUBDatabase obdenixHubDatabase,
            IAuthSessionService session,
            ISignalrVariableNotificationService signalrVariableNotificationService,
            IMqttDataExchangeService mqttDataExchangeService = null)
        {
            _obdenixDatabase = obdenixHubDatabase;
            _session = session;
            _signalrVariableNotificationService = signalrVariableNotificationService;
            _mqttDataExchangeService = mqttDataExchangeService;
        }

        /// <summary>
        /// Creates a variable when MqttVariableId is null or not positive, and edits the stored one
        /// otherwise; the request's Topic is the short name without the group prefix. Both paths
        /// then add, replace or remove the variable's data-exchange configuration and return true
        /// on success.
        /// </summary>
        public async Task<ResponseResult> AddEditMqttVariableAsync(MqttVariableAddEditRequest variableRequest)
        {
            try
            {
                // A null or whitespace Topic passes this check; on edit the stored topic is then
                // left as it is, and on create the Topic is appended after the group key as given.
                if (!string.IsNullOrWhiteSpace(variableRequest.Topic) && variableRequest.Topic.Contains(' '))
                {
                    return new ResponseResult("Variable names cannot contain spaces.");
                }

                MqttVariable variable = null;

                // The pattern "is > 0" is false for null, so a missing id and any zero or negative
                // id all take the create branch.
                if (variableRequest.MqttVariableId is > 0)
                {
                    // The constraint navigations are loaded so the branches below can tell whether
                    // any constraint exists and can drop them by setting them to null.
                    variable =
                        await _obdenixDatabase.MqttVariableRepository.FirstOrDefaultAsync(v => 
                            v.MqttVariableId == variableRequest
                                .MqttVariableId, 
                                inc => inc.RegexConstraint,
                                inc => inc.StringConstraints,
                                inc => inc.NumberConstraint);

                    if (variable == null)
                        return new ResponseResult("Variable has not been found!");

                    // Compared ignoring case, so changing only letter case, e.g. "Number" to
                    // "number", does not count as a type change.
                    var dataTypeWasChanged = !string.Equals(variableRequest.DataType, variable.DataType, StringComparison.OrdinalIgnoreCase);
                    // Copied on every edit, so a request without a Constraint sets the flag to
                    // null.
                    variable.AllowConstraintEmptyString = variableRequest.Constraint?.AllowEmptyString;


                    // With no constraint in the request, every existing constraint is dropped, and
                    // the last value is recomputed only when the type changed, since a value of
                    // the old type may not fit the new one.
                    if (variableRequest.Constraint == null)
                    {
                        variable.RegexConstraint = null;
                        variable.StringConstraints = null;
                        variable.NumberConstraint = null;

                        if (dataTypeWasChanged)
                        {
                            // With a null constraint, a string keeps the given value or becomes
                            // empty, a number becomes "0" unless it parses, and any other type
                            // goes through the boolean check.
                            var variableLastValue = ValidateInitialValue(variableRequest.InitialValue, variableRequest.DataType, variableRequest.Constraint);
                            variable.LastValue = variableLastValue;
                        }
                    }
                    else if (!string.Equals(variableRequest.DataType, variable.DataType, StringComparison.OrdinalIgnoreCase)
                             || (variable.RegexConstraint is null
                                 && !(variable.StringConstraints is not null && variable.StringConstraints.Any())
                                 && variable.NumberConstraint is null))
                    {
                        // Reached when the type changed or the variable had no constraint at all
                        // (an empty StringConstraints collection counts as none): old constraints
                        // are dropped, new ones are built from the request, and the last value is
                        // revalidated against them.
                        variable.RegexConstraint = null;
                        variable.StringConstraints = null;
                        variable.NumberConstraint = null;

                        // AddVariableConstraints calls SaveChangesAsync itself after adding the
                        // new rows, before the topic handling below runs.
                        await AddVariableConstraints(variableRequest.MqttVariableId.Value, variableRequest);

                        var variableLastValue = ValidateInitialValue(variableRequest.InitialValue, variableRequest.DataType, variableRequest.Constraint);
                        variable.LastValue = variableLastValue;
                    }
                    else if (string.Equals(variableRequest.DataType, variable.DataType, StringComparison.OrdinalIgnoreCase)
                             && variableRequest.DataType.ToLowerInvariant() == "string"
                             && variableRequest.Constraint.IsRegex == variable.RegexConstraint is null)
                    {
                        // Same string type, but the constraint kind flips. "IsRegex ==
                        // variable.RegexConstraint is null" parses as IsRegex == (RegexConstraint
                        // is null), which is true when a regex is requested and none is stored, or
                        // when an allowed-value list is requested while a regex is stored.
                        variable.RegexConstraint = null;
                        variable.StringConstraints = null;
                        variable.NumberConstraint = null;

                        await AddVariableConstraints(variableRequest.MqttVariableId.Value, variableRequest);

                        var variableLastValue = ValidateInitialValue(variableRequest.InitialValue, variableRequest.DataType, variableRequest.Constraint);
                        variable.LastValue = variableLastValue;
                    }
                    else
                    {
                        // Same type and same constraint kind: constraints are updated in place and
                        // LastValue is not revalidated. Types other than string and number match
                        // no case and change nothing here.
                        switch (variableRequest.DataType.ToLower())
                        {
                            case "string":
                                if (variableRequest.Constraint.IsRegex)
                                {
                                    // The Regex assignment relies on the SaveChangesAsync call
                                    // further down to be persisted.
                                    var regexConstraint =
                                        await _obdenixDatabase.MqttVariableRegexConstraintRepository
                                            .FirstOrDefaultAsync(c => c.MqttVariableId == variableRequest.MqttVariableId);
                                    regexConstraint.Regex = variableRequest.Constraint.Regex;
                                }
                                else
                                {
                                    // The repository receives the variable id and the full new
                                    // list of allowed values.
                                    await _obdenixDatabase.MqttVariableRepository
                                        .UpdateVariableStringConstraintsAsync(variableRequest.MqttVariableId.Value,
                                            variableRequest.Constraint.AllowedValues);
                                }

                                break;
                            case "number":
                                await _obdenixDatabase.MqttVariableRepository.UpdateVariableNumberConstraintAsync(variableRequest.MqttVariableId.Value,
                                        variableRequest.Constraint.MinValue, variableRequest.Constraint.MaxValue, variableRequest.Constraint.TickSize);
                                break;
                        }
                    }

                    // Set only after the branches, because they compare the request against the
                    // stored DataType before it is overwritten.
                    variable.DataType = variableRequest.DataType;

                    // Only the name after the workspace can change; the workspace prefix is always
                    // taken from the stored topic.
                    if (!string.IsNullOrWhiteSpace(variableRequest.Topic))
                    {
                        // For example, a stored "grpA\temp" and a request Topic "pressure" give
                        // workspace "grpA" and new topic "grpA\pressure". A stored topic without a
                        // backslash makes the whole topic the workspace.
                        var topicParts = variable.Topic.Split('\\');
                        var workspace = topicParts[0];

                        var newFullTopic = $"{workspace}\\{variableRequest.Topic}";
                        // The comparison is ordinal, so a change in letter case alone counts as a
                        // rename and runs the duplicate check.
                        if (!string.Equals(variable.Topic, newFullTopic, StringComparison.Ordinal))
                        {
                            // The search matches the full topic and excludes this variable's own
                            // id, so the same short name in another workspace does not clash.
                            var existingVariable =
                                await _obdenixDatabase.MqttVariableRepository.FirstOrDefaultAsync(v =>
                                    v.Topic == newFullTopic &&
                                    v.MqttVariableId != variableRequest.MqttVariableId);

                            if (existingVariable != null)
                            {
                                // Returns before the SaveChangesAsync below runs.
                                return new ResponseResult($"Variable with name {variableRequest.Topic} already exists.");
                            }

                            variable.Topic = newFullTopic;
                        }
                    }

                    await _obdenixDatabase.SaveChangesAsync();
                    // Reloaded after saving so the notification reflects the stored row; this
                    // query does not include the constraint navigations.
                    var updatedVariable = await _obdenixDatabase.MqttVariableRepository.FirstOrDefaultAsync(v =>
                        v.MqttVariableId == variableRequest.MqttVariableId);

                    await _signalrVariableNotificationService.SendVariableUpdateNotificationAsync(
                        new MqttVariableResponse(updatedVariable)
                    );
                }
                else
                {
                    // Create path: the session user's group supplies the topic prefix (Key) and
                    // the owner (UserGroupId).
                    var userGroup = await _obdenixDatabase.Users.GetUserGroupAsync(_session.UserID).ConfigureAwait(false);

                    // Clashes are checked by full topic within the caller's group.
                    var existingVariable =
                        await _obdenixDatabase.MqttVariableRepository.GetMqttVariableByTopicAsync(
                            $"{userGroup.Key}\\{variableRequest.Topic}", userGroup.Key);

                    if (existingVariable != null)
                    {
                        return new ResponseResult($"Variable with name {variableRequest.Topic} already exists.");
                    }

                    // The initial value is normalised against the request's constraint before the
                    // entity exists, because constraint rows can only be added once the variable
                    // has an id.
                    var variableLastValue = ValidateInitialValue(variableRequest.InitialValue, variableRequest.DataType, variableRequest.Constraint);
                    variable = new MqttVariable
                    {
                        UserGroupId = userGroup.UserGroupId,
                        Topic = $"{userGroup.Key}\\{variableRequest.Topic}",
                        LastValue = variableLastValue,
                        DataType = variableRequest.DataType,
                        SharedVariableListId = variableRequest.VariableListId,
                        HubFlowOutputListId = variableRequest.HubFlowListId,
                        RowKey = variableRequest.RowKey,
                        ColumnName = variableRequest.ColumnName,
                        AllowConstraintEmptyString = variableRequest.Constraint?.AllowEmptyString
                    };

                    await _obdenixDatabase.MqttVariableRepository.AddAsync(variable);
                    await _obdenixDatabase.SaveChangesAsync();

                    // Re-queried by group and full topic to get the stored MqttVariableId for the
                    // constraint rows; the uniqueness check above means this finds the row just
                    // added.
                    var createdVariable = await _obdenixDatabase.MqttVariableRepository.FirstOrDefaultAsync(v =>
                        v.UserGroupId == userGroup.UserGroupId && v.Topic == $"{userGroup.Key}\\{variableRequest.Topic}");

                    await AddVariableConstraints(createdVariable.MqttVariableId, variableRequest);
                    // The notification is built from the in-memory entity, not from the re-queried
                    // one.
                    await _signalrVariableNotificationService.SendVariableAddNotificationAsync(
                        new MqttVariableResponse(variable)
                    );
                }

                // Without an enabled data-exchange config, any config for the variable is removed;
                // otherwise it is saved with the request's topic, QoS and retain flag.
                if (variableRequest.MqttDataExchangeConfig == null || !variableRequest.MqttDataExchangeConfig.Enabled)
                {
                    await _mqttDataExchangeService.RemoveVariableConfigAsync(variable.MqttVariableId);
                }
                else if (variableRequest.MqttDataExchangeConfig?.Enabled ?? false)
                {
                    await _mqttDataExchangeService.SaveVariableConfigAsync(
                        new DTO.Request.MqttDataExchange.MqttDataExchangeVariableConfigRequest
                        {
                            MqttVariableId = variable.MqttVariableId,
                            Topic = variableRequest.MqttDataExchangeConfig.Topic,
                            QoS = variableRequest.MqttDataExchangeConfig.QoS,
                            Retain = variableRequest.MqttDataExchangeConfig.Retain
                        });
                }

                return new ResponseResult<bool>(null, null, true);
            }
            catch (Exception ex)
            {
                // Exceptions raised after an earlier save land here too, so a failure response
                // does not mean nothing was written.
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to add variable.");
            }
        }                                

        /// <summary>
        /// Lists all variables of the session user's group and adds the data-exchange base topic
        /// from the settings table, or an empty string when no setting named
        /// MqttDataExchangeBaseTopic exists.
        /// </summary>
        public async Task<ResponseResult> GetMqttVariablesAsync()
        {
            try
            {
                var userGroup = await _obdenixDatabase
                    .Users
                    .GetUserGroupAsync(_session.UserID)
                    .ConfigureAwait(false);

                var groupId = userGroup.UserGroupId;

                var mqttVariables =
                    await _obdenixDatabase.MqttVariableRepository.GetVariablesAsync(groupId);

                var mqttVariableList = new MqttVariableListResponse()
                {
                    MqttVariables = mqttVariables.Select(p => new MqttVariableResponse(p)).ToList()
                };

                var mqttDataExchangeBaseTopicSetting = await this._obdenixDatabase.Settings.FirstOrDefaultAsync(
                    (s) => s.SettingName == "MqttDataExchangeBaseTopic");
                mqttVariableList.MqttDataExchangeBaseTopic = mqttDataExchangeBaseTopicSetting?.SettingValue ?? "";

                return new ResponseResult<MqttVariableListResponse>(null, null, mqttVariableList);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error getting variables.");
            }
        }

        /// <summary>
        /// Deletes by id alone, then drops the variable's data-exchange config and notifies clients
        /// with the id and the owning group. An unknown id gives a success response carrying false,
        /// not an error.
        /// </summary>
        public async Task<ResponseResult> RemoveMqttVariableAsync(MqttVariableDeleteRequest getParam)
        {
            try
            {
                var variable =
                    await _obdenixDatabase.MqttVariableRepository.FirstOrDefaultAsync(v =>
                        v.MqttVariableId == getParam.MqttVariableId);

                if (variable != null)
                {
                    _obdenixDatabase.MqttVariableRepository.Remove(variable);

                    await _obdenixDatabase.SaveChangesAsync();
                    // Runs after the delete is saved and reads the id from the entity still held
                    // in memory.
                    await _mqttDataExchangeService.RemoveVariableConfigAsync(variable.MqttVariableId);

                    await _signalrVariableNotificationService.SendVariableDeleteNotificationAsync(variable.MqttVariableId, variable.UserGroupId);

                    return new ResponseResult<bool>(null, null, true);
                }

                return new ResponseResult<bool>(null, null, false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to remove variable.");
            }
        }

        /// <summary>
        /// Publishes a value for an existing variable to the given broker through
        /// MqttVariableHelper; nothing is written to the database. An unknown id returns "Variable
        /// not found.".
        /// </summary>
        public async Task<ResponseResult> UpdateMqttVariableAsync(MqttVariableUpdateRequest getParam, string mqttServer, int mqttPort)
        {
            try
            {
                var variable =
                    await _obdenixDatabase.MqttVariableRepository.FirstOrDefaultAsync(mqttVar =>
                        mqttVar.MqttVariableId == getParam.MqttVariableId).ConfigureAwait(false);

                if (variable == null)
                {
                    return new ResponseResult("Variable not found.");
                }
                else
                {
                    await MqttVariableHelper.SendMqttMessage(variable, getParam.Value, mqttServer, mqttPort);
                }

                return new ResponseResult<bool>(null, null, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to update variable.");
            }
        }

        /// <summary>
        /// Attaches a variable to a shared list or a flow output list at a row key and column,
        /// saves, then publishes the supplied value to the broker.
        /// </summary>
        public async Task<ResponseResult> BindMqttVariableAsync(MqttVariableBindRequest bindParam, string mqttServer, int mqttPort)
        {
            try
            {
                var variable =
                    await _obdenixDatabase.MqttVariableRepository.FirstOrDefaultAsync(v =>
                        v.MqttVariableId == bindParam.mqttVariableId);

                if (variable != null)
                {
                    // When both ids are set, variableListId wins; the list field that is not
                    // chosen keeps its previous value, and if neither is set only the row key and
                    // column change.
                    if (bindParam.variableListId.HasValue)
                    {
                        int variableListId = bindParam.variableListId.GetValueOrDefault();
                        variable.SharedVariableListId = variableListId;
                    }
                    else if (bindParam.hubFlowListId.HasValue)
                    {
                        int hubFlowListId = bindParam.hubFlowListId.GetValueOrDefault();
                        variable.HubFlowOutputListId = hubFlowListId;
                    }

                    // Overwritten on every bind, so null in the request clears them.
                    variable.RowKey = bindParam.rowKey;
                    variable.ColumnName = bindParam.columnName;
                    _obdenixDatabase.MqttVariableRepository.Update(variable);
                    await _obdenixDatabase.SaveChangesAsync();

                    // Publishing runs after the save, so an exception here leaves the binding
                    // stored but returns the catch's failure message.
                    await MqttVariableHelper.SendMqttMessage(variable, bindParam.value, mqttServer, mqttPort);

                    return new ResponseResult<bool>(null, null, true);
                }

                return new ResponseResult<bool>(null, null, false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to bind variable");
            }
        }

        /// <summary>
        /// Unbinding is delegated to the repository by id; this method only saves and reports
        /// success, with no existence check of its own.
        /// </summary>
        public async Task<ResponseResult> UnbindMqttVariableAsync(int id)
        {
            try
            {
                await _obdenixDatabase.MqttVariableRepository.UnbindVariable(id);
                await _obdenixDatabase.SaveChangesAsync();

                return new ResponseResult<bool>(null, null, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to unbind variable");
            }
        }

        /// <summary>
        /// Finds the group through UserGroupUserRepository rather than Users, then lets the
        /// repository filter by listId; isFlowList is passed through unchanged.
        /// </summary>
        public async Task<ResponseResult> GetMqttVariablesByListBindingAsync(int listId, bool isFlowList = false)
        {
            try
            {
                var userGroup = await _obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(_session.UserID);

                var groupId = userGroup.UserGroupId;

                var mqttVariables =
                    await _obdenixDatabase.MqttVariableRepository.GetUserGroupMqttVariablesByListBindingAsync(listId,
                        groupId, isFlowList);

                var mqttVariableList = new MqttVariableListResponse()
                {
                    MqttVariables = mqttVariables.Select(p => new MqttVariableResponse(p)).ToList()
                };

                return new ResponseResult<MqttVariableListResponse>(null, null, mqttVariableList);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error getting variables");
            }
        }

        /// <summary>
        /// Like GetMqttVariablesAsync, but the repository filters by data type and the base-topic
        /// setting is not added.
        /// </summary>
        public async Task<ResponseResult> GetMqttVariablesWithTypeAsync(string dataType)
        {
            try
            {
                var userGroup = await _obdenixDatabase
                    .Users
                    .GetUserGroupAsync(_session.UserID)
                    .ConfigureAwait(false);

                var groupId = userGroup.UserGroupId;

                var mqttVariables =
                    await _obdenixDatabase.MqttVariableRepository.GetMqttVariablesWithType(dataType, groupId);

                var mqttVariableList = new MqttVariableListResponse()
                {
                    MqttVariables = mqttVariables.Select(p => new MqttVariableResponse(p)).ToList()
                };

                return new ResponseResult<MqttVariableListResponse>(null, null, mqttVariableList);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error getting variables.");
            }
        }

        /// <summary>
        /// Key-based variant: the group comes from groupKey instead of the session, and results
        /// carry an explicit 200 or 500 code.
        /// </summary>
        public async Task<ResponseResult> GetMqttVariablesByUserGroupKeyAsync(string groupKey)
        {
            try
            {
                var userGroup = await _obdenixDatabase
                    .UserGroupRepository
                    .GetUserGroupAsync(groupKey);

                var groupId = userGroup.UserGroupId;

                var mqttVariables =
                    await _obdenixDatabase.MqttVariableRepository.GetVariablesAsync(groupId);

                var mqttVariableList = new MqttVariableListResponse()
                {
                    MqttVariables = mqttVariables.Select(p => new MqttVariableResponse(p)).ToList()
                };

                return new ResponseResult<MqttVariableListResponse>(null, null, mqttVariableList, 200);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error getting variables.", null, 500);
            }
        }

        /// <summary>
        /// Add by group key: 201 when created, 200 with false when the topic already exists with
        /// the same data type ignoring case, 409 when it exists with another type, and 400 for
        /// spaces in the name or invalid number constraints.
        /// </summary>
        public async Task<ResponseResult> AddMqttVariableByUserGroupKeyAsync(string groupKey, MqttVariableAddEditRequest addParam)
        {
            try
            {
                var userGroup = await _obdenixDatabase
                    .UserGroupRepository
                    .GetUserGroupAsync(groupKey);

                var groupId = userGroup.UserGroupId;

                if (!string.IsNullOrWhiteSpace(addParam.Topic) && addParam.Topic.Contains(' '))
                {
                    return new ResponseResult("Variable names cannot contain spaces.");
                }

                var existingVariable =
                    await _obdenixDatabase.MqttVariableRepository.FirstOrDefaultAsync(e =>
                        e.UserGroupId == groupId && e.Topic == $"{groupKey}\\{addParam.Topic}");

                if (existingVariable is null)
                {
                    // The value is normalised before the constraints are checked, so a rejected
                    // constraint below discards this result.
                    var variableLastValue = ValidateInitialValue(addParam.InitialValue, addParam.DataType, addParam.Constraint);
                    // Only an exact lower-case "number" triggers this check, while
                    // AddVariableConstraints compares with ToLower, so "Number" skips the check
                    // but still gets a number constraint row.
                    if (addParam.Constraint != null && addParam.DataType == "number"
                        && !ValidateNumberConstraints(addParam.Constraint))
                    {
                        return new ResponseResult("Invalid constraints", null, 400);
                    }

                    // Unlike AddEditMqttVariableAsync, only topic, group, last value and type are
                    // set here; list bindings, row key, column and AllowConstraintEmptyString are
                    // not set.
                    var variable = new MqttVariable()
                    {
                        Topic = $"{groupKey}\\{addParam.Topic}",
                        UserGroupId = groupId,
                        LastValue = variableLastValue,
                        DataType = addParam.DataType
                    };

                    _obdenixDatabase.MqttVariableRepository.Add(variable);
                    await _obdenixDatabase.SaveChangesAsync();

                    // Re-queried by group and full topic to obtain the new id for the constraint
                    // rows.
                    var createdVariable = await _obdenixDatabase.MqttVariableRepository.FirstOrDefaultAsync(v =>
                        v.UserGroupId == groupId && v.Topic == $"{groupKey}\\{addParam.Topic}");

                    await AddVariableConstraints(createdVariable.MqttVariableId, addParam);

                    await _signalrVariableNotificationService.SendVariableAddNotificationAsync(
                        new MqttVariableResponse(variable)
                    );

                    return new ResponseResult<bool>(null, null, true, 201);
                }

                // An existing variable of the same type is treated as already present, not as an
                // error.
                if (existingVariable.DataType.ToLower() == addParam.DataType.ToLower())
                {
                    return new ResponseResult<bool>(null, null, false, 200);
                }

                return new ResponseResult("Variable already exists.", null, 409);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to add variable.", null, 500);
            }
        }

        /// <summary>
        /// Deletes by id only when the variable belongs to the keyed group. An unknown id still
        /// returns true with 200, a group mismatch returns 401, and the data-exchange config is not
        /// touched.
        /// </summary>
        public async Task<ResponseResult> RemoveMqttVariableByUserGroupKeyAsync(string groupKey, int id)
        {
            try
            {
                var userGroup = await _obdenixDatabase
                    .UserGroupRepository
                    .GetUserGroupAsync(groupKey);

                var groupId = userGroup.UserGroupId;

                var mqttVar =
                    await _obdenixDatabase.MqttVariableRepository.FirstOrDefaultAsync(v => v.MqttVariableId == id);

                if (mqttVar != null)
                {
                    if (groupId == mqttVar.UserGroupId)
                    {
                        _obdenixDatabase.MqttVariableRepository.Remove(mqttVar);

                        await _obdenixDatabase.SaveChangesAsync();

                        await _signalrVariableNotificationService.SendVariableDeleteNotificationAsync(mqttVar.MqttVariableId, mqttVar.UserGroupId);

                        return new ResponseResult<bool>(null, null, true, 200);
                    }
                    else
                    {
                        return new ResponseResult("Unable to remove variable - UserGroup mismatch.", null, 401);
                    }
                }

                return new ResponseResult<bool>(null, null, true, 200);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to remove variable.", null, 500);
            }
        }

        /// <summary>
        /// Binds to a shared list only: SharedVariableListId is assigned straight from the request,
        /// so a null variableListId clears it. hubFlowListId and value are not used and no MQTT
        /// message is sent; an unknown variable gives 400 and a group mismatch 401.
        /// </summary>
        public async Task<ResponseResult> BindMqttVariableByUserGroupKeyAsync(string groupKey, MqttVariableBindRequest bindParam)
        {
            try
            {
                var userGroup = await _obdenixDatabase
                    .UserGroupRepository
                    .GetUserGroupAsync(groupKey);

                var groupId = userGroup.UserGroupId;

                var variable =
                    await _obdenixDatabase.MqttVariableRepository.FirstOrDefaultAsync(v =>
                        v.MqttVariableId == bindParam.mqttVariableId);

                if (variable == null)
                {
                    return new ResponseResult("Unable to bind variable.", null, 400);
                }

                if (groupId == variable.UserGroupId)
                {
                    variable.SharedVariableListId = bindParam.variableListId;
                    variable.RowKey = bindParam.rowKey;
                    variable.ColumnName = bindParam.columnName;
                    _obdenixDatabase.MqttVariableRepository.Update(variable);
                    await _obdenixDatabase.SaveChangesAsync();

                    return new ResponseResult<bool>(null, null, true, 200);
                }

                return new ResponseResult("Unable to bind variable - UserGroup mismatch.", null, 401);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to bind variable.", null, 500);
            }
        }

        /// <summary>
        /// Creates constraint rows for variable id from the request and saves them. A string
        /// constraint becomes one regex row or one row per allowed value, and a number constraint
        /// becomes one row with min, max and tick size as given. A null constraint or any other
        /// type adds nothing and skips the save. Existing rows are not removed here, which is why
        /// the edit paths clear old constraints first.
        /// </summary>
        private async Task AddVariableConstraints( int id, MqttVariableAddEditRequest addParam)
        {
            if (addParam.Constraint != null && addParam.DataType.ToLower() == "string")
            {
                if (addParam.Constraint.IsRegex)
                {
                    var mqttVarRegexConstraint = new MqttVariableRegexConstraint()
                    {
                        MqttVariableId = id,
                        Regex = addParam.Constraint.Regex
                    };

                    await _obdenixDatabase.MqttVariableRegexConstraintRepository.AddAsync(mqttVarRegexConstraint);
                }
                else
                {
                    // An empty AllowedValues list adds no rows, but the save below still runs.
                    foreach (var value in addParam.Constraint.AllowedValues)
                    {
                        var mqttVarStringConstraint = new MqttVariableStringConstraint()
                        {
                            MqttVariableId = id,
                            Value = value
                        };
                        await _obdenixDatabase.MqttVariableRepository.AddStringConstraintAsync(mqttVarStringConstraint);
                    }
                }

                await _obdenixDatabase.SaveChangesAsync();
            }
            else if (addParam.Constraint != null && addParam.DataType.ToLower() == "number")
            {
                var mqttVarNumberConstraint = new MqttVariableNumberConstraint()
                {
                    MqttVariableId = id,
                    MinValue = addParam.Constraint.MinValue,
                    MaxValue = addParam.Constraint.MaxValue,
                    TickSize = addParam.Constraint.TickSize
                };
                await _obdenixDatabase.MqttVariableRepository.AddNumberConstraintAsync(mqttVarNumberConstraint);

                await _obdenixDatabase.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Normalises a requested initial value so it fits the type and constraint, returning a
        /// fallback instead of failing. The switch matches exactly, so any other type, including a
        /// differently cased one such as "Number", is treated as boolean.
        /// </summary>
        private string ValidateInitialValue(String value, String dataType, MqttVariableAddParamsConstraint constraint)
        {
            switch (dataType)
            {
                case "string": return ValidateInitialStringValue(value, constraint);
                case "number": return ValidateInitialNumberValue(value, constraint);
                default: return ValidateInitialBoolValue(value);
            }
        }

        private string ValidateInitialStringValue(String value, MqttVariableAddParamsConstraint constraint)
        {
            // With a regex constraint, a blank value or one the pattern does not match becomes the
            // empty string. Regex.IsMatch accepts a match anywhere in the value, so "[0-9]+"
            // accepts "a1" unless the pattern is anchored.
            if (constraint is not null && constraint.IsRegex)
            {
                if (string.IsNullOrWhiteSpace(value) || !System.Text.RegularExpressions.Regex.IsMatch(value, constraint.Regex))
                {
                    return string.Empty;
                }

                return value;
            }
            else if (constraint is null)
            {
                // Without a constraint, any string is accepted and null becomes empty.
                return value is not null
                    ? value
                    : string.Empty;
            }
            else
            {
                // With an allowed-value list, a value not in the list (exact, case-sensitive
                // match) falls back to the first entry; an empty list makes the [0] access throw.
                if (value != null && constraint.AllowedValues.Contains(value))
                {
                    return value;
                }
                else
                {
                    return constraint.AllowedValues[0];
                }
            }
        }

        private string ValidateInitialNumberValue(String value, MqttVariableAddParamsConstraint constraint)
        {
            if (constraint == null)
            {
                // Without a constraint, anything double.TryParse rejects becomes "0", and a
                // parseable value is kept as typed.
                return !double.TryParse(value, out _) ? "0" : value;
            }
            else
            {
                // double.TryParse uses the current culture, so the decimal separator follows the
                // server's locale. Bounds that are blank or do not parse are skipped, so only
                // parseable bounds limit the value.
                if (double.TryParse(value, out double parsedValue))
                {
                    var isWithinConstraints = true;

                    if (double.TryParse(constraint.MinValue, out double parsedMinValue))
                    {
                        isWithinConstraints &= parsedValue >= parsedMinValue;
                    }

                    if (double.TryParse(constraint.MaxValue, out double parsedMaxValue))
                    {
                        isWithinConstraints &= parsedValue <= parsedMaxValue;
                    }

                    if (isWithinConstraints)
                    {
                        return value;
                    }
                }

                // Fallback order is MinValue, then MaxValue, then "0", returned as stored text.
                // For example, min "10", max "20" and value "25" fail the upper bound and give
                // "10"; min "", max "5" and value "abc" give "5".
                return string.IsNullOrWhiteSpace(constraint.MinValue)
                    ? string.IsNullOrWhiteSpace(constraint.MaxValue)
                                ? "0"
                                : constraint.MaxValue
                    : constraint.MinValue;
            }
        }

        private string ValidateInitialBoolValue(String value)
        {
            // bool.TryParse accepts "true" or "false" in any letter case and keeps the original
            // text, so "TRUE" stays "TRUE"; anything else becomes "false".
            return !bool.TryParse(value, out bool parsedValue) ? "false" : value;
        }

        /// <summary>
        /// Checks only that each bound and the tick size that is present parses as a double. Null
        /// counts as absent, but an empty string fails the parse and is rejected. The bounds are
        /// not compared with each other.
        /// </summary>
        private bool ValidateNumberConstraints(MqttVariableAddParamsConstraint constraint)
        {
            if (constraint.MinValue != null && !double.TryParse(constraint.MinValue, out _))
            {
                return false;
            }

            if (constraint.MaxValue != null && !double.TryParse(constraint.MaxValue, out _))
            {
                return false;
            }

            if (constraint.TickSize != null && !double.TryParse(constraint.TickSize, out _))
            {
                return false;
            }

            return true;
        }
    }
}

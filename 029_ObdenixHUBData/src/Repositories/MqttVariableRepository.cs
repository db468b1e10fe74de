/*
 * Stores and queries MQTT variables for a user group through Entity Framework Core, on top of a
 * generic Repository base that supplies Context. Incoming values go through
 * AddOrEditVariableAsync. It resolves the group by key and finds the variable by topic. If the
 * variable exists, it checks the value against the variable's regex, number or allowed-string
 * constraint before overwriting LastValue and Timestamp. The other queries find variables by their
 * binding to a shared list or a flow output list, by row and column, or by data type. Writes here
 * only add, update or remove entities on the context, and no method in this file calls
 * SaveChanges.
 */
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;
using System.Text.RegularExpressions;

namespace Obdenix.HUB.Data.Repositories
{
    public class MqttVariableRepository(ObdenixHubDataBaseContext context) : Repository<MqttVariable>(context)
    {
        public Task<List<MqttVariable>> GetVariablesAsync(int groupId)
        {
#pragma warning disable CA1310 // Specify StringComparison for correctness
            // Loads every variable of the group with its constraints and bindings, including each
            // flow output list's flow and that flow's project, so callers can read them without
            // further queries.
            return Context.MqttVariables
                .Where(v => v.UserGroupId == groupId).Include(p => p.StringConstraints)
                .Include(p => p.NumberConstraint)
                .Include(p => p.RegexConstraint)
                .Include(p => p.SharedVariableList)
                .Include(p => p.HubFlowOutputList)
                .ThenInclude(l => l.HubFlow)
                .ThenInclude(f => f.HubFlowProject)
                .Include(p => p.MqttDataExchangeConfig)
                .ToListAsync();
#pragma warning restore CA1310 // Specify StringComparison for correctness
        }


        /// <summary>
        /// Returns shouldCreate true only when the group exists and has no variable with this
        /// topic. An unknown group or a rejected value gives false with an error message, and a
        /// successful update of an existing variable gives false with no error.
        /// </summary>
        public async Task<(bool shouldCreate, string? error)> AddOrEditVariableAsync(string groupKey, string topic, string val, string dataType)
        {
            var userGroup = await Context.UserGroups.FirstOrDefaultAsync(g => g.Key == groupKey);
            if(userGroup == null)
                return new(false, $"User group '{groupKey}' was not found.");
            // Constraints are loaded eagerly because IsValueValid reads them from the entity.
            MqttVariable? existingVar = await Context.MqttVariables
                .Include(c => c.RegexConstraint)
                .Include(c => c.NumberConstraint)
                .Include(c => c.StringConstraints)
                .Include(v => v.SharedVariableList)
                .FirstOrDefaultAsync(v => v.UserGroupId == userGroup.UserGroupId && v.Topic == topic);
            if (existingVar != null)
            {
                var (isValid, error) = IsValueValid(existingVar, val);
                if(!isValid)
                {
                    return new(false, error);
                }
                // Boolean values are stored in lower case, so an incoming "True" is saved as
                // "true"; other types keep the text as received.
                existingVar.LastValue = existingVar.DataType == "bool" ? val.ToLower() : val;
                existingVar.Timestamp = DateTime.UtcNow;


                // Marks the entity as modified on the context; it reaches the database only when
                // the context's changes are saved.
                Context.MqttVariables.Update(existingVar);
                return new(false, null);
            }            
            return new(true, null);
        }

        /// <summary>
        /// Only one kind of constraint is applied, in this order of precedence: regex, then number,
        /// then the allowed-string list. A variable with none of them accepts any value.
        /// </summary>
        private static (bool isValid, string? error) IsValueValid(MqttVariable variable, string val)
        {
            if(variable.RegexConstraint != null)
            {
                // The whole value need not match, since IsMatch succeeds on any match within the
                // string unless the pattern is anchored.
                var match = Regex.IsMatch(val, variable.RegexConstraint.Regex);
                if(!match)
                    return new(false, $"Value '{val}' does not match regex pattern '{variable.RegexConstraint.Regex}'.");
                else
                    return new(true, null);
            }
            else if(variable.NumberConstraint != null)
            {
                // Validate number constraints
                if(!decimal.TryParse(val, out decimal numValue))
                    return (false, $"Value '{val}' is not a valid number.");

                // A minimum or maximum that is empty or does not parse as a decimal is skipped
                // rather than rejecting the value.
                if(!string.IsNullOrEmpty(variable.NumberConstraint.MinValue))
                {
                    if(decimal.TryParse(variable.NumberConstraint.MinValue, out decimal minValue) &&
                        numValue < minValue)
                        return (false, $"Value '{val}' is less than the minimum allowed value of {minValue}.");
                }

                if(!string.IsNullOrEmpty(variable.NumberConstraint.MaxValue))
                {
                    if(decimal.TryParse(variable.NumberConstraint.MaxValue, out decimal maxValue) &&
                        numValue > maxValue)
                        return (false, $"Value '{val}' exceeds the maximum allowed value of {maxValue}.");
                }

                if(!string.IsNullOrEmpty(variable.NumberConstraint.TickSize))
                {
                    if(decimal.TryParse(variable.NumberConstraint.TickSize, out decimal tickSize) && tickSize > 0)
                    {
                        decimal baseValue = !string.IsNullOrEmpty(variable.NumberConstraint.MinValue) &&
                            decimal.TryParse(variable.NumberConstraint.MinValue, out decimal minVal) ? minVal : 0;
                        // Steps are counted from the parsed minimum, or from zero without one.
                        // With minimum 1 and tick 0.5, the value 2.5 gives 1.5 % 0.5 = 0 and
                        // passes, while 2.2 gives 0.2 and is rejected.
                        if((numValue - baseValue) % tickSize != 0)
                            return (false, $"Value '{val}' does not align with tick size {tickSize} starting from base {baseValue}.");
                    }
                }
                else
                    return new(true, null);

                return new(true, null);
            }
            else if(variable.StringConstraints?.Any() == true) 
            {
                // Validate business constraints for string values
                if(variable.StringConstraints.All(sc => sc.Value != val))
                {
                    // An empty or null value passes only when the variable explicitly allows empty
                    // strings; otherwise it must equal one of the listed values exactly, with case
                    // counted.
                    if(variable.AllowConstraintEmptyString == true && string.IsNullOrEmpty(val))
                        return new(true, null);

                    return (false, $"Value '{val}' is not one of the allowed string values.");
                }
                return new(true, null);
            }            
            return new(true, null); // No constraints defined
        }
        /// <summary>
        /// Returns null when the group key is unknown or no variable in that group has the topic.
        /// </summary>
        public async Task<MqttVariable?> GetMqttVariableByTopicAsync(string topic, string groupKey)
        {
            var userGroup = await Context.UserGroups.FirstOrDefaultAsync(g => g.Key == groupKey);
            if(userGroup == null)
                return null;
            return await Context.MqttVariables
                .Include(v => v.SharedVariableList)
                .FirstOrDefaultAsync(v => v.UserGroupId == userGroup.UserGroupId && v.Topic == topic);
        }
        /// <summary>
        /// isFlowList picks which foreign key listId is matched against: HubFlowOutputListId when
        /// true, SharedVariableListId otherwise. The same switch is used by the other list-binding
        /// queries below.
        /// </summary>
        public Task<List<MqttVariable>> GetMqttVariablesByCellBindingAsync(int listId, long rowKey, string colName, bool isFlowList = false)
        {
            if(!isFlowList)
                return Context.MqttVariables.Where(v => v.SharedVariableListId == listId && v.RowKey == rowKey && v.ColumnName == colName).ToListAsync();
            return Context.MqttVariables.Where(v => v.HubFlowOutputListId == listId && v.RowKey == rowKey && v.ColumnName== colName).ToListAsync();
        }
        public Task<List<MqttVariable>> GetMqttVariablesByListBindingAsync(int listId, bool isFlowList = false)
        {
            if(!isFlowList)
                return Context.MqttVariables.Where(v => v.SharedVariableListId == listId).ToListAsync();
            return Context.MqttVariables.Where(v => v.HubFlowOutputListId == listId).ToListAsync();           
        }       
        public Task<List<MqttVariable>> GetUserGroupMqttVariablesByListBindingAsync(int listId, int groupId, bool isFlowList = false)
        {
            if(!isFlowList)
                return Context.MqttVariables.Where(v => v.SharedVariableListId == listId && v.UserGroupId == groupId).ToListAsync();
            return Context.MqttVariables.Where(v => v.HubFlowOutputListId == listId && v.UserGroupId == groupId).ToListAsync();
        }
        public Task<List<MqttVariable>> GetMqttVariablesWithType(string dataType, int groupId)
        {
            // Both sides are lowered inside the query, so the data type is matched without regard
            // to case.
            return Context.MqttVariables.Where(v => v.DataType.ToLower() == dataType.ToLower() && v.UserGroupId == groupId).ToListAsync();
        }
        public Task<List<MqttVariable>> GetMqttVariablesByListBindingRowAsync(int listId, long rowKey, bool isFlowList = false)
        {
            if(!isFlowList)
                return Context.MqttVariables.Where(v => v.SharedVariableListId == listId && v.RowKey == rowKey).ToListAsync();
            return Context.MqttVariables.Where(v => v.HubFlowOutputListId == listId && v.RowKey == rowKey).ToListAsync();
        }
        /// <summary>
        /// Matches the shared list by its name through the navigation property, restricted to the
        /// group, so lists with the same name in other groups are not picked up. An unknown group
        /// key gives an empty list.
        /// </summary>
        public async Task<List<MqttVariable>> GetMqttVariablesOfCellByListNameAsync(string listName, long rowKey, string columnName, string groupKey)
        {
            var userGroup = await Context.UserGroups.FirstOrDefaultAsync(g => g.Key == groupKey);
            if(userGroup == null)
                return new List<MqttVariable>();
            int groupId = userGroup.UserGroupId;
            return await Context.MqttVariables.Where(v => v.UserGroupId == groupId && v.SharedVariableList.Name == listName && v.RowKey == rowKey && v.ColumnName == columnName).ToListAsync();
        }
        /// <summary>
        /// This overload takes a flow output list id instead of a shared list name.
        /// </summary>
        public async Task<List<MqttVariable>> GetMqttVariablesOfCellByListNameAsync(int flowListId, long rowKey, string columnName, string groupKey)
        {
            var userGroup = await Context.UserGroups.FirstOrDefaultAsync(g => g.Key == groupKey);
            if(userGroup == null)
                return new List<MqttVariable>();
            int groupId = userGroup.UserGroupId;
            return await Context.MqttVariables.Where(v => v.UserGroupId == groupId && v.HubFlowOutputListId == flowListId && v.RowKey == rowKey && v.ColumnName == columnName).ToListAsync();
        }
        public async Task<List<MqttVariable>> GetBoundMqttVariablesOfRowByListNameAsync(string listName, long rowKey, string groupKey)
        {
            var userGroup = await Context.UserGroups.FirstOrDefaultAsync(g => g.Key == groupKey);
            if(userGroup == null)
                return new List<MqttVariable>();
            int groupId = userGroup.UserGroupId;
            return await Context.MqttVariables.Where(v => v.UserGroupId == groupId && v.SharedVariableList.Name == listName && v.RowKey == rowKey).ToListAsync();
        }
        public async Task<List<MqttVariable>> GetBoundMqttVariablesByListNameAsync(string listName, string groupKey)
        {
            var userGroup = await Context.UserGroups.FirstOrDefaultAsync(g => g.Key == groupKey);
            if(userGroup == null)
                return new List<MqttVariable>();
            int groupId = userGroup.UserGroupId;
            return await Context.MqttVariables.Where(v => v.UserGroupId == groupId && v.SharedVariableList.Name == listName).ToListAsync();
        }
        public async Task AddStringConstraintAsync(MqttVariableStringConstraint constraint)
        {
            Context.MqttVariableStringConstraints.Add(constraint);
        }
        public async Task AddNumberConstraintAsync(MqttVariableNumberConstraint constraint)
        {
            Context.MqttVariableNumberConstraints.Add(constraint);
        }
        /// <summary>
        /// Brings the stored allowed values in line with allowedValues. It removes stored entries
        /// that are no longer listed and adds listed values that are not yet stored, and it leaves
        /// entries present in both untouched.
        /// </summary>
        public async Task UpdateVariableStringConstraintsAsync(int id, string[] allowedValues)
        {
            List<MqttVariableStringConstraint> constraints = await Context.MqttVariableStringConstraints
                .Where(c => c.MqttVariableId == id).ToListAsync();
            foreach(var constraint in constraints)
            {
                if(!allowedValues.Contains(constraint.Value))
                    Context.MqttVariableStringConstraints.Remove(constraint);
            }
            foreach(var value in allowedValues)
            {
                // Checks against the list loaded before the removals, so a value that is already
                // stored is never added a second time.
                if(constraints.FindIndex(c => c.Value == value) == -1)
                {
                    var newConstraint = new MqttVariableStringConstraint
                    {
                        Value = value,
                        MqttVariableId = id
                    };
                    Context.MqttVariableStringConstraints.Add(newConstraint);
                }
            }
        }
        /// <summary>
        /// Overwrites all three bounds with the given strings. IsValueValid treats an empty string
        /// as "no bound".
        /// </summary>
        public async Task UpdateVariableNumberConstraintAsync(int id, string min, string max, string tick) 
        {
            var constraint = await Context.MqttVariableNumberConstraints.FirstOrDefaultAsync(c => c.MqttVariableId == id);
            constraint.MinValue= min;
            constraint.MaxValue= max;
            constraint.TickSize = tick;
            Context.MqttVariableNumberConstraints.Update(constraint);
        }
        /// <summary>
        /// Clears both list bindings and the cell position. The variable then no longer matches any
        /// of the binding queries above. An id that is not found does nothing.
        /// </summary>
        public async Task UnbindVariable(int id)
        {
            var variable = await Context.MqttVariables.FirstOrDefaultAsync(v => v.MqttVariableId == id);
            if(variable != null)
            {
                variable.SharedVariableListId = null;
                variable.HubFlowOutputListId = null;
                variable.RowKey = null;
                variable.ColumnName = null;
                Context.MqttVariables.Update(variable);
            }
        }
    }
}

/*
 * Lets scripts change a hub-backed data list by appending, setting, removing and clearing rows, or
 * by appending or replacing rows from another list element. Each operation builds an instruction.
 * Outside a batch, the instruction is sent at once and blocks until the JSON reply arrives, which
 * is checked for a hasErrors flag. After StartInstructionSet, instructions are added to
 * CurrentInstructionSet instead, and ExecuteInstructionSet sends them together and ends the batch.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Obdenix.Runtime.Scripting
{
    public class ObdenixHUBDsListElementUserData : ReloadableListElementUserData<ObdenixHUBDsListElement>
    {
        /// <summary>
        /// Holds the queued batch. It is non-null while InstructionActive is true, and both are
        /// reset together after a send.
        /// </summary>
        internal ObdenixHUBDataInstructionSet CurrentInstructionSet { get; private set; }
        internal bool InstructionActive { get; private set; }

        public ObdenixHUBDsListElementUserData(ObdenixHUBDsListElement value) : base(value)
        {
        }

        [MoonSharpVisible(true)]
        public void StartInstructionSet()
        {
            // Calling this again while a batch is open replaces the set, which drops anything
            // already queued.
            CurrentInstructionSet = new ObdenixHUBDataInstructionSet();
            InstructionActive = true;
        }

        [MoonSharpVisible(true)]
        public void ExecuteInstructionSet(ObdenixHUBDataInstructionSet instructionSet = null)
        {
            // Blocks the script thread until the asynchronous send finishes, because script calls
            // are synchronous.
            ExecuteInstructionSetInternal(instructionSet).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public async Task ExecuteInstructionSetInternal(ObdenixHUBDataInstructionSet instructionSet = null)
        {
            // With no open batch and no explicit set, nothing is sent.
            if (!InstructionActive && instructionSet == null)
            {
                return;
            }

            // An explicit set is sent in place of the queued batch. The queued batch is still
            // discarded afterwards, because the state reset below runs in either case.
            if (instructionSet == null)
            {
                instructionSet = CurrentInstructionSet;
            }

            // If validation or the send throws, the reset below is skipped and the batch stays
            // open.
            instructionSet.Validate();

            await Value.SendInstructionSetAsync(instructionSet).ConfigureAwait(false);

            CurrentInstructionSet = null;
            InstructionActive = false;
        }

        [MoonSharpVisible(true)]
        public object AppendEntry(object data)
        {
            if (data is not Table table)
            {
                throw new ArgumentException("Argument must be of type table for " + Value.Name + ".");
            }

            var dataDictionary = CollectData(table);

            // An empty table is rejected before any instruction is built or queued.
            if (dataDictionary.Keys.Count == 0)
            {
                throw new InvalidOperationException("No valid data found in the provided table for " + Value.Name + ".");
            }

            var appendInstruction = new ObdenixHUBDataListInstruction(Value.DataSource.Name)
            {
                OpCode = ObdenixHUBDataListInstructionType.Append,
                Data = dataDictionary
            };

            // Outside a batch, the entry is sent at once so that the server's reply can supply a
            // return value.
            if (!InstructionActive)
            {
                var jsonResponse = Value.SendInstructionSetWithReturnAsync(appendInstruction.AsInstructionSet()).ConfigureAwait(false).GetAwaiter().GetResult();
                // A null response is treated as an empty object, so nothing is logged and the
                // method returns -1.
                var response = JObject.Parse(jsonResponse ?? "{}");
                try
                {
                    // A reported error is logged, and -1 is returned instead of throwing.
                    if (response.ContainsKey("hasErrors") && response["hasErrors"]?.Value<bool>() == true)
                    {
                        Log.Error($"Failed to append entry to Hub list '{Value.DataSource.Name}'. Errors: {response["errors"]}");
                        return -1;
                    }

                    if (response.ContainsKey("data"))
                    {
                        // A scalar data field is returned as is. An array returns its first
                        // element, so {"data":[42]} gives 42, and an empty array throws inside the
                        // try and ends up as -1.
                        if (response["data"] is JValue dataValue)
                        {
                            Log.Info("Successfully appended entry to Hub list '" + Value.DataSource.Name + "'.");
                            return dataValue.Value;
                        }

                        if (response["data"] is JArray dataArray)
                        {
                            var value = (dataArray[0] as JValue)?.Value;
                            Log.Info("Successfully appended entry to Hub list '" + Value.DataSource.Name + "'.");
                            return value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return -1;
                }

                // A reply without errors and without a usable data field also gives -1.
                return -1;
            }

            CurrentInstructionSet.ListInstructions.Add(appendInstruction);
            // A queued append has not reached the server yet, so there is no value to return and
            // -1 is used.
            return -1;
        }

        /// <summary>
        /// Uses reflection to find a public instance property with this exact name whose type can
        /// be assigned to T, and returns the first match. It returns null if no property matches or
        /// if the property's value is null or not a T.
        /// </summary>
        private static T GetPropertyValueOfType<T>(object obj, string propertyName) where T : class
        {
            foreach (PropertyInfo prop in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
            {
                if (prop.Name == propertyName && typeof(T).IsAssignableFrom(prop.PropertyType))
                {
                    return prop.GetValue(obj) as T;
                }
            }
            return default(T);
        }

        [MoonSharpVisible(true)]
        public bool AddToHubList(object data)
        {
            var listElement = GetPropertyValueOfType<ListElement>(data, "Value");
            if (listElement == null || listElement.Items == null)
            {
                throw new ArgumentException("Bad parameters for adding data to the variable list for " + Value.Name + ".");
            }

            var instructionSet = new ObdenixHUBDataInstructionSet();

            foreach (var row in listElement.Items)
            {
                var dataDictionary = new Dictionary<string, object>();
                foreach (var property in row.Properties)
                {
                    // Keeps only properties whose names match one of this list's columns, compared
                    // case-sensitively, and always leaves out ID in any casing. Example: row
                    // {ID=5, Name="A", Extra=1} with column Name becomes {Name:"A"}.
                    if (!property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase) && Value.Columns.Any(x => x.Name == property.Name))
                    {
                        dataDictionary.Add(property.Name, property.Value);
                    }
                }

                // One row without usable data throws before anything is sent or queued, so the
                // whole call has no effect.
                if (dataDictionary.Keys.Count == 0)
                {
                    throw new InvalidOperationException("No valid data found in the provided row for " + Value.Name + ".");
                }

                var appendInstruction = new ObdenixHUBDataListInstruction(Value.DataSource.Name)
                {
                    OpCode = ObdenixHUBDataListInstructionType.Append,
                    Data = dataDictionary
                };

                instructionSet.ListInstructions.Add(appendInstruction);
            }

            // A source list with no rows builds no instructions, and the method returns false
            // without contacting the hub.
            if (instructionSet.ListInstructions.Count > 0)
            {
                if (!InstructionActive)
                {
                    var jsonResponse = Value.SendInstructionSetWithReturnAsync(instructionSet).ConfigureAwait(false).GetAwaiter().GetResult();
                    var response = JObject.Parse(jsonResponse);
                    if (response.ContainsKey("hasErrors") && response["hasErrors"]?.Value<bool>() == true)
                    {
                        Log.Error($"Failed to add entries to Hub list '{Value.DataSource.Name}'. Errors: {response["errors"]}");
                        return false;
                    }

                    Log.Info("Successfully added entries to Hub list '" + Value.DataSource.Name + "'.");
                    return true;
                }

                // Queued rows join the open batch after any instructions already in it, which
                // keeps the order of script calls.
                CurrentInstructionSet.ListInstructions.AddRange(instructionSet.ListInstructions);
                Log.Info("Queued entries for Hub list '" + Value.DataSource.Name + "'.");
                return true;
            }

            return false;
        }

        [MoonSharpVisible(true)]
        public bool ReplaceHubListWith(object data)
        {
            var listElement = GetPropertyValueOfType<ListElement>(data, "Value");
            if (listElement == null || listElement.Items == null)
            {
                throw new ArgumentException("Bad parameters for replacing data in the variable list for " + Value.Name + ".");
            }

            var instructionSet = new ObdenixHUBDataInstructionSet();

            var clearInstruction = new ObdenixHUBDataListInstruction(Value.DataSource.Name)
            {
                OpCode = ObdenixHUBDataListInstructionType.Clear
            };
            // Because the clear is always in the set, the count check below always passes. An
            // empty source list therefore just empties the hub list and returns true.
            instructionSet.ListInstructions.Add(clearInstruction);

            foreach (var row in listElement.Items)
            {
                var dataDictionary = new Dictionary<string, object>();
                foreach (var property in row.Properties)
                {
                    if (!property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase) && Value.Columns.Any(x => x.Name == property.Name))
                    {
                        dataDictionary.Add(property.Name, property.Value);
                    }
                }

                // A row without matching columns throws before the clear is sent or queued, so the
                // hub list stays as it was.
                if (dataDictionary.Keys.Count == 0)
                {
                    throw new InvalidOperationException("No valid data found in the provided row for " + Value.Name + ".");
                }

                var appendInstruction = new ObdenixHUBDataListInstruction(Value.DataSource.Name)
                {
                    OpCode = ObdenixHUBDataListInstructionType.Append,
                    Data = dataDictionary
                };

                instructionSet.ListInstructions.Add(appendInstruction);
            }

            if (instructionSet.ListInstructions.Count > 0)
            {
                if (!InstructionActive)
                {
                    var jsonResponse = Value.SendInstructionSetWithReturnAsync(instructionSet).ConfigureAwait(false).GetAwaiter().GetResult();
                    var response = JObject.Parse(jsonResponse);
                    if (response.ContainsKey("hasErrors") && response["hasErrors"]?.Value<bool>() == true)
                    {
                        Log.Error($"Failed to replace Hub list '{Value.DataSource.Name}'. Errors: {response["errors"]}");
                        return false;
                    }

                    Log.Info("Successfully replaced Hub list '" + Value.DataSource.Name + "'.");
                    return true;
                }

                CurrentInstructionSet.ListInstructions.AddRange(instructionSet.ListInstructions);
                Log.Info("Queued replace Hub list '" + Value.DataSource.Name + "'.");
                return true;
            }

            return false;
        }

        [MoonSharpVisible(true)]
        public bool RemoveEntry(long id)
        {
            // Ids must be positive and are passed to the hub as the instruction's LineNumber.
            if (id <= 0)
            {
                throw new InvalidOperationException("The ID needs to be greater than 0 for " + Value.Name + ".");
            }

            var removeInstruction = new ObdenixHUBDataListInstruction(Value.DataSource.Name)
            {
                LineNumber = id,
                OpCode = ObdenixHUBDataListInstructionType.Remove
            };

            if (!InstructionActive)
            {
                var jsonResponse = Value.SendInstructionSetWithReturnAsync(removeInstruction.AsInstructionSet()).ConfigureAwait(false).GetAwaiter().GetResult();
                var response = JObject.Parse(jsonResponse);
                if (response.ContainsKey("hasErrors") && response["hasErrors"]?.Value<bool>() == true)
                {
                    Log.Error($"Failed to remove entry {id} from Hub list '{Value.DataSource.Name}'. Errors: {response["errors"]}");
                    return false;
                }

                Log.Info($"Successfully removed entry {id} from Hub list '{Value.DataSource.Name}'.");
                return true;
            }

            // Queued operations return true at once; errors can only show up when the batch is
            // executed.
            CurrentInstructionSet.ListInstructions.Add(removeInstruction);
            return true;
        }

        [MoonSharpVisible(true)]
        public bool SetEntry(long id, object data)
        {
            if (id <= 0)
            {
                throw new InvalidOperationException("The ID needs to be greater than 0 for " + Value.Name + ".");
            }

            if (data is not Table table)
            {
                throw new ArgumentException("Argument must be of type table for setting an entry of " + Value.Name + ".");
            }

            // Only the given table keys are sent, so Set updates just those fields of row id.
            var dataDictionary = CollectData(table);

            if (dataDictionary.Keys.Count == 0)
            {
                throw new InvalidOperationException("No valid data found in the provided table for " + Value.Name + ".");
            }

            var setInstruction = new ObdenixHUBDataListInstruction(Value.DataSource.Name)
            {
                OpCode = ObdenixHUBDataListInstructionType.Set,
                LineNumber = id,
                Data = dataDictionary
            };

            if (!InstructionActive)
            {
                var jsonResponse = Value.SendInstructionSetWithReturnAsync(setInstruction.AsInstructionSet()).ConfigureAwait(false).GetAwaiter().GetResult();
                var response = JObject.Parse(jsonResponse);
                if (response.ContainsKey("hasErrors") && response["hasErrors"]?.Value<bool>() == true)
                {
                    Log.Error($"Failed to set entry {id} in Hub list '{Value.DataSource.Name}'. Errors: {response["errors"]}");
                    return false;
                }

                Log.Info($"Successfully set entry {id} in Hub list '{Value.DataSource.Name}'.");
                return true;
            }

            CurrentInstructionSet.ListInstructions.Add(setInstruction);
            return true;
        }



        [MoonSharpVisible(true)]
        public bool ClearEntries()
        {
            // Clears every row of the hub list, either now or as one step of an open batch.
            var clearInstruction = new ObdenixHUBDataListInstruction(Value.DataSource.Name)
            {
                OpCode = ObdenixHUBDataListInstructionType.Clear
            };

            if (!InstructionActive)
            {
                var jsonResponse = Value.SendInstructionSetWithReturnAsync(clearInstruction.AsInstructionSet()).ConfigureAwait(false).GetAwaiter().GetResult();
                var response = JObject.Parse(jsonResponse);
                if (response.ContainsKey("hasErrors") && response["hasErrors"]?.Value<bool>() == true)
                {
                    Log.Error($"Failed to clear entries from Hub list '{Value.DataSource.Name}'. Errors: {response["errors"]}");
                    return false;
                }

                Log.Info("Successfully cleared entries from Hub list '" + Value.DataSource.Name + "'.");
                return true;
            }

            CurrentInstructionSet.ListInstructions.Add(clearInstruction);
            return true;
        }

        /// <summary>
        /// Turns a script table into column values, using each key's string form as the column
        /// name.
        /// </summary>
        private static Dictionary<string, object> CollectData(Table table)
        {
            var dataDictionary = new Dictionary<string, object>();

            foreach (TablePair pair in table.Pairs)
            {
                // Any value that cannot be converted to a primitive aborts the whole table with an
                // exception, so partial data is never sent.
                if (pair.Value.TryConvertToPrimitiveValue(out var convertedValue))
                {
                    dataDictionary.Add(pair.Key.String, convertedValue);
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }

            return dataDictionary;
        }


    }
}

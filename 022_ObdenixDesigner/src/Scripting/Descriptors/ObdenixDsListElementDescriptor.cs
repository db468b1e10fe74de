namespace Obdenix.Designer.Scripting.Descriptors
{
    using System;
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;
    using Obdenix.Designer.DataModels;
    using ObdenixDataListInstructionType = Obdenix.Runtime.ObdenixDataListInstructionType;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// This class provides the LUA descriptor for a <see cref="ObdenixDsListElementInfo"/>
    /// </summary>
    internal class ObdenixDsListElementDescriptor : ListElementBaseDescriptor<ObdenixDsListElementInfo, ObdenixDsListElementUserData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixDsListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        public ObdenixDsListElementDescriptor(string name)
            : this(name, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixDsListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        /// <param name="isReadOnly">Indicates whether the <see cref="ObdenixDsListElementDescriptor"/> is used in readonly mode. If yes no changes are valid.</param>
        public ObdenixDsListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }

    /// <summary>
    /// This class provides the userdata for a <see cref="ObdenixDsListElementDescriptor"/>.
    /// </summary>
    internal class ObdenixDsListElementUserData : ReloadableListElementUserData<ObdenixDsListElementInfo>
    {
        /// <summary>
        /// Null until StartInstruction; ExecuteInstruction throws while it is null.
        /// </summary>
        private ObdenixDataInstructionSet _currentInstructionSet = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixDsListElementUserData"/> class.
        /// </summary>
        /// <param name="value">The actual object information.</param>
        public ObdenixDsListElementUserData(ObdenixDsListElementInfo value)
            : base(value)
        {
        }

        /// <summary>
        /// Starts the instruction. This means that all following instructions will be collected and send all at once when calling "ExecuteInstruction"!
        /// If an error happens while calling an instruction the set will be cancled!
        /// </summary>
        [MoonSharpVisible(true)]
        public void StartInstruction()
        {
            // Each call replaces any set already being collected.
            _currentInstructionSet = new ObdenixDataInstructionSet();
        }

        /// <summary>
        /// Executes the instruction set collected by calling "StartInstruction"
        /// </summary>
        /// <exception cref="Exception">Thrown if no instruction set was started.</exception>
        [MoonSharpVisible(true)]
        public void ExecuteInstruction()
        {
            if (_currentInstructionSet == null)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Appends the specified at the end of the list.
        /// </summary>
        /// <param name="data">The entry value.</param>
        /// <exception cref="System.InvalidOperationException">Invalid if pushing disabled (dsType: static)</exception>
        /// <exception cref="System.ArgumentException">Thrown if data argument cannot be converted to a "Table"</exception>
        /// <exception cref="System.ArgumentException">Thrown if columns are not matching with data.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown if Column NULL.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown if Keys is 0.</exception>
        [MoonSharpVisible(true)]
        public void AppendEntry(object data)
        {
            // Static sources reject row changes; only the value operations below are allowed on
            // them.
            if (Value.DataSourceType == ObdenixDataSourceType.Variable)
            {
                throw new InvalidOperationException();
            }

            if (!(data is Table table))
            {
                throw new ArgumentException(ResourcesHelper.GetValue("_General_ArgumentMustBeOfTypeTable_"));
            }

            // Column validation runs before conversion, so a key mismatch surfaces before a
            // non-primitive value would.
            ValidateTableKeysAgainstColumns(table, this.Value.Columns, this.Value.Name);

            var dictionaryData = CollectData(table);

            if (dictionaryData.Keys.Count == 0)
            {
                throw new InvalidOperationException();
            }

            // Uses the first data source; an element with no data sources throws here.
            var instruction = new ObdenixDataListInstruction(Value.DataSources[0].Name)
            {
                OpCode = ObdenixDataListInstructionType.Append,
                LineNumber = 0,
                Data = dictionaryData
            };

            instruction.Validate();
        }

        /// <summary>
        /// Inserts the specified in the list at the specified zero based index.
        /// </summary>
        /// <param name="index">The index value; zero based positioning.</param>
        /// <param name="data">The entry value.</param>
        /// <exception cref="System.InvalidOperationException">Invalid if pushing disabled (dsType: static)</exception>
        /// <exception cref="System.ArgumentException">Thrown if columns are not matching with data.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown if Column NULL.</exception>
        [MoonSharpVisible(true)]
        public void InsertEntry(ushort index, object data)
        {
            if (Value.DataSourceType == ObdenixDataSourceType.Variable)
            {
                throw new InvalidOperationException();
            }

            if (!(data is Table table))
            {
                throw new ArgumentException(ResourcesHelper.GetValue("_General_ArgumentMustBeOfTypeTable_"));
            }

            ValidateTableKeysAgainstColumns(table, this.Value.Columns, this.Value.Name);

            var dictionaryData = CollectData(table);

            if (dictionaryData.Keys.Count == 0)
            {
                throw new InvalidOperationException();
            }

            // The zero-based index from the script becomes the line number of the instruction.
            var instruction = new ObdenixDataListInstruction(Value.DataSources[0].Name)
            {
                OpCode = ObdenixDataListInstructionType.Insert,
                LineNumber = index,
                Data = dictionaryData
            };

            instruction.Validate();
        }

        /// <summary>
        /// Removes a list item with a given zero based index from the list of this data object.
        /// </summary>
        /// <param name="index">The index value to remove; zero based positioning.</param>
        [MoonSharpVisible(true)]
        public void RemoveEntry(ushort index)
        {
        }

        /// <summary>
        /// Clears all list items of this data object.
        /// </summary>
        [MoonSharpVisible(true)]
        public void ClearEntries()
        {
        }

        /// <summary>
        /// Sets the value in the specified column with the given list index.
        /// </summary>
        /// <param name="index">The index value; zero based positioning.</param>
        /// <param name="data">The entry value.</param>
        /// <exception cref="System.InvalidOperationException">Invalid if pushing disabled (dsType: static)</exception>
        /// <exception cref="System.ArgumentException">Thrown if data argument cannot be converted to a "Table"</exception>
        /// <exception cref="System.ArgumentException">Thrown if columns are not matching with data.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown if Column NULL.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown if Keys is 0.</exception>
        [MoonSharpVisible(true)]
        public void SetEntry(ushort index, object data)
        {
            if (Value.DataSourceType == ObdenixDataSourceType.Variable)
            {
                throw new InvalidOperationException();
            }

            if (!(data is Table table))
            {
                throw new ArgumentException(ResourcesHelper.GetValue("_General_ArgumentMustBeOfTypeTable_"));
            }

            ValidateTableKeysAgainstColumns(table, this.Value.Columns, this.Value.Name);

            var dictionaryData = CollectData(table);

            if (dictionaryData.Keys.Count == 0)
            {
                throw new InvalidOperationException();
            }

            // Set replaces the row at the given zero-based index.
            var instruction = new ObdenixDataListInstruction(Value.DataSources[0].Name)
            {
                OpCode = ObdenixDataListInstructionType.Set,
                LineNumber = index,
                Data = dictionaryData
            };

            instruction.Validate();
        }

        /// <summary>
        /// Sets the value in the specified column.
        /// </summary>
        /// <param name="column">The column name to gather the actual column type.</param>
        /// <param name="obj">The new Value.</param>
        /// <exception cref="System.InvalidOperationException">Invalid if pushing disabled (dsType: static)</exception>
        /// <exception cref="System.InvalidOperationException">Thrown if given "column" or value was not found or not matching</exception>
        [MoonSharpVisible(true)]
        public void SetValue(string column, object obj)
        {
            // The value operations are the reverse of the row operations: they apply only to
            // static sources.
            if (Value.DataSourceType != ObdenixDataSourceType.Variable)
            {
                throw new InvalidOperationException();
            }

            if (!Value.Columns.Any(c => c.Name == column))
            {
                throw new InvalidOperationException(string.Format(ResourcesHelper.GetValue("ObdenixDsUserData_NoColumn_Found"), column));
            }

            // Each clause pairs a type test with the column's data type; only String, Boolean and
            // Number columns are checked. A null obj throws from ToString here.
            if ((!(obj is string) && Value.Columns.First(c => c.Name == column).DataType == DataElementInfoTypes.String)
                || (!(obj is bool) && Value.Columns.First(c => c.Name == column).DataType == DataElementInfoTypes.Boolean)
                || (!double.TryParse(obj.ToString(), out _) && Value.Columns.First(c => c.Name == column).DataType == DataElementInfoTypes.Number))
            {
                //no argument of correct type
                throw new ArgumentException(string.Format(ResourcesHelper.GetValue("ObdenixDsUserData_NoColumn_Found"), column));
            }
        }

        /// <summary>
        /// Adds the given value to the value in the specified column.
        /// </summary>
        /// <param name="column">The column name to gather the actual column type.</param>
        /// <param name="obj">The new value.</param>
        /// <exception cref="System.InvalidOperationException">Invalid if pushing disabled (dsType: static)</exception>
        /// <exception cref="System.InvalidOperationException">Thrown if given "column" or value was not found or not matching</exception>
        [MoonSharpVisible(true)]
        public void AddValue(string column, object obj)
        {
            if (Value.DataSourceType != ObdenixDataSourceType.Variable)
            {
                throw new InvalidOperationException();
            }

            if (!Value.Columns.Any(c => c.Name == column))
            {
                throw new InvalidOperationException("No column " + column + " found");
            }

            // Any value whose text parses as a double passes, e.g. the string "2.5"; the column
            // type is not checked.
            if (!double.TryParse(obj.ToString(), out _))
            {
                //no counter incrementing possible
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Substracts the given value to the value in the specified column.
        /// </summary>
        /// <param name="column">The column name to gather the actual column type.</param>
        /// <param name="obj">The new value.</param>
        /// <exception cref="System.InvalidOperationException">Invalid if pushing disabled (dsType: static)</exception>
        /// <exception cref="System.InvalidOperationException">Thrown if given "column" or value was not found or not matching</exception>
        [MoonSharpVisible(true)]
        public void SubstractValue(string column, object obj)
        {
            if (Value.DataSourceType != ObdenixDataSourceType.Variable)
            {
                throw new InvalidOperationException();
            }

            if (!Value.Columns.Any(c => c.Name == column))
            {
                throw new InvalidOperationException("No column " + column + " found");
            }

            // Same rule as AddValue: the text must parse as a double.
            if (!double.TryParse(obj.ToString(), out _))
            {
                //no argument of correct type
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Same conversion as the shared-list variant: primitive values only, string keys, no
        /// duplicates.
        /// </summary>
        private static Dictionary<string, object> CollectData(Table table)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            var data = new Dictionary<string, object>();

            foreach (var pair in table.Pairs)
            {
                if (pair.Value.TryConvertToPrimitiveValue(out var value))
                {
                    data.Add(pair.Key.String, value);
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }

            return data;
        }
    }
}

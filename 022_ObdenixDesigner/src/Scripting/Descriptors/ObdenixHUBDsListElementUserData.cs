/*
 * Lets Lua scripts describe edits to a Hub data list. The edit methods check that the argument is
 * a table and check its keys against the list's columns. They turn its pairs into a
 * column-to-primitive dictionary and wrap that in a list instruction for the list's data source,
 * which is then validated. StartInstruction stores a new instruction set, and ExecuteInstruction
 * throws unless that has happened first. AddToHubList and ReplaceHubListWith only require a public
 * Value property assignable to ListElementInfo.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Obdenix.Designer.DataModels;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting.Descriptors;

internal class ObdenixHUBDsListElementUserData : ReloadableListElementUserData<ObdenixHUBDsListElementInfo>
{
    /// <summary>
    /// Null until StartInstruction runs, and each later call replaces it with a new instance.
    /// </summary>
    private ObdenixHUBDataInstructionSet _currentInstructionSet;

    public ObdenixHUBDsListElementUserData(ObdenixHUBDsListElementInfo value)
        : base(value)
    {
    }

    [MoonSharpVisible(true)]
    public void StartInstruction()
    {
        _currentInstructionSet = new ObdenixHUBDataInstructionSet();
    }

    [MoonSharpVisible(true)]
    public void ExecuteInstruction()
    {
        if (_currentInstructionSet == null)
        {
            throw new Exception();
        }
    }

    [MoonSharpVisible(true)]
    public void AppendEntry(object data)
    {
        if (!(data is Table table))
        {
            throw new ArgumentException(ResourcesHelper.GetValue("_General_TheArgumentMustBeOfTypeTable_"));
        }

        // The key checks run before CollectData, so a bad column or an ID key fails before any
        // value is converted.
        ValidateTableKeysAgainstColumns(table, Value.Columns, Value.Name);
        ValidateIdColumnNotSet(table, Value.Name);

        var dictionary = CollectData(table);
        // An empty table such as {} passes both key checks but yields no pairs, so it is rejected
        // here.
        if (dictionary.Keys.Count == 0)
        {
            throw new InvalidOperationException();
        }

        var instruction = new ObdenixHUBDataListInstruction(Value.DataSource.Name);

        instruction.OpCode = ObdenixHUBDataListInstructionType.Append;
        // Append has no existing row to target, so the line number is 0, while SetEntry passes its
        // index instead.
        instruction.LineNumber = 0;
        instruction.Data = dictionary;

        instruction.Validate();
    }

    private static T GetPropertyValueOfType<T>(object obj, string propertyName) where T : class
    {
        var properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);

        foreach (var property in properties)
        {
            // A property with the right name but a type that cannot be assigned is skipped, so the
            // method returns null just as if the property were absent.
            if (property.Name == propertyName && typeof(T).IsAssignableFrom(property.PropertyType))
            {
                return property.GetValue(obj) as T;
            }
        }
        return null;
    }

    [MoonSharpVisible(true)]
    public void AddToHubList(object data)
    {
        if (GetPropertyValueOfType<ListElementInfo>(data, "Value") == null)
        {
            throw new ArgumentException("Bad parameters for adding data to the variable list");
        }
    }

    [MoonSharpVisible(true)]
    public void ReplaceHubListWith(object data)
    {
        if (GetPropertyValueOfType<ListElementInfo>(data, "Value") == null)
        {
            throw new ArgumentException("Bad parameters for adding data to the variable list");
        }
    }

    [MoonSharpVisible(true)]
    public void RemoveEntry(ushort index)
    {
    }

    [MoonSharpVisible(true)]
    public void ClearEntries()
    {
    }

    [MoonSharpVisible(true)]
    public void SetEntry(ushort index, object data)
    {
        if (!(data is Table table))
        {
            throw new ArgumentException(ResourcesHelper.GetValue("_General_TheArgumentMustBeOfTypeTable_"));
        }

        ValidateTableKeysAgainstColumns(table, Value.Columns, Value.Name);
        ValidateIdColumnNotSet(table, Value.Name);

        var dictionary = CollectData(table);
        if (dictionary.Keys.Count == 0)
        {
            throw new InvalidOperationException();
        }

        var instruction = new ObdenixHUBDataListInstruction(Value.DataSource.Name);

        instruction.OpCode = ObdenixHUBDataListInstructionType.Set;
        instruction.LineNumber = index;
        instruction.Data = dictionary;

        instruction.Validate();
    }

    private static Dictionary<string, object> CollectData(Table table)
    {
        if (table == null)
        {
            throw new ArgumentNullException(nameof(table));
        }

        var dictionary = new Dictionary<string, object>();

        foreach (var field in table.Pairs)
        {
            // Any value that fails conversion aborts the whole call, so no partial dictionary is
            // returned.
            if (field.Value.TryConvertToPrimitiveValue(out var output))
            {
                dictionary.Add(field.Key.String, output);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        return dictionary;
    }

    /// <summary>
    /// Strict guard for Hub-list operations: the 'ID' column is server-assigned and must never be set/overwritten from script.
    /// </summary>
    private static void ValidateIdColumnNotSet(Table table, string listName)
    {
        // A null table passes here, and CollectData is the step that rejects it.
        if (table == null)
        {
            return;
        }

        foreach (var field in table.Pairs)
        {
            // Only string keys can name the ID column.
            if (field.Key.Type != DataType.String)
            {
                continue;
            }

            // The comparison ignores case, so "id" and "Id" are refused as well as "ID".
            if (string.Equals(field.Key.String, "ID", StringComparison.OrdinalIgnoreCase))
            {
                throw new ScriptRuntimeException($"Column 'ID' cannot be set from script for Hub list '{listName}' — it is assigned by the Obdenix Hub server.");
            }
        }
    }
}

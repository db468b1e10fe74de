/*
 * Exposes a selected SharePoint list to Lua scripts as a way to update, add and delete rows
 * through Microsoft Graph. Every public method first reads the site and list IDs stored on the
 * wrapped element and rejects blank ones, then makes a blocking Graph call. Any failure inside the
 * call is rethrown as a ScriptRuntimeException. SetEntry and AppendEntry first pass the script
 * table through CollectData, which turns it into a field dictionary and renames person columns to
 * their lookup-ID form. The result is sent as a JSON body of the form {"fields": {...}}.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Obdenix.Runtime.Scripting;

public class MicrosoftSharepointListElementUserData : ReloadableListElementUserData<MicrosoftSharepointListElement>
{

    public MicrosoftSharepointListElementUserData(MicrosoftSharepointListElement value)
        : base(value)
    {
    }

    /// <summary>
    /// Patches the existing row itemID with the fields in the script table; nothing is returned to
    /// the script. The checks run in order (site, list, item, table type), so a missing site ID is
    /// reported before a bad table.
    /// </summary>
    [MoonSharpVisible(true)]
    public void SetEntry(string itemID, object data)
    {
        var siteID = Value.SelectedSiteID;
        if (string.IsNullOrWhiteSpace(siteID))
            throw ScriptRuntimeException.BadArgument(1, nameof(SetEntry), "siteID must be specified.");

        var listID = Value.SelectedListID;
        if (string.IsNullOrWhiteSpace(listID))
            throw ScriptRuntimeException.BadArgument(1, nameof(SetEntry), "listID must be specified.");

        if (string.IsNullOrWhiteSpace(itemID))
            throw ScriptRuntimeException.BadArgument(1, nameof(SetEntry), "itemID must be specified.");

        if (data is not Table table)
            throw new ArgumentException("Argument must be of type table for " + Value.Name + ".");

        // CollectData runs outside the try block, so its own exceptions, including failures of its
        // two Graph lookups, reach the script unwrapped.
        var result = CollectData(table);

        // A table whose values were all empty, or which had no pairs, leaves nothing to send; this
        // raises an exception instead of sending a patch with no fields.
        if (result.Keys.Count == 0)
            throw new InvalidOperationException();

        var jsonString = JsonConvert.SerializeObject(new { fields = result });

        try
        {
            var helper = new MicrosoftGraphHelper();
            // .Result blocks until the request finishes, and a failed task surfaces as an
            // AggregateException, which the catch below wraps for the script.
            _ = helper.PatchSharepointListSetRow(Value.Connection, itemID, siteID, listID, jsonString, CancellationToken.None).Result;
        }
        catch (Exception ex)
        {
            throw new ScriptRuntimeException(ex);
        }
    }

    /// <summary>
    /// Creates a new row from the script table and returns the new item's ID as a string. It
    /// returns an empty string when Graph sends back an empty body, and nil when the body has no
    /// "id" property.
    /// </summary>
    [MoonSharpVisible(true)]
    public string AppendEntry(object data)
    {
        var siteID = Value.SelectedSiteID;
        if (string.IsNullOrWhiteSpace(siteID))
            throw ScriptRuntimeException.BadArgument(1, nameof(AppendEntry), "siteID must be specified.");

        var listID = Value.SelectedListID;
        if (string.IsNullOrWhiteSpace(listID))
            throw ScriptRuntimeException.BadArgument(1, nameof(AppendEntry), "listID must be specified.");

        if (data is not Table table)
            throw new ArgumentException("Argument must be of type table for " + Value.Name + ".");

        var result = CollectData(table);

        if (result.Keys.Count == 0)
            throw new InvalidOperationException("No valid data found in the provided table for " + Value.Name + ".");

        var jsonString = JsonConvert.SerializeObject(new { fields = result });

        try
        {
            var helper = new MicrosoftGraphHelper();
            var response = helper.PostSharepointListAddRow(Value.Connection, siteID, listID, jsonString, CancellationToken.None).Result;

            // The response body is parsed as a JSON object. Only its top-level "id" is read.
            if (!string.IsNullOrEmpty(response))
            {
                JObject jsonObject = JObject.Parse(response);
                var id = jsonObject["id"]?.ToString();

                return jsonObject["id"]?.ToString();
            }

            return string.Empty;
        }
        catch (Exception ex)
        {
            throw new ScriptRuntimeException(ex);
        }
    }

    /// <summary>
    /// Deletes row itemID from the selected list. It needs the same site, list and item checks as
    /// SetEntry and takes no table, so CollectData and its Graph lookups are not involved.
    /// </summary>
    [MoonSharpVisible(true)]
    public void RemoveEntry(string itemID)
    {
        var siteID = Value.SelectedSiteID;
        if (string.IsNullOrWhiteSpace(siteID))
            throw ScriptRuntimeException.BadArgument(1, nameof(RemoveEntry), "siteID must be specified.");

        var listID = Value.SelectedListID;
        if (string.IsNullOrWhiteSpace(listID))
            throw ScriptRuntimeException.BadArgument(1, nameof(RemoveEntry), "listID must be specified.");

        if (string.IsNullOrWhiteSpace(itemID))
            throw ScriptRuntimeException.BadArgument(1, nameof(RemoveEntry), "itemID must be specified.");

        try
        {
            var helper = new MicrosoftGraphHelper();
            var result = helper.DeleteSharepointListItem(Value.Connection, siteID, listID, itemID, CancellationToken.None).Result;
        }
        catch (Exception ex)
        {
            throw new ScriptRuntimeException(ex);
        }
    }

    /// <summary>
    /// Turns a script table into Graph field values. Each value must convert to a primitive, and
    /// values whose text is empty are left out. Person columns are then rewritten by looking them
    /// up in the site's user data and the list's column metadata, both fetched fresh on every call.
    /// </summary>
    private Dictionary<string, object> CollectData(Table table)
    {
        if (table == null)
            throw new ArgumentNullException(nameof(table));

        var values = new Dictionary<string, object>();

        foreach (var pair in table.Pairs)
        {
            // A value that cannot be turned into a primitive, such as a nested table, aborts the
            // whole call; it is not skipped.
            if (pair.Value.TryConvertToPrimitiveValue(out object result))
            {
                if (!string.IsNullOrEmpty(result?.ToString()))
                    values.Add(pair.Key.String, result);
            }
            else
                throw new InvalidOperationException();
        }

        // Both lookups use the element's selected site and list and block on .Result, so each
        // SetEntry or AppendEntry makes three Graph requests in total.
        var siteData = new MicrosoftGraphHelper().GetSharepointSiteUserData(Value.Connection, Value.SelectedSiteID, CancellationToken.None).Result;
        var columnsdata = new MicrosoftGraphHelper().GetSharepointListColumnsMetadata(Value.Connection, Value.SelectedSiteID, Value.SelectedListID, CancellationToken.None).Result;

        // A column counts as plain when the metadata holds an entry with the same name, compared
        // without case, and that entry has no "lookup" property. Any other column, including one
        // the metadata does not list, takes the rename branch below.
        foreach (var column in Value.Columns)
        {
            var userField = false;

            foreach (var c in columnsdata["value"].Children())
            {
                var name = c["name"]?.ToString();
                if (c["lookup"] == null && !string.IsNullOrEmpty(name) && name.Equals(column.Name, StringComparison.OrdinalIgnoreCase))
                {
                    userField = true;
                    break;
                }
            }

            // Example: with a column named Owner and a table value "Ops Team", the key Owner is
            // replaced by OwnerLookupId. The new value is the "id" token of the first site user
            // whose Title or EMail equals "Ops Team", ignoring case.
            if (!userField)
            {
                var newKey = $"{column.Name}LookupId";
                if (values.ContainsKey(column.Name))
                {
                    var value = values[column.Name].ToString();
                    JToken foundUser = siteData["value"].Children().FirstOrDefault(u => u["fields"]?["Title"]?.ToString().Equals(value, StringComparison.OrdinalIgnoreCase) == true ||
                                            u["fields"]?["EMail"]?.ToString().Equals(value, StringComparison.OrdinalIgnoreCase) == true
                    );

                    // When no site user matches, the renamed key still gets the original text, so
                    // the request goes out with the raw value under the LookupId name.
                    if (foundUser != null)
                    {
                        values.Remove(column.Name);
                        values[newKey] = foundUser["id"];
                    }
                    else
                    {
                        values.Remove(column.Name);
                        values[newKey] = value;
                    }
                }
            }
        }

        return values;
    }
}

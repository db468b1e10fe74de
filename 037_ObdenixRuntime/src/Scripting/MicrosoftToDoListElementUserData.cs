/*
 * Lets Lua scripts create, complete and delete tasks in the To Do list selected on the wrapped
 * element, through Microsoft Graph. Every method requires the element's list ID to be set, checks
 * its own arguments, then makes one blocking Graph call. Exceptions thrown inside that call are
 * rewrapped as ScriptRuntimeException. CreateTask is the only method that returns anything: the
 * new task's ID.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;

namespace Obdenix.Runtime.Scripting;

public class MicrosoftToDoListElementUserData : ReloadableListElementUserData<MicrosoftToDoListElement>
{
    public MicrosoftToDoListElementUserData(MicrosoftToDoListElement value)
        : base(value)
    {
    }

    /// <summary>
    /// Requires all four arguments. dueDate is Unix time in whole seconds, given as a string; the
    /// task's due time is always sent in UTC.
    /// </summary>
    [MoonSharpVisible(true)]
    public string CreateTask(string title, string content, string importance, string dueDate)
    {
        var listID = Value.SelectedListID;
        if (string.IsNullOrWhiteSpace(listID))
            throw ScriptRuntimeException.BadArgument(1, nameof(CreateTask), "listID must be specified.");

        if (string.IsNullOrWhiteSpace(title))
            throw ScriptRuntimeException.BadArgument(1, nameof(CreateTask), "title must be specified.");

        if (string.IsNullOrWhiteSpace(content))
            throw ScriptRuntimeException.BadArgument(1, nameof(CreateTask), "content must be specified.");

        if (string.IsNullOrWhiteSpace(importance))
            throw ScriptRuntimeException.BadArgument(1, nameof(CreateTask), "importance must be specified.");

        // long.TryParse rejects decimals and other non-integer text, so a value such as "12.5"
        // fails this check.
        if (string.IsNullOrWhiteSpace(dueDate) || !long.TryParse(dueDate, out long timestamp))
            throw ScriptRuntimeException.BadArgument(1, nameof(CreateTask), "dueDate must be a valid Unix timestamp.");

        // FromUnixTimeSeconds runs before the try block, so a timestamp outside the supported
        // range throws ArgumentOutOfRangeException unwrapped. Example: "3600" is one hour past the
        // Unix epoch, so the time part is written as 01:00:00 followed by a literal Z.
        var dueDateTime = DateTimeOffset.FromUnixTimeSeconds(timestamp);
        var dueDateFormatted = dueDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");

        try
        {
            // Title and content are escaped by JsonConvert.ToString, while importance and the
            // formatted date are placed between quotes verbatim.
            var json = $@"
                {{
                  ""title"": {JsonConvert.ToString(title)},
                  ""body"": {{
                    ""content"": {JsonConvert.ToString(content)},
                    ""contentType"": ""text""
                  }},
                  ""importance"": ""{importance}"",
                  ""dueDateTime"": {{
                    ""dateTime"": ""{dueDateFormatted}"",
                    ""timeZone"": ""UTC""
                  }}
                }}";

            var helper = new MicrosoftGraphHelper();
            var response = helper.PostToDoTask(Value.Connection, listID, json, CancellationToken.None).Result;

            if (!string.IsNullOrEmpty(response))
            {
                var jsonObject = JObject.Parse(response);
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
    /// Sets a task's status: true sends "completed" and false sends "notStarted". No other fields
    /// of the task are touched.
    /// </summary>
    [MoonSharpVisible(true)]
    public void SetTask(string taskID, bool status)
    {
        var listID = Value.SelectedListID;
        if (string.IsNullOrWhiteSpace(listID))
            throw ScriptRuntimeException.BadArgument(1, nameof(SetTask), "listID must be specified.");

        if (string.IsNullOrWhiteSpace(taskID))
            throw ScriptRuntimeException.BadArgument(1, nameof(SetTask), "taskID must be specified.");

        try
        {
            string strStatus = status ? "completed" : "notStarted";
            var json = @"
                {
                  ""status"": """ + strStatus + @"""
                }
                    ";

            var helper = new MicrosoftGraphHelper();
            var result = helper.PatchToDoTask(Value.Connection, listID, taskID, json, CancellationToken.None).Result;
        }
        catch (Exception ex)
        {
            throw new ScriptRuntimeException(ex);
        }
    }

    /// <summary>
    /// Deletes task taskID from the selected list. The helper's return value is not used, so the
    /// script only learns of failure through an exception.
    /// </summary>
    [MoonSharpVisible(true)]
    public void DeleteTask(string taskID)
    {
        var listID = Value.SelectedListID;
        if (string.IsNullOrWhiteSpace(listID))
            throw ScriptRuntimeException.BadArgument(1, nameof(DeleteTask), "listID must be specified.");

        if (string.IsNullOrWhiteSpace(taskID))
            throw ScriptRuntimeException.BadArgument(1, nameof(DeleteTask), "taskID must be specified.");

        try
        {
            var helper = new MicrosoftGraphHelper();
            var result = helper.DeleteToDoTask(Value.Connection, listID, taskID, CancellationToken.None).Result;
        }
        catch (Exception ex)
        {
            throw new ScriptRuntimeException(ex);
        }
    }
}

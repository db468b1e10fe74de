/*
 * Gives Lua scripts the ability to post messages and replies to the Teams channel selected on the
 * wrapped element, through Microsoft Graph. Each method checks that the team and channel IDs
 * stored on the element and the script's text arguments are not blank. It then builds a small JSON
 * body by hand, posts it with a blocking call, and returns the created message's ID. Exceptions
 * from the request or from parsing its response are wrapped in ScriptRuntimeException.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;

namespace Obdenix.Runtime.Scripting;

public class MicrosoftTeamsListElementUserData : ReloadableListElementUserData<MicrosoftTeamsListElement>
{
    public MicrosoftTeamsListElementUserData(MicrosoftTeamsListElement value)
        : base(value)
    {
    }

    /// <summary>
    /// Posts a new top-level channel message. The message text is required; subject is not checked
    /// and goes into the JSON as given.
    /// </summary>
    [MoonSharpVisible(true)]
    public string SendMessage(string message, string subject)
    {
        var teamID = Value.SelectedTeamsID;
        if (string.IsNullOrWhiteSpace(teamID))
            throw ScriptRuntimeException.BadArgument(1, nameof(SendMessage), "teamID must be specified.");

        var channelID = Value.SelectedChannelID;
        if (string.IsNullOrWhiteSpace(channelID))
            throw ScriptRuntimeException.BadArgument(1, nameof(SendMessage), "channelID must be specified.");

        if (string.IsNullOrWhiteSpace(message))
            throw ScriptRuntimeException.BadArgument(1, nameof(SendMessage), "message must be specified.");

        try
        {
            // JsonConvert.ToString adds the surrounding quotes and escapes the text, so messages
            // that contain quotes or line breaks still produce valid JSON.
            var json = $@"
                {{
                    ""subject"": {JsonConvert.ToString(subject)},
                    ""body"": {{
                        ""content"": {JsonConvert.ToString(message)}
                    }}
                }}";

            var helper = new MicrosoftGraphHelper();
            var response = helper.PostTeamsMessage(Value.Connection, teamID, channelID, json, CancellationToken.None).Result;

            // The return value follows the response: the "id" string when the body has one, nil
            // when a non-empty body has no "id", and an empty string when the body is empty.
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
    /// Posts a reply under the existing message messageID in the selected channel. The reply text
    /// must not be blank, and the same team and channel checks as in SendMessage run first.
    /// </summary>
    [MoonSharpVisible(true)]
    public string SendReply(string messageID, string reply)
    {
        var teamID = Value.SelectedTeamsID;
        if (string.IsNullOrWhiteSpace(teamID))
            throw ScriptRuntimeException.BadArgument(1, nameof(SendReply), "teamID must be specified.");

        var channelID = Value.SelectedChannelID;
        if (string.IsNullOrWhiteSpace(channelID))
            throw ScriptRuntimeException.BadArgument(1, nameof(SendReply), "channelID must be specified.");

        if (string.IsNullOrWhiteSpace(messageID))
            throw ScriptRuntimeException.BadArgument(1, nameof(SendReply), "messageID must be specified.");

        if (string.IsNullOrWhiteSpace(reply))
            throw ScriptRuntimeException.BadArgument(1, nameof(SendReply), "reply must be specified.");

        try
        {
            // Plain concatenation is used here instead of interpolation; the reply text is still
            // escaped and quoted by JsonConvert.ToString.
            var json = @"
                {
                    ""body"": {
                        ""content"": " + JsonConvert.ToString(reply) + @"
                    }
                }";

            var helper = new MicrosoftGraphHelper();
            var response = helper.PostTeamsReply(Value.Connection, teamID, channelID, messageID, json, CancellationToken.None).Result;

            if (!string.IsNullOrEmpty(response))
            {
                var jsonObject = JObject.Parse(response);
                return jsonObject["id"]?.ToString();
            }

            return string.Empty;
        }
        catch (Exception ex)
        {
            throw new ScriptRuntimeException(ex);
        }
    }
}

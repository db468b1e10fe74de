/*
 * Exposes screen state and colour helpers to MoonSharp Lua scripts as dynamic userdata objects.
 * Each object overrides TryIndexUnknown, and some also override TrySetIndexUnknown, to resolve
 * member names at run time. The list-item and group wrappers hold a ScreenStateStore and a
 * ScreenState, and they send every script write through the store rather than editing state
 * directly. The colour helpers turn names, hex strings and channel values into "#AARRGGBB"
 * strings. The data-row event args, columns, column and cell objects all point back to one args
 * instance, so cell colour writes land on the row. Group screenshot actions call the store's
 * GroupScreenshotResolver, either blocking with a timeout or in detached tasks that only log their
 * failures.
 */
using System.Collections.Generic;
using System.Globalization;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// Represents one row of a list control. Any member read on it yields a child wrapper for that
/// name, which carries the row index so later writes know which row to change.
/// </summary>
internal sealed class WebListItemUserData : DynamicUserData<ControlState>
{
    private readonly ScreenStateStore _store;
    private readonly ScreenState _screen;
    private readonly int _rowIndex;

    public WebListItemUserData(
        ScreenStateStore store,
        ScreenState screen,
        ControlState list,
        int rowIndex) : base(list)
    {
        _store = store;
        _screen = screen;
        _rowIndex = rowIndex;
    }

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        // A new child wrapper is built on every access, so nothing is cached. For row.Label.Text =
        // "x", this builds a wrapper with child name "Label", and its setter then receives "Text".
        return UserData.Create(new WebListItemChildUserData(_store, _screen, Value, _rowIndex, indexName));
    }
}

/// <summary>
/// Write-only proxy for one named child of one list row: reads return nil and writes are handed to
/// the store.
/// </summary>
internal sealed class WebListItemChildUserData : DynamicUserData<ControlState>
{
    private readonly ScreenStateStore _store;
    private readonly ScreenState _screen;
    private readonly int _rowIndex;
    private readonly string _childName;

    public WebListItemChildUserData(
        ScreenStateStore store,
        ScreenState screen,
        ControlState list,
        int rowIndex,
        string childName) : base(list)
    {
        _store = store;
        _screen = screen;
        _rowIndex = rowIndex;
        _childName = childName;
    }

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        return DynValue.Nil;
    }

    protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
    {
        // The property name is lower-cased before it reaches the store, so Text, TEXT and text all
        // address the same property. The Lua value is converted with ToObject, and every
        // assignment reports success to the script.
        _store.SetItemChildProperty(_screen, Value, _rowIndex, _childName, indexName.ToLowerInvariant(), value.ToObject());
        return true;
    }
}

/// <summary>
/// Maps visibility names case-insensitively to fixed spellings: Visibility.collapsed and
/// Visibility.Collapsed both give "Collapsed". Unknown names give nil.
/// </summary>
internal sealed class WebVisibilityUserData : DynamicUserData<object>
{
    public WebVisibilityUserData() : base(new object())
    {
    }

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        return indexName.ToLowerInvariant() switch
        {
            "collapsed" => DynValue.NewString("Collapsed"),
            "visible" => DynValue.NewString("Visible"),
            "hidden" => DynValue.NewString("Hidden"),
            _ => DynValue.Nil
        };
    }
}

internal sealed class WebBrushesUserData : DynamicUserData<object>
{
    public WebBrushesUserData() : base(new object())
    {
    }

    [MoonSharpVisible(true)]
    public string FromHex(string color)
    {
        // Null, empty or whitespace-only input returns the same fallback string as an unrecognised
        // colour.
        if (string.IsNullOrWhiteSpace(color))
        {
            return "#00FFFFFF";
        }

        var trimmed = color.Trim();
        // TrimStart removes every leading '#', so "##abc" is handled like "abc".
        var hex = trimmed.TrimStart('#');
        if (hex.Length == 3)
        {
            // Three-digit shorthand doubles each digit, so "f0a" becomes "ff00aa".
            hex = $"{hex[0]}{hex[0]}{hex[1]}{hex[1]}{hex[2]}{hex[2]}";
        }

        // Only 6 or 8 hex digits pass. A 6-digit value gets an "FF" alpha prefix, so "#f0a" ends
        // as "#FFFF00AA". An 8-digit value keeps its order and is only upper-cased.
        if ((hex.Length == 6 || hex.Length == 8) &&
            uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
        {
            return hex.Length == 6 ? "#FF" + hex.ToUpperInvariant() : "#" + hex.ToUpperInvariant();
        }

        // Anything else is tried as a System.Drawing known colour name, using the trimmed input
        // with any '#' still attached, and is formatted alpha first.
        var named = System.Drawing.Color.FromName(trimmed);
        return named.IsKnownColor ? $"#{named.A:X2}{named.R:X2}{named.G:X2}{named.B:X2}" : "#00FFFFFF";
    }

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        // Member access such as Brushes.Red resolves through WebColors, the same lookup the Colors
        // global uses.
        var hex = WebColors.ToArgbHex(indexName);
        return hex == null ? DynValue.Nil : DynValue.NewString(hex);
    }
}

internal sealed class WebColorsUserData : DynamicUserData<object>
{
    public WebColorsUserData() : base(new object())
    {
    }

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        // Same name lookup as member access on the Brushes global, but without FromHex.
        var hex = WebColors.ToArgbHex(indexName);
        return hex == null ? DynValue.Nil : DynValue.NewString(hex);
    }
}

internal sealed class WebColorUserData : DynamicUserData<object>
{
    public WebColorUserData() : base(new object())
    {
    }

    [MoonSharpVisible(true)]
    public string FromArgb(int a, int r, int g, int b)
    {
        // Each channel is clamped to 0..255 before it is formatted as two hex digits, so
        // FromArgb(300, -5, 16, 255) gives "#FF0010FF".
        return $"#{Clamp(a):X2}{Clamp(r):X2}{Clamp(g):X2}{Clamp(b):X2}";
    }

    [MoonSharpVisible(true)]
    public string FromRgb(int r, int g, int b)
    {
        // Supplies an alpha of 255, so FromRgb(1, 2, 3) gives "#FF010203".
        return FromArgb(255, r, g, b);
    }

    private static int Clamp(int value)
    {
        return System.Math.Clamp(value, 0, 255);
    }
}

internal sealed partial class WebNameConstantsUserData : DynamicUserData<object>
{
    private readonly string[] _names;

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        // The match is case-insensitive, but the stored spelling is returned rather than the
        // script's, so a list holding "Bold" answers FontWeights.bold with "Bold". Names not in
        // _names give nil.
        var match = System.Array.Find(_names, name =>
            name.Equals(indexName, System.StringComparison.OrdinalIgnoreCase));
        return match == null ? DynValue.Nil : DynValue.NewString(match);
    }
}

internal static class WebColors
{
    /// <summary>
    /// Returns null for names that are not known colours, and both callers turn that null into nil.
    /// </summary>
    public static string? ToArgbHex(string name)
    {
        var color = System.Drawing.Color.FromName(name);
        return color.IsKnownColor ? $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}" : null;
    }
}

internal sealed partial class WebTappedControlUserData : DynamicUserData<object>
{
    public int RowIndex { get; }

    public string SourceName { get; }

    public IReadOnlyDictionary<string, string> RowData { get; }

    /// <summary>
    /// Reads of any member that is not otherwise exposed give nil.
    /// </summary>
    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        return DynValue.Nil;
    }

    /// <summary>
    /// Writes to unknown members report success without storing anything, so scripts that assign to
    /// them do not fail.
    /// </summary>
    protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
    {
        return true;
    }
}

/// <summary>
/// Wraps an event's value dictionary for scripts, looking values up by the lower-cased member name.
/// </summary>
internal sealed class WebEventArgsUserData : DynamicUserData<Dictionary<string, object?>>
{
    /// <summary>
    /// Fallback keys used when the dictionary lacks the requested one. For example, args.Row reads
    /// the "rowindex" entry, and both NewValue and OldValue read "value".
    /// </summary>
    private static readonly Dictionary<string, string> _wpfNameAliases = new(System.StringComparer.OrdinalIgnoreCase)
    {
        ["row"] = "rowindex",
        ["column"] = "columnindex",
        ["newvalue"] = "value",
        ["oldvalue"] = "value"
    };

    public WebEventArgsUserData(Dictionary<string, object?> values) : base(values)
    {
    }

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        var key = indexName.ToLowerInvariant();
        // The alias is tried only when the key itself is missing. A key that is present with a
        // null value returns nil without the alias being consulted.
        if (!Value.TryGetValue(key, out var value) &&
            _wpfNameAliases.TryGetValue(key, out var alias))
        {
            Value.TryGetValue(alias, out value);
        }
        // A null value, whether missing or stored as null, becomes nil. Any other value is
        // converted by DynValue.FromObject.
        return value == null ? DynValue.Nil : DynValue.FromObject(script, value);
    }
}

/// <summary>
/// Event args for a data row being loaded. Scripts read DataRow, Columns and Index (also available
/// as Row), and colour writes on the row's cells end up in RowBackground and RowForeground.
/// </summary>
internal sealed class WebDataRowLoadedEventArgs : DynamicUserData<object>
{
    private readonly ObjectElementUserData _dataRow;
    private readonly WebDataRowColumns _columns;

    public WebDataRowLoadedEventArgs(int index, ObjectElementUserData dataRow, int columnCount) : base(new object())
    {
        Index = index;
        _dataRow = dataRow;
        // The column count is raised to at least 1, so Columns.Count is never below 1, even when 0
        // or a negative count is passed.
        _columns = new WebDataRowColumns(this, System.Math.Max(1, columnCount));
    }

    public int Index { get; }

    public string? RowBackground { get; set; }

    public string? RowForeground { get; set; }

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        return indexName.ToLowerInvariant() switch
        {
            "datarow" => UserData.Create(_dataRow),
            "columns" => UserData.Create(_columns),
            "index" or "row" => DynValue.NewNumber(Index),
            _ => DynValue.Nil
        };
    }
}

internal sealed class WebDataRowColumns : DynamicUserData<object>
{
    private readonly WebDataRowLoadedEventArgs _args;
    private readonly int _count;

    public WebDataRowColumns(WebDataRowLoadedEventArgs args, int count) : base(new object())
    {
        _args = args;
        _count = count;
    }

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        // Only Count is recognised by name, matched case-insensitively.
        return indexName.Equals("Count", System.StringComparison.OrdinalIgnoreCase)
            ? DynValue.NewNumber(_count)
            : DynValue.Nil;
    }

    protected override DynValue TryIndexUnknown(Script script, double index)
    {
        // Any numeric index, in range or not, yields a new column bound to the same args. Every
        // column therefore shares one pair of row colours.
        return UserData.Create(new WebDataRowColumn(_args));
    }
}

internal sealed partial class WebDataRowColumn : DynamicUserData<object>
{
    private WebDataRowLoadedEventArgs _args;

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        // CellControl gives a cell that writes the background, and TextControl gives one that
        // writes the foreground.
        return indexName.ToLowerInvariant() switch
        {
            "cellcontrol" => UserData.Create(new WebDataRowCell(_args, false)),
            "textcontrol" => UserData.Create(new WebDataRowCell(_args, true)),
            _ => DynValue.Nil
        };
    }
}

internal sealed partial class WebDataRowCell : DynamicUserData<object>
{
    private WebDataRowLoadedEventArgs _args;
    private bool _foreground;

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        return DynValue.Nil;
    }

    protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
    {
        // Non-string values are converted with CastToString before being stored.
        var color = value.Type == DataType.String ? value.String : value.CastToString();
        // Only Foreground on a text control and Background on a cell control are stored, and each
        // overwrites the row-wide value. Every other write, such as Background on a text control,
        // is accepted and ignored.
        if (_foreground && indexName.Equals("Foreground", System.StringComparison.OrdinalIgnoreCase))
        {
            _args.RowForeground = color;
        }
        else if (!_foreground && indexName.Equals("Background", System.StringComparison.OrdinalIgnoreCase))
        {
            _args.RowBackground = color;
        }
        return true;
    }
}

/// <summary>
/// Resolves group names on one screen into group wrappers that share this wrapper's store and
/// screen.
/// </summary>
internal sealed class WebGroupListUserData : DynamicUserData<ScreenState>
{
    private readonly ScreenStateStore _store;

    public WebGroupListUserData(ScreenStateStore store, ScreenState screen) : base(screen)
    {
        _store = store;
    }

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        // An unknown group name raises a script error ("Group name does not exist.") instead of
        // returning nil.
        if (!Value.Groups.TryGetValue(indexName, out var group))
        {
            throw new ScriptRuntimeException("Group name does not exist.");
        }

        return UserData.Create(new WebGroupUserData(_store, Value, group));
    }
}

/// <summary>
/// Script handle for one group. Visibility changes and print requests go through the store along
/// with the owning screen, and screenshot actions use the store's GroupScreenshotResolver.
/// </summary>
internal sealed class WebGroupUserData : DynamicUserData<GroupState>
{
    private readonly ScreenStateStore _store;
    private readonly ScreenState _screen;

    public WebGroupUserData(ScreenStateStore store, ScreenState screen, GroupState group) : base(group)
    {
        _store = store;
        _screen = screen;
    }

    [MoonSharpVisible(true)]
    public bool Visible
    {
        // The getter reads the group state directly, while the setter, Show and Hide all go
        // through SetGroupVisible.
        get => Value.Visible;
        set => _store.SetGroupVisible(_screen, Value, value);
    }

    [MoonSharpVisible(true)]
    public void Show()
    {
        _store.SetGroupVisible(_screen, Value, true);
    }

    [MoonSharpVisible(true)]
    public void Hide()
    {
        _store.SetGroupVisible(_screen, Value, false);
    }

    [MoonSharpVisible(true)]
    public void Print()
    {
        // Asks the store to print, passing the kind "group", the screen title and the group name.
        _store.RequestPrint("group", _screen.Title, Value.Name);
    }

    [MoonSharpVisible(true)]
    public string To64Image()
    {
        // Without a resolver, the method returns an empty string and logs nothing.
        var resolver = _store.GroupScreenshotResolver;
        if (resolver == null)
        {
            return string.Empty;
        }
        // The capture runs on the thread pool while the script thread blocks for up to 20 seconds.
        // A timeout or a null result logs a warning, waited on synchronously, and yields an empty
        // string; otherwise the bytes come back as Base64.
        var task = System.Threading.Tasks.Task.Run(async () => await resolver(_screen, Value));
        if (!task.Wait(System.TimeSpan.FromSeconds(20)) || task.Result == null)
        {
            Log.Warning($"Could not take a picture of group '{Value.Name}'.")
                .GetAwaiter().GetResult();
            return string.Empty;
        }
        return System.Convert.ToBase64String(task.Result);
    }

    [MoonSharpVisible(true)]
    public void SendAsMail(string mailTo, string subject, string body, string connectionID)
    {
        SendGroupScreenshotAsMail(mailTo, subject, body, connectionID, false);
    }

    [MoonSharpVisible(true)]
    public void SendAsMailInBody(string mailTo, string subject, string body, string connectionID)
    {
        SendGroupScreenshotAsMail(mailTo, subject, body, connectionID, true);
    }

    [MoonSharpVisible(true)]
    public void StoreInHub(string folder, string name, string username = "")
    {
        // Fire-and-forget: the call returns to the script at once, and the capture happens later
        // on the thread pool with no timeout. A missing resolver, a null capture or an exception
        // is only written to the log.
        _ = System.Threading.Tasks.Task.Run(async () =>
        {
            try
            {
                var bytes = _store.GroupScreenshotResolver is { } resolver
                    ? await resolver(_screen, Value).ConfigureAwait(false)
                    : null;
                if (bytes == null)
                {
                    await Log.Warning(
                            $"Could not take a picture of group '{Value.Name}', so nothing was stored in the Hub.")
                        .ConfigureAwait(false);
                    return;
                }

                // The name passes through EnsurePngExtension before upload, and the username is
                // forwarded as given, empty by default.
                await HubFileStore.UploadAsync(bytes, folder, Obdenix.Common.Helpers.FileHelper.EnsurePngExtension(name), username)
                    .ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {
                await Log.Error(ex, "Unable to store in Obdenix Hub.").ConfigureAwait(false);
            }
        });
    }

    [MoonSharpVisible(true)]
    public void SaveScreenshotToOneDrive(string connection, string folder, string filename)
    {
        UploadGroupScreenshot(connection, folder, filename, false);
    }

    [MoonSharpVisible(true)]
    public void SaveScreenshotToSharePoint(string connection, string folder, string filename)
    {
        UploadGroupScreenshot(connection, folder, filename, true);
    }

    /// <summary>
    /// Shared by the OneDrive and SharePoint methods. Like StoreInHub, it runs detached and reports
    /// outcomes only through the log.
    /// </summary>
    private void UploadGroupScreenshot(string connection, string folder, string filename, bool toSharePoint)
    {
        var target = toSharePoint ? "SharePoint" : "OneDrive";
        _ = System.Threading.Tasks.Task.Run(async () =>
        {
            try
            {
                // The connection is checked before any capture, so a missing name, a null
                // ConnectionCollection or a connection that is not a MicrosoftGraphConnection ends
                // the task without taking a screenshot.
                var connectionItem = RuntimeApplication.Current.ConnectionCollection?[connection];
                if (connectionItem is not Obdenix.Runtime.ConnectionManager.MicrosoftGraphConnection graphConnection)
                {
                    await Log.Error($"Screenshot of group upload to {target} failed: connection '{connection}' not found.")
                        .ConfigureAwait(false);
                    return;
                }

                var bytes = _store.GroupScreenshotResolver is { } resolver
                    ? await resolver(_screen, Value).ConfigureAwait(false)
                    : null;
                if (bytes == null)
                {
                    await Log.Warning(
                            $"Could not take a picture of group '{Value.Name}', so nothing was uploaded to {target}.")
                        .ConfigureAwait(false);
                    return;
                }

                var name = Obdenix.Common.Helpers.FileHelper.EnsurePngExtension(filename);
                var graphHelper = new MicrosoftGraphHelper();
                // The uploads get CancellationToken.None, so they cannot be cancelled from here. A
                // false result is logged as an error with the folder/name path.
                var success = toSharePoint
                    ? await graphHelper.UploadFileToSharePoint(graphConnection, folder, name, bytes,
                            System.Threading.CancellationToken.None)
                        .ConfigureAwait(false)
                    : await graphHelper.UploadFileToOneDrive(graphConnection, folder, name, bytes,
                            System.Threading.CancellationToken.None)
                        .ConfigureAwait(false);
                if (success)
                {
                    await Log.Info($"Screenshot of group uploaded to {target} at {folder}/{name}")
                        .ConfigureAwait(false);
                }
                else
                {
                    await Log.Error($"Screenshot of group upload to {target} failed at {folder}/{name}")
                        .ConfigureAwait(false);
                }
            }
            catch (System.Exception ex)
            {
                await Log.Error(ex, $"Unable to upload the group screenshot to {target}.").ConfigureAwait(false);
            }
        });
    }

    /// <summary>
    /// Runs detached like the other sharing methods: the screenshot is captured first, and the mail
    /// is skipped with a warning if the capture is null.
    /// </summary>
    private void SendGroupScreenshotAsMail(string mailTo, string subject, string body, string connectionId,
        bool inBody)
    {
        _ = System.Threading.Tasks.Task.Run(async () =>
        {
            try
            {
                var bytes = _store.GroupScreenshotResolver is { } resolver
                    ? await resolver(_screen, Value).ConfigureAwait(false)
                    : null;
                if (bytes == null)
                {
                    await Log.Warning($"Could not take a picture of group '{Value.Name}', so no mail was sent.")
                        .ConfigureAwait(false);
                    return;
                }

                // No connection id means mail is sent through the Obdenix server instead of a
                // named connection.
                if (string.IsNullOrEmpty(connectionId))
                {
                    // On both the server path and the named-connection path, inBody selects the
                    // InBody method of the pair; otherwise the WithScreenshot method is used.
                    if (inBody)
                    {
                        MailModule.SendMailViaObdenixServerWithScreenshotInBody(mailTo, subject, body, bytes);
                    }
                    else
                    {
                        MailModule.SendMailViaObdenixServerWithScreenshot(mailTo, subject, body, bytes);
                    }
                }
                else if (inBody)
                {
                    MailModule.SendMailWithScreenshotInBody(connectionId, mailTo, subject, body, bytes);
                }
                else
                {
                    MailModule.SendMailWithScreenshot(connectionId, mailTo, subject, body, bytes);
                }
            }
            catch (System.Exception ex)
            {
                await Log.Error(ex, "Unable to send mail.").ConfigureAwait(false);
            }
        });
    }
}

/*
 * Maps designer data elements onto MoonSharp values and member descriptors so that scripts can
 * read and bind them. ToDynValue turns primitive elements into Lua strings, numbers or booleans,
 * and wraps lists and objects as userdata. ToMemberDescriptor picks a descriptor by element type
 * and sends lists to ToListMemberDescriptor. The two list methods, ToListUserData and
 * ToListMemberDescriptor, are parallel tables that pair each specialised list element with its own
 * userdata or descriptor class, so a new list type needs an entry in both. In every switch the
 * first matching case wins, and an unmatched element ends in an exception.
 */
using MoonSharp.Interpreter;
using System.Globalization;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting.Descriptors;
using Obdenix.Designer.Scripting.Descriptors.Mitsubishi;

namespace Obdenix.Designer.Scripting;

internal static class DataElementInfoExtensions
{
    /// <summary>
    /// Shortcut that passes no list userdata to the two-argument overload.
    /// </summary>
    public static DynValue ToDynValue(this DataElementInfo element)
    {
        return element.ToDynValue(null);
    }

    /// <summary>
    /// Strings are matched here as string values, just as ToMemberDescriptor maps
    /// StringElementInfo.
    /// </summary>
    public static DynValue ToDynValue(this DataElementInfo element, IListElementUserData? listElementUserData)
    {
        // Null is rejected before the type switch, so a null element never reaches the default
        // case.
        element.ThrowIfNull(nameof(element));
        // Time values become strings rather than numbers, and numeric or boolean values are parsed
        // with the invariant culture, so a stored "1.5" becomes the Lua number 1.5 in any locale.
        // List elements go through ToListUserData, so each keeps its specialised userdata class.
        // Any other element type, including ones that only ToMemberDescriptor handles, throws
        // NotSupportedException.
        return element switch
        {
            StringElementInfo => DynValue.NewString(Convert.ToString(element.Value, CultureInfo.InvariantCulture)),
            TimeElementInfo => DynValue.NewString(Convert.ToString(element.Value, CultureInfo.InvariantCulture)),
            NumberElementInfo => DynValue.NewNumber(Convert.ToDouble(element.Value, CultureInfo.InvariantCulture)),
            BooleanElementInfo => DynValue.NewBoolean(Convert.ToBoolean(element.Value, CultureInfo.InvariantCulture)),
            ListElementInfo => UserData.Create(element.ToListUserData()),
            ObjectElementInfo objectElement
                => UserData.Create(new ObjectElementUserData(objectElement, false)),
            _ => throw new NotSupportedException("Data element type '" + element.GetType().FullName + "' not supported."),
        };
    }

    /// <summary>
    /// Chooses how a named member appears to scripts. isReadOnly is passed only to the primitive
    /// descriptors; time, list and object descriptors are built from the name alone.
    /// </summary>
    public static IMemberDescriptor ToMemberDescriptor(
        this DataElementInfo element,
        string name,
        bool isReadOnly = false)
    {
        // The Obdenix string, number and boolean elements share the same primitive descriptors as
        // the plain ones, typed as string, double or bool.
        return element switch
        {
            StringElementInfo => new PrimitiveElementDescriptor<string>(name, isReadOnly),
            TimeElementInfo => new TimeElementDescriptor(name),
            NumberElementInfo => new PrimitiveElementDescriptor<double>(name, isReadOnly),
            BooleanElementInfo => new PrimitiveElementDescriptor<bool>(name, isReadOnly),
            ObdenixStringElementInfo => new PrimitiveElementDescriptor<string>(name, isReadOnly),
            ObdenixNumberElementInfo => new PrimitiveElementDescriptor<double>(name, isReadOnly),
            ObdenixBooleanElementInfo => new PrimitiveElementDescriptor<bool>(name, isReadOnly),
            ListElementInfo => element.ToListMemberDescriptor(name),
            ObjectElementInfo => new ObjectElementDescriptor(name),
            _ => throw new NotSupportedException("Data element type '" + element.GetType().FullName + "' not supported."),
        };
    }

    /// <summary>
    /// Returns an untyped object, so callers such as ToDynValue wrap it with UserData.Create.
    /// </summary>
    public static object ToListUserData(this DataElementInfo element)
    {
        // Each specialised list type is listed before the general ListElementInfo case, which
        // catches any list not named earlier and wraps it in the plain ListElementUserData. A
        // non-list element throws InvalidOperationException, not the NotSupportedException used by
        // ToDynValue.
        return element switch
        {
            QueryListElementInfo info => new QueryListElementUserData(info),
            SapListElementInfo info => new SapListElementUserData(info),
            MailListElementInfo info => new MailListElementUserData(info),
            MqttListElementInfo info => new MqttListElementUserData(info),
            OpcUaListElementInfo info => new OpcUaListElementUserData(info),
            CustomListElementInfo info => new CustomListElementUserData(info),
            AzureIoTHubListElementInfo info => new AzureIoTHubListElementUserData(info),
            AzureEventHubListElementInfo info => new AzureEventHubListElementUserData(info),
            S7ListElementInfo info => new S7ListElementUserData(info),
            MitsubishiListElementInfo info => new MitsubishiListElementUserData(info),
            BacNetListElementInfo info => new BacNetListElementUserData(info),
            RockwellListElementInfo info => new RockwellListElementUserData(info),
            MicrosoftToDoListElementInfo info => new MicrosoftToDoListElementUserData(info),
            MicrosoftTeamsListElementInfo info => new MicrosoftTeamsListElementUserData(info),
            MicrosoftSharepointListElementInfo info => new MicrosoftSharepointListElementUserData(info),
            EdgeListElementInfo info => new EdgeListElementUserData(info),
            SqlServerNativeListElementInfo info => new SqlServerNativeUserData(info),
            ObdenixDsListElementInfo info => new ObdenixDsListElementUserData(info),
            ObdenixListElementInfo info => new ObdenixListElementUserData(info),
            ObdenixHUBDsListElementInfo info => new ObdenixHUBDsListElementUserData(info),
            UriBasedReloadableListElementInfo info => new UriBasedReloadableListElementUserData(info),
            ReloadableListElementInfo info => new ReloadableListElementUserData(info),
            ListElementInfo info => new ListElementUserData(info),
            _ => throw new InvalidOperationException("Data element type is not a list type."),
        };
    }

    /// <summary>
    /// Descriptor counterpart of ToListUserData; keep both switches in step so that a list's
    /// userdata and its descriptor belong to the same type.
    /// </summary>
    public static IMemberDescriptor ToListMemberDescriptor(this DataElementInfo element, string name)
    {
        // Same ordering rule as ToListUserData: specialised list types first, then the general
        // ListElementInfo fallback, then an exception for non-list elements.
        return element switch
        {
            QueryListElementInfo => new QueryListElementDescriptor(name),
            SapListElementInfo => new SapListElementDescriptor(name),
            MailListElementInfo => new MailListElementDescriptor(name),
            MqttListElementInfo => new MqttListElementDescriptor(name),
            OpcUaListElementInfo => new OpcUaListElementDescriptor(name),
            CustomListElementInfo => new CustomListElementDescriptor(name),
            AzureIoTHubListElementInfo => new AzureIoTHubListElementDescriptor(name),
            AzureEventHubListElementInfo => new AzureEventHubListElementDescriptor(name),
            S7ListElementInfo => new S7ListElementDescriptor(name),
            MitsubishiListElementInfo => new MitsubishiListElementDescriptor(name),
            RockwellListElementInfo => new RockwellListElementDescriptor(name),
            MicrosoftToDoListElementInfo => new MicrosoftToDoListElementDescriptor(name),
            BacNetListElementInfo => new BacNetListElementDescriptor(name),
            MicrosoftTeamsListElementInfo => new MicrosoftTeamsListElementDescriptor(name),
            MicrosoftSharepointListElementInfo => new MicrosoftSharepointListElementDescriptor(name),
            EdgeListElementInfo => new EdgeListElementDescriptor(name),
            ObdenixDsListElementInfo => new ObdenixDsListElementDescriptor(name),
            ObdenixListElementInfo => new ObdenixListElementDescriptor(name),
            ObdenixHUBDsListElementInfo => new ObdenixHUBDsListElementDescriptor(name),
            SqlServerNativeListElementInfo => new SqlServerNativeDescriptor(name),
            UriBasedReloadableListElementInfo => new UriBasedReloadableListElementDescriptor(name),
            ReloadableListElementInfo => new ReloadableListElementDescriptor(name),
            ListElementInfo => new ListElementDescriptor(name),
            _ => throw new InvalidOperationException("Data element type is not a list type."),
        };
    }
}

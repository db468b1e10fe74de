namespace Obdenix.HUB.Flows.Common.Models;

/// <summary>
/// Field names the MQTT data exchange keeps for itself in a list row's payload.
/// </summary>
public static class MqttReservedFields
{
    /// <summary>
    /// The list table's integer primary key column, under which the repository hands each row's id.
    /// </summary>
    public const string RowId = "ID";
}

/// <summary>
/// Resolves which field of a shared variable list row identifies it when changes are exchanged.
/// </summary>
public static class SharedVarChangeResolver
{
    /// <summary>
    /// The primary key name a row carries when it has no key column of its own.
    /// </summary>
    public const string DefaultPk = "id";
}

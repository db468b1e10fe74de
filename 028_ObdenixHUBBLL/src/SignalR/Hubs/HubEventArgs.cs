/*
 * Event arguments that pair a string key with a typed payload.
 */
using System;

namespace Obdenix.HUB.BLL.SignalR.Hubs;

public class HubEventArgs<T>(string key, T data) : EventArgs
{
    public string Key { get; } = key;
    public T Data { get; } = data;
}

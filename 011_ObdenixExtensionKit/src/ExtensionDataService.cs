/*
 * Data service whose Push forwards to a settable delegate; with no PushAction set, pushes do
 * nothing.
 */
using System;

namespace Obdenix.ExtensionKit;

public class ExtensionDataService : IDataService
{
    public string[] ElementNames { get; set; }

    public Action<string, CustomListDataServicePushInfo> PushAction { get; set; }

    public void Push(string listName, CustomListDataServicePushInfo info) => PushAction?.Invoke(listName, info);
}

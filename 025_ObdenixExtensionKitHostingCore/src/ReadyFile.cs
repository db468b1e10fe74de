namespace Obdenix.ExtensionKit.Hosting.Core;

/// <summary>
/// Stands in for a named EventWaitHandle where the system has none (all but Windows): the
/// extension process sets the host's ready event by creating a file of that name in the temp
/// folder.
/// </summary>
public static class ReadyFile
{
    /// <summary>
    /// Returns an event that is set once the file appears; the watch ends when the event is set
    /// by anyone or disposed.
    /// </summary>
    public static EventWaitHandle Watch(string name)
    {
        var path = GetPath(name);
        var readyEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

        _ = Task.Run(() =>
        {
            while (!readyEvent.WaitOne(20))
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    readyEvent.Set();
                }
            }
        });

        return readyEvent;
    }

    public static void Set(string name)
    {
        File.Create(GetPath(name)).Dispose();
    }

    private static string GetPath(string name)
    {
        return Path.Combine(Path.GetTempPath(), name.Replace(':', '_'));
    }
}

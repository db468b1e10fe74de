/*
 * Lets extension code push custom list data to the host application over the shared pipe client.
 * The push happens only when both base-class checks pass. ExtensionHost keeps ElementNames filled
 * from host messages.
 */
using System.IO.Pipes;
using System.Runtime.Versioning;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.ExtensionKit.Process.Core;

[SupportedOSPlatform("windows")]
public class DataService : ServiceBase, IDataService
{
    public DataService(ILoggingService log, TaskCompletionSource completionSource, ExtensionPipeClient pipe) 
        : base(log, completionSource, pipe)
    {
    }

    /// <summary>
    /// Null until the host sends element names in a LoadExtension request or a SetElementNames
    /// command.
    /// </summary>
    public string[]? ElementNames { get; set; }

    public void Push(string listName, CustomListDataServicePushInfo info)
    {
        if (CanExecuteAction)
        {
            if (CanSendToHostApp)
            {
                // Blocks the caller for at most 5 seconds. A push that takes longer is left
                // running with its own 30000 timeout argument.
                Pipe!.PushCustomListDataAsync(listName, info, 30000).Wait(5000);
            }
            else
            {
                Log.Warning("Unable to push data to host application because pipe is not connected.");
            }
        }
    }
}

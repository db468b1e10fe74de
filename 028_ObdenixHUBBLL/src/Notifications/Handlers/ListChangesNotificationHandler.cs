/*
 * Forwards list-change notifications published through MediatR to the Hub process over a named
 * pipe. It serializes the instruction set and the optional inserted-record IDs to JSON strings and
 * hands both to the pipe client.
 */
using MediatR;
using Newtonsoft.Json;
using Obdenix.HUB.Common;
using Obdenix.HUB.BLL.Services.NamedPipe;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Notifications.Handlers;

public class ListChangesNotificationHandler : INotificationHandler<ListChangesNotification>
{
    private readonly HubNamedPipeClient? _hubNamedPipeClient;
    
    /// <summary>
    /// The pipe client to the Hub is resolved only outside the Hub project, the only place it is
    /// registered and the notification is published.
    /// </summary>
    public ListChangesNotificationHandler(IServiceProvider serviceProvider)
    {
        if (ApplicationContext.CurrentProject != ProjectType.Hub)
        {
            _hubNamedPipeClient = (HubNamedPipeClient?)serviceProvider.GetService(typeof(HubNamedPipeClient));
        }
    }
    
    public async Task Handle(ListChangesNotification notification, CancellationToken cancellationToken)
    {
        try
        {
            var instructionSetJson = Newtonsoft.Json.JsonConvert.SerializeObject(notification.InstructionSet);
            string insertedRecordIdsJson;

            // The tuples are projected into objects with Skeleton and Records properties, because
            // Newtonsoft serializes a ValueTuple as Item1 and Item2 and would lose the element
            // names. A null list is passed on as a null string.
            insertedRecordIdsJson = notification.InsertedRecordIds != null ? Newtonsoft.Json.JsonConvert.SerializeObject(notification.InsertedRecordIds.Select(r => new { Skeleton = r.skeleton, Records = r.records })) : null!;

            await _hubNamedPipeClient.SendMqttListChangesAsync(instructionSetJson, insertedRecordIdsJson);
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so a pipe failure does not make the publisher's
            // call fail.
            Serilog.Log.Error(ex, "Failed to forward MQTT list changes via named pipe");
        }
    }
}

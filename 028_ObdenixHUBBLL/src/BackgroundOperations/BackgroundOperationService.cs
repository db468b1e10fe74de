/*
 * Runs MediatR requests in the background, queued per (organization, user) pair and processed by a
 * fixed number of concurrent workers per pair. EnqueueAsync records an OperationState in a shared
 * dictionary, lazily creates that pair's unbounded channel and workers, and writes the item.
 * Workers dispatch each item through a fresh DI scope with the user and org set, push one SignalR
 * completion notice, and then drop the state. The state dictionary doubles as the duplicate check,
 * so a uniqueness key blocks new enqueues only until its operation finishes.
 */
using System.Collections.Concurrent;
using System.Text.Json.Serialization;
using System.Threading.Channels;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.SignalR.Services.BackgroundOperations;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;

namespace Obdenix.HUB.BLL.BackgroundOperations
{
    public sealed class BackgroundOperationService : IBackgroundOperationService
    {
        /// <summary>
        /// Used when the config key is missing or not positive.
        /// </summary>
        private const int DefaultPerUserWorkerCount = 4;

        private readonly IServiceProvider _serviceProvider;
        private readonly ISignalrOperationNotificationService _notify;
        private readonly int _perUserWorkerCount;
        /// <summary>
        /// Holds only queued and running operations. ProcessAsync removes each entry after its
        /// completion notice, so Get returns null for finished ids.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, OperationState> _states = new();
        /// <summary>
        /// Pipes are never removed here, so each (org, user) pair keeps its channel and workers for
        /// the life of the service.
        /// </summary>
        private readonly ConcurrentDictionary<(int OrgId, int UserId), UserPipe> _pipes = new();
        private readonly SemaphoreSlim _enqueueGate = new(1, 1);
        /// <summary>
        /// Task.Run and ReadAllAsync read this when a worker starts, while ProcessAsync reads it
        /// per item. A worker started before attachment still passes the newer token to handlers,
        /// but its channel read does not cancel.
        /// </summary>
        private CancellationToken _shutdownToken = CancellationToken.None;

        public BackgroundOperationService(
            IServiceProvider serviceProvider,
            ISignalrOperationNotificationService notify,
            IConfiguration configuration)
        {
            _serviceProvider = serviceProvider;
            _notify = notify;
            var configured = configuration.GetValue<int?>("BackgroundOperations:PerUserWorkerCount");
            // The pattern `is > 0` rejects null as well as zero and negatives. For example, a
            // missing key or 0 gives 4 workers, and 8 gives 8.
            _perUserWorkerCount = configured is > 0 ? configured.Value : DefaultPerUserWorkerCount;
        }

        /// <summary>Supplied once the host is up. Workers created before this point still run with
        /// <see cref="CancellationToken.None"/></summary>
        public void AttachShutdownToken(CancellationToken token)
        {
            _shutdownToken = token;
        }

        /// <summary>
        /// Serializes the whole check-and-insert under a process-wide gate so two concurrent
        /// enqueues (e.g. double-click) cannot both pass the duplicate check.
        /// </summary>
        public async Task<EnqueueResult> EnqueueAsync(
            IBaseRequest request,
            BackgroundOperationType operationType,
            int userId,
            int orgId,
            string? uniquenessKey = null,
            CancellationToken cancellationToken = default)
        {
            // If cancellation throws here, the try is never entered, so no Release runs for a gate
            // that was never taken.
            await _enqueueGate.WaitAsync(cancellationToken);
            try
            {
                // Without a key no duplicate check runs. Keys compare case-insensitively within
                // one org and type across all users, so 'Customers' queued by one user blocks
                // 'customers' from another user of the same org.
                if (uniquenessKey is not null && IsDuplicate(operationType, orgId, uniquenessKey))
                {
                    return EnqueueResult.Rejected(BuildDuplicateError(operationType, uniquenessKey));
                }

                var id = Guid.NewGuid();

                var state = new OperationState
                {
                    Id = id,
                    Type = operationType,
                    UserId = userId,
                    OrgId = orgId,
                    UniquenessKey = uniquenessKey,
                    Status = OperationStatus.Queued,
                    CreatedAt = DateTime.UtcNow
                };

                // The state is stored before the item is written, so duplicate checks and Get see
                // it as Queued at once, and a worker that picks it up finds it to mark Running.
                _states[id] = state;

                // This is only called under the gate, so CreatePipe runs once per key and no
                // workers are started for a pipe that would be thrown away.
                var pipe = _pipes.GetOrAdd((orgId, userId), key => CreatePipe(key.OrgId, key.UserId));

                // The channel is unbounded and nothing here completes its writer, so the write is
                // accepted; its result is not checked.
                pipe.Channel.Writer.TryWrite(new BackgroundOperationItem(
                    id, userId, orgId, operationType, request));

                return EnqueueResult.Accepted(id);
            }
            finally
            {
                _enqueueGate.Release();
            }
        }

        private bool IsDuplicate(
            BackgroundOperationType operationType, int orgId, string uniquenessKey)
        {
            // This scans every live state on each call; finished operations are already removed
            // and never match.
            return _states.Values.Any(s =>
                s.OrgId == orgId
                && s.Type == operationType
                && string.Equals(s.UniquenessKey, uniquenessKey, StringComparison.OrdinalIgnoreCase));
        }

        private static string BuildDuplicateError(
            BackgroundOperationType operationType, string uniquenessKey)
        {
            // Only the ListImport message names the key; BoxRuntimeUpdateDownload ignores it.
            return operationType switch
            {
                BackgroundOperationType.ListImport
                    => $"An import for list '{uniquenessKey}' is already running.",
                BackgroundOperationType.BoxRuntimeUpdateDownload
                    => "A box runtime update download is already running.",
                _ => $"A '{operationType}' operation with key '{uniquenessKey}' is already running."
            };
        }

        public OperationState? Get(Guid id)
        {
            return _states.TryGetValue(id, out var state) ? state : null;
        }

        public IReadOnlyList<OperationState> GetForUserOrg(int userId, int orgId)
        {
            // Returns a copied list of only the queued and running operations of that pair.
            return _states.Values.Where(s => s.UserId == userId && s.OrgId == orgId).ToList();
        }

        /// <summary>
        /// One unbounded in-memory queue plus <see cref="_perUserWorkerCount"/> workers per
        /// connected user and organization.
        /// </summary>
        private UserPipe CreatePipe(int orgId, int userId)
        {
            var pipe = new UserPipe();

            for (var i = 0; i < _perUserWorkerCount; i++)
            {
                // Worker tasks are intentionally fire-and-forget; the pipe keeps them rooted
                pipe.Workers.Add(Task.Run(() => RunWorkerAsync(orgId, userId, pipe), _shutdownToken));
            }

            return pipe;
        }

        private async Task RunWorkerAsync(int orgId, int userId, UserPipe pipe)
        {
            try
            {
                // The writer is never completed here, so this loop ends only on cancellation or an
                // exception.
                await foreach (var item in pipe.Channel.Reader.ReadAllAsync(_shutdownToken))
                {
                    // Each worker handles one item at a time. With 4 workers, up to 4 operations
                    // of the same pair run at once, in no fixed completion order.
                    await ProcessAsync(item);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // A worker that reaches this point has stopped for good and is not replaced,
                // leaving the pair with one fewer worker.
                Log.Error(ex, "Background operation worker crashed for user {UserId}", userId);
            }
        }

        /// <summary>
        /// Resolves user/org from the item (never from the request message), dispatches through a
        /// fresh scope, then pushes exactly one rendezvous message. Any failure
        /// converts into Failed so no caller is left hanging.
        /// </summary>
        private async Task ProcessAsync(BackgroundOperationItem item)
        {
            if (_states.TryGetValue(item.Id, out var state))
            {
                state.Status = OperationStatus.Running;
                state.StartedAt = DateTime.UtcNow;
            }

            object? result = null;
            string? error = null;
            var status = OperationStatus.Succeeded;

            try
            {
                // A new scope per item keeps scoped services, such as the auth session, from being
                // shared between operations.
                using var scope = _serviceProvider.CreateScope();

                // The user and org must be set before the mediator and handler are resolved from
                // this scope, so that scoped services see them.
                scope.ServiceProvider
                    .GetRequiredService<IAuthSessionService>()
                    .SetUserAndOrg(item.UserId, item.OrgId);

                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                // The cast selects the Send(object) overload, because the static type is only
                // IBaseRequest; the boxed response comes back as an object.
                result = await mediator.Send((object)item.Request, _shutdownToken);

                // Handlers report errors by *returning* a ResponseResult rather than throwing,
                // so the errors are read off the result, not off an exception.
                if (result is ResponseResult { HasErrors: true } response)
                {
                    status = OperationStatus.Failed;
                    // For example, errors ["a", "b"] become "a; b".
                    error = string.Join("; ", response.Errors);
                }
            }
            catch (Exception ex)
            {
                status = OperationStatus.Failed;
                // Only the message reaches the client; the full exception goes to the log.
                error = ex.Message;

                Log.Error(ex, "Background operation {Id} ({Type}) failed",
                    item.Id, item.OperationType);
            }
            finally
            {
                try
                {
                    // This is sent for both Succeeded and Failed. A send failure is logged and
                    // swallowed so the worker keeps reading the queue.
                    await _notify.SendCompletedAsync(
                        item.UserId, item.OrgId, item.Id, item.OperationType,
                        status, result, error, _shutdownToken);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to push OperationCompleted for {Id}", item.Id);
                }

                // Removal comes after the notice, so a uniqueness key stays blocked until the
                // client has been told the result.
                _states.TryRemove(item.Id, out _);
            }
        }

        private sealed class UserPipe
        {
            /// <summary>
            /// Several workers read the same channel, so a single reader cannot be assumed.
            /// </summary>
            public Channel<BackgroundOperationItem> Channel { get; } =
                System.Threading.Channels.Channel.CreateUnbounded<BackgroundOperationItem>(
                    new UnboundedChannelOptions
                    {
                        SingleReader = false,
                        SingleWriter = false
                    });

            public List<Task> Workers { get; } = new();
        }
    }

    public sealed record EnqueueResult(Guid? OperationId, string? Error)
    {
        /// <summary>
        /// Exactly one of OperationId and Error is set: the id on acceptance, the message on
        /// rejection.
        /// </summary>
        public static EnqueueResult Accepted(Guid id) => new(id, null);

        public static EnqueueResult Rejected(string error) => new(null, error);
    }

    public sealed record OperationState
    {
        public required Guid Id { get; init; }

        /// <summary>
        /// Serializes the enum by name rather than by number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public required BackgroundOperationType Type { get; init; }

        public required int UserId { get; init; }

        public required int OrgId { get; init; }

        public string? UniquenessKey { get; init; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OperationStatus Status { get; set; }

        public DateTime CreatedAt { get; init; }

        public DateTime? StartedAt { get; set; }
    }
}

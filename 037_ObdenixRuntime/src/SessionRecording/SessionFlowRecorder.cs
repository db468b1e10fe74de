/*
 * Records each flow run into the session timeline as a linked graph. FlowStarted stores the
 * sequence number of the run's Started event under the flow ID. FlowStep and FlowStopped look that
 * number up and use it as the cause of their events. The shared map must see start, then steps,
 * then stop, because a failing step removes the entry and a later FlowStopped then records
 * nothing.
 */
using System;
using System.Collections.Concurrent;

namespace Obdenix.Runtime.SessionRecording
{
    /// <summary>
    /// Keeps the flow timeline as an actual run graph: every flow execution
    /// gets its own started event, every step is linked to that start, and a
    /// failing flow stops there instead of also emitting a completion event.
    /// </summary>
    public static class SessionFlowRecorder
    {
        /// <summary>
        /// Maps a flow ID to the sequence number of its current Started event. Since the key is the
        /// flow ID, a second start of the same flow overwrites the first run's entry.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, long> _runningFlows = new();

        public static void FlowStarted(Flow flow, FlowTrigger trigger, string triggerType)
        {
            if (!SessionRecorder.IsRecording || flow == null)
            {
                return;
            }

            var sequence = SessionRecorder.Record(new SessionEvent
            {
                Category = SessionEventCategory.Flow,
                Status = SessionEventStatus.Started,
                Name = flow.Name ?? flow.ID.ToString(),
                Trigger = triggerType ?? trigger?.GetType().Name.Replace("FlowTrigger", string.Empty),
                Details = (flow.Steps?.Count ?? 0) + " steps"
            });

            // Record may return no sequence number; the flow is then left untracked, and its steps
            // get no cause.
            if (sequence != null)
            {
                _runningFlows[flow.ID] = sequence.Value;
            }
        }

        public static void FlowStep(Flow flow, FlowStep step, Exception error)
        {
            if (!SessionRecorder.IsRecording || flow == null)
            {
                return;
            }

            var flowCause = GetFlowCause(flow.ID);
            var stepText = DescribeStep(flow, step);

            // Removing the entry before recording makes a following FlowStopped find nothing, so a
            // failed run ends with the Failed event alone.
            if (error != null)
            {
                // the run is over: no completion event follows
                _runningFlows.TryRemove(flow.ID, out _);

                SessionRecorder.Record(new SessionEvent
                {
                    Category = SessionEventCategory.Flow,
                    Status = SessionEventStatus.Failed,
                    Name = flow.Name ?? flow.ID.ToString(),
                    CauseSequence = flowCause,
                    StartSequence = flowCause,
                    Details = stepText,
                    Error = error.Message
                });
            }
            else if (step != null)
            {
                SessionRecorder.Record(new SessionEvent
                {
                    Category = SessionEventCategory.Flow,
                    Name = flow.Name ?? flow.ID.ToString(),
                    CauseSequence = flowCause,
                    Details = stepText
                });
            }
        }

        public static void FlowStopped(Flow flow, string message)
        {
            // TryRemove both fetches the start sequence and ends the run, so Completed is emitted
            // at most once per started run.
            if (!SessionRecorder.IsRecording || flow == null || !_runningFlows.TryRemove(flow.ID, out var startSequence))
            {
                return;
            }

            SessionRecorder.Record(new SessionEvent
            {
                Category = SessionEventCategory.Flow,
                Status = SessionEventStatus.Completed,
                Name = flow.Name ?? flow.ID.ToString(),
                CauseSequence = startSequence,
                StartSequence = startSequence,
                Details = message
            });
        }

        /// <summary>The run-start event of a flow that is currently executing, if any — what its steps and outcome are linked to.</summary>
        public static long? GetFlowCause(Guid? flowId)
        {
            // A null or empty ID yields no cause without a lookup.
            return flowId is { } id && id != Guid.Empty && _runningFlows.TryGetValue(id, out var sequence) ? sequence : null;
        }

        private static string DescribeStep(Flow flow, FlowStep step)
        {
            if (step == null)
            {
                return null;
            }

            // IndexOf gives -1 when the step is not in the list or Steps is null, and the text
            // then carries no position; index 1 becomes "Step 2: …".
            var pos = flow.Steps?.IndexOf(step) ?? -1;
            var stepText = step switch
            {
                LoadListFlowStep s => "Reload '" + s.Name + "'",
                RunFunctionFlowStep s => "Run function '" + s.Name + "'",
                _ => step.GetType().Name
            };
            return pos >= 0 ? $"Step {pos + 1}: {stepText}" : stepText;
        }
    }
}

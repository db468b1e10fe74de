using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Obdenix.Runtime.SessionRecording
{
    /// <summary>
    /// Records what the runtime does (scripts, flows, reloads, data changes) while a session is
    /// being recorded. Every call is a no-op while no session runs.
    /// </summary>
    public static class SessionRecorder
    {
        private static readonly ConcurrentDictionary<string, SessionScriptInfo> _scripts = new();
        private static readonly ConcurrentDictionary<string, DateTime> _throttled = new();
        private static readonly AsyncLocal<long?> _currentCause = new();
        private static readonly object _lock = new();
        private static List<SessionEvent> _events;
        private static long _sequence;

        public static bool IsRecording => Volatile.Read(ref _events) != null;

        public static SessionInfo Info { get; private set; }

        /// <summary>Start sequence of the operation the current code runs in, if any.</summary>
        public static long? CurrentCause => _currentCause.Value;

        public static void Start(SessionInfo info)
        {
            lock (_lock)
            {
                Info = info;
                _sequence = 0;
                _throttled.Clear();
                Volatile.Write(ref _events, new List<SessionEvent>());
            }
        }

        /// <summary>Stops recording and returns the recorded events in order.</summary>
        public static IReadOnlyList<SessionEvent> Stop()
        {
            lock (_lock)
            {
                var events = _events ?? new List<SessionEvent>();
                Volatile.Write(ref _events, null);
                return events;
            }
        }

        public static IReadOnlyList<SessionEvent> GetEvents(SessionExportFilter filter = null)
        {
            lock (_lock)
            {
                return (_events ?? new List<SessionEvent>()).Where(e => filter?.Matches(e) ?? true).ToList();
            }
        }

        public static void RegisterScript(string funcName, string nameFormat, string[] nameParts)
            => RegisterScript(funcName, SessionScriptInfo.FromNameFormat(nameFormat, nameParts));

        public static void RegisterScript(string funcName, SessionScriptInfo info)
        {
            if (!string.IsNullOrEmpty(funcName))
            {
                _scripts[funcName] = info ?? SessionScriptInfo.Ignored;
            }
        }

        /// <summary>Adds the event with the next sequence number; null while not recording.</summary>
        public static long? Record(SessionEvent sessionEvent)
        {
            if (sessionEvent == null)
            {
                return null;
            }

            lock (_lock)
            {
                if (_events == null)
                {
                    return null;
                }

                sessionEvent.Sequence = ++_sequence;
                if (sessionEvent.Timestamp == default)
                {
                    sessionEvent.Timestamp = DateTimeOffset.Now;
                }
                sessionEvent.CauseSequence ??= CurrentCause;
                _events.Add(sessionEvent);
                return sessionEvent.Sequence;
            }
        }

        /// <summary>Records at most one event per key within the interval.</summary>
        public static void RecordThrottled(string key, TimeSpan interval, Func<SessionEvent> createEvent)
        {
            if (!IsRecording)
            {
                return;
            }

            var now = DateTime.UtcNow;
            if (_throttled.TryGetValue(key, out var last) && now - last < interval)
            {
                return;
            }

            _throttled[key] = now;
            Record(createEvent());
        }

        public static SessionOperation BeginOperation(SessionEvent startEvent)
        {
            if (!IsRecording || startEvent == null)
            {
                return SessionOperation.None;
            }

            startEvent.Status = SessionEventStatus.Started;
            var sequence = Record(startEvent);
            return sequence == null ? SessionOperation.None : new SessionOperation(startEvent, sequence.Value, _currentCause);
        }

        /// <summary>
        /// Begins the operation of a registered script; scripts registered as ignored, or never
        /// registered, are not recorded.
        /// </summary>
        public static SessionOperation BeginScript(string funcName, string trigger = null, long? cause = null)
        {
            if (!IsRecording || funcName == null || !_scripts.TryGetValue(funcName, out var info) || ReferenceEquals(info, SessionScriptInfo.Ignored) || info.Name == null)
            {
                return SessionOperation.None;
            }

            return BeginOperation(new SessionEvent
            {
                Category = info.Category,
                Name = info.Name,
                Screen = info.Screen,
                Component = info.Component,
                ComponentType = info.ComponentType,
                DataSource = info.DataSource,
                Trigger = trigger ?? info.Trigger,
                CauseSequence = cause
            });
        }
    }

    /// <summary>
    /// One recorded operation: its start is recorded when it begins, and Complete, Fail or
    /// Dispose (whichever comes first) records its end with the duration.
    /// </summary>
    public sealed class SessionOperation : IDisposable
    {
        public static readonly SessionOperation None = new SessionOperation();

        private readonly SessionEvent _start;
        private readonly long _sequence;
        private readonly AsyncLocal<long?> _cause;
        private readonly long? _previousCause;
        private readonly Stopwatch _stopwatch;
        private int _ended;

        private SessionOperation()
        {
            _ended = 1;
        }

        internal SessionOperation(SessionEvent start, long sequence, AsyncLocal<long?> cause)
        {
            _start = start;
            _sequence = sequence;
            _cause = cause;
            _previousCause = cause.Value;
            cause.Value = sequence;
            _stopwatch = Stopwatch.StartNew();
        }

        public void Complete(int? rowCount = null, string details = null) => End(SessionEventStatus.Completed, rowCount, details, null, null);

        public void Fail(Exception exception) => End(SessionEventStatus.Failed, null, null, exception?.Message, exception?.StackTrace);

        public void Fail(string error) => End(SessionEventStatus.Failed, null, null, error, null);

        public void Dispose() => Complete();

        private void End(SessionEventStatus status, int? rowCount, string details, string error, string stackTrace)
        {
            if (Interlocked.Exchange(ref _ended, 1) == 1)
            {
                return;
            }

            _cause.Value = _previousCause;
            SessionRecorder.Record(new SessionEvent
            {
                Category = _start.Category,
                Status = status,
                Name = _start.Name,
                Screen = _start.Screen,
                Component = _start.Component,
                ComponentType = _start.ComponentType,
                DataSource = _start.DataSource,
                Trigger = _start.Trigger,
                CauseSequence = _sequence,
                StartSequence = _sequence,
                DurationMs = _stopwatch.Elapsed.TotalMilliseconds,
                RowCount = rowCount,
                Details = details,
                Error = error,
                StackTrace = stackTrace
            });
        }
    }
}

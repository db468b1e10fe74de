/*
 * Enumerates the states a box can report; values are implicit, so Unknown is zero and is the
 * default for an unset field.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Enum
{
    public enum EObdenixBoxState
    {
        /// <summary>
        /// Inserting or reordering members shifts every later number wherever states are kept as
        /// integers.
        /// </summary>
        Unknown,
        Unloaded,
        Querying,
        Running,
        Failed,
        Invalid,
        Working,
        UpdatingInfo,
        Errors,
        DeactivateUnauthorizedBox,
        Locked,
        New,
        Available,
        Unavailable,
        Empty,
        Runtime,
        RuntimeNotRunning,
        Initializing,
        NotReachable,
        Disconnected,
    }
}

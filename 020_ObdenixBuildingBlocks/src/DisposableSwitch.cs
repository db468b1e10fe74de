/*
 * Flips a boolean setting for the scope of a using block. Set calls action(true) now and
 * action(false) on dispose, and Unset does the reverse. A null action does nothing either time.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    internal static class DisposableSwitch
    {
        public static IDisposable Set(Action<bool> action)
        {
            action?.Invoke(true);

            return new DisposableAction(() => action?.Invoke(false));
        }

        public static IDisposable Unset(Action<bool> action)
        {
            action?.Invoke(false);

            return new DisposableAction(() => action?.Invoke(true));
        }
    }
}

/*
 * Sets a boolean through a callback for the span of a using block: Set passes true now and false
 * on dispose, Unset the reverse; a null callback does nothing.
 */
using System;

namespace Obdenix.Common.Core
{
    public class DisposableSwitch
    {
        public static IDisposable Set(Action<bool> action)
        {
            action?.Invoke(true);
            return new DisposableAction(() => { action?.Invoke(false); });
        }

        public static IDisposable Unset(Action<bool> action)
        {
            action?.Invoke(false);
            return new DisposableAction(() => { action?.Invoke(true); });
        }
    }
}

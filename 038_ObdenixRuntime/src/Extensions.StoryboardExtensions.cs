/*
 * Wraps Storyboard.Begin in a Task that completes when the storyboard raises Completed, so callers
 * can await an animation. A null storyboard gives a task that is already faulted with
 * ArgumentNullException.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Obdenix.Runtime
{
    static class StoryboardExtensions
    {
        public static Task BeginAsync(this Storyboard value)
        {
            var tcs = new TaskCompletionSource<bool>();

            if (value == null)
            {
                tcs.SetException(new ArgumentNullException());
                return tcs.Task;
            }

            // Declared before assignment so the lambda can refer to itself and unsubscribe.
            // Without that, a later Begin on the same storyboard would call SetResult a second
            // time and throw.
            EventHandler onCompleted = null;

            onCompleted = new EventHandler((s, e) =>
            {
                // Unsubscribe
                value.Completed -= onCompleted;

                tcs.SetResult(true);
            });

            value.Completed += onCompleted;
            value.Begin();

            return tcs.Task;
        }
    }
}

/*
 * Wraps Storyboard.Begin in a Task that the Completed event finishes; a null storyboard gives a
 * faulted task rather than a thrown exception.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media.Animation;

namespace Obdenix.BuildingBlocks
{
    public static class StoryboardExtensions
    {
        /// <summary>
        /// Runs the storyboard (asynchronous).
        /// </summary>
        /// <param name="value">The storyboard.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public static Task BeginAsync(this Storyboard value)
        {
            var tcs = new TaskCompletionSource<bool>();

            if (value == null)
            {
                tcs.SetException(new ArgumentNullException());
            }
            else
            {
                void onCompleted(object s, EventArgs e)
                {
                    // Unsubscribes so a later run of the same storyboard cannot call SetResult
                    // again, which would throw.
                    value.Completed -= onCompleted;
                    tcs.SetResult(true);
                }

                // Subscribed before Begin so Completed is never missed.
                value.Completed += onCompleted;
                value.Begin();
            }

            return tcs.Task;
        }
    }
}

/*
 * Lets queued dispatcher work run synchronously: DoEvents pushes a nested frame that ends when a
 * Background-priority callback runs.
 */
using System.Windows.Threading;

namespace Obdenix.BuildingBlocks
{
    internal static class DispatcherObjectExtensions
    {
        private delegate void ExitFrameHandler(DispatcherFrame frame);

        public static void DoEvents(this DispatcherObject value)
        {
            if (value == null)
                return;

            var frame = new DispatcherFrame();

            value.Dispatcher.BeginInvoke
            (
                DispatcherPriority.Background, 
                new ExitFrameHandler(f => f.Continue = false),
                frame
            );

            // Blocks here, processing higher-priority queued work until the callback clears
            // Continue.
            Dispatcher.PushFrame(frame);
        }
    }
}

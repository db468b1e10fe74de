/*
 * Builds a log message for a ScreenView instance, labelled with the screen title. The context
 * index and the current screen run count are added before the caller's parts, and any other
 * instance gives null.
 */
namespace Obdenix.Runtime
{
    internal static class ScreenViewLogMessagesHelper
    {
        public static string CreateMessageForScreenView(string methodName, object instance, object[] parts)
        {
            if (instance is Obdenix.Runtime.Controls.ScreenView screenView)
            {
                var causeParts = new System.Collections.Generic.List<object>();
                var data = screenView?.DataContext as Data;
                var runtimeElement = data?.GetRuntimeElement();

                if (screenView.Context != null)
                {
                    causeParts.Add($"Index={screenView.Context.Index}");
                }

                if (runtimeElement != null)
                {
                    causeParts.Add($"RunCount={runtimeElement.CurrentScreenRunCount}");
                }

                // The caller's parts follow the added ones, giving for example Index=2, RunCount=5
                // and then the parts; parts must not be null.
                causeParts.AddRange(parts);
                return LogMessagesHelper.CreateMessageForObjectInstance(methodName, "Screen", screenView?.Context?.Title, causeParts.ToArray());
            }

            return null;
        }
    }
}

/*
 * Reports whether any event in a source list differs from its counterpart in a target list.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    internal static class EventScriptInfoCollectionExtensions
    {
        public static bool GotUpdated(this EventScriptInfoCollection<ControlEventScriptInfo> sourceEventList, EventScriptInfoCollection<ControlEventScriptInfo> targetEventList)
        {
            if (sourceEventList != null && targetEventList != null)
            {
                foreach (ControlEventScriptInfo sourceEvent in sourceEventList)
                {
                    // An event counts as changed when no same-named target event exists, its
                    // ParameterType differs, or its script text differs, with null and empty
                    // scripts treated as equal; target events absent from the source are never
                    // looked at.
                    EventScriptInfo targetEvent = targetEventList[sourceEvent.Name];
                    if (targetEvent != null && sourceEvent.ParameterType == targetEvent.ParameterType)
                    {
                        if ((sourceEvent.Script ?? string.Empty).Equals(targetEvent.Script ?? string.Empty))
                        {
                            continue;
                        }
                    }

                    return true;
                }
            }

            return false;
        }
    }
}

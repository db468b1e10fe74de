/*
 * Marks services as bit flags 1, 2 and 4; All is 0, so it has no bits set.
 */
using System;

namespace Obdenix.Designer.ViewModels.ManageEdge
{
    [Flags]
    public enum EdgeServiceTypes
    {
        All = 0,
        WebService = 1,
        ManagementService = 2,
        EdgeService = 4
    }
}

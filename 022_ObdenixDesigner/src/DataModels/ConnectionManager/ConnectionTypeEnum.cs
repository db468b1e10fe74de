/*
 * Lists the two connection kinds, numbered from 1, each with a display description.
 */
using System.ComponentModel;

namespace Obdenix.Designer.DataModels.ConnectionManager
{
    public enum ConnectionTypeEnum
    {
        [Description("Regular")]
        Regular = 1,
        [Description("Obdenix HUB")]
        HUB = 2,
    }
}

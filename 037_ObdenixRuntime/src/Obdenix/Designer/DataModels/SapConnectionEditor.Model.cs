/*
 * Lists the two SAP access types: direct RFC and gateway.
 */
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
    public enum SapAccessType
    {
        DirectRfc,
        Gateway
    }
}

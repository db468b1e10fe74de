/*
 * Ways a list column's values are validated; None is 0, the default.
 */
namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists
{
    public enum ColumnValidationType
    {
        None = 0,
        Regex = 1,
        Number = 2,
        List = 3,
        HubList = 4
    }
}

/*
 * Kinds of file change; the default value 0 is Delete, not None.
 */
namespace Obdenix.HUB.BLL.DTO.Response.FileManagement
{
    public enum ChangeType
    {
        Delete,
        Add,
        Modify,
        None,
    }
}

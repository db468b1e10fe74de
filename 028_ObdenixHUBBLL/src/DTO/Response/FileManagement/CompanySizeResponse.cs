/*
 * Reports two long size figures: one for the container and one for the database.
 */
namespace Obdenix.HUB.BLL.DTO.Response.FileManagement;

public class CompanySizeResponse
{
    public long containerSize { get; set; }
    public long databaseSize { get; set; }
}

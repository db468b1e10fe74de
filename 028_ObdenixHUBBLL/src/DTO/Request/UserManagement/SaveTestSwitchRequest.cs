/*
 * Carries a single on/off flag and no other data.
 */
namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class SaveTestSwitchRequest
{
    public bool Enabled { get; set; }
}

/*
 * A box user account whose role is given by ID, by name and as an optional embedded BoxRole.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxUser
    {
        public string ID { get; set; }
        public string Username { get; set; }
        public string PasswordHash { get; set; }
        public string RoleID { get; set; }
        public BoxRole Role { get; set; }
        public string RoleName { get; set; }
        public bool IsWindowsAdminUser { get; set; }
    }
}

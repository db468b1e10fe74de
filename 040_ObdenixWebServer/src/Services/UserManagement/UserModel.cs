using System.ComponentModel.DataAnnotations;

namespace Obdenix.WebServer.Services.UserManagement
{
    public class UserModel
    {
        /// <summary>
        /// Parameterless constructor leaves every property at its default, so Role may be null and
        /// IsWindowsAdmin false.
        /// </summary>
        public UserModel()
        { }

        /// <summary>
        /// Copies only ID, Username and RoleID, so Role stays null and IsWindowsAdmin stays false
        /// until the caller sets them.
        /// </summary>
        public UserModel(User user)
        {
            ID = user.ID;
            Username = user.Username;
            RoleID = user.RoleID;
        }
        public string ID { get; set; }

        /// <summary>
        /// The username of the user.
        /// </summary>
        /// <example>Admin</example>
        public string Username { get; set; }

        /// <summary>
        /// The role ID of the user.
        /// </summary>
        /// <example>1a39639f-b26a-4ba1-aa82-d6651316e663</example>
        public string RoleID { get; set; }

        /// <summary>
        /// The role of the user. This includes the permissions of the role and its name.
        /// </summary>
        public RoleModel Role { get; set; }

        /// <summary>
        /// Flag to indicate if the user is a Windows admin.
        /// </summary>
        /// <remarks>
        /// Should be set only from the user database to indicate that his rights are stored in the windows environment.
        /// </remarks>
        public bool IsWindowsAdmin { get; set; }
    }
}

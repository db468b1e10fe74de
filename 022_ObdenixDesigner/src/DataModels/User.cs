using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// An account; a user created by name gets a new random ID, and RoleID and Role are set
    /// separately.
    /// </summary>
    public class User
    {
        public string ID { get; set; }

        public string Username { get; set; }

        /// <summary>
        /// The password is not marked JsonIgnore, so it is serialized along with the other
        /// properties.
        /// </summary>
        public string Password { get; set; }

        public string RoleID { get; set; }

        public Role Role { get; set; }

        /// <summary>
        /// Used only when creating a new user from a json response of the users API.
        /// </summary>
        public string RoleName { get; set; }

        /// <summary>
        /// Defines how the user have to be log in.
        /// </summary>
        [JsonIgnore]
        public string AuthenticationType => "Basic";

        /// <summary>
        /// Not serialized; only set at runtime.
        /// </summary>
        [JsonIgnore]
        public bool IsWindowsAdmin { get; set; }

        [JsonIgnore]
        public string Name => this.Username;

        /// <summary>
        /// Returns true if the user has a non-null password set.
        /// </summary>
        public bool HasPassword { get; set; }

        public User(string username)
        {
            // Null or empty usernames are rejected before any state is set.
            username.ThrowIfNullOrEmpty(nameof(username));

            ID = System.Guid.NewGuid().ToString();
            Username = username;
        }

        /// <summary>
        /// Kept parameterless so JSON deserialization can construct the user; the ID stays null
        /// until it is set.
        /// </summary>
        public User()
        {
        }
    }
}

/*
 * Holds one user account's identity, credentials and role data for JSON serialization with
 * Newtonsoft.Json, leaving the ignored properties out of the output.
 */
using System;
using Newtonsoft.Json;

namespace Obdenix.WebServer.Services.UserManagement
{
    public class User
    {
        public string ID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string PasswordHash { get; set; }
        public string RoleID { get; set; }
        public Role Role { get; set; }
        public string RoleName { get; set; }

        /// <summary>
        /// Ignored properties are not written to JSON and are not read back from it; Name simply
        /// mirrors Username.
        /// </summary>
        [JsonIgnore]
        public string AuthenticationType => "Basic";
        [JsonIgnore]
        public bool IsWindowsAdmin { get; set; }
        [JsonIgnore]
        public string Name => Username;

        public bool HasPassword { get; set; }

        public User(string username)
        {
            // Checks username through StringExtensions.ThrowIfNullOrEmpty before any state is set.
            StringExtensions.ThrowIfNullOrEmpty(username, nameof(username));

            // Each construction gets a fresh random GUID string as its ID.
            ID = Guid.NewGuid().ToString();
            Username = username;
        }

        /// <summary>
        /// Leaves ID and Username null.
        /// </summary>
        public User() { }
    }
}

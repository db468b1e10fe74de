/*
 * Supplies a typed Swashbuckle example of a user list with a single User entry.
 */
using System.Collections.Generic;
using Obdenix.WebServer.Services.UserManagement;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.WebServer.ApiControllers
{
    public class PostWebServerApiUsers : IExamplesProvider<List<User>>
    {
        public List<User> GetExamples()
        {
            return new List<User>
            {
                new User
                {
                    // The user's role is referenced only through RoleID. Role and RoleName are
                    // left null, so the example shows no embedded role object.
                    ID = "00000000-0000-0000-0000-000000000000",
                    Username = "ObdenixAdmin",
                    PasswordHash = "PASSWORD_HASH_PLACEHOLDER",
                    RoleID = "00000000-0000-0000-0000-000000000000",
                    Role = null,
                    RoleName = null
                }
            };
        }
    }
}

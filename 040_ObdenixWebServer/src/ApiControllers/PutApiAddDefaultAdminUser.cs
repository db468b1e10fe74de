/*
 * Supplies a Swashbuckle example whose whole body is a bare string meant as a password hash, not a
 * JSON object.
 */
using Obdenix.WebServer.Services.UserManagement;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.WebServer.ApiControllers
{
    public class PutApiAddDefaultAdminUser : IExamplesProvider<object>
    {
        public object GetExamples()
        {
            string passwordHash = "PASSWORD_HASH_PLACEHOLDER";
            return passwordHash;
        }
    }
}

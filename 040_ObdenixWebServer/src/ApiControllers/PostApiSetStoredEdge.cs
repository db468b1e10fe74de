/*
 * Supplies a Swashbuckle example of stored edge entries in two arrays. In one, the connection
 * parameters include a username and password; in the other, they do not.
 */
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.WebServer.ApiControllers
{
    public class PostApiSetStoredEdge : IExamplesProvider<object>
    {
        public object GetExamples()
        {
            // Each entry pairs an Id with EdgeParameters; TenantId and Port are numbers and the
            // rest are strings.
            var storedEdgesWithAuth = new[]
            {
                new
                {
                    Id = "Device1",
                    EdgeParameters = new
                    {
                        TenantId = 1,
                        EdgeId = "edge-1-id",
                        Hostname = "192.168.1.10",
                        Port = 1234,
                        Username = "admin",
                        Password = "password"
                    }
                }
            };

            // This has the same shape minus Username and Password. The anonymous types therefore
            // differ, so the two arrays cannot merge into one implicitly typed array.
            var storedEdgesWithoutAuth = new[]
            {
                new
                {
                    Id = "Device2",
                    EdgeParameters = new
                    {
                        TenantId = 2,
                        EdgeId = "edge-2-id",
                        Hostname = "192.168.1.11",
                        Port = 5678
                    }
                }
            };

            return new
            {
                AuthRequired = storedEdgesWithAuth,
                AuthNotRequired = storedEdgesWithoutAuth
            };
        }
    }
}

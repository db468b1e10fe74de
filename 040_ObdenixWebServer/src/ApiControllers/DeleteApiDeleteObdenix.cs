/*
 * Supplies a Swashbuckle example value: a plain "id=" string carrying a GUID.
 */
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.WebServer.ApiControllers
{
    public class DeleteApiDeleteObdenix : IExamplesProvider<object>
    {
        public object GetExamples()
        {
            return "id=b8dbaa27-6044-4569-8902-e621cd9c99ac";
        }
    }
}

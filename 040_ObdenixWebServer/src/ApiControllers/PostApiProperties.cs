/*
 * Supplies a Swashbuckle example whose value is a JSON object already written out as a string.
 */
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.WebServer.ApiControllers
{
    public class PostApiProperties : IExamplesProvider<object>
    {
        public object GetExamples()
        {
            return "{\n  \"test\": \"9\"\n}";
        }
    }
}

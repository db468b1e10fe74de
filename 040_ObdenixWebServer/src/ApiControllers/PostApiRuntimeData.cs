/*
 * Builds a Swashbuckle example object with two arrays, fields and messages, each holding key,
 * operation and payload entries.
 */
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.WebServer.ApiControllers
{
    public class PostApiRuntimeData : IExamplesProvider<object>
    {
        public object GetExamples()
        {
            // The payload shapes differ: here it is an object with a value, while in messages it
            // is a plain string.
            var allFields = new[]
            {
                new { key = "testList", operation = "Append", payload = new { value = "Value1" } }
            };

            var allMessages = new[]
            {
                new { key = "test", operation = "Set", payload = "NewValue" }
            };

            return new
            {
                fields = allFields,
                messages = allMessages
            };
        }
    }
}

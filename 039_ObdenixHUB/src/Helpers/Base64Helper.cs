/*
 * Turns the whole stream into a data URI string with the image/png media type. It rewinds the
 * stream to position zero first, so the stream must be seekable.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.HUB.Helpers
{
    public static class Base64Helper
    {
        public static async Task<string> GetBase64String(this Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.Position = 0;
                await stream.CopyToAsync(ms);
                var fileBytes = ms.ToArray();
                var base64 = Convert.ToBase64String(fileBytes);

                return "data:image/png;base64," + base64;
            }
        }
    }
}

/*
 * Loads a resource's bytes through a Microsoft Graph connection. The last segment of Source
 * decides which drive path is used. The returned stream is copied into a byte array. Without a
 * Graph connection it throws ConnectionNotFoundException.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using System.Linq;
using System.IO;

namespace Obdenix.Runtime
{
    public class MicrosoftGraphResource : CloudResource
    {
        public MicrosoftGraphResource()
        {

        }


        public MicrosoftGraphResource(string source) : base(source)
        {

        }

        public MicrosoftGraphResource(string id, string source) : base(id, source)
        {

        }

        protected override async Task<byte[]> GetContentAsync()
        {
            if (Connection is ConnectionManager.MicrosoftGraphConnection con)
            {
                var parts = Source.Split(':');
                Stream stream = null;
                // If the last segment of Source is split on '.' and gives a non-empty name and
                // extension, Source is treated as a full item path. For example, "docs/report.pdf"
                // gives ["report","pdf"] and takes the first branch.
                var possiblyFolderOrFile = Source.Split('/').Last().Split('.');
                
                //check if it is an absolute path or in SharePoint
                if (possiblyFolderOrFile.Count() >= 2 && possiblyFolderOrFile[0].Length > 0 && possiblyFolderOrFile[1].Length > 0)
                {
                    stream = await new MicrosoftGraphHelper().GetResourceContentStream(con, Source, string.Empty).ConfigureAwait(false);
                }
                else if (parts.Length == 2)
                {
                    // With exactly one ':', the text before it is the item path and the text after
                    // it is the drive ID. For example, "folder:abc" is requested under
                    // "drives/abc".
                    stream = await new MicrosoftGraphHelper().GetResourceContentStream(con, parts[0], $"drives/{parts[1]}").ConfigureAwait(false);
                }
                else
                {
                    stream = await new MicrosoftGraphHelper().GetResourceContentStream(con, Source, "me/drive").ConfigureAwait(false);
                }

                // A null result flows back to Resource.LoadAsync, which reports it as "No content
                // available".
                if (stream == null)
                {
                    return null;
                }

                using var ms = new System.IO.MemoryStream();

                await stream.CopyToAsync(ms).ConfigureAwait(false);
                return ms.ToArray();
            }
            else
            {
                throw new ConnectionNotFoundException(typeof(MicrosoftGraphResource));
            }
        }

        public static MicrosoftGraphResource FromXml(XElement element)
        {
            return FromXml(new MicrosoftGraphResource(), element, "MicrosoftGraphResource");
        }
    }
}
